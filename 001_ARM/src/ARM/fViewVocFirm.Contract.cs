/*
 * Event handlers for a form that edits the parameters of the node selected in viewF, and that
 * builds an Excel export and a contract document from them. Text and combo handlers share one
 * snapshot field: Enter stores the old value in sOld, and Leave compares it with the new value.
 * Only a changed value is written into the changeParam dictionary, under its IBS_ parameter code.
 * Selection dialogs put an id into a control's Tag and a looked-up name into its Text. The export
 * and contract handlers read each parameter's latest-dated row from t_nodeparam, fill a template
 * by key replacement and log the outcome through MainVar.ToDbLog.
 */
using ARM.Properties;
using Common;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using Office;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ARM
{
    public partial class fViewVocFirm: fBaseViewForm
    {
        /// <summary>
        /// Opens the company picker and records the chosen company id as the IBS_OPERATOR
        /// parameter. The picked row fills three controls: idcomp goes into tbF15.Tag, namecomp
        /// into tbF15.Text and descr into tbC5.Text.
        /// </summary>
        private void btSelOSR_Click(object sender, EventArgs e)
        {
            try
            {
                // A null Tag makes ToString throw, and the catch then stores "-1". With that
                // value, any company picked from the dialog counts as a change.
                sOld = this.tbF15.Tag.ToString();
            }
            catch
            {
                this.sOld = "-1";
            }

            VocCompanySel select = new VocCompanySel(true, true, 2, "0");
            select.Icon = global::ARM.Properties.Resources.ConfIcon;
            VocCompanySel select2 = select;

            if (select2.ShowDialog(this) == DialogResult.OK)
            {
                // The id is kept as a string, and the comparison below is ordinal. Picking the
                // same company again leaves changeParam untouched.
                this.tbF15.Tag = select2.CurRow["idcomp"].ToString();
                if (this.sOld != this.tbF15.Tag.ToString())
                {
                    // Dictionary.Add throws on a key that already exists, so an existing entry is
                    // overwritten instead. Each parameter code keeps one entry, and the last edit
                    // wins.
                    if (this.changeParam.ContainsKey("IBS_OPERATOR"))
                    {
                        this.changeParam["IBS_OPERATOR"] = this.tbF15.Tag.ToString();
                    }
                    else
                    {
                        this.changeParam.Add("IBS_OPERATOR", this.tbF15.Tag.ToString());
                    }
                }
                // The display texts are refreshed on every OK, even when the id did not change.
                this.tbF15.Text = select2.CurRow["namecomp"].ToString();
                this.tbC5.Text = select2.CurRow["descr"].ToString();
            }
        }

        private void tbC3_2_Leave(object sender, EventArgs e)
        {
        }

        private void tbC3_2_Enter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the feeder tree picker and stores the selection string as the IBS_TARIF parameter.
        /// This method does not set sOld itself. The comparison uses whatever the most recent Enter
        /// handler or dialog left in sOld.
        /// </summary>
        private void btSelRP1_Click(object sender, EventArgs e)
        {
            TreeFidersSelect select = new TreeFidersSelect(this.km, false, false);
            select.Icon = global::ARM.Properties.Resources.ConfIcon;
            TreeFidersSelect select2 = select;

            if (select2.ShowDialog(this) == DialogResult.OK)
            {
                string selectedFiders = select2.SelectedFiders;
                this.tbC3.Tag = selectedFiders;
                if (this.sOld != this.tbC3.Tag.ToString())
                {
                    if (this.changeParam.ContainsKey("IBS_TARIF"))
                    {
                        this.changeParam["IBS_TARIF"] = this.tbC3.Tag.ToString();
                    }
                    else
                    {
                        this.changeParam.Add("IBS_TARIF", this.tbC3.Tag.ToString());
                    }
                }
                // The tag goes through SqlNumber, so only an integer reaches the query. For
                // example, "12" becomes 12, while anything that does not parse becomes NULL, and
                // the lookup then compares idfiders with NULL.
                this.tbC3.Text = this.km.GetString("select namefider from t_fiders where idfiders = {0}", new object[] { SqlNumber(this.tbC3.Tag) });
            }
        }

        /// <summary>
        /// Snapshot taken on focus so that Leave can tell whether the phone text was edited.
        /// </summary>
        private void tbF41_Enter(object sender, EventArgs e)
        {
            this.sOld = this.tbF41.Text;
        }

        private void tbF41_Leave(object sender, EventArgs e)
        {
            // For example, entering on "123" and leaving on "1234" records IBS_PHONE = "1234".
            // Retyping the same text records nothing.
            if (this.sOld != this.tbF41.Text)
            {
                if (this.changeParam.ContainsKey("IBS_PHONE"))
                {
                    this.changeParam["IBS_PHONE"] = this.tbF41.Text;
                }
                else
                {
                    this.changeParam.Add("IBS_PHONE", this.tbF41.Text);
                }
            }
        }

        /// <summary>
        /// Copies the picked date into the text box using the current culture's short date pattern.
        /// The two handlers below do the same for their own pickers.
        /// </summary>
        private void tbD3d_CloseUp(object sender, DateTimePickerCloseArgs e)
        {
            this.tbD3.Text = tbD3d.Value.ToShortDateString();
        }

        private void tbD2d_CloseUp(object sender, DateTimePickerCloseArgs e)
        {
            this.tbD2.Text = tbD2d.Value.ToShortDateString();
        }
        private void tbD4d_CloseUp(object sender, DateTimePickerCloseArgs e)
        {
            this.tbD4.Text = tbD4d.Value.ToShortDateString();
        }

        /// <summary>
        /// Restores the collapsed state of nine header groups from Config. Each group's button
        /// arrow is set to match: ArrowDown when collapsed, ArrowUp when expanded. btUpPidp_Click
        /// is then called with that group's button as sender and null event args.
        /// </summary>
        private void fViewVocFirm_Load(object sender, EventArgs e)
        {
            // Collapsed must be assigned before the next line, because the arrow type is computed
            // from it.
            this.hgDop.Collapsed = Config.Instance.hgDopCollaps;
            ((ButtonSpecAny)this.btUpPidp).Type = (this.hgDop.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpPidp, null);

            this.hgBank.Collapsed = Config.Instance.hgBankCollaps;
            ((ButtonSpecAny)this.btUpBank).Type = (this.hgBank.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpBank, null);

            this.hgDog.Collapsed = Config.Instance.hgDogCollaps;
            ((ButtonSpecAny)this.btUpDog).Type = (this.hgDog.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpDog, null);

            this.hgThirdPerson.Collapsed = Config.Instance.hgThirdPersonCollaps;
            ((ButtonSpecAny)this.btUpThirdPerson).Type = (this.hgThirdPerson.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpThirdPerson, null);

            this.hgCons.Collapsed = Config.Instance.hgConsCollaps;
            ((ButtonSpecAny)this.btUpCons).Type = (this.hgCons.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpCons, null);

            // This group is paired with btUpAvans, not with a button named after the group.
            this.hgVol.Collapsed = Config.Instance.hgVolCollaps;
            ((ButtonSpecAny)this.btUpAvans).Type = (this.hgVol.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpAvans, null);

            this.hgTemplate.Collapsed = Config.Instance.hgTemplateCollaps;
            ((ButtonSpecAny)this.btUpTempl).Type = (this.hgTemplate.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpTempl, null);

            this.hgPlatform.Collapsed = Config.Instance.hgPlatformCollaps;
            ((ButtonSpecAny)this.btUpPlatform).Type = (this.hgPlatform.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpPlatform, null);

            this.hgManag.Collapsed = Config.Instance.hgManagCollaps;
            ((ButtonSpecAny)this.btUpManag).Type = (this.hgManag.Collapsed ? PaletteButtonSpecStyle.ArrowDown : PaletteButtonSpecStyle.ArrowUp);
            this.btUpPidp_Click(this.btUpManag, null);
            // The manager group's CollapsedChanged handler is also run directly once, after its
            // state is restored.
            this.hgManag_CollapsedChanged(hgManag, null);
        }

        private void tbF42_Enter(object sender, EventArgs e)
        {
            this.sOld = this.tbF42.Text;
        }

        private void tbC45_Enter(object sender, EventArgs e)
        {
            this.sOld = this.tbC45.Text;
        }

        /// <summary>
        /// Same Enter/Leave pattern as the phone field, recording the text under IBS_WEB.
        /// </summary>
        private void tbF42_Leave(object sender, EventArgs e)
        {
            if (this.sOld != this.tbF42.Text)
            {
                if (this.changeParam.ContainsKey("IBS_WEB"))
                {
                    this.changeParam["IBS_WEB"] = this.tbF42.Text;
                }
                else
                {
                    this.changeParam.Add("IBS_WEB", this.tbF42.Text);
                }
            }
        }

        /// <summary>
        /// The text is replaced by Cut100's result before the comparison. The value stored under
        /// IBS_POSADA is therefore the Cut100 output, not the raw input.
        /// </summary>
        private void tbC45_Leave(object sender, EventArgs e)
        {
            this.tbC45.Text = this.Cut100(this.tbC45.Text);
            if (this.sOld != this.tbC45.Text)
            {
                if (this.changeParam.ContainsKey("IBS_POSADA"))
                {
                    this.changeParam["IBS_POSADA"] = this.tbC45.Text;
                }
                else
                {
                    this.changeParam.Add("IBS_POSADA", this.tbC45.Text);
                }
            }
        }

        /// <summary>
        /// Combo Enter handlers snapshot the Tag, which holds the selected value, instead of the
        /// text. A null Tag throws in ToString, and the catch stores "0" instead.
        /// </summary>
        private void tbC43_Enter(object sender, EventArgs e)
        {
            try
            {
                this.sOld = tbC43.Tag.ToString();

            }
            catch (Exception)
            {
                this.sOld = "0";
            }
        }

        private void tbC44_Enter(object sender, EventArgs e)
        {
            try
            {
                this.sOld = tbC44.Tag.ToString();

            }
            catch (Exception)
            {
                this.sOld = "0";
            }
        }

        private void tbC46_Enter(object sender, EventArgs e)
        {
            try
            {
                this.sOld = tbC46.Tag.ToString();
            }
            catch (Exception )
            {
                this.sOld = "0";
            }
        }

        /// <summary>
        /// Records two parameters from one Leave. IBS_SIGNER comes from tbC43.Tag and IBS_SIGNER2
        /// from tbC432.Tag, and both are compared against the same sOld taken from tbC43.Tag on
        /// Enter. Since tbC43_SelectedValueChanged puts the same value in both tags, they normally
        /// change together. A null tag skips its entry.
        /// </summary>
        private void tbC43_Leave(object sender, EventArgs e)
        {
            this.tbC43.Text = this.Cut100(this.tbC43.Text);
            if (this.tbC43.Tag != null && this.sOld != this.tbC43.Tag.ToString())
            {
                if (this.changeParam.ContainsKey("IBS_SIGNER"))
                {
                    this.changeParam["IBS_SIGNER"] = this.tbC43.Tag.ToString();
                }
                else
                {
                    this.changeParam.Add("IBS_SIGNER", this.tbC43.Tag.ToString());
                }
            }

            this.tbC432.Text = this.Cut100(this.tbC432.Text);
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
        /// Same pattern for IBS_BASE. The text goes through Cut100, and the change test uses the
        /// Tag set by tbC44_SelectedValueChanged.
        /// </summary>
        private void tbC44_Leave(object sender, EventArgs e)
        {
            this.tbC44.Text = this.Cut100(this.tbC44.Text);
            if (this.tbC44.Tag != null && this.sOld != this.tbC44.Tag.ToString())
            {
                if (this.changeParam.ContainsKey("IBS_BASE"))
                {
                    this.changeParam["IBS_BASE"] = this.tbC44.Tag.ToString();
                }
                else
                {
                    this.changeParam.Add("IBS_BASE", this.tbC44.Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Same pattern for IBS_OBJ, without any Cut100 step.
        /// </summary>
        private void tbC46_Leave(object sender, EventArgs e)
        {
            if (this.tbC46.Tag != null && this.sOld != this.tbC46.Tag.ToString())
            {
                if (this.changeParam.ContainsKey("IBS_OBJ"))
                {
                    this.changeParam["IBS_OBJ"] = this.tbC46.Tag.ToString();
                }
                else
                {
                    this.changeParam.Add("IBS_OBJ", this.tbC46.Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Copies the selected value into both signer tags and mirrors the selection into tbC432.
        /// Each step has its own try, so a failure in the first does not prevent the mirroring.
        /// Exceptions are swallowed.
        /// </summary>
        private void tbC43_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.tbC43.Tag = tbC43.SelectedValue;
                this.tbC432.Tag = tbC43.SelectedValue;

            }
            catch { };

            try
            {
                this.tbC432.SelectedValue = tbC43.SelectedValue;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps Tag equal to the selected value, because the Enter and Leave handlers compare the
        /// Tag.
        /// </summary>
        private void tbC44_SelectedValueChanged(object sender, EventArgs e)
        {
            this.tbC44.Tag = tbC44.SelectedValue;
        }

        private void tbC46_SelectedValueChanged(object sender, EventArgs e)
        {
            this.tbC46.Tag = tbC46.SelectedValue;
        }

        /// <summary>
        /// Prepares a value for placement inside a quoted SQL literal by doubling each single
        /// quote. For example, O'Hara becomes O''Hara. A null value yields an empty string.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign. So " 42 " yields
        /// "42" and "-7" yields "-7". Values such as "4.2", an empty string or null yield the
        /// unquoted text NULL, which can be interpolated directly into a query.
        /// </summary>
        private static string SqlNumber(object value)
        {
            long number;
            if (value != null && long.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// Exports the selected node's contract summary to Excel. If no node is selected, or its
        /// name is not an integer, the method returns without any message.
        /// </summary>
        private void btExcel_Click(object sender, EventArgs e)
        {
            DataTable dt = new DataTable();

            string sNode = "";
            try
            {
                sNode = this.viewF.selNode.Name;
            }
            catch (Exception)
            {
                return;
            }

            int nodeId;
            if (!int.TryParse(sNode, NumberStyles.Integer, CultureInfo.InvariantCulture, out nodeId))
            {
                return;
            }
            // The id is rewritten in invariant digits before it is interpolated into SQL.
            sNode = nodeId.ToString(CultureInfo.InvariantCulture);

            string nodeType = SqlLiteral(viewF.selNodeType);
            // The first branch returns six parameters, taking the stored value or else the type
            // default. The second branch returns IBS_PAY translated through sp_list. Because the
            // WHERE clause compares np.dateVal, a parameter with no t_nodeparam row for this node
            // drops out: NULL = x is never true. The COALESCE fallback therefore only applies when
            // a row exists with a NULL paramval.
            string sql = $"SELECT nameparam, COALESCE(np.paramval, COALESCE(tp.defval,'')) as paramval, tp.paramdenom "
                       + $" FROM sp_typenodeparamset tps "
                       + $"  JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom "
                       + $"  LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {sNode} "
                       + $"  WHERE tps.typedenom = '{nodeType}' AND tp.paramdenom in ('IBS_EDRPOU', 'IBS_FULL_NAME', 'IBS_NDOG', 'IBS_DDOG', 'IBS_DBEG_DOG', 'IBS_DEND_DOG') AND   "
                       + $"   np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {sNode}) "
                       + $" UNION ALL "
                       + $" SELECT nameparam, sp_list.name_param as paramval, tp.paramdenom   "
                       + $"   FROM sp_typenodeparamset tps    "
                       + $"    JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom    "
                       + $"    LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {sNode}  "
                       + $"  LEFT JOIN sp_list on  "
                       + $"  tps.paramdenom = sp_list.denom and np.paramval = sp_list.val "
                       + $" WHERE tps.typedenom = '{nodeType}' AND tp.paramdenom = 'IBS_PAY' and sp_list.denom = 'IBS_PAY' AND    "
                       + $"  np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {sNode})   "
                       + $"order by paramdenom ";

            dt = km.ExecQry(sql);

            // A return of "1" is treated as failure. Any other string is treated as success and is
            // formatted into the completion message.
            string sRet = GetDataClass.ExportToExcell(km, dt, "XLS_FIRMA_SAVE", DateTime.Now);
            string logmsg = "";
            if (sRet == "1")
            {
                logmsg = string.Format(CommonResource.logErrSaveFile, sRet);
                // Convert.ToInt32 cannot fail here, because sNode was normalized from a parsed
                // int.
                MainVar.ToDbLog(MainVar.DbLogMessageType.Error, Convert.ToInt32(sNode), logmsg);
                MessageBox.Show(this, logmsg, CommonResource.mnExcelExport, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                logmsg = string.Format(CommonResource.cBackupSavingCompleteCorrect, sRet);
                MainVar.ToDbLog(MainVar.DbLogMessageType.Message, Convert.ToInt32(sNode), logmsg);
                MessageBox.Show(this, logmsg, CommonResource.mnExcelExport, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Builds a contract document for the selected node and fills its placeholders from the
        /// node's IBS_ parameters. It then shows the document and runs the same Excel export as
        /// btExcel_Click. Any failure before the document is shown produces an error message and
        /// returns.
        /// </summary>
        private void btDog_Click(object sender, EventArgs e)
        {
            string sNode = "0";


            try
            {
                sNode = this.viewF.selNode.Name;
            }
            catch (Exception )
            {
                MessageBox.Show(this, CommonResource.logErrDog, CommonResource.cError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            int nodeId;
            if (!int.TryParse(sNode, NumberStyles.Integer, CultureInfo.InvariantCulture, out nodeId))
            {
                MessageBox.Show(this, CommonResource.logErrDog, CommonResource.cError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            sNode = nodeId.ToString(CultureInfo.InvariantCulture);

            string nodeType = SqlLiteral(viewF.selNodeType);
            string templateName = "";

            // IBS_D holds the template path, read from the node's latest-dated row with the type
            // default as fallback.
            string sqlPath = $"SELECT COALESCE(np.paramval, COALESCE(tp.defval,'')) as paramval FROM sp_typenodeparamset tps "
                   + $"  JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom "
                   + $"  LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {sNode} "
                   + $"  WHERE tps.typedenom = '{nodeType}' AND tp.paramdenom = 'IBS_D' AND   "
                   + $"   np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {sNode}) ";

            templateName = km.GetStringNE(sqlPath);
            // The application-folder template is tried only when IBS_D is empty. If IBS_D names a
            // file that does not exist, the search moves on to the parent-folder candidates below.
            if (templateName == "")
            {
                templateName = System.IO.Path.Combine(Application.StartupPath, string.Format("Reports\\Templates\\{0}.{1}", "Договор", "doc"));
            }
            if (!System.IO.File.Exists(templateName))
            {
                // Two further names are tried in the parent of the startup folder. The method
                // stops with a message only when all of them are missing.
                templateName = System.IO.Path.Combine(System.IO.Directory.GetParent(Application.StartupPath).ToString(), string.Format("Reports\\Templates\\{0}.{1}", "Dogovor", "doc"));
                if (!System.IO.File.Exists(templateName))
                {
                    templateName = System.IO.Path.Combine(System.IO.Directory.GetParent(Application.StartupPath).ToString(), string.Format("Reports\\Templates\\{0}.{1}", "Договір", "doc"));
                    if (!System.IO.File.Exists(templateName))
                    {
                        MessageBox.Show(CommonResource.mReportNotFound + templateName);
                        return;
                    }
                }
            }

            Office.AOfficeDocument document = Office.AOfficeDocument.GetInstance(templateName);
            document.Create(templateName, 1);

            // attr maps each placeholder key to its replacement text. Dictionary.Add throws on a
            // duplicate key. Because every Add is inside the try below, a duplicate ends the
            // method with the error message before any replacement happens.
            Dictionary<string, string> attr = new Dictionary<string, string>();
            
            string format = "dd.MM.yyyy";
            CultureInfo provider = CultureInfo.InvariantCulture;
            string val = "";
            string sInfoDoc = "";

            // Index 0 is a filler, so DateTime.Month (1 to 12) indexes directly. Each name ends in
            // a space so the year can be appended without one.
            string[] months_ukr = { "*", "січня ", "лютого ", "березня ", "квітня ", "травня ", "червня ", "липня ", "серпня ", "вересня ", "жовтня ", "листопада ", "грудня " };
            string[] months_rus = { "*", "января ", "февраля ", "марта ", "апреля ", "мая ", "июня ", "июля ", "августа ", "сентября ", "октября ", "ноября ", "декабря " };
            string[] months_en = { "*", "January ", "February ", "March ", "April ", "May ", "June ", "July ", "August ", "September ", "October ", "November ", "December " };
            string sqlGetParams = "";

            
            try
            {
                // Reads every IBS_ parameter of the node's type except IBS_D and IBS_BI, taking
                // the latest-dated row of each, into table tblParams2 of kn.
                sqlGetParams =
                $"SELECT idnode, COALESCE(np.paramval, COALESCE(tp.defval,'')) as paramval, tp.paramdenom " +
                $" FROM sp_typenodeparamset tps " +
                $"  JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom " +
                $"  LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {sNode} " +
                $"  WHERE tps.typedenom = '{nodeType}' AND tp.paramdenom LIKE 'IBS_%' and tp.paramdenom <> 'IBS_D' and tp.paramdenom <> 'IBS_BI' AND  " +
                $"   np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {sNode}) ";

                km.ExecQry(kn, "tblParams2", sqlGetParams);

                // When nothing is returned and the tree's selected node has the same type as
                // viewF, default values are inserted for every IBS_ parameter, and then the same
                // query is run again. The cast to ViewTreeNode can throw, and the catch below
                // handles that.
                if (kn.Tables["tblParams2"].Rows.Count == 0 && ((ViewTreeNode)this.viewF.TreeFider.SelectedNode).TypeDenom == viewF.selNodeType)
                {
                    km.ExecQry(@"INSERT INTO t_nodeparam (idnode, paramdenom, paramval) 
select {0} as idnode, paramdenom, defval  from sp_typenodeparam where paramdenom like 'IBS_%' ", sNode);

                    sqlGetParams =
                    $"SELECT idnode, COALESCE(np.paramval, COALESCE(tp.defval,'')) as paramval, tp.paramdenom " +
                    $" FROM sp_typenodeparamset tps " +
                    $"  JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom " +
                    $"  LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {sNode} " +
                    $"  WHERE tps.typedenom = '{nodeType}' AND tp.paramdenom LIKE 'IBS_%' and tp.paramdenom <> 'IBS_D' and tp.paramdenom <> 'IBS_BI' AND  " +
                    $"   np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {sNode}) ";

                    km.ExecQry(kn, "tblParams2", sqlGetParams);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(this, CommonResource.logErrDog, CommonResource.cError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // The checks below form a chain of separate ifs, not else-ifs, so each test sees
                // val as earlier blocks left it. Renaming a key stops later blocks from matching
                // it again; for example, IBS_SIGNER2 becomes IBS_2SIGNER before the IBS_SIGNER
                // test.
                foreach (DataRow r in kn.Tables["tblParams2"].Rows)
                {
                    val = r["paramdenom"].ToString();
                    sInfoDoc = r["paramval"].ToString();

                    // Coded values are replaced by their display name from sp_list under the same
                    // denom, so the document shows names rather than codes.
                    if (val == "IBS_FIRM_TYPE")
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_FIRM_TYPE' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    if (val == "IBS_LIABILITY")
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_LIABILITY' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    if (val == "IBS_AREA")
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_AREA' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    if (val == "IBS_PAY")
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_PAY' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    if (val == "IBS_CONS_CAT")
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_CONS_CAT' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    // Produces two keys from one row, both looked up by the company id that
                    // btSelOSR_Click stored. IBS_EOPERATOR gets the company descr, and
                    // IBS_OPERATOR gets namecomp. The second is added by the shared Add at the end
                    // of the loop.
                    if (val == "IBS_OPERATOR")
                    {
                        val = "IBS_EOPERATOR";
                        sInfoDoc = km.GetStringNE("select descr from ibs_company where idcomp = {0}", new object[] { SqlNumber(r["paramval"]) });
                        attr.Add(val, sInfoDoc);
                        val = "IBS_OPERATOR";
                        sInfoDoc = km.GetStringNE("select namecomp from ibs_company where idcomp = {0}", new object[] { SqlNumber(r["paramval"]) });
                    }
                    if (val == "IBS_TARIF")
                        sInfoDoc = km.GetStringNE("select namefider from t_fiders where idfiders = {0}", new object[] { SqlNumber(r["paramval"]) });

                    // After these renames none of the resulting keys is a prefix of another. For
                    // example, "IBS_DDOG " with its trailing space is not a prefix of
                    // "IBS_DDOGukr", and IBS_2SIGNER does not start with IBS_SIGNER.
                    if (val == "IBS_SIGNER2")
                    {
                        val = "IBS_2SIGNER";
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_SIGNER2' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    }
                    if (val == "IBS_SIGNER")
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_SIGNER' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    if (val == "IBS_BASE")
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_BASE' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    if (val == "IBS_OBJ")
                    {
                        val = "IBS_OBJ ";
                        sInfoDoc = km.GetStringNE("select name_param from sp_list where denom = 'IBS_OBJ' and val = '{0}'", new object[] { SqlLiteral(r["paramval"]) });
                    }
                    if (val == "IBS_FIO2")
                    {
                        val = "IBS_2FIO";
                        sInfoDoc = r["paramval"].ToString();
                    }
                    // Maps the advance percentage to a clause number: 100 gives "2.1", 50 gives
                    // "2.2" and 10 gives "2.3". Any other value gives a single space, including
                    // unparsable text, which leaves avans1 at 0. The result is stored under
                    // IBS_UAVANS1.
                    if (val == "IBS_AVANS1")
                    {
                        int avans1 = 0;
                        try
                        {
                            avans1 = Convert.ToInt32(r["paramval"].ToString());
                        }
                        catch (Exception )
                        {

                        }
                        sInfoDoc = (avans1) == 100 ? "2.1" : (avans1) == 50 ? "2.2" : (avans1) == 10 ? "2.3" : " ";
                        val = "IBS_UAVANS1";
                    }

                    // The stored text must match dd.MM.yyyy exactly. An empty or differently
                    // formatted value throws, and the catch below then aborts with an error after
                    // the document was already created. A value with day 5 and month 3 gives "5
                    // березня " plus the year for the Ukrainian key.
                    if (val == "IBS_DDOG")
                    {


                        DateTime dt1 = DateTime.ParseExact(r["paramval"].ToString(), format, provider);

                        val = "IBS_DDOGukr";
                        sInfoDoc = dt1.Day.ToString() + " " + months_ukr[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DDOGru";
                        sInfoDoc = dt1.Day.ToString() + " " + months_rus[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DDOGen";
                        sInfoDoc = dt1.Day.ToString() + " " + months_en[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        // The raw date text is kept under the key with a trailing space, alongside
                        // the three spelled-out forms added above.
                        val = "IBS_DDOG ";
                        sInfoDoc = r["paramval"].ToString();
                    }
                    if (val == "IBS_DBEG_DOG")
                    {

                        DateTime dt1 = DateTime.ParseExact(r["paramval"].ToString(), format, provider);

                        val = "IBS_DBEG_DOGukr";
                        sInfoDoc = dt1.Day.ToString() + " " + months_ukr[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DBEG_DOGru";
                        sInfoDoc = dt1.Day.ToString() + " " + months_rus[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DBEG_DOGen";
                        sInfoDoc = dt1.Day.ToString() + " " + months_en[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DBEG_DOG ";
                        sInfoDoc = r["paramval"].ToString();
                    }
                    // Same expansion as the two date blocks above, for the contract end date.
                    if (val == "IBS_DEND_DOG")
                    {

                        DateTime dt1 = DateTime.ParseExact(r["paramval"].ToString(), format, provider);

                        val = "IBS_DEND_DOGukr";
                        sInfoDoc = dt1.Day.ToString() + " " + months_ukr[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DEND_DOGru";
                        sInfoDoc = dt1.Day.ToString() + " " + months_rus[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DEND_DOGen";
                        sInfoDoc = dt1.Day.ToString() + " " + months_en[dt1.Month] + dt1.Year.ToString();
                        attr.Add(val, sInfoDoc);

                        val = "IBS_DEND_DOG ";
                        sInfoDoc = r["paramval"].ToString();
                    }
                    // IBS_DOLG is only renamed to carry a trailing space; its value is unchanged.
                    if (val == "IBS_DOLG")
                    {
                        val = "IBS_DOLG ";
                        sInfoDoc = r["paramval"].ToString();
                    }
                    // Shared Add for each row, using the key and text as the blocks above left
                    // them.
                    attr.Add(val, sInfoDoc);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(this, CommonResource.logErrDog, CommonResource.cError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // One 1x1 array is reused for every replacement, and its only cell is overwritten
            // before each Replace call. The keys are copied to an array before this loop.
            object[,] cell = new object[1, 1];
            foreach (string key in attr.Keys.ToArray())
            {
                cell[0, 0] = attr[key];
                document.Replace(key, cell, Office.AOfficeDocument.InsertMode.None);
            }

            document.Show();
            string sRet = "";
            string log_msg = "";
            DataTable dt = new DataTable();
            // Same union as btExcel_Click, but ordered by nameparam instead of paramdenom.
            string sql = $"SELECT nameparam, COALESCE(np.paramval, COALESCE(tp.defval,'')) as paramval, tp.paramdenom "
                       + $" FROM sp_typenodeparamset tps "
                       + $"  JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom "
                       + $"  LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {sNode} "
                       + $"  WHERE tps.typedenom = '{nodeType}' AND tp.paramdenom in ('IBS_FULL_NAME', 'IBS_EDRPOU', 'IBS_NDOG', 'IBS_DDOG', 'IBS_DBEG_DOG', 'IBS_DEND_DOG') AND   "
                       + $"   np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {sNode})"
                       + $" UNION ALL "
                       + $" SELECT nameparam, sp_list.name_param as paramval, tp.paramdenom   "
                       + $"   FROM sp_typenodeparamset tps    "
                       + $"    JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom    "
                       + $"    LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {sNode}  "
                       + $"  LEFT JOIN sp_list on  "
                       + $"  tps.paramdenom = sp_list.denom and np.paramval = sp_list.val "
                       + $" WHERE tps.typedenom = '{nodeType}' AND tp.paramdenom = 'IBS_PAY' and sp_list.denom = 'IBS_PAY' AND   "
                       + $"  np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {sNode})  "
                       + $"order by nameparam ";
            // Any exception during the query or export is turned into the failure code "1". Here
            // the outcome is only logged, with no message box.
            try
            {
                dt = km.ExecQry(sql);

                sRet = GetDataClass.ExportToExcell(km, dt, "XLS_FIRMA_SAVE", DateTime.Now);
            }
            catch (Exception ) { sRet = "1"; }

            if (sRet == "1")
            {
                log_msg = string.Format(CommonResource.logErrSaveFile, sRet);
                MainVar.ToDbLog(MainVar.DbLogMessageType.Error, Convert.ToInt32(sNode), log_msg);
            }
            else
            {
                log_msg = string.Format(CommonResource.cBackupSavingCompleteCorrect, sRet);
                MainVar.ToDbLog(MainVar.DbLogMessageType.Message, Convert.ToInt32(sNode), log_msg);
            }
        }

        /// <summary>
        /// Snapshot of the text for a later comparison; it is stored in the shared sOld.
        /// </summary>
        private void tbC462_Enter(object sender, EventArgs e)
        {
            sOld = this.tbC462.Text;
        }
    }
}
