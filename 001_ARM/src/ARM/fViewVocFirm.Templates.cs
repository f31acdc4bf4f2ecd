/*
 * Tracks edits to the template and parameter fields of this form by collecting changed values into
 * the shared changeParam dictionary, keyed by names such as IBS_BA1 or IBS_TOLER. Most fields
 * follow one pattern. An Enter handler copies the current value, either Text or the Tag of a
 * combo, into the shared sOld field. The matching Leave handler compares against sOld and writes
 * the new value only when it differs. Template buttons open a VocTemplateSel dialog and put the
 * chosen row's idmaket into Tag and its maketname into Text. Because every handler shares the
 * single sOld field, it is only meaningful for the control whose Enter or click ran last.
 */
using ARM.Properties;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using System.Net.Mail;
using ICSharpCode.SharpZipLib.Zip;
using Npgsql;
using NpgsqlTypes;
using Oracle.DataAccess.Client;

namespace ARM
{
	public partial class fViewVocFirm : ARM.fBaseViewForm
	{
		/// <summary>
		/// Compares the text against sOld as a plain ordinal string comparison, so a change in case
		/// or whitespace alone still counts as an edit. The key IBS_OBJADR keeps one entry, and a
		/// later edit overwrites an earlier one.
		/// </summary>
		private void tbC462_Leave(object sender, EventArgs e)
		{
			if (this.sOld != this.tbC462.Text)
			{
				if (this.changeParam.ContainsKey("IBS_OBJADR"))
				{
					this.changeParam["IBS_OBJADR"] = this.tbC462.Text;
				}
				else
				{
					this.changeParam.Add("IBS_OBJADR", this.tbC462.Text);
				}
			}
		}

		/// <summary>
		/// The combo's value lives in Tag, not Text, so the baseline is taken from Tag. A null Tag
		/// makes ToString throw, and the catch turns that into the baseline "0".
		/// </summary>
		private void tbC432_Enter(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbC432.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "0";
			}
		}

		/// <summary>
		/// The null check keeps a cleared Tag from being recorded. For example, if Enter ran with a
		/// null Tag, sOld becomes "0". If the user then picks value 5, Tag becomes 5 and "5" is
		/// stored under IBS_SIGNER2.
		/// </summary>
		private void tbC432_Leave(object sender, EventArgs e)
		{
			if (this.tbC432.Tag != null && this.sOld != this.tbC432.Tag.ToString())
			{
				if (this.changeParam.ContainsKey("IBS_SIGNER2"))
				{
					this.changeParam["IBS_SIGNER2"] = this.tbC432.Tag.ToString();
				}
				else
				{
					this.changeParam.Add("IBS_SIGNER2", this.tbC432.Tag.ToString());
				}
			}
		}

		/// <summary>
		/// Copies the selection into Tag so that the Enter and Leave handlers, which read Tag, see
		/// the chosen value.
		/// </summary>
		private void tbC432_SelectedValueChanged(object sender, EventArgs e)
		{
			this.tbC432.Tag = this.tbC432.SelectedValue;
		}

