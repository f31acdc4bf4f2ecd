/*
 * Collects the counterparty form's edits to feeder links, templates, answer terms, flags and
 * managers into the shared changeParam dictionary, keyed by parameter name and upserted by each
 * handler. Text boxes compare against the field sOld when focus leaves, while picker buttons open
 * a dialog, put the chosen id in the control's Tag and its display name in Text, and record the id
 * if it differs from the previous Tag. Because one sOld serves every handler, each comparison
 * depends on sOld having just been captured for that same control. The file also sizes and
 * persists collapsible groups, shows a hint tooltip, and rebuilds the manager grid from a
 * comma-separated id list.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Форма для отображения данных о контрагенте.
    /// </summary>
    public partial class fViewVocFirm : fBaseViewForm
    {
        // изменили срок ответа менеджера
        private void tbC15_Leave(object sender, EventArgs e)
        {
            // Records the new term only if the text differs from sOld, so sOld must hold this
            // box's text from when it gained focus; the key is added on first change and
            // overwritten afterwards.
            if (sOld != tbC15.Text)
                if (changeParam.ContainsKey("IBS_RASPRED3"))
                    changeParam["IBS_RASPRED3"] = tbC15.Text;
                else
                    changeParam.Add("IBS_RASPRED3", tbC15.Text );
        }

        // изменили срок ответа офиса
        private void tbC16_Leave(object sender, EventArgs e)
        {
            // Same rule as the manager term: compared with sOld, then upserted under its own key
            // so repeated edits keep only the latest value.
            if (sOld != tbC16.Text)
                if (changeParam.ContainsKey("IBS_RASPRED4"))
                    changeParam["IBS_RASPRED4"] = tbC16.Text;
                else
                    changeParam.Add("IBS_RASPRED4", tbC16.Text);
        }

        // изменили срок ответа итога
        private void tbC17_Leave(object sender, EventArgs e)
        {
            // Same pattern for the third term; an unchanged value leaves changeParam untouched, so
            // an earlier recorded change for this key stays in place.
            if (sOld != tbC17.Text)
                if (changeParam.ContainsKey("IBS_RASPRED5"))
                    changeParam["IBS_RASPRED5"] = tbC17.Text;
                else
                    changeParam.Add("IBS_RASPRED5", tbC17.Text);
        }

        /// <summary>
        /// Opens the feeder tree picker, stores the selected feeder id in the Tag of tbC20 and
        /// records it under IBS_COSTBAL when it differs from the old Tag, then shows the feeder
        /// name looked up by that id.
        /// </summary>
        private void bt20_Click(object sender, EventArgs e)
        {
            TreeFidersSelect vs = new TreeFidersSelect(km, false, false)
            {
                Icon = Resources.ConfIcon
            };
            if (vs.ShowDialog(this) == DialogResult.OK)
            {
                string idFider = vs.SelectedFiders;
                // Convert.ToString turns a null Tag into an empty string, so a first selection
                // always counts as a change.
                sOld = Convert.ToString(tbC20.Tag);
                tbC20.Tag = idFider;
                // sOld is shared by every handler on this form, so it is set to this feeder's
                // previous id just before the new one is stored.
                if (sOld != tbC20.Tag.ToString())
                    if (changeParam.ContainsKey("IBS_COSTBAL"))
                        changeParam["IBS_COSTBAL"] = tbC20.Tag.ToString();
                    else
                        changeParam.Add("IBS_COSTBAL", tbC20.Tag.ToString());
                // The display name is refreshed even when the id did not change.
                tbC20.Text = km.GetString("select namefider from t_fiders where idfiders = {0}", idFider);
            }
        }

        // изменили рп 2
        private void btSelRP2_Click(object sender, EventArgs e)
        {
            // Unlike the cost-balance picker, this dialog is built from the view's EType and
            // returns a tree node rather than a feeder id.
            TreeFidersSelect vs = new TreeFidersSelect(km, (int)viewF.EType)
            {
                Icon = Resources.ConfIcon
            };
            if (vs.ShowDialog(this) == DialogResult.OK)
            {
                string idFider = "";               
                // The checked node's Name is a configuration tree node id; its objref column is
                // the feeder id stored in the Tag and used for the name lookup below.
                idFider = km.GetString("select objref from t_conftree where idnode={0}", vs.LastCheckedNode.Name);

                // sOld is taken from the Tag, not the Text, so only a different feeder id is
                // recorded; choosing the same feeder again changes nothing in changeParam.
                sOld = Convert.ToString(tbC3_2.Tag);
                tbC3_2.Tag = idFider;
                if (sOld != tbC3_2.Tag.ToString())
                    if (changeParam.ContainsKey("IBS_GZA1"))
                        changeParam["IBS_GZA1"] = tbC3_2.Tag.ToString();
                    else
                        changeParam.Add("IBS_GZA1", tbC3_2.Tag.ToString());
                tbC3_2.Text = km.GetString("select namefider from t_fiders where idfiders = {0}", idFider);
            }
        }
        
        // изменили рп 1
        private void btSelG2_Click(object sender, EventArgs e)
        {
            // Same node-to-feeder lookup as the other tree pickers, but the result goes to tbC3_3
            // and the IBS_GZA2 key.
            TreeFidersSelect vs = new TreeFidersSelect(km, (int)viewF.EType)
            {
                Icon = Resources.ConfIcon
            };
            if (vs.ShowDialog(this) == DialogResult.OK)
            {
                string idFider = "";
                idFider = km.GetString("select objref from t_conftree where idnode={0}", vs.LastCheckedNode.Name);

                // After a delete button has run, the Tag holds the integer -1, so sOld becomes
                // "-1" and any real id counts as a change.
                sOld = Convert.ToString(tbC3_3.Tag);
                tbC3_3.Tag = idFider;
                if (sOld != tbC3_3.Tag.ToString())
                    if (changeParam.ContainsKey("IBS_GZA2"))
                        changeParam["IBS_GZA2"] = tbC3_3.Tag.ToString();
                    else
                        changeParam.Add("IBS_GZA2", tbC3_3.Tag.ToString());
                tbC3_3.Text = km.GetString("select namefider from t_fiders where idfiders = {0}", idFider);
            }
        }

        // изменили рп 3
        private void btSelG3_Click(object sender, EventArgs e)
        {
            // Writes into tbC3_4 and IBS_GZB1; otherwise identical to the neighbouring pickers.
            TreeFidersSelect vs = new TreeFidersSelect(km, (int)viewF.EType)
            {
                Icon = Resources.ConfIcon
            };
            if (vs.ShowDialog(this) == DialogResult.OK)
            {
                string idFider = "";
                idFider = km.GetString("select objref from t_conftree where idnode={0}", vs.LastCheckedNode.Name);

                sOld = Convert.ToString(tbC3_4.Tag);
                tbC3_4.Tag = idFider;
                if (sOld != tbC3_4.Tag.ToString())
                    if (changeParam.ContainsKey("IBS_GZB1"))
                        changeParam["IBS_GZB1"] = tbC3_4.Tag.ToString();
                    else
                        changeParam.Add("IBS_GZB1", tbC3_4.Tag.ToString());
                tbC3_4.Text = km.GetString("select namefider from t_fiders where idfiders = {0}", idFider);
            }
        }

        // изменили рп 4
        private void btSelG4_Click(object sender, EventArgs e)
        {
            // Writes into tbC3_5 and IBS_GZB2; otherwise identical to the neighbouring pickers.
            TreeFidersSelect vs = new TreeFidersSelect(km, (int)viewF.EType)
            {
                Icon = Resources.ConfIcon
            };
            if (vs.ShowDialog(this) == DialogResult.OK)
            {
                string idFider = "";
                idFider = km.GetString("select objref from t_conftree where idnode={0}", vs.LastCheckedNode.Name);

                sOld = Convert.ToString(tbC3_5.Tag);
                tbC3_5.Tag = idFider;
                if (sOld != tbC3_5.Tag.ToString())
                    if (changeParam.ContainsKey("IBS_GZB2"))
                        changeParam["IBS_GZB2"] = tbC3_5.Tag.ToString();
                    else
                        changeParam.Add("IBS_GZB2", tbC3_5.Tag.ToString());
                tbC3_5.Text = km.GetString("select namefider from t_fiders where idfiders = {0}", idFider);
            }
        }

        /// <summary>
        /// Captures the text on focus so the Leave handlers and the picker buttons start from this
        /// box's value rather than whatever another handler left in sOld.
        /// </summary>
        private void tbSR2_Enter(object sender, EventArgs e)
        {
            sOld = tbSR2.Text;
        }

        private void tbSR3_Enter(object sender, EventArgs e)
        {
            sOld = tbSR3.Text;
        }

        private void tbSR4_Enter(object sender, EventArgs e)
        {
            sOld = tbSR4.Text;
        }

        private void tbSR5_Enter(object sender, EventArgs e)
        {
            sOld = tbSR5.Text;
        }

        /// <summary>
        /// Typing never records a value here; only a blank field is recorded, as typed rather than
        /// trimmed, so clearing the template name stores an empty or whitespace value, while a real
        /// template is recorded only through the picker button.
        /// </summary>
        private void tbSR2_Leave(object sender, EventArgs e)
        {
            if (tbSR2.Text.Trim() == "")
                if (changeParam.ContainsKey("IBS_BR2"))
                    changeParam["IBS_BR2"] = tbSR2.Text;
                else
                    changeParam.Add("IBS_BR2", tbSR2.Text);
        }

        private void tbSR3_Leave(object sender, EventArgs e)
        {
            if (tbSR3.Text.Trim() == "")
                if (changeParam.ContainsKey("IBS_BR3"))
                    changeParam["IBS_BR3"] = tbSR3.Text;
                else
                    changeParam.Add("IBS_BR3", tbSR3.Text);
        }

        private void tbSR4_Leave(object sender, EventArgs e)
        {
            if (tbSR4.Text.Trim() == "")
                if (changeParam.ContainsKey("IBS_BR4"))
                    changeParam["IBS_BR4"] = tbSR4.Text;
                else
                    changeParam.Add("IBS_BR4", tbSR4.Text);
        }

        private void tbSR5_Leave(object sender, EventArgs e)
        {
            if (tbSR5.Text.Trim() == "")
                if (changeParam.ContainsKey("IBS_BR5"))
                    changeParam["IBS_BR5"] = tbSR5.Text;
                else
                    changeParam.Add("IBS_BR5", tbSR5.Text);
        }

        /// <summary>
        /// Picks a template for this slot: the chosen row's idmaket goes into the Tag and
        /// changeParam, its maketname into the visible text.
        /// </summary>
        private void btSR2_Click(object sender, EventArgs e)
        {
            try
            {
                // A null Tag makes ToString throw, and the catch then sets sOld to empty, so the
                // first pick always counts as a change.
                sOld = tbSR2.Tag.ToString();
            }
            catch(Exception)
            {
                sOld = "";
            }
            // Any exception from the dialog or the row lookup ends the click silently; if it comes
            // after the Tag assignment, the Tag and Text may already hold the new template without
            // a changeParam entry.
            try
            {
                VocTemplateSel vs = new VocTemplateSel(true, true)
                {
                    Icon = Icon
                };
                if (vs.ShowDialog(this) == DialogResult.OK)
                {
                    tbSR2.Tag = vs.CurRow["idmaket"].ToString();
                    tbSR2.Text = vs.CurRow["maketname"].ToString();
                    // For example, an old Tag of "5" and a chosen idmaket of "5" leaves IBS_BR2
                    // untouched; choosing "8" records "8".
                    if (sOld != tbSR2.Tag.ToString())
                        if (changeParam.ContainsKey("IBS_BR2"))
                            changeParam["IBS_BR2"] = tbSR2.Tag.ToString();
                        else
                            changeParam.Add("IBS_BR2", tbSR2.Tag.ToString());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same template pick for the third slot, writing IBS_BR3.
        /// </summary>
        private void btSR3_Click(object sender, EventArgs e)
        {
            try
            {
                sOld = tbSR3.Tag.ToString();
            }
            catch (Exception)
            {
                sOld = "";
            }
            try
            {
                VocTemplateSel vs = new VocTemplateSel(true, true)
                {
                    Icon = Icon
                };
                if (vs.ShowDialog(this) == DialogResult.OK)
                {
                    tbSR3.Tag = vs.CurRow["idmaket"].ToString();
                    tbSR3.Text = vs.CurRow["maketname"].ToString();
                    if (sOld != tbSR3.Tag.ToString())
                        if (changeParam.ContainsKey("IBS_BR3"))
                            changeParam["IBS_BR3"] = tbSR3.Tag.ToString();
                        else
                            changeParam.Add("IBS_BR3", tbSR3.Tag.ToString());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same template pick for the fourth slot, writing IBS_BR4.
        /// </summary>
        private void btSR4_Click(object sender, EventArgs e)
        {
            try
            {
                sOld = tbSR4.Tag.ToString();
            }
            catch (Exception)
            {
                sOld = "";
            }
            try
            {
                VocTemplateSel vs = new VocTemplateSel(true, true)
                {
                    Icon = Icon
                };
                if (vs.ShowDialog(this) == DialogResult.OK)
                {
                    tbSR4.Tag = vs.CurRow["idmaket"].ToString();
                    tbSR4.Text = vs.CurRow["maketname"].ToString();
                    if (sOld != tbSR4.Tag.ToString())
                        if (changeParam.ContainsKey("IBS_BR4"))
                            changeParam["IBS_BR4"] = tbSR4.Tag.ToString();
                        else
                            changeParam.Add("IBS_BR4", tbSR4.Tag.ToString());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same template pick for the fifth slot, writing IBS_BR5.
        /// </summary>
        private void btSR5_Click(object sender, EventArgs e)
        {
            try
            {
                sOld = tbSR5.Tag.ToString();
            }
            catch (Exception)
            {
                sOld = "";
            }
            try
            {
                VocTemplateSel vs = new VocTemplateSel(true, true)
                {
                    Icon = Icon
                };
                if (vs.ShowDialog(this) == DialogResult.OK)
                {
                    tbSR5.Tag = vs.CurRow["idmaket"].ToString();
                    tbSR5.Text = vs.CurRow["maketname"].ToString();
                    if (sOld != tbSR5.Tag.ToString())
                        if (changeParam.ContainsKey("IBS_BR5"))
                            changeParam["IBS_BR5"] = tbSR5.Tag.ToString();
                        else
                            changeParam.Add("IBS_BR5", tbSR5.Tag.ToString());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records on every toggle with no comparison, so checking and unchecking again leaves
        /// IBS_SENDMES present with "0"; sOld is used as scratch here and no longer holds any text
        /// box value afterwards.
        /// </summary>
        private void cbSend_CheckedChanged(object sender, EventArgs e)
        {
            sOld = cbSend.Checked ? "1" : "0";
            if (changeParam.ContainsKey("IBS_SENDMES"))
                changeParam["IBS_SENDMES"] = sOld;
            else
                changeParam.Add("IBS_SENDMES", sOld);
        }

        private void cbPost_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecked maps to "2", not "0" as in the other check boxes.
            sOld = cbPost.Checked ? "1" : "2";
            if (changeParam.ContainsKey("IBS_ONPOST"))
                changeParam["IBS_ONPOST"] = sOld;
            else
                changeParam.Add("IBS_ONPOST", sOld);
        }

        private ToolTip toolTipD5;

        /// <summary>
        /// Shows the hint only while the field's inner TextBox is painted Tomato; in any other
        /// colour mouse moves do nothing.
        /// </summary>
        private void tbD5_MouseMove(object sender, MouseEventArgs e)
        {
            // The colour comparison is exact, so a highlight in a nearly identical colour would
            // not show the hint.
            if (tbD5.TextBox.BackColor == Color.Tomato)
            {
                // Создаем объект ToolTip
                if (toolTipD5 == null)
                    toolTipD5 = new ToolTip();
                // The tooltip is created lazily on the first highlighted move and kept in the
                // field, so no new ToolTip object is made on later moves.
                var toolTip1 = toolTipD5;

                // int AutoPopDelay - период времени в мс в течении которого ToolTip виден когда курсор над объектом.
                const int MyAutoPopDelay = 1000;

                // The same ToolTip is reused on every mouse move while the field is highlighted.
                toolTip1.Show(CommonResource.mEnterNpp, tbD5, 50, 15, MyAutoPopDelay);
            }
        }



        /// <summary>
        /// Запуск сохранения данных в Экселе
        /// </summary>
        public void ToExcel()
        {
            // Passes null EventArgs, so the Excel click handler must not read its event argument.
            btExcel_Click(btExcel, null);
        }

        private void btDel1_Click(object sender, EventArgs e)
        {
            // Tag -1 marks a removed link; it is recorded unconditionally, even if the field was
            // already empty.
            tbC3_2.Tag = -1;
            if (changeParam.ContainsKey("IBS_GZA1"))
                changeParam["IBS_GZA1"] = tbC3_2.Tag.ToString();
            else
                changeParam.Add("IBS_GZA1", tbC3_2.Tag.ToString());
            // Clears only the display text, while the Tag keeps -1 as the previous value for the
            // next pick.
            tbC3_2.Text = "";
        }

        private void btDel2_Click(object sender, EventArgs e)
        {
            tbC3_3.Tag = -1;
            if (changeParam.ContainsKey("IBS_GZA2"))
                changeParam["IBS_GZA2"] = tbC3_3.Tag.ToString();
            else
                changeParam.Add("IBS_GZA2", tbC3_3.Tag.ToString());
            tbC3_3.Text = "";
        }

        private void btDel3_Click(object sender, EventArgs e)
        {
            tbC3_4.Tag = -1;
            if (changeParam.ContainsKey("IBS_GZB1"))
                changeParam["IBS_GZB1"] = tbC3_4.Tag.ToString();
            else
                changeParam.Add("IBS_GZB1", tbC3_4.Tag.ToString());
            tbC3_4.Text = "";
        }

        private void btDel4_Click(object sender, EventArgs e)
        {
            tbC3_5.Tag = -1;
            if (changeParam.ContainsKey("IBS_GZB2"))
                changeParam["IBS_GZB2"] = tbC3_5.Tag.ToString();
            else
                changeParam.Add("IBS_GZB2", tbC3_5.Tag.ToString());
            tbC3_5.Text = "";
        }
        /// <summary>
        /// Trims and replaces apostrophes with backticks and applies no length limit; for example "
        /// d'or " becomes "d`or".
        /// </summary>
        private string Cut100(string s)
        {
            s = s.Trim();
            s = s.Replace("'", "`");

            return s;
        }

        private void cbAutoMail_CheckedChanged(object sender, EventArgs e)
        {
            sOld = cbAutoMail.Checked ? "1" : "0";
            if (changeParam.ContainsKey("IBS_AUTOMAIL"))
                changeParam["IBS_AUTOMAIL"] = sOld;
            else
                changeParam.Add("IBS_AUTOMAIL", sOld);
        }

        /// <summary>
        /// One handler serves every group's collapse button; sender picks the group, whose height
        /// is 22 when collapsed and otherwise the bottom of its last control plus a margin, and its
        /// collapsed state is copied into Config.
        /// </summary>
        private void btUpPidp_Click(object sender, EventArgs e)
        {
            if (sender == btUpPidp)
            {
                // The expanded height adds the bottoms of tbF6 and tbC45; for example, tbF6 at Y
                // 100 with height 20 and tbC45 at Y 40 with height 20 give 180.
                hgDop.Height = hgDop.Collapsed ? 22 : tbF6.Location.Y + tbF6.Height + tbC45.Location.Y + tbC45.Height;
                Config.Instance.hgDopCollaps = hgDop.Collapsed;
            }

            if (sender == btUpBank)
            {
                // For example, tbF13 at Y 100 with height 20 expands the bank group to 150.
                hgBank.Height = hgBank.Collapsed ? 22 : tbF13.Location.Y + tbF13.Height + 30;
                Config.Instance.hgBankCollaps = hgBank.Collapsed;
            }

            if (sender == btUpDog)
            {
                hgDog.Height = hgDog.Collapsed ? 22 : lbD2.Location.Y + lbD2.Height + 30;
                Config.Instance.hgDogCollaps = hgDog.Collapsed;
            }
            
            if(sender == btUpCons)
            {
                // The lowest visible control decides the height: tbC5 when shown, otherwise tbC20.
                if (tbC5.Visible)
                    hgCons.Height = hgCons.Collapsed ? 22 : tbC5.Location.Y + tbC5.Height + 30;
                else
                    hgCons.Height = hgCons.Collapsed ? 22 : tbC20.Location.Y + tbC20.Height + 30;
                Config.Instance.hgConsCollaps = hgCons.Collapsed;
            }

            if (sender == btUpAvans)
            {
                hgVol.Height = hgVol.Collapsed ? 22 : tbC12.Location.Y + tbC12.Height + 30;
                Config.Instance.hgVolCollaps = hgVol.Collapsed;
            }

            if (sender == btUpTempl)
            {
                hgTemplate.Height = hgTemplate.Collapsed
                    ? 22
                    : tbSP2.Location.Y + tbSP2.Height + 30;
                Config.Instance.hgTemplateCollaps = hgTemplate.Collapsed;
            }

            if (sender == btUpThirdPerson)
            {
                // The third-person and platform groups use a fixed expanded height of 181 instead
                // of one measured from controls.
                hgThirdPerson.Height = hgThirdPerson.Collapsed ? 22 : 181;
                Config.Instance.hgThirdPersonCollaps = hgThirdPerson.Collapsed;
            }

            if (sender == btUpPlatform)
            {
                hgPlatform.Height = hgPlatform.Collapsed ? 22 : 181;
                Config.Instance.hgPlatformCollaps = hgPlatform.Collapsed;
            }
            // Config is saved on every click, including one from a sender that matched none of the
            // buttons.
            Config.Instance.Save();
        }

        private void btP_Click(object sender, EventArgs e)
        {
            VocIBSManager vs = new VocIBSManager(true, true)
            {

            };
            // The dialog is shown without an owner, unlike the other pickers in this form.
            if (vs.ShowDialog() == DialogResult.OK)
            {
                // int.Parse throws if the key column does not hold an integer, and nothing here
                // catches it.
                int idManag = int.Parse(vs.CurRow[vs.KeyField].ToString()) ;
                // New ids are prepended without a duplicate check: "" plus 7 gives "7", then 12
                // gives "12,7", and picking 7 again gives "7,12,7" with two grid rows.
                strManag = (strManag == "") ? idManag.ToString() : idManag.ToString() + "," + strManag;
                fillGrd(strManag);
            }
        }

        /// <summary>
        /// Rebuilds the grid from a comma list and keeps the split ids in lstManag; an empty string
        /// only clears the grid and leaves lstManag as it was.
        /// </summary>
        public void fillGrd(string sm)
        {
            grdManag.Rows.Clear();
            if (sm == "")
            {
                return;
            }
            lstManag = sm.Split(',').ToList();
            foreach (var s in lstManag)
            {
                // A "0" entry is kept in lstManag but gets no row, so "12,0,7" shows rows for 12
                // and 7 only.
                if (s == "0")
                    continue;
                var indx = grdManag.Rows.Add(s);
                grdManag[0, indx].Value =  s;
                // Each row costs one lookup of the manager's name by id, with the id in column 0
                // and the name in column 1.
                grdManag[1, indx].Value = km.GetStringNE("select fio from ibs_manager where idmanager = {0}", s);
            }
        }
    }
}
