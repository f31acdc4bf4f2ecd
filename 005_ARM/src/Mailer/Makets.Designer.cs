using System;
using System.Windows.Forms;

namespace Mailer
	{
	partial class Makets
		{
		private void btnWebSelectSign_Click(object sender, EventArgs e)
			{
			using (var frm = new ARM.VocESign(ARM.MainVar.localDM, false, true))
				if (frm.ShowDialog() == DialogResult.OK && frm.SelectedId != null)
					{
					txtWebUsedSign.Tag = frm.SelectedId;
					txtWebUsedSign.Text = frm.SelectedName;
					}
			}


		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose(bool disposing)
			{
			if (disposing && (components != null))
				{
				components.Dispose();
				}
			base.Dispose(disposing);
			}
		}
	}
