/*
 * Runs the edit-and-save cycle for the card of the node selected in viewF's tree. Entering edit
 * mode locks the tree. Each field's Enter handler saves the field's current value in the shared
 * sOld field, and its Leave handler compares the new value with sOld and, if they differ, stores
 * it in the changeParam dictionary under that field's parameter name. A confirmed save first adds
 * defaults for combo boxes, check boxes and some other parameters that the node does not yet have
 * in t_nodeparam. It then writes every collected parameter as a dated row, effective from the date
 * in tbD3d, and runs any text gathered in changePlatform as one block. Because sOld is a single
 * field shared by all controls, a control's Enter must run before its Leave. Cancel and a
 * confirmed save clear changeParam; a declined save only calls RefreshTextData, and changeParam is
 * emptied when editing next starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Web;
using System.Text.RegularExpressions;

namespace ARM
{
    public partial class fViewVocFirm : ARM.fBaseViewForm
    {
        /// <summary>Метод не выполняет какие-либо действия</summary> 
        public override void GetDataToExcel(out DataGridView dataView, out string reportName, out bool useFixedColumn)
        {
            reportName = "";
            dataView = null;
            // если заполнять для словаря, то первые два столбца будут фиксированными 
            useFixedColumn = false;
        }

        /// <summary>Пустая строка</summary> 
        protected override string GetPrintTitle()
        {
            return "";
        }
        //.........................Методы для  запуска редакиирования записи
        private void CheckAndAddChangeParam(string newVal, string denom)
        {
            // Compares newVal with the value saved by the last Enter handler and records it only
            // if they differ; a repeat for the same denom overwrites the earlier entry, so the
            // last edit wins.
            if (sOld != newVal)
            {
                if (changeParam.ContainsKey(denom))
                {
                    changeParam[denom] = newVal;
                }
                else
                {
                    changeParam.Add(denom, newVal);
                }
            }
        }

        private void btEdit_Click(object sender, EventArgs e)
        {
            // nodeId is used in every SQL statement of the save, and sn is the caption shown in
            // the save confirmation prompt.
            nodeId = viewF.selNode.Name;
            sn = viewF.selNode.Text;
            isEdit = true;
            // viewF.isEdit is set together with the local flag, so the parent view's flag matches
            // this form's edit state.
            viewF.isEdit = true;
            // The tree stays disabled while editing, so no other node can be selected while
            // changes for nodeId are pending.
            viewF.TreeFider.Enabled = false;
            RefreshButtonEn();
            RefreshControlEn(!isEdit);
            // Each edit session starts with no pending parameters, which also drops anything left
            // over from a declined save.
            changeParam.Clear();
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            string strDate = MainVar.SqlNow();
            // Edit mode ends and the buttons and controls are refreshed before the prompt, so
            // answering No still leaves editing.
            isEdit = false;
            viewF.isEdit = false;
            viewF.TreeFider.Enabled = true;
            RefreshButtonEn();
            RefreshControlEn(!isEdit);
            String sql1 = "";
            // If the user declines, the method calls RefreshTextData and returns without writing
            // anything; changeParam is not cleared on this path.
            if (MessageBox.Show(this, String.Format(ARM.Properties.CommonResource.txtSaveCard, sn), ARM.Properties.CommonResource.mAttention, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                RefreshTextData();
                return;
            }
            DateTime myDate;
            // The effective date of every written row comes from the tbD3d picker; if reading it
            // throws, the current time is used instead.
            try
            {
                myDate = tbD3d.Value;
            }
            catch (Exception)
            {
                myDate = DateTime.Now;
            }
            // A future date is capped at now, so rows are never dated ahead of the save.
            if (myDate > DateTime.Now)
            {
                myDate = DateTime.Now;
            }
            // Only the date part is kept, so all rows of one save share the same midnight
            // timestamp, formatted by MainVar.DateToDateTimeFormat for the SQL text.
            strDate = MainVar.DateToDateTimeFormat(myDate.Date);
            //+++++++++++++++++++++++Прежде всего обработка комбобоксов
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_PAY'", nodeId);
            // An empty result means the node has no IBS_PAY row yet. In that case the current
            // selection is forced into changeParam, so a new card gets a row even if the user
            // never touched the box, and a null Tag falls back to "1". If a row already exists,
            // the Leave handler decides whether anything is written.
            if (km.GetStringNE(sql1) == "")
            {
                // If a Leave handler already queued this parameter, the entry is refreshed from
                // the current Tag.
                if (changeParam.ContainsKey("IBS_PAY"))
                {
                    changeParam["IBS_PAY"] = tbC2.Tag.ToString();
                }
                else
                {
                    string payf = tbC2.Tag == null ? "1" : tbC2.Tag.ToString();
                    changeParam.Add("IBS_PAY", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_SIGNER'", nodeId);
            // The same absence check and "1" default apply to the signer, second signer, base,
            // consumer category and object combo boxes below.
            if (km.GetStringNE(sql1) == "")
            {
                if (changeParam.ContainsKey("IBS_SIGNER"))
                {
                    changeParam["IBS_SIGNER"] = tbC43.Tag.ToString();
                }
                else
                {
                    string payf = tbC43.Tag == null ? "1" : tbC43.Tag.ToString();
                    changeParam.Add("IBS_SIGNER", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_SIGNER2'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                if (changeParam.ContainsKey("IBS_SIGNER2"))
                {
                    changeParam["IBS_SIGNER2"] = tbC432.Tag.ToString();
                }
                else
                {
                    string payf = tbC432.Tag == null ? "1" : tbC432.Tag.ToString();
                    changeParam.Add("IBS_SIGNER2", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_BASE'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                if (changeParam.ContainsKey("IBS_BASE"))
                {
                    changeParam["IBS_BASE"] = tbC44.Tag.ToString();
                }
                else
                {
                    string payf = tbC44.Tag == null ? "1" : tbC44.Tag.ToString();
                    changeParam.Add("IBS_BASE", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_CONS_CAT'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                if (changeParam.ContainsKey("IBS_CONS_CAT"))
                {
                    changeParam["IBS_CONS_CAT"] = tbC1.Tag.ToString();
                }
                else
                {
                    string payf = tbC1.Tag == null ? "1" : tbC1.Tag.ToString();
                    changeParam.Add("IBS_CONS_CAT", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_OBJ'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                if (changeParam.ContainsKey("IBS_OBJ"))
                {
                    changeParam["IBS_OBJ"] = tbC46.Tag.ToString();
                }
                else
                {
                    string payf = tbC46.Tag == null ? "1" : tbC46.Tag.ToString();
                    changeParam.Add("IBS_OBJ", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_SENDMES'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                // Check boxes are stored as flags. sOld is reused here as a scratch variable, so
                // it no longer holds the value captured by an Enter handler.
                sOld = cbSend.Checked ? "1" : "0";
                if (changeParam.ContainsKey("IBS_SENDMES"))
                {
                    changeParam["IBS_SENDMES"] = sOld;
                }
                else
                {
                    changeParam.Add("IBS_SENDMES", sOld);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_ONPOST'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                // IBS_ONPOST stores 2 for unchecked, while IBS_SENDMES and IBS_AUTOMAIL store 0.
                sOld = cbPost.Checked ? "1" : "2";
                if (changeParam.ContainsKey("IBS_ONPOST"))
                {
                    changeParam["IBS_ONPOST"] = sOld;
                }
                else
                {
                    changeParam.Add("IBS_ONPOST", sOld);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_AUTOMAIL'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                sOld = cbAutoMail.Checked ? "1" : "0";
                if (changeParam.ContainsKey("IBS_AUTOMAIL"))
                {
                    changeParam["IBS_AUTOMAIL"] = sOld;
                }
                else
                {
                    changeParam.Add("IBS_AUTOMAIL", sOld);
                }
            }
            // On save, the contract number is copied into an empty licence field without the
            // pattern check that tbD1_Leave applies, so "123/A" is copied here but not when
            // leaving tbD1.
            if ((tbD5.Text == "") && (tbD1.Text != ""))
            {
                tbD5.Text = tbD1.Text;
                if (changeParam.ContainsKey("IBS_NLIC"))
                {
                    changeParam["IBS_NLIC"] = tbD5.Text;
                }
                else
                {
                    changeParam.Add("IBS_NLIC", tbD5.Text);
                }
            }
            // The four GZ parameters are queued on every save, whether or not they changed or
            // already exist; a null Tag is stored as "-1".
            if (changeParam.ContainsKey("IBS_GZA1"))
            {
                changeParam["IBS_GZA1"] = tbC3_2.Tag.ToString();
            }
            else
            {
                if (tbC3_2.Tag != null)
                    changeParam.Add("IBS_GZA1", tbC3_2.Tag.ToString());
                else
                    changeParam.Add("IBS_GZA1", "-1");
            }
            if (changeParam.ContainsKey("IBS_GZA2"))
            {
                changeParam["IBS_GZA2"] = tbC3_3.Tag.ToString();
            }
            else
            {
                if (tbC3_3.Tag != null)
                    changeParam.Add("IBS_GZA2", tbC3_3.Tag.ToString());
                else
                    changeParam.Add("IBS_GZA2", "-1");
            }
            if (changeParam.ContainsKey("IBS_GZB1"))
            {
                changeParam["IBS_GZB1"] = tbC3_4.Tag.ToString();
            }
            else
            {
                if (tbC3_4.Tag != null)
                    changeParam.Add("IBS_GZB1", tbC3_4.Tag.ToString());
                else
                    changeParam.Add("IBS_GZB1", "-1");
            }
            if (changeParam.ContainsKey("IBS_GZB2"))
            {
                changeParam["IBS_GZB2"] = tbC3_5.Tag.ToString();
            }
            else
            {
                if (tbC3_5.Tag != null)
                    changeParam.Add("IBS_GZB2", tbC3_5.Tag.ToString());
                else
                    changeParam.Add("IBS_GZB2", "-1");
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_LIABILITY'", nodeId);
            // Liability and area follow the same rule as the combo boxes above: they are written
            // only when the node has no row yet, with "1" for a null Tag.
            if (km.GetStringNE(sql1) == "")
            {
                if (changeParam.ContainsKey("IBS_LIABILITY"))
                {
                    changeParam["IBS_LIABILITY"] = tbC19.Tag.ToString();
                }
                else
                {
                    string payf = tbC19.Tag == null ? "1" : tbC19.Tag.ToString();
                    changeParam.Add("IBS_LIABILITY", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_AREA'", nodeId);
            if (km.GetStringNE(sql1) == "")
            {
                if (changeParam.ContainsKey("IBS_AREA"))
                {
                    changeParam["IBS_AREA"] = tbC14.Tag.ToString();
                }
                else
                {
                    string payf = tbC14.Tag == null ? "1" : tbC14.Tag.ToString();
                    changeParam.Add("IBS_AREA", payf);
                }
            }
            sql1 = String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_MANAGER'", nodeId);
            // The manager is compared with the stored value instead of being checked for absence.
            // IBS_MANAGER is therefore written whenever strManag differs from what GetStringNE
            // returns, including when no row exists and strManag is not empty.
            if (km.GetStringNE(sql1) != strManag)
            {
                if (changeParam.ContainsKey("IBS_MANAGER"))
                {
                    changeParam["IBS_MANAGER"] = strManag;
                }
                else
                {
                    changeParam.Add("IBS_MANAGER", strManag);
                }
            }
            //Далее в цикле обработка тестбоксов и дейтпикеров
            foreach (KeyValuePair<string, string> byt in changeParam)
            {
                // Single quotes are doubled so the value stays inside the SQL string literal (ab'c
                // becomes ab''c); a null value is written as an empty string.
                string safeVal = (byt.Value ?? "").Replace("'", "''");
                // Rows for this parameter dated on or after the effective date are deleted first,
                // so the new value replaces them from that date on; rows dated earlier are kept as
                // history.
                sql1 = String.Format("delete from  t_nodeparam where idnode = {0} and paramdenom = '{1}' and dateval >=  {3}", nodeId, byt.Key, safeVal, strDate);
                km.ExecCommandNE(sql1);
                // One row per parameter is then inserted for the effective date. For example, with
                // rows dated D-10 and D+5 and effective date D, the D+5 row is deleted and the
                // table ends with the D-10 row and a new D row.
                sql1 = String.Format("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES ({0}, '{1}', '{2}', {3})", nodeId, byt.Key, safeVal, strDate);
                km.ExecCommandNE(sql1);
            }
            // The collected changePlatform text is sent in one call wrapped in MainVar.OraBegin
            // and MainVar.OraEnd, and only if anything was appended.
            if (changePlatform.Length > 0)
            {
                km.ExecCommand("{0}{1}{2}", MainVar.OraBegin, changePlatform.ToString(), MainVar.OraEnd);
            }
            // Both buffers are emptied after writing so the next session starts with nothing
            // pending; then RefreshTextData redraws the card.
            changeParam.Clear();
            changePlatform.Clear();
            RefreshTextData();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // Cancel ends editing and discards the queued parameters without touching the
            // database, then calls RefreshTextData to redraw the card.
            isEdit = false;
            viewF.isEdit = false;
            viewF.TreeFider.Enabled = true;
            RefreshButtonEn();
            RefreshControlEn(!isEdit);
            changeParam.Clear();
            RefreshTextData();
        }

        private void tbF1_Enter(object sender, EventArgs e)
        {
            // Each Enter handler saves the control's current value in sOld, and the matching Leave
            // handler compares against it; a Leave without its own Enter would compare against
            // another control's value.
            sOld = tbF1.Text;
        }

        private void tbF2_Enter(object sender, EventArgs e)
        {
            sOld = tbF2.Text;
        }

        private void tbF3_Enter(object sender, EventArgs e)
        {
            sOld = tbF3.Text;
        }

        private void tbF4_Enter(object sender, EventArgs e)
        {
            sOld = tbF4.Text;
        }

        private void tbF5_Enter(object sender, EventArgs e)
        {
            sOld = tbF5.Text;
        }

        private void tbF6_Enter(object sender, EventArgs e)
        {
            sOld = tbF6.Text;
        }

        private void tbF7_Enter(object sender, EventArgs e)
        {
            sOld = tbF7.Text;
        }

        private void tbF8_Enter(object sender, EventArgs e)
        {
            sOld = tbF8.Text;
        }

        private void tbF9_Enter(object sender, EventArgs e)
        {
            sOld = tbF9.Text;
        }

        private void tbF10_Enter(object sender, EventArgs e)
        {
            sOld = tbF10.Text;
        }

        private void tbF11_Enter(object sender, EventArgs e)
        {
            sOld = tbF11.Text;
        }

        private void tbF12_Enter(object sender, EventArgs e)
        {
            sOld = tbF12.Text;
        }

        private void tbF13_Enter(object sender, EventArgs e)
        {
            sOld = tbF13.Text;
        }

        private void tbF14_Enter(object sender, EventArgs e)
        {
            sOld = tbF14.Text;
        }

        private void tbF15_Enter(object sender, EventArgs e)
        {
        }

        private void tbD1_Enter(object sender, EventArgs e)
        {
            sOld = tbD1.Text;
        }

        private void tbD2d_Enter(object sender, EventArgs e)
        {
            // The date pickers capture the text of their companion text boxes (tbD2 for tbD2d),
            // because the Leave handler compares and stores that text rather than the picker
            // value.
            sOld = tbD2.Text;
        }

        private void tbD3d_Enter(object sender, EventArgs e)
        {
            sOld = tbD3.Text;
        }

        private void tbD4d_Enter(object sender, EventArgs e)
        {
            sOld = tbD4.Text;
        }

        private void tbC1_Enter(object sender, EventArgs e)
        {
            // Combo boxes are tracked by Tag, which holds the selected value; a null Tag counts as
            // "1", the same default btSave_Click uses for missing rows.
            sOld = tbC1.Tag == null ? "1" : tbC1.Tag.ToString();
        }

        private void tbC2_Enter(object sender, EventArgs e)
        {
            try
            {
                // A null Tag makes ToString throw, and the catch turns that into the default "1",
                // matching tbC1_Enter.
                sOld = tbC2.Tag.ToString();
            }
            catch (Exception)
            {
                sOld = "1";
            }
        }

        private void tbC3_Enter(object sender, EventArgs e)
        {
        }

        private void tbC4_Enter(object sender, EventArgs e)
        {
        }

        private void tbC5_Enter(object sender, EventArgs e)
        {
            sOld = tbC5.Text;
        }

        private void tbC6_Enter(object sender, EventArgs e)
        {
            sOld = tbC6.Text;
        }

        private void tbC7_Enter(object sender, EventArgs e)
        {
            sOld = tbC7.Text;
        }

        private void tbC8_Enter(object sender, EventArgs e)
        {
            sOld = tbC8.Text;
        }

        private void tbC9_Enter(object sender, EventArgs e)
        {
            sOld = tbC9.Text;
        }

        private void tbC10_Enter(object sender, EventArgs e)
        {
            sOld = tbC10.Text;
        }

        private void tbC11_Enter(object sender, EventArgs e)
        {
            sOld = tbC11.Text;
        }

        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF1_Leave(object sender, EventArgs e)
        {
            // The result of Cut100 is written back to the box before the comparison, so both the
            // display and the queued IBS_FULL_NAME value are the processed text.
            tbF1.Text = Cut100(tbF1.Text);
            if (sOld != tbF1.Text)
            {
                // Repeated edits of the same field overwrite the pending entry, so only the last
                // value per parameter is saved.
                if (changeParam.ContainsKey("IBS_FULL_NAME"))
                {
                    changeParam["IBS_FULL_NAME"] = tbF1.Text;
                }
                else
                {
                    changeParam.Add("IBS_FULL_NAME", tbF1.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF2_Leave(object sender, EventArgs e)
        {
            tbF2.Text = Cut100(tbF2.Text);
            if (sOld != tbF2.Text)
            {
                if (changeParam.ContainsKey("IBS_POST_ADR"))
                {
                    changeParam["IBS_POST_ADR"] = tbF2.Text;
                }
                else
                {
                    changeParam.Add("IBS_POST_ADR", tbF2.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF3_Leave(object sender, EventArgs e)
        {
            tbF3.Text = Cut100(tbF3.Text);
            if (sOld != tbF3.Text)
            {
                if (changeParam.ContainsKey("IBS_UR_ADR"))
                {
                    changeParam["IBS_UR_ADR"] = tbF3.Text;
                }
                else
                {
                    changeParam.Add("IBS_UR_ADR", tbF3.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF4_Leave(object sender, EventArgs e)
        {
            tbF4.Text = Cut100(tbF4.Text);
            if (sOld != tbF4.Text)
            {
                if (changeParam.ContainsKey("IBS_EMAIL"))
                {
                    changeParam["IBS_EMAIL"] = tbF4.Text;
                }
                else
                {
                    changeParam.Add("IBS_EMAIL", tbF4.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF5_Leave(object sender, EventArgs e)
        {
            tbF5.Text = Cut100(tbF5.Text);
            if (sOld != tbF5.Text)
            {
                if (changeParam.ContainsKey("IBS_FIO1"))
                {
                    changeParam["IBS_FIO1"] = tbF5.Text;
                }
                else
                {
                    changeParam.Add("IBS_FIO1", tbF5.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 

        private void tbF6_Leave(object sender, EventArgs e)
        {
            tbF6.Text = Cut100(tbF6.Text);
            if (sOld != tbF6.Text)
            {
                if (changeParam.ContainsKey("IBS_FIO2"))
                {
                    changeParam["IBS_FIO2"] = tbF6.Text;
                }
                else
                {
                    changeParam.Add("IBS_FIO2", tbF6.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF7_Leave(object sender, EventArgs e)
        {
            tbF7.Text = Cut100(tbF7.Text);
            if (sOld != tbF7.Text)
            {
                if (changeParam.ContainsKey("IBS_ENERGO_FIO"))
                {
                    changeParam["IBS_ENERGO_FIO"] = tbF7.Text;
                }
                else
                {
                    changeParam.Add("IBS_ENERGO_FIO", tbF7.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF8_Leave(object sender, EventArgs e)
        {
            // The phone, EDRPOU, INN, account and MFO fields are queued exactly as typed, without
            // Cut100.
            if (sOld != tbF8.Text)
            {
                if (changeParam.ContainsKey("IBS_ENERGO_PHONE"))
                {
                    changeParam["IBS_ENERGO_PHONE"] = tbF8.Text;
                }
                else
                {
                    changeParam.Add("IBS_ENERGO_PHONE", tbF8.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF9_Leave(object sender, EventArgs e)
        {
            if (sOld != tbF9.Text)
            {
                if (changeParam.ContainsKey("IBS_EDRPOU"))
                {
                    changeParam["IBS_EDRPOU"] = tbF9.Text;
                }
                else
                {
                    changeParam.Add("IBS_EDRPOU", tbF9.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF10_Leave(object sender, EventArgs e)
        {
            if (sOld != tbF10.Text)
            {
                if (changeParam.ContainsKey("IBS_INN"))
                {
                    changeParam["IBS_INN"] = tbF10.Text;
                }
                else
                {
                    changeParam.Add("IBS_INN", tbF10.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF11_Leave(object sender, EventArgs e)
        {
            tbF11.Text = Cut100(tbF11.Text);
            if (sOld != tbF11.Text)
            {
                if (changeParam.ContainsKey("IBS_BANK"))
                {
                    changeParam["IBS_BANK"] = tbF11.Text;
                }
                else
                {
                    changeParam.Add("IBS_BANK", tbF11.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF12_Leave(object sender, EventArgs e)
        {
            if (sOld != tbF12.Text)
            {
                if (changeParam.ContainsKey("IBS_BILL"))
                {
                    changeParam["IBS_BILL"] = tbF12.Text;
                }
                else
                {
                    changeParam.Add("IBS_BILL", tbF12.Text);
                }
            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF13_Leave(object sender, EventArgs e)
        {
            if (sOld != tbF13.Text)
            {
                if (changeParam.ContainsKey("IBS_MFO"))
                {
                    changeParam["IBS_MFO"] = tbF13.Text;
                }
                else
                {
                    changeParam.Add("IBS_MFO", tbF13.Text);
                }

            }
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbF14_Leave(object sender, EventArgs e)
        {
            tbF14.Text = Cut100(tbF14.Text);
            if (sOld != tbF14.Text)
            {
                if (changeParam.ContainsKey("IBS_AGENT"))
                {
                    changeParam["IBS_AGENT"] = tbF14.Text;
                }
                else
                {
                    changeParam.Add("IBS_AGENT", tbF14.Text);
                }
            }
        }

        private void tbF15_Leave(object sender, EventArgs e)
        {
        }
        /// <summary>Выполняет проверку вводимых данных</summary> 
        private void tbD1_Leave(object sender, EventArgs e)
        {
            // A changed contract number is queued under IBS_NDOG and may also fill the licence
            // field below.
            if (sOld != tbD1.Text)
            {
                if (changeParam.ContainsKey("IBS_NDOG"))
                {
                    changeParam["IBS_NDOG"] = tbD1.Text;
                }
                else
                {
                    changeParam.Add("IBS_NDOG", tbD1.Text);
                }
                //Порядок поля "Договір" в вигляді будь-яке-слово-дефіс-будь-яке-слово 
                // потрібно копіювати а й поле Ліцензія
                Regex reg = new Regex(@"^\w*-\w*$");
                // The pattern accepts word characters, one hyphen, then word characters: "AB-12"
                // and even "-" match, while "AB-12-3" and "AB 12" do not. The copy happens only
                // while the licence box is empty, and it is queued as IBS_NLIC.
                if ((tbD5.Text == "") && (tbD1.Text != "") && (reg.IsMatch(tbD1.Text)))
                {
                    tbD5.Text = tbD1.Text;
                    if (changeParam.ContainsKey("IBS_NLIC"))
                    {
                        changeParam["IBS_NLIC"] = tbD5.Text;
                    }
                    else
                    {
                        changeParam.Add("IBS_NLIC", tbD5.Text);
                    }
                }
            }
        }

        private void tbD2d_Leave(object sender, EventArgs e)
        {
            // The picker value is copied into tbD2 only in edit mode; outside it, the text stays
            // as loaded, equals sOld, and nothing is queued.
            if (isEdit)
            {
                // ToShortDateString uses the current culture, so the queued IBS_DDOG text follows
                // the machine's short date format.
                tbD2.Text = tbD2d.Value.ToShortDateString();
            }
            if (sOld != tbD2.Text)
            {
                if (changeParam.ContainsKey("IBS_DDOG"))
                {
                    changeParam["IBS_DDOG"] = tbD2.Text;
                }
                else
                {
                    changeParam.Add("IBS_DDOG", tbD2.Text);
                }
            }
        }

        private void tbD3d_Leave(object sender, EventArgs e)
        {
            if (isEdit)
            {
                tbD3.Text = tbD3d.Value.ToShortDateString();
            }
            // This text goes to IBS_DBEG_DOG, while the value of the same tbD3d picker also
            // supplies the effective date of every row in btSave_Click.
            if (sOld != tbD3.Text)
            {
                if (changeParam.ContainsKey("IBS_DBEG_DOG"))
                {
                    changeParam["IBS_DBEG_DOG"] = tbD3.Text;
                }
                else
                {
                    changeParam.Add("IBS_DBEG_DOG", tbD3.Text);
                }
            }
        }

        private void tbD4d_Leave(object sender, EventArgs e)
        {
            if (isEdit)
            {
                tbD4.Text = tbD4d.Value.ToShortDateString();
            }
            if (sOld != tbD4.Text)
            {
                if (changeParam.ContainsKey("IBS_DEND_DOG"))
                {
                    changeParam["IBS_DEND_DOG"] = tbD4.Text;
                }
                else
                {
                    changeParam.Add("IBS_DEND_DOG", tbD4.Text);
                }
            }
        }

        private void tbC1_Leave(object sender, EventArgs e)
        {
            // Only a non-null Tag that differs from the value captured on Enter is queued; a
            // selection that leaves Tag null records nothing.
            if (tbC1.Tag != null && sOld != tbC1.Tag.ToString())
            {
                if (changeParam.ContainsKey("IBS_CONS_CAT"))
                {
                    changeParam["IBS_CONS_CAT"] = tbC1.Tag.ToString();
                }
                else
                {
                    changeParam.Add("IBS_CONS_CAT", tbC1.Tag.ToString());
                }
            }
        }

        private void tbC2_Leave(object sender, EventArgs e)
        {
            if (tbC2.Tag != null && sOld != tbC2.Tag.ToString())
            {
                if (changeParam.ContainsKey("IBS_PAY"))
                {
                    changeParam["IBS_PAY"] = tbC2.Tag.ToString();
                }
                else
                {
                    changeParam.Add("IBS_PAY", tbC2.Tag.ToString());
                }
            }
        }

        private void tbC3_Leave(object sender, EventArgs e)
        {
        }

        private void tbC4_Leave(object sender, EventArgs e)
        {
        }

        private void tbC5_Leave(object sender, EventArgs e)
        {
        }

        private void tbC6_Leave(object sender, EventArgs e)
        {
            // Formatting is applied only when the text differs from sOld, so re-entering the same
            // text leaves it as typed.
            if (sOld != tbC6.Text)
            {
                // The format gets one 0 per digit of Config.Instance.PrecisionTAR. With precision
                // 2 it is "#0.00", so "3.456" becomes "3.46" and "5" becomes "5.00"; parsing
                // follows the current culture.
                int tarPrec = Config.Instance.PrecisionTAR;
                string dblFromat = "#0.";
                for (int i = 0; i < tarPrec; i++) { dblFromat += "0"; }
                double tarVal;
                // Text that does not parse as a number is kept unchanged and is still queued as
                // IBS_CONTROL_TAR.
                if (double.TryParse(tbC6.Text, out tarVal))
                {
                    tbC6.Text = tarVal.ToString(dblFromat);
                }
                if (changeParam.ContainsKey("IBS_CONTROL_TAR"))
                {
                    changeParam["IBS_CONTROL_TAR"] = tbC6.Text;
                }
                else
                {
                    changeParam.Add("IBS_CONTROL_TAR", tbC6.Text);
                }
            }
        }

        private void tbC7_Leave(object sender, EventArgs e)
        {
            // The AVANS fields are queued as raw text, with no numeric check or formatting.
            if (sOld != tbC7.Text)
            {
                if (changeParam.ContainsKey("IBS_AVANS1"))
                {
                    changeParam["IBS_AVANS1"] = tbC7.Text;
                }
                else
                {
                    changeParam.Add("IBS_AVANS1", tbC7.Text);
                }
            }
        }

        private void tbC8_Leave(object sender, EventArgs e)
        {
            if (sOld != tbC8.Text)
            {
                if (changeParam.ContainsKey("IBS_AVANS2"))
                {
                    changeParam["IBS_AVANS2"] = tbC8.Text;
                }
                else
                {
                    changeParam.Add("IBS_AVANS2", tbC8.Text);
                }
            }
        }

        private void tbC9_Leave(object sender, EventArgs e)
        {
            if (sOld != tbC9.Text)
            {
                if (changeParam.ContainsKey("IBS_AVANS3"))
                {
                    changeParam["IBS_AVANS3"] = tbC9.Text;
                }
                else
                {
                    changeParam.Add("IBS_AVANS3", tbC9.Text);
                }
            }
        }

        private void tbC10_Leave(object sender, EventArgs e)
        {
            if (sOld != tbC10.Text)
            {
                if (changeParam.ContainsKey("IBS_AVANS4"))
                {
                    changeParam["IBS_AVANS4"] = tbC10.Text;
                }
                else
                {
                    changeParam.Add("IBS_AVANS4", tbC10.Text);
                }
            }
        }

        private void ttbC11_Leave(object sender, EventArgs e)
        {
            // ttbC11_Leave handles tbC11 and queues its text as IBS_AVANS5.
            if (sOld != tbC11.Text)
            {
                if (changeParam.ContainsKey("IBS_AVANS5"))
                {
                    changeParam["IBS_AVANS5"] = tbC11.Text;
                }
                else
                {
                    changeParam.Add("IBS_AVANS5", tbC11.Text);
                }
            }
        }

        /// <summary>Обработчик события, возникающего при выборе элемента в списке.</summary> 
        private void tbC1_SelectedValueChanged(object sender, EventArgs e)
        {
            // Copies the selected value into Tag, which the Enter and Leave handlers and
            // btSave_Click read as the combo box's current value.
            tbC1.Tag = tbC1.SelectedValue;
        }

        private void tbC4_SelectedValueChanged(object sender, EventArgs e)
        {
        }

        private void tbC2_SelectedValueChanged(object sender, EventArgs e)
        {
            tbC2.Tag = tbC2.SelectedValue;
        }


    }
}