		/// <summary>
		/// Baseline is the template id in Tag. If Tag is null, the caught exception sets sOld to
		/// "", so any picked id then differs and gets recorded.
		/// </summary>
		private void btS1_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbS1.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				// The same two-flag constructor and icon copy appear in every template button on
				// this form.
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				// A cancelled dialog leaves Tag, Text and changeParam untouched.
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					// The id goes into Tag and the display name into Text. Change detection and
					// the stored value use only the id, so two templates with the same name but
					// different ids still count as a change.
					this.tbS1.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbS1.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					// Re-picking the template already shown leaves changeParam as it is.
					if (this.sOld != this.tbS1.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BA1"))
						{
							this.changeParam["IBS_BA1"] = this.tbS1.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BA1", this.tbS1.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, writing the picked template id under IBS_BA2.
		/// </summary>
		private void btS2_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbS2.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbS2.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbS2.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbS2.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BA2"))
						{
							this.changeParam["IBS_BA2"] = this.tbS2.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BA2", this.tbS2.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_BA3.
		/// </summary>
		private void btS3_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbS3.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbS3.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbS3.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbS3.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BA3"))
						{
							this.changeParam["IBS_BA3"] = this.tbS3.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BA3", this.tbS3.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_BA4.
		/// </summary>
		private void btS4_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbS4.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbS4.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbS4.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbS4.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BA4"))
						{
							this.changeParam["IBS_BA4"] = this.tbS4.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BA4", this.tbS4.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_BA5.
		/// </summary>
		private void btS5_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbS5.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbS5.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbS5.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbS5.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BA5"))
						{
							this.changeParam["IBS_BA5"] = this.tbS5.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BA5", this.tbS5.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_BK.
		/// </summary>
		private void btSK_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSK.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSK.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSK.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSK.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BK"))
						{
							this.changeParam["IBS_BK"] = this.tbSK.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BK", this.tbSK.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_BI.
		/// </summary>
		private void btSI_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSI.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSI.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSI.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSI.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BI"))
						{
							this.changeParam["IBS_BI"] = this.tbSI.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BI", this.tbSI.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_BR.
		/// </summary>
		private void btSR_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSR.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSR.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSR.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSR.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BR"))
						{
							this.changeParam["IBS_BR"] = this.tbSR.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BR", this.tbSR.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_BRI.
		/// </summary>
		private void btSRI_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSRI.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSRI.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSRI.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSRI.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_BRI"))
						{
							this.changeParam["IBS_BRI"] = this.tbSRI.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_BRI", this.tbSRI.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_A1.
		/// </summary>
		private void btSA1_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSA1.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSA1.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSA1.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSA1.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_A1"))
						{
							this.changeParam["IBS_A1"] = this.tbSA1.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_A1", this.tbSA1.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_A2.
		/// </summary>
		private void btSA2_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSA2.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSA2.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSA2.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSA2.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_A2"))
						{
							this.changeParam["IBS_A2"] = this.tbSA2.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_A2", this.tbSA2.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_R1.
		/// </summary>
		private void btSP1_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSP1.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSP1.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSP1.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSP1.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_R1"))
						{
							this.changeParam["IBS_R1"] = this.tbSP1.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_R1", this.tbSP1.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same flow as btS1_Click, for key IBS_R2.
		/// </summary>
		private void btSP2_Click(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbSP2.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "";
			}
			try
			{
				VocTemplateSel vocTemplateSel = new VocTemplateSel(true, true)
				{
					Icon = base.Icon
				};
				VocTemplateSel vocTemplateSel2 = vocTemplateSel;
				if (vocTemplateSel2.ShowDialog(this) == DialogResult.OK)
				{
					this.tbSP2.Tag = vocTemplateSel2.CurRow["idmaket"].ToString();
					this.tbSP2.Text = vocTemplateSel2.CurRow["maketname"].ToString();
					if (this.sOld != this.tbSP2.Tag.ToString())
					{
						if (this.changeParam.ContainsKey("IBS_R2"))
						{
							this.changeParam["IBS_R2"] = this.tbSP2.Tag.ToString();
						}
						else
						{
							this.changeParam.Add("IBS_R2", this.tbSP2.Tag.ToString());
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unlike the template pickers, this one stores a file path in Text rather than an id in
		/// Tag, and it compares the full path against the previous text.
		/// </summary>
		private void btSD_Click(object sender, EventArgs e)
		{
			this.sOld = this.tbSD.Text;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			// The filter limits the list to .doc and .docx files. The caption reuses the resource
			// string CommonResource.cTemplates.
			openFileDialog.Filter = CommonResource.cTemplates + " (*.doc;*.docx;)|*.doc;*.docx;";
			openFileDialog.Title = CommonResource.cTemplates;
			// Opens in Reports\Templates under the application's startup folder, but the user can
			// browse elsewhere and any path chosen is kept as is.
			openFileDialog.InitialDirectory = Path.Combine(Application.StartupPath, "Reports\\Templates\\");
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// The dialog returns an absolute path, so the same file picked through a different
				// path form would count as a change.
				this.tbSD.Text = openFileDialog.FileName;
				if (this.sOld != this.tbSD.Text)
				{
					if (this.changeParam.ContainsKey("IBS_D"))
					{
						this.changeParam["IBS_D"] = this.tbSD.Text;
					}
					else
					{
						this.changeParam.Add("IBS_D", this.tbSD.Text);
					}
				}
			}
		}

		/// <summary>
		/// Sets the baseline from the displayed template name, overwriting whatever a button click
		/// stored. The matching Leave handler does not read sOld.
		/// </summary>
		private void tbS1_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbS1.Text;
		}

		private void tbS2_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbS2.Text;
		}

		private void tbS3_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbS3.Text;
		}

		private void tbS4_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbS4.Text;
		}

		private void tbS5_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbS5.Text;
		}

		private void tbSK_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSK.Text;
		}

		private void tbSI_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSI.Text;
		}

		private void tbSA1_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSA1.Text;
		}

		/// <summary>
		/// The name says SA21, but the handler reads tbSA2. It is wired for whatever control the
		/// designer attached it to.
		/// </summary>
		private void tbSA21_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSA2.Text;
		}

		private void tbSP1_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSP1.Text;
		}

		private void tbSP2_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSP2.Text;
		}

		private void tbSD_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSD.Text;
		}

		private void tbSR_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSR.Text;
		}

		private void tbSRI_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbSRI.Text;
		}

		/// <summary>
		/// Records a value only when the box is blank or whitespace-only, so typed text never
		/// reaches changeParam here; ids come only from the button. The raw text is stored, so "  "
		/// is saved as two spaces, not as "".
		/// </summary>
		private void tbS1_Leave(object sender, EventArgs e)
		{
			if (this.tbS1.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BA1"))
				{
					this.changeParam["IBS_BA1"] = this.tbS1.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BA1", this.tbS1.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BA2.
		/// </summary>
		private void tbS2_Leave(object sender, EventArgs e)
		{
			if (this.tbS2.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BA2"))
				{
					this.changeParam["IBS_BA2"] = this.tbS2.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BA2", this.tbS2.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BA3.
		/// </summary>
		private void tbS3_Leave(object sender, EventArgs e)
		{
			if (this.tbS3.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BA3"))
				{
					this.changeParam["IBS_BA3"] = this.tbS3.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BA3", this.tbS3.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BA4.
		/// </summary>
		private void tbS4_Leave(object sender, EventArgs e)
		{
			if (this.tbS4.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BA4"))
				{
					this.changeParam["IBS_BA4"] = this.tbS4.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BA4", this.tbS4.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BA5.
		/// </summary>
		private void tbS5_Leave(object sender, EventArgs e)
		{
			if (this.tbS5.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BA5"))
				{
					this.changeParam["IBS_BA5"] = this.tbS5.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BA5", this.tbS5.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_A1.
		/// </summary>
		private void tbSA1_Leave(object sender, EventArgs e)
		{
			if (this.tbSA1.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_A1"))
				{
					this.changeParam["IBS_A1"] = this.tbSA1.Text;
				}
				else
				{
					this.changeParam.Add("IBS_A1", this.tbSA1.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_A2.
		/// </summary>
		private void tbSA2_Leave(object sender, EventArgs e)
		{
			if (this.tbSA2.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_A2"))
				{
					this.changeParam["IBS_A2"] = this.tbSA2.Text;
				}
				else
				{
					this.changeParam.Add("IBS_A2", this.tbSA2.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_R2.
		/// </summary>
		private void tbSP2_Leave(object sender, EventArgs e)
		{
			if (this.tbSP2.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_R2"))
				{
					this.changeParam["IBS_R2"] = this.tbSP2.Text;
				}
				else
				{
					this.changeParam.Add("IBS_R2", this.tbSP2.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_R1.
		/// </summary>
		private void tbSP1_Leave(object sender, EventArgs e)
		{
			if (this.tbSP1.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_R1"))
				{
					this.changeParam["IBS_R1"] = this.tbSP1.Text;
				}
				else
				{
					this.changeParam.Add("IBS_R1", this.tbSP1.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BR.
		/// </summary>
		private void tbSR_Leave(object sender, EventArgs e)
		{
			if (this.tbSR.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BR"))
				{
					this.changeParam["IBS_BR"] = this.tbSR.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BR", this.tbSR.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BRI.
		/// </summary>
		private void tbSRI_Leave(object sender, EventArgs e)
		{
			if (this.tbSRI.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BRI"))
				{
					this.changeParam["IBS_BRI"] = this.tbSRI.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BRI", this.tbSRI.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BI.
		/// </summary>
		private void tbSI_Leave(object sender, EventArgs e)
		{
			if (this.tbSI.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BI"))
				{
					this.changeParam["IBS_BI"] = this.tbSI.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BI", this.tbSI.Text);
				}
			}
		}

		/// <summary>
		/// Same blank-only rule as tbS1_Leave, for key IBS_BK.
		/// </summary>
		private void tbSK_Leave(object sender, EventArgs e)
		{
			if (this.tbSK.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_BK"))
				{
					this.changeParam["IBS_BK"] = this.tbSK.Text;
				}
				else
				{
					this.changeParam.Add("IBS_BK", this.tbSK.Text);
				}
			}
		}

		/// <summary>
		/// Blank-only rule for the document path. Typed paths are not recorded here, only paths
		/// chosen through btSD_Click.
		/// </summary>
		private void tbSD_Leave(object sender, EventArgs e)
		{
			if (this.tbSD.Text.Trim() == "")
			{
				if (this.changeParam.ContainsKey("IBS_D"))
				{
					this.changeParam["IBS_D"] = this.tbSD.Text;
				}
				else
				{
					this.changeParam.Add("IBS_D", this.tbSD.Text);
				}
			}
		}

		private void tbD1_MouseMove(object sender, MouseEventArgs e)
		{
		}

		private void tbD5_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbD5.Text;
		}

		/// <summary>
		/// Plain text comparison against the value taken in tbD5_Enter. Unlike the template boxes,
		/// any edit, including clearing the field, is stored under IBS_NLIC.
		/// </summary>
		private void tbD5_Leave(object sender, EventArgs e)
		{
			if (this.sOld != this.tbD5.Text)
			{
				if (this.changeParam.ContainsKey("IBS_NLIC"))
				{
					this.changeParam["IBS_NLIC"] = this.tbD5.Text;
				}
				else
				{
					this.changeParam.Add("IBS_NLIC", this.tbD5.Text);
				}
			}
		}

		/// <summary>
		/// The fallback baseline is "-1" rather than "0" as in tbC432_Enter. The Leave handler
		/// still ignores a null Tag, so the fallback only matters when Tag later holds a value.
		/// </summary>
		private void tbC14_Enter(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbC14.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "-1";
			}
		}

		private void tbC19_Enter(object sender, EventArgs e)
		{
			try
			{
				this.sOld = this.tbC19.Tag.ToString();
			}
			catch (Exception)
			{
				this.sOld = "-1";
			}
		}

		/// <summary>
		/// Records the combo's value from Tag under IBS_AREA only when Tag is set and differs from
		/// the baseline.
		/// </summary>
		private void tbC14_Leave(object sender, EventArgs e)
		{
			if (this.tbC14.Tag != null && this.sOld != this.tbC14.Tag.ToString())
			{
				if (this.changeParam.ContainsKey("IBS_AREA"))
				{
					this.changeParam["IBS_AREA"] = this.tbC14.Tag.ToString();
				}
				else
				{
					this.changeParam.Add("IBS_AREA", this.tbC14.Tag.ToString());
				}
			}
		}

		/// <summary>
		/// Records under IBS_LIABILITY with the same rule as tbC14_Leave. Tag is only updated while
		/// isEdit is true, so outside edit mode nothing new is recorded here.
		/// </summary>
		private void tbC19_Leave(object sender, EventArgs e)
		{
			if (this.tbC19.Tag != null && this.sOld != this.tbC19.Tag.ToString())
			{
				if (this.changeParam.ContainsKey("IBS_LIABILITY"))
				{
					this.changeParam["IBS_LIABILITY"] = this.tbC19.Tag.ToString();
				}
				else
				{
					this.changeParam.Add("IBS_LIABILITY", this.tbC19.Tag.ToString());
				}
			}
		}

		private void tbC14_SelectedValueChanged(object sender, EventArgs e)
		{
			this.tbC14.Tag = this.tbC14.SelectedValue;
		}

		private void tbC19_SelectedValueChanged(object sender, EventArgs e)
		{
			// Only in edit mode does the selection reach Tag and toggle the dependent controls.
			// Outside edit mode, Tag and the enabled states keep their previous values.
			if (isEdit)
			{
				this.tbC19.Tag = this.tbC19.SelectedValue;
				// tbC20 is enabled only when the selected value's text is exactly "2". Any other
				// value, for example "1" or "3", disables it.
				this.tbC20.Enabled = (this.tbC19.Tag.ToString() == "2");
				// The button next to tbC20 always follows tbC20's enabled state.
				this.bt20.Enabled = this.tbC20.Enabled;
			}
		}

		private void tbC18_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbC18.Text;
		}

		/// <summary>
		/// Normalises the text before comparing, so the stored IBS_TOLER value is the normalised
		/// one.
		/// </summary>
		private void tbC18_Leave(object sender, EventArgs e)
		{
			try
			{
				// Values above 100 are capped. For example, "150" becomes "100", while "-5" and "
				// 42" parse and are left unchanged, since only the upper bound is checked.
				if (Convert.ToInt32(this.tbC18.Text) > 100)
				{
					this.tbC18.Text = "100";
				}
			}
			catch (Exception)
			{
				// Text that is empty, non-numeric such as "abc", or too large for Int32 such as
				// "99999999999" throws on conversion and is replaced with "0".
				this.tbC18.Text = "0";
			}
			// Compares after normalising. If sOld was "100" and the user typed "250", the text is
			// capped back to "100", it matches, and nothing is recorded.
			if (this.sOld != this.tbC18.Text)
			{
				if (this.changeParam.ContainsKey("IBS_TOLER"))
				{
					this.changeParam["IBS_TOLER"] = this.tbC18.Text;
				}
				else
				{
					this.changeParam.Add("IBS_TOLER", this.tbC18.Text);
				}
			}
		}

		private void tbC12_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbC12.Text;
		}

		private void tbC13_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbC13.Text;
		}

		private void tbC15_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbC15.Text;
		}

		private void tbC16_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbC16.Text;
		}

		private void tbC17_Enter(object sender, EventArgs e)
		{
			this.sOld = this.tbC17.Text;
		}

		/// <summary>
		/// Plain text change check against the tbC12_Enter baseline, stored under IBS_RASPRED1.
		/// </summary>
		private void tbC12_Leave(object sender, EventArgs e)
		{
			if (this.sOld != this.tbC12.Text)
			{
				if (this.changeParam.ContainsKey("IBS_RASPRED1"))
				{
					this.changeParam["IBS_RASPRED1"] = this.tbC12.Text;
				}
				else
				{
					this.changeParam.Add("IBS_RASPRED1", this.tbC12.Text);
				}
			}
		}

		/// <summary>
		/// Plain text change check against the tbC13_Enter baseline, stored under IBS_RASPRED2.
		/// </summary>
		private void tbC13_Leave(object sender, EventArgs e)
		{
			if (this.sOld != this.tbC13.Text)
			{
				if (this.changeParam.ContainsKey("IBS_RASPRED2"))
				{
					this.changeParam["IBS_RASPRED2"] = this.tbC13.Text;
				}
				else
				{
					this.changeParam.Add("IBS_RASPRED2", this.tbC13.Text);
				}
			}
		}
	}
}
