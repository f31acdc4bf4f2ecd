/*
 * Dialog for adding or editing a script error-code entry: the script, result code, description and
 * priority, plus optional email and SMS notices, each with a silence timeout and a repeat flag.
 * The constructor stores the caller's values as a baseline, binds the script, priority and SMS
 * port lists, and reads any existing SMS row for the script and result. Load copies the baseline
 * into the controls, and change handlers call CheckOk to enable OK. btOK_Click validates the
 * inputs and checks uniqueness before closing with OK, after which the caller reads the edited
 * values through GetData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;
using Npgsql;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using ARM.Common;

namespace ARM.Conf
{
	public partial class ScriptErrorF : KryptonForm
	{
		#region Private Variables
		/// <summary>
		/// Selects the edit or add rules in CheckOk and the window title in SetLang.
		/// </summary>
		private bool isEdit;
		private DM dm;
		/// <summary>
		/// Baseline values from the caller: CheckOk compares against them, and oldId/oldRes also
		/// key the SMS query and the uniqueness check.
		/// </summary>
		private int oldId = -1, oldRes = -1;
		private string oldErr = string.Empty;
		private int oldPriority = -1;
		private sEMail oldMail;
		private sSMS oldSms;
		private DataTable smsTable;
		/// <summary>
		/// Stays false while the constructor binds data sources, so control events raised during
		/// binding skip CheckOk on a half-filled form.
		/// </summary>
		private bool inited = false;
		#endregion

		#region Constructors
		public ScriptErrorF()
		{
			InitializeComponent();
		}

		public ScriptErrorF(DM dm, bool edit,
							int scriptId, int res,
							string err,
							int priority,
							sEMail   sMail,
							sSMS sms)
		{
			InitializeComponent();
			// The repeat checkboxes get inline handlers here so that toggling them also
			// re-evaluates the OK button.
			cbRepeatMail.CheckedChanged += (s, e) => CheckOk();
			cbRepeatSms.CheckedChanged += (s, e) => CheckOk();

			this.dm = dm;
			isEdit = edit;
			oldRes = res;
			oldErr = err;
			oldId = scriptId;
			oldPriority = priority;
			//mail
			oldMail.email = sMail.email;
			oldMail.emails = sMail.emails;
			oldMail.subject = sMail.subject;
			oldMail.body = sMail.body;
			oldMail.silentTm = sMail.silentTm;
			oldMail.repeatCnt = sMail.repeatCnt;
			//sms
			oldSms.sms = sms.sms;
			oldSms.portId = sms.portId;
			oldSms.message = sms.message;
			oldSms.silentTm = sms.silentTm;
			oldSms.repeatCnt = sms.repeatCnt;

			// Any exception while loading the lists is swallowed, so lists not yet bound stay
			// empty and the form still opens.
			try
			{
				DataSet ds = new DataSet();
				// The same DataSet later receives "smspoints", so Tables[0] is the script table.
				if (dm.ExecQry(ds, "script", "select s_id, s_name from t_script order by s_id", ""))
				{
					edName.ValueMember = "s_id";
					edName.DisplayMember = "s_name";
					edName.DataSource = ds.Tables[0];
					// Only a positive id is preselected; in add mode, where the id is -1, the
					// default selection stays.
					if (oldId > 0)
						edName.SelectedValue = oldId;
				}

				var dt = new DataTable();
				dt.Columns.Add("id");
				dt.Columns.Add("name");
				// Each enum member becomes a row whose id is its integer value, matching the int
				// priority used by GetData and CheckOk.
				foreach (ScriptResultPriority priorityResult in Enum.GetValues(typeof(ScriptResultPriority)))
					dt.Rows.Add((int)priorityResult, PriorityName.Get(priorityResult));
				cbbPriority.ValueMember = "id";
				cbbPriority.DisplayMember = "name";
				cbbPriority.DataSource = dt;

				if (dm.ExecQry(ds, "smspoints", "select idports, nameports from t_ports where portmode = 7 order by idports"))
				{
					cbSmsPoint.ValueMember = "idports";
					cbSmsPoint.DisplayMember = "nameports";
					cbSmsPoint.DataSource = ds.Tables["smspoints"];
				}
			}
			catch { }

			// In add mode this queries with -1 and -1.
			smsTable = dm.ExecQryNE("select * from t_script_sms where s_ref = {0} and res = {1}", oldId, oldRes);

			if ((smsTable != null) && (smsTable.Rows.Count > 0))
			{
				// Each Tag keeps the value loaded from the first row so CheckOk can detect SMS
				// edits against the stored row.
				chbSMS.Tag = chbSMS.Checked = (Convert.ToInt16(smsTable.Rows[0]["state"]) == 1);
				cbSmsPoint.Tag = cbSmsPoint.SelectedValue = (Convert.ToInt32(smsTable.Rows[0]["portref"]));
				tbSmsMessage.Tag = tbSmsMessage.Text = smsTable.Rows[0]["message"].ToString();
			}
			else
			{
				// Without a row the Tags get defaults, so CheckOk's casts and ToString calls on
				// them have values to work with.
				chbSMS.Tag = chbSMS.Checked = false;
				cbSmsPoint.Tag = cbSmsPoint.SelectedValue = 0;
				tbSmsMessage.Tag = tbSmsMessage.Text = string.Empty;
			}

			// Set before the call so that this CheckOk and later ones run.
			inited = true;
			CheckOk();

		}
		#endregion

		#region SetLang
		private void SetLang()
		{
			Text = isEdit ? CommonResource.cScriptErrorEdit : CommonResource.cScriptErrorAdd;

			btOK.Text = CommonResource.btApply;
			btCancel.Text = CommonResource.btCancel;

			tabMain.Text = CommonResource.tabScriptErrorMain;
			tabEmail.Text = CommonResource.tabScriptErrorEmail;
			tabSMS.Text = CommonResource.tabScriptErrorSMS;

			lblScriptName.Text = CommonResource.lblScriptName + ":";
			lblErrorCode.Text = CommonResource.lblScriptErrorCode + ":";
			lblDescr.Text = CommonResource.lblScriptErrorDescr + ":";
			lblPriority.Text = CommonResource.lblScriptErrorPriority + ":";

			//mail
			chbMail.Text = CommonResource.cScriptErrorMailChb;
			grbMail.Text = CommonResource.cScriptErrorMailSettings;
			lblSubject.Text = CommonResource.cSubject;
			lblBody.Text = CommonResource.cMessage;
			btnAddEmail.Text = CommonResource.lblAdd;
			btnDelEmail.Text = CommonResource.btDelete;

			//sms
			chbSMS.Text = CommonResource.cScriptErrorSMSChb;
			grbSMS.Text = CommonResource.cScriptErrorSMSSettings;
			labelSmsRs.Text = CommonResource.cUsePoint;
			lblSmsMessage.Text = CommonResource.cMessage;

			//timeout
			lTmMail.Text = CommonResource.cSilentTimeout;
			lTmSms.Text = CommonResource.cSilentTimeout;
			cbRepeatMail.Text = CommonResource.cSendWhenSilent;
			cbRepeatSms.Text = CommonResource.cSendWhenSilent;
		}
		#endregion

		#region Form's methods
		/// <summary>
		/// Load overwrites the SMS controls with the oldSms values, while their Tags still hold the
		/// values read from the table.
		/// </summary>
		private void ScriptErrorF_Load(object sender, EventArgs e)
		{
			SetLang();
			edRes.Value = oldRes;
			edError.Text = oldErr;
			if (isEdit)
			{
				edName.SelectedValue = oldId;
				cbbPriority.SelectedValue = oldPriority;
			}

			//mail
			chbMail.Checked = oldMail.email;
			txtSubject.Text = oldMail.subject;
			txtBody.Text = oldMail.body;
			lstEmails.Items.AddRange(SetEmails());
			//timeout
			edTmMail.Value = oldMail.silentTm;
			// A repeat count above zero shows as checked; GetData returns 1 or 0, so a count of 3
			// comes back as 1.
			cbRepeatMail.Checked = (oldMail.repeatCnt > 0);

			//sms
			chbSMS.Checked = oldSms.sms;
			tbSmsMessage.Text = oldSms.message;
			cbSmsPoint.SelectedValue = oldSms.portId;
			//timeout
			edTmSms.Value = oldSms.silentTm;
			cbRepeatSms.Checked = (oldSms.repeatCnt > 0);

			CheckOk();
			// The group boxes follow the baseline flags here; later toggles update them in the
			// checkbox handlers.
			grbMail.Enabled = oldMail.email;
			grbSMS.Enabled = oldSms.sms;
		}

		/// <summary>
		/// Reads the current controls; meant to be called after the dialog closes with OK.
		/// </summary>
		public void GetData(out int scriptId, out int res, out string err, out int priority, out sEMail email, out sSMS sms)
		{
			scriptId = Convert.ToInt32(edName.SelectedValue);
			res = Convert.ToInt32(edRes.Value);
			err = edError.Text;
			priority = Convert.ToInt32(cbbPriority.SelectedValue);
			//email
			email.email = chbMail.Checked;
			email.emails = GetEmails();
			email.subject = txtSubject.Text;
			email.body = txtBody.Text;
			//timeout
			email.silentTm = (int)edTmMail.Value;
			email.repeatCnt = (cbRepeatMail.Checked ? 1 : 0);

			//sms
			sms.sms = chbSMS.Checked;
			// Returns -1 when no port is selected.
			sms.portId = cbSmsPoint.SelectedIndex < 0 ? -1 : Convert.ToInt32(cbSmsPoint.SelectedValue);
			sms.message = tbSmsMessage.Text;
			//timeout
			sms.silentTm = (int)edTmSms.Value;
			sms.repeatCnt = (cbRepeatSms.Checked ? 1 : 0);
		}

		/// <summary>
		/// Validates by constructing MailAddress, which throws on malformed text; a failure shows
		/// an error and returns false.
		/// </summary>
		private bool CheckMailAddresses(string value)
		{
			try
			{
				var tempEmail = new MailAddress(value);
			}
			catch
			{
				Err.ShowError(CommonResource.cError, CommonResource.errEmail + ".");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Joins the list with ';' and strips the trailing one: "a@x" and "b@y" give "a@x;b@y", and
		/// an empty list gives "".
		/// </summary>
		private string GetEmails()
		{
			StringBuilder builder = new StringBuilder();

			foreach (var oItem in lstEmails.Items)
			{
				builder.AppendFormat("{0};", oItem);
			}

			return builder.ToString().TrimEnd(';');
		}

		private string[] SetEmails()
		{
			// Empty segments are dropped, so "a;;b;" yields two addresses.
			string[] array = oldMail.emails.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			return array;
		}

		private void CheckOk()
		{
			if (!inited)
				return;

			try
			{
				// Edit mode enables OK on any difference from the baseline. Subject, body and SMS
				// message are trimmed before the comparison, so trailing spaces alone do not
				// count. SMS fields are compared both to oldSms and to the Tags loaded from the
				// table.
				if (isEdit)
					btOK.Enabled = ((Convert.ToInt32(edName.SelectedValue) != oldId) ||
									(Convert.ToInt32(edRes.Value) != oldRes) ||
									(oldErr != edError.Text) ||
									(oldPriority != Convert.ToInt32(cbbPriority.SelectedValue)) ||
									//email
									(oldMail.email != chbMail.Checked) ||
									(oldMail.emails != GetEmails()) ||
									(oldMail.subject != txtSubject.Text.Trim()) ||
									(oldMail.body != txtBody.Text.Trim()) ||
									(oldMail.silentTm != (int)edTmMail.Value) ||
									((oldMail.repeatCnt > 0) != cbRepeatMail.Checked) ||
									//sms
									(oldSms.sms != chbSMS.Checked) ||
									(oldSms.message != tbSmsMessage.Text.Trim()) ||
									(oldSms.portId != (cbSmsPoint.SelectedValue == null ? -1 : Convert.ToInt32(cbSmsPoint.SelectedValue))) ||
									((bool)chbSMS.Tag != chbSMS.Checked) ||
									(!Equals(cbSmsPoint.Tag, cbSmsPoint.SelectedValue)) ||
									(tbSmsMessage.Tag.ToString() != tbSmsMessage.Text) ||
									(oldSms.silentTm != (int)edTmSms.Value) ||
									((oldSms.repeatCnt > 0) != cbRepeatSms.Checked));
				else
					btOK.Enabled = ((Convert.ToInt32(edName.SelectedValue) > 0) && (Convert.ToInt32(edRes.Value) > 0) && (edError.Text.Trim().Length > 0));
			}
			catch { btOK.Enabled = false; }
		}

		private void edRes_ValueChanged(object sender, EventArgs e)
		{
			CheckOk();
		}

		private void edError_TextChanged(object sender, EventArgs e)
		{
			CheckOk();
		}

		private void edName_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckOk();
		}

		private void cbbPriority_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckOk();
		}

		private void btnAddEmail_Click(object sender, EventArgs e)
		{
			// Empty text is ignored; an invalid address shows an error and stays in the box.
			if (!string.IsNullOrEmpty(txtEmail.Text))
				if (CheckMailAddresses(txtEmail.Text))
				{
					lstEmails.Items.Add(txtEmail.Text);
					txtEmail.Clear();
				}
			CheckOk();
		}

		private void btnDelEmail_Click(object sender, EventArgs e)
		{
			// Does nothing when no address is selected.
			if (lstEmails.SelectedIndex >= 0)
				lstEmails.Items.RemoveAt(lstEmails.SelectedIndex);
			CheckOk();
		}

		/// <summary>
		/// The checks run in order and the first failure returns without setting DialogResult, so
		/// the dialog stays open.
		/// </summary>
		private void btOK_Click(object sender, EventArgs e)
		{
			if (chbMail.Checked)
			{
				var strMsg = string.Empty;
				if (lstEmails.Items.Count == 0)
					strMsg = CommonResource.errEmail1;
				else if (string.IsNullOrEmpty(txtSubject.Text))
					strMsg = CommonResource.errEmailTema;
				else if (string.IsNullOrEmpty(txtBody.Text))
					strMsg = CommonResource.errEmailText;

				if (!string.IsNullOrEmpty(strMsg))
				{
					Err.ShowError(CommonResource.cError, strMsg);
					return;
				}
			}

			if (chbSMS.Checked)
			{
				if (string.IsNullOrEmpty(tbSmsMessage.Text))
				{
					Err.ShowError(CommonResource.cError, CommonResource.txtSMS);
					return;
				}
				if (cbSmsPoint.SelectedValue == null)
				{
					Err.ShowError(CommonResource.cError, CommonResource.txtGetPointSMS, CommonResource.txtCreateSMS);
					return;
				}
			}

			//Проверка на уникальность события
			string cmdStr = "SELECT count(*) FROM t_script_errdescr WHERE s_ref = {0} AND res = {1} AND ({0} <> {2} OR {1} <> {3})";
			// The SQL compares the new pair with the old one, so an unchanged pair in edit mode
			// counts zero. With old 5/2 and new 5/3, an existing 5/3 row gives 1 and an error.
			if (dm.GetNumber(cmdStr, edName.SelectedValue, edRes.Value, oldId, oldRes) > 0)
			{
				Err.ShowError(CommonResource.cError, CommonResource.txtErrDiscript);
				return;
			}

			// Setting the form's DialogResult closes the dialog with OK.
			btOK.DialogResult = DialogResult = DialogResult.OK;
		}

		private void chbMail_CheckedChanged(object sender, EventArgs e)
		{
			grbMail.Enabled = chbMail.Checked;
			CheckOk();
		}

		private void txtSubject_TextChanged(object sender, EventArgs e)
		{
			CheckOk();
		}

		private void txtBody_TextChanged(object sender, EventArgs e)
		{
			CheckOk();
		}

		private void txtEmail_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter in the address box acts as the Add button.
			if (e.KeyChar == '\r')
				btnAddEmail.PerformClick();
		}

		private void lstEmails_KeyPress(object sender, KeyPressEventArgs e)
		{
			// A '.' key press in the list deletes the selected address.
			if (e.KeyChar == '.')
				btnDelEmail.PerformClick();
		}

		private void chbSMS_CheckedChanged(object sender, EventArgs e)
		{
			grbSMS.Enabled = chbSMS.Checked;
			CheckOk();
		}

		private void edTmMail_ValueChanged(object sender, EventArgs e)
		{
			// Repeating is only offered when the silence timeout is above zero.
			cbRepeatMail.Enabled = edTmMail.Value > 0;
			CheckOk();
		}

		private void edTmSms_ValueChanged(object sender, EventArgs e)
		{
			cbRepeatSms.Enabled = edTmSms.Value > 0;
			CheckOk();
		}
		#endregion

		/// <summary>
		/// emails holds a ';'-separated address list, and repeatCnt is used as an on/off flag.
		/// </summary>
		public struct sEMail
		{
			public bool email;
			public string emails, subject, body;
			public int silentTm;
			public int repeatCnt;
		}

		/// <summary>
		/// portId is -1 when GetData finds no port selected.
		/// </summary>
		public struct sSMS
		{
			public bool sms;
			public int portId;
			public string message;
			public int silentTm;
			public int repeatCnt;
		}

	}
}
