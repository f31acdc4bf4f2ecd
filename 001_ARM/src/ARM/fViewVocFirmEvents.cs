/*
 * Loads the parameters of the node selected in the view's tree into the firm form's panels and
 * controls. RefreshTextData leaves edit mode, clears the text boxes in each panel and resets the
 * date pickers and check boxes. It then works out the company role from t_sysparam and
 * ibs_company, reads the node's IBS_ parameters at their latest dates, and adds default rows if
 * none exist. Next it binds the lookup combos to sp_list tables and sends each parameter row
 * through a switch to its control. Coded values are turned into display names by further queries,
 * and the raw code is kept in the control's Tag. SqlText and SqlNumber prepare the values that are
 * formatted into those queries.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;
using System.Drawing;
using System.Data;

namespace ARM 
{
    // Events подформы
    public partial class fViewVocFirm: fBaseViewForm
    {
        /// <summary>
        /// Rebuilds the whole firm view from the database for viewF.selNode. It runs in a fixed
        /// order: reset the edit state, clear the controls, set the role-dependent fields, read the
        /// parameters, bind the combos, fill the controls row by row, and finally set the Excel and
        /// contract buttons. The role fields idRole and idOSR and the manager string strManag are
        /// fields, so later code sees the values this method sets.
        /// </summary>
        public override void RefreshTextData()
        {
            // The edit state is reset before the node is checked, so the form leaves edit mode and
            // the feeder tree is usable again even when there is no node and the method returns
            // early.
            sOld = "";
            strManag = "";
            isEdit = false;
            viewF.isEdit = false;
            viewF.TreeFider.Enabled = true;
            // Both refresh calls run only after isEdit is false, so RefreshControlEn receives true
            // here.
            RefreshButtonEn();
            RefreshControlEn(!isEdit);
            // changeParam is emptied before any control is filled, so the list starts empty for
            // the newly loaded node.
            changeParam.Clear();

            // selNod starts as "0", but that value is never used. Either the node name replaces
            // it, or the catch below returns first.
            string qry = "";
            string selNod = "0";
            // The fixed dd.MM.yyyy format and the invariant culture are used only by the three
            // contract-date cases, so parsing them does not depend on the machine's regional
            // settings.
            string fDate = "dd.MM.yyyy";
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

            try
            {
                // If viewF.selNode is null, reading Name throws and the method returns. The panels
                // then still show the previous node's values, although edit mode has already been
                // switched off.
                selNod = viewF.selNode.Name;
            }
            catch (Exception)
            {
                // гуляем мимо
                return;
            }

            //зачистка данных для панели Фирма
            foreach (Control tc in panFirma.Controls)
            {
                // The as-cast gives null for any child that is not a KryptonTextBox, so only text
                // boxes are cleared here. Combos, date pickers and check boxes are handled
                // separately further down. Setting Tag to null removes any code stored for the
                // previous node, so none of it remains when the new node lacks that parameter.
                KryptonTextBox tb = tc as KryptonTextBox;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Tag = null;
                }
            }

            //зачистка данных для панели Платник
            foreach (Control tc in panP.Controls)
            {
                // Same clearing pattern as the firm panel, applied to panP.
                KryptonTextBox tb = tc as KryptonTextBox;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Tag = null;
                }
            }

            //зачистка данных для панели Бухгалтерия
            foreach (Control tc in panB.Controls)
            {
                // Same clearing pattern, applied to panB.
                KryptonTextBox tb = tc as KryptonTextBox;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Tag = null;
                }
            }

            //зачистка данных для панели Документы
            foreach (Control tc in gbDog.Panel.Controls)
            {
                // The group controls gbDog, gdVol, gbTemplate and gdCons are walked through their
                // Panel.Controls collections, because that is where this code finds their text
                // boxes.
                KryptonTextBox tb = tc as KryptonTextBox;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Tag = null;
                }
            }
            // соглашения обнуляются до текущей даты
            tbD2d.Value = DateTime.Now;
            tbD3d.Value = DateTime.Now;
            // The end-date picker defaults to one month after today, and the other two to today.
            // These defaults stay only when the matching date rows are missing. A failed parse in
            // those cases sets the picker to today, not to a month ahead.
            tbD4d.Value = DateTime.Now.AddMonths(1);

            //зачистка данных для панели Объемы
            foreach (Control tc in gdVol.Panel.Controls)
            {
                // Clears the volume panel's text boxes in the same way. The advance and
                // distribution fields filled later by IBS_AVANS* and IBS_RASPRED* start empty.
                KryptonTextBox tb = tc as KryptonTextBox;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Tag = null;
                }
            }

            //зачистка данных для панели Шаблоны
            foreach (Control tc in gbTemplate.Panel.Controls)
            {
                // Clears the template panel's text boxes and their Tags. The template cases below
                // only refill boxes whose parameter row exists.
                KryptonTextBox tb = tc as KryptonTextBox;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Tag = null;
                }
            }

            //зачистка данных для панели Спец условия
            foreach (Control tc in gdCons.Panel.Controls)
            {
                // Clears the special-conditions panel in the same way.
                KryptonTextBox tb = tc as KryptonTextBox;
                if (tb != null)
                {
                    tb.Clear();
                    tb.Tag = null;
                }
            }

            //зачистка данных для панели Перелік керівників
            grdManag.Rows.Clear();

            //зачистка данных для панели Третя Сторона
            foreach (Control tc in pThirdPerson.Controls)
            {
                // Uses an is-check and two casts instead of the as pattern above, with the same
                // effect. The grdManag rows were removed just before this loop, so IBS_MANAGER
                // later fills an empty grid.
                if (tc is KryptonTextBox)
                {
                    (tc as KryptonTextBox).Clear();
                    (tc as KryptonTextBox).Tag = null;
                }
            }
            // The third-party contract date starts at today. IBS_TP_DDOG replaces it only when its
            // value parses.
            tpTPDogDate.Value = DateTime.Now;

            // параметры запуска почты
            cbAutoMail.Checked = false;
            // All three mail check boxes start unchecked. A node without IBS_SENDMES, IBS_ONPOST
            // or IBS_AUTOMAIL rows therefore shows them unchecked.
            cbSend.Checked = false;
            cbPost.Checked = false;

            // Reads the own company id from t_sysparam. A negative result is raised to 0 on the
            // next line (for example -1 becomes 0), and that id is then used in the ibs_company
            // role query.
            int idCompany = km.GetNumberNE("select val from t_sysparam where paramname = 'COMPANY_ID'");

            idCompany = (idCompany < 0) ? 0 : idCompany;

            // Роль компании для определения возможности изменения атрибутов
            idRole = km.GetNumberNE("select typecomp from ibs_company where idcomp = {0} ", idCompany);
            // idRole is clamped the same way. It is a field and must be set before the parameter
            // loop, because IBS_OPERATOR and the IBS_GZ* cases branch on it.
            idRole = (idRole < 0) ? 0 : idRole;

            // With role 2, tbF15 and btSelOSR are locked, tbF15.Tag is set to the string
            // "POSTACH", and idOSR takes the own company id. tbF15's text is later filled from the
            // feeder nodes, not from IBS_OPERATOR.
            if (idRole == 2)
            {
                lbC2.Text = ARM.Properties.CommonResource.txtPostach1;
                tbF15.Tag = "POSTACH";
                tbF15.Enabled = false;
                btSelOSR.Enabled = false;
                idOSR = idCompany;
            }
            else
            {
                // For any other role the operator label is shown, tbF15 is emptied and editable,
                // idOSR is 0, and IBS_OPERATOR later fills tbF15 and tbC5.
                lbC2.Text = ARM.Properties.CommonResource.txtOperator;
                tbF15.Text = "";
                tbF15.Enabled = true;
                btSelOSR.Enabled = true;
                idOSR = 0;
            }

            // Everything from the parameter query to the end of the switch runs inside one try. An
            // exception anywhere stops the remaining rows with no message. Only the button updates
            // after the catch still run.
            try
            {
                // параметры
                qry = string.Format(@"SELECT idnode, COALESCE(np.paramval, COALESCE(tp.defval,'')) as paramval, tp.paramdenom 
 FROM sp_typenodeparamset tps  
 JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom  
 LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {0}  
 WHERE  idnode = {0} and tps.typedenom = '{1}' AND tp.paramdenom LIKE 'IBS_%' AND 
    np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {0})", selNod, viewF.selNodeType);
                // For node selNod, each parameter allowed for node type viewF.selNodeType is
                // joined with its definition. Only the t_nodeparam row whose dateVal equals that
                // parameter's latest date for this node is kept, so older dated rows are hidden.
                // COALESCE falls back to defval and then to an empty string. The result is read
                // back below from kn.Tables["tblParams"].
                km.ExecQry(kn, "tblParams", qry);

                // Default rows are added only when the query returned nothing and the tree's
                // selected node has the same TypeDenom as selNodeType. If that node is not a
                // ViewTreeNode, the as-cast gives null, the property access throws, and the outer
                // catch ends the load.
                if (kn.Tables["tblParams"].Rows.Count == 0 && (viewF.TreeFider.SelectedNode as ViewTreeNode).TypeDenom == viewF.selNodeType)
                {
                    // если не делать эту магию, то вообще никаких параметров не будет у фирмы, созданной без мастера.
                    string dt1 = MainVar.DateToDateTimeFormat(DateTime.Now.Date);
                    // Copies every IBS_ definition in sp_typenodeparam into t_nodeparam for this
                    // node, with its defval as the value and today as the date. Rows then exist,
                    // so a later refresh of the same node skips this branch.
                    qry = string.Format(@"INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) 
select {0} as idnode, paramdenom, defval, {1} as dateval 
from sp_typenodeparam where paramdenom like 'IBS_%' ", selNod, dt1);
                    km.ExecCommandNE(qry);

                    qry = string.Format(@"SELECT idnode, COALESCE(np.paramval, COALESCE(tp.defval,'')) as paramval, tp.paramdenom 
 FROM sp_typenodeparamset tps  
 JOIN sp_typenodeparam tp ON tps.paramdenom = tp.paramdenom  
 LEFT JOIN t_nodeparam np ON tps.paramdenom = np.paramdenom AND np.idnode = {0}  
 WHERE idnode = {0} and tps.typedenom = '{1}' AND tp.paramdenom LIKE 'IBS_%' AND 
    np.dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = tps.paramdenom AND nph.idnode = {0})", selNod, viewF.selNodeType);
                    // The same select runs again so that the rows just inserted fill tblParams
                    // before the loop reads it.
                    km.ExecQry(kn, "tblParams", qry);
                }


                // параметры 
                km.ExecQry(kn, "tblCAT", "select val, name_param from sp_list where denom = 'IBS_CONS_CAT' ");
                // Each sp_list denom fills its own table of val and name_param pairs under a
                // separate name. The combos below take these tables as data sources.
                km.ExecQry(kn, "tblPAY", "select val, name_param from sp_list where denom = 'IBS_PAY' ");
                km.ExecQry(kn, "tblOBJ", "select val, name_param from sp_list where denom = 'IBS_OBJ' ");
                km.ExecQry(kn, "tblBASE", "select val, name_param from sp_list where denom = 'IBS_BASE' ");
                km.ExecQry(kn, "tblSIGNER", "select val, name_param from sp_list where denom = 'IBS_SIGNER' ");
                km.ExecQry(kn, "tblSIGNER2", "select val, name_param from sp_list where denom = 'IBS_SIGNER2' ");
                km.ExecQry(kn, "tblAREA", "select val, name_param from sp_list where denom = 'IBS_AREA' ");
                km.ExecQry(kn, "tblLIABILITY", "select val, name_param from sp_list where denom = 'IBS_LIABILITY' ");
                km.ExecQry(kn, "tblFIRMTYPE", "select val, name_param from sp_list where denom = 'IBS_FIRM_TYPE' ");

                // заполняем платформы для тарифа и задолженности
                fillPlatform();

                // подтягиваем комобо со значениями - категории договора
                tbC1.DataSource = kn.Tables["tblCAT"];
                // Each combo shows name_param and keeps val as its value. Its Tag is set to the
                // string "1", which stays unless its parameter row is found and carries a
                // non-empty code.
                tbC1.DisplayMember = "name_param";
                tbC1.ValueMember = "val";
                // The loop may later replace the combo's Text through its own lookup query. The
                // binding mainly supplies the list the user can choose from.
                tbC1.Tag = "1";

                // подтягиваем комобо со значениями - порядки оплаты
                tbC2.DataSource = kn.Tables["tblPAY"];
                tbC2.DisplayMember = "name_param";
                tbC2.ValueMember = "val";
                tbC2.Tag = "1";

                // подтягиваем комобо со значениями - формы собственности
                cbFirmType.DataSource = kn.Tables["tblFIRMTYPE"];
                cbFirmType.DisplayMember = "name_param";
                cbFirmType.ValueMember = "val";
                cbFirmType.Tag = "1";

                // tbC46 is bound to the IBS_OBJ list in the same way, and tbC14 further down to
                // IBS_AREA.
                tbC46.DataSource = kn.Tables["tblOBJ"];
                tbC46.DisplayMember = "name_param";
                tbC46.ValueMember = "val";
                tbC46.Tag = "1";

                // подтягиваем комобо со значениями - Диючий на підставі 
                tbC44.DataSource = kn.Tables["tblBASE"];
                tbC44.DisplayMember = "name_param";
                tbC44.ValueMember = "val";
                tbC44.Tag = "1";

                // подтягиваем комобо со значениями - Ким підписано з Постачальником
                tbC43.DataSource = kn.Tables["tblSIGNER"];
                tbC43.DisplayMember = "name_param";
                tbC43.ValueMember = "val";
                tbC43.Tag = "1";

                // подтягиваем комобо со значениями - Ким підписано з Замовником
                tbC432.DataSource = kn.Tables["tblSIGNER2"];
                tbC432.DisplayMember = "name_param";
                tbC432.ValueMember = "val";
                tbC432.Tag = "1";

                tbC14.DataSource = kn.Tables["tblAREA"];
                tbC14.DisplayMember = "name_param";
                tbC14.ValueMember = "val";
                tbC14.Tag = "1";

                // подтягиваем комобо со значениями - Залежність від обмеження постачання електроенергії
                tbC19.DataSource = kn.Tables["tblLIABILITY"];
                tbC19.DisplayMember = "name_param";
                tbC19.ValueMember = "val";
                tbC19.Tag = "1";

                // Each row holds one paramdenom and its current value, and the switch sends it to
                // one control. The query has no ORDER BY, so rows arrive in the database's order.
                // That order matters for the IBS_GZ* cases, which can overwrite or skip tbF15.
                // Names with no case are ignored.
                foreach (DataRow dr in kn.Tables["tblParams"].Rows)
                {

                    switch (dr["paramdenom"].ToString())
                    {
                        case "IBS_MANAGER":
                            // The raw manager value is kept in the strManag field and passed to
                            // fillGrd, after grdManag's rows were removed above.
                            strManag = dr["paramval"].ToString();
                            fillGrd(strManag);
                            break;
                        case "IBS_FULL_NAME":
                            // Plain text cases such as this one copy paramval into their text box
                            // as it is. An empty value leaves the box empty, as it was cleared
                            // above.
                            tbF1.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_POST_ADR":
                            tbF2.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_UR_ADR":
                            tbF3.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_EMAIL":
                            tbF4.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_PHONE":
                            tbF41.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_FIO1":
                            tbF5.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_FIO2":
                            tbF6.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_ENERGO_FIO":
                            tbF7.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_ENERGO_PHONE":
                            tbF8.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_EDRPOU":
                            tbF9.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_INN":
                            tbF10.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_BANK":
                            tbF11.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_BILL":
                            tbF12.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_MFO":
                            tbF13.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AGENT":
                            tbF14.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_PAY":
                            // Lookup pattern also used by IBS_CONS_CAT, IBS_AREA, IBS_LIABILITY,
                            // IBS_SIGNER, IBS_SIGNER2, IBS_BASE and IBS_OBJ. A non-empty code sets
                            // Text from the query on the same sp_list denom and keeps the raw code
                            // in Tag. For example, paramval "3" gives Tag "3" and the name_param
                            // of the row with val '3'. An empty code or an exception sets Text to
                            // "" and Tag to "1".
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // SqlText doubles any apostrophe so the code stays inside the
                                    // quoted literal. For example, a'b is sent as 'a''b'.
                                    tbC2.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_PAY' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC2.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC2.Text = "";
                                    tbC2.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC2.Text = "";
                                tbC2.Tag = "1";
                            }
                            break;
                        case "IBS_FIRM_TYPE":
                            // The firm type is selected by value through the binding, not through
                            // a Text lookup. An empty value does nothing, so cbFirmType keeps the
                            // selection and the Tag "1" from the binding. An exception clears Text
                            // and sets Tag to "1".
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    cbFirmType.SelectedValue = dr["paramval"].ToString();
                                    cbFirmType.Tag = dr["paramval"].ToString();
                                }
                            }
                            catch
                            {
                                cbFirmType.Text = "";
                                cbFirmType.Tag = "1";
                            }
                            break;
                        case "IBS_NDOG":
                            tbD1.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_NLIC":
                            tbD5.Text = dr["paramval"].ToString();
                            // The licence number must be word characters, one hyphen, then word
                            // characters, with nothing else. "AB-12" and "-" match. "AB12" and
                            // "A-B-1" do not.
                            Regex pattern = new Regex(@"^\w*-\w*$");
                            // An empty number is never flagged. A non-matching one turns tbD5
                            // Tomato, and a matching one gets tbF1's back colour. The chosen
                            // colour is stored in the oldColor field and then applied to tbD5.
                            if (tbD5.Text != "" && pattern.IsMatch(tbD5.Text) == false)
                            {
                                this.oldColor = System.Drawing.Color.Tomato;
                            }
                            else
                            {
                                this.oldColor = tbF1.BackColor;
                            }         
                            tbD5.StateCommon.Back.Color1 = oldColor;
                            break;
                        case "IBS_DDOG":
                            // The text box keeps the raw string, while the picker parses it
                            // exactly as dd.MM.yyyy. Any other layout, such as slashes or year
                            // first, throws, sets the picker to today and blanks its Text.
                            tbD2.Text = dr["paramval"].ToString();
                            try
                            {
                                tbD2d.Value = DateTime.ParseExact(dr["paramval"].ToString(), fDate, provider);
                            }
                            catch (Exception)
                            {
                                tbD2d.Value = DateTime.Now;
                                tbD2d.Text = "";
                            }
                            break;
                        case "IBS_DBEG_DOG":
                            // Same parse-or-today handling for the contract start date.
                            tbD3.Text = dr["paramval"].ToString();
                            try
                            {
                                tbD3d.Value = DateTime.ParseExact(dr["paramval"].ToString(), fDate, provider);
                            }
                            catch (Exception)
                            {
                                tbD3d.Value = DateTime.Now;
                                tbD3d.Text = "";
                            }
                            break;
                        case "IBS_DEND_DOG":
                            // Same handling for the contract end date. A failed parse here gives
                            // today, not the month-ahead default set earlier.
                            tbD4.Text = dr["paramval"].ToString();
                            try
                            {
                                tbD4d.Value = DateTime.ParseExact(dr["paramval"].ToString(), fDate, provider);
                            }
                            catch (Exception)
                            {
                                tbD4d.Value = DateTime.Now;
                                tbD4d.Text = "";
                            }
                            break;
                        case "IBS_CONS_CAT":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same lookup pattern as IBS_PAY, against the IBS_CONS_CAT
                                    // list.
                                    tbC1.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_CONS_CAT' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC1.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC1.Text = "";
                                    tbC1.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC1.Text = "";
                                tbC1.Tag = "1";
                            }
                            break;
                        case "IBS_AREA":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same lookup pattern, against the IBS_AREA list.
                                    tbC14.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_AREA' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC14.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC14.Text = "";
                                    tbC14.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC14.Text = "";
                                tbC14.Tag = "1";
                            }
                            break;
                        case "IBS_LIABILITY":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same lookup pattern, against the IBS_LIABILITY list.
                                    tbC19.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_LIABILITY' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC19.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC19.Text = "";
                                    tbC19.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC19.Text = "";
                                tbC19.Tag = "1";
                            }
                            break;
                        case "IBS_OPERATOR":
                            // With role 2 this parameter is skipped, so tbF15 keeps whatever the
                            // IBS_GZ* cases write and its Tag stays "POSTACH".
                            if (idRole == 2)
                            {
                                // фактически в строку ничего не вносим 
                            }
                            else
                            {
                                try
                                {
                                    if (dr["paramval"].ToString() != "")
                                    {
                                        // Tag keeps the company id, and tbF15 and tbC5 get that
                                        // ibs_company row's namecomp and descr. SqlNumber turns a
                                        // non-numeric id into NULL, and in SQL idcomp = NULL
                                        // matches no row.
                                        tbF15.Tag = dr["paramval"].ToString();
                                        tbF15.Text = km.GetStringNE(@"select namecomp from ibs_company where idcomp = {0}", SqlNumber(tbF15.Tag.ToString()));
                                        tbC5.Text = km.GetStringNE(@"select descr from ibs_company where idcomp = {0}", SqlNumber(tbF15.Tag.ToString()));
                                    }
                                    else
                                    {
                                        tbF15.Text = "";
                                        tbF15.Tag = "1";
                                        tbC5.Text = ""; // контрагент
                                    }
                                }
                                catch (Exception)
                                {
                                    // On an exception, Tag becomes the integer 0, whereas the
                                    // empty branch stores the string "1". Reading Tag through
                                    // ToString gives "0" in this case.
                                    tbF15.Tag = 0;
                                    tbF15.Text = "";
                                }
                            }
                            break;
                        case "IBS_TARIF":
                            try
                            {
                                // The tariff feeder id goes into Tag and its namefider into Text.
                                // There is no empty check, so an empty id reaches the query as
                                // NULL through SqlNumber. The catch stores the integer 0.
                                tbC3.Tag = dr["paramval"].ToString();
                                tbC3.Text = km.GetStringNE(@"select namefider from t_fiders where idfiders = {0}", SqlNumber(tbC3.Tag.ToString()));
                            }
                            catch (Exception)
                            {
                                tbC3.Tag = 0;
                                tbC3.Text = "";
                            }
                            break;
                        case "IBS_GZA1":
                            try
                            {
                                // Fills tbC3_2 with the feeder name. With role 2 it also finds the
                                // supplier: b is the FIDER child of selNod whose objref equals
                                // this feeder id, c is that node's latest POSTACH value, and tbF15
                                // shows company c's namecomp. This case always overwrites tbF15.
                                tbC3_2.Tag = dr["paramval"].ToString();
                                tbC3_2.Text = km.GetStringNE(@"select namefider from t_fiders where idfiders = {0}", SqlNumber(tbC3_2.Tag.ToString()));
                                if (idRole == 2)
                                {
                                    int b = km.GetNumberNE(@"select idnode from t_conftree where parentref = {0} and typedenom = 'FIDER' and objref = {1} ", selNod, SqlNumber(dr["paramval"].ToString()));
                                    string c = km.GetStringNE(@"select paramval from t_nodeparam np where paramdenom = 'POSTACH' and idnode = {0} 
and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = np.paramdenom AND nph.idnode = {0})", b);

                                    tbF15.Text = km.GetStringNE(@"select namecomp from ibs_company where idcomp = {0} ", SqlNumber(c));
                                }
                            }
                            catch (Exception)
                            {
                                tbC3_2.Tag = 0;
                                tbC3_2.Text = "";
                            }
                            break;
                        case "IBS_GZA2":
                            try
                            {
                                tbC3_3.Tag = dr["paramval"].ToString();
                                tbC3_3.Text = km.GetStringNE(@"select namefider from t_fiders where idfiders = {0}", SqlNumber(tbC3_3.Tag.ToString()));
                                // This case and IBS_GZB1 and IBS_GZB2 look up the supplier only
                                // while tbF15 is still empty. If IBS_GZB1 arrives first and sets a
                                // name, a later IBS_GZA2 keeps it, but a later IBS_GZA1 replaces
                                // it.
                                if (idRole == 2 && tbF15.Text == "")
                                {
                                    int b = km.GetNumberNE(@"select idnode from t_conftree where parentref = {0} and typedenom = 'FIDER' and objref = {1} ", selNod, SqlNumber(dr["paramval"].ToString()));
                                    string c = km.GetStringNE(@"select paramval from t_nodeparam np where paramdenom = 'POSTACH' and idnode = {0} 
and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = np.paramdenom AND nph.idnode = {0})", b);

                                    tbF15.Text = km.GetStringNE(@"select namecomp from ibs_company where idcomp = {0} ", SqlNumber(c));
                                }
                            }
                            catch (Exception)
                            {
                                tbC3_3.Tag = 0;
                                tbC3_3.Text = "";
                            }
                            break;
                        case "IBS_GZB1":
                            try
                            {
                                tbC3_4.Tag = dr["paramval"].ToString();
                                // Same feeder lookup for tbC3_4. The supplier name is taken only
                                // if no earlier feeder row set one.
                                tbC3_4.Text = km.GetStringNE(@"select namefider from t_fiders where idfiders = {0}", SqlNumber(tbC3_4.Tag.ToString()));
                                if (idRole == 2 && tbF15.Text == "")
                                {
                                    int b = km.GetNumberNE(@"select idnode from t_conftree where parentref = {0} and typedenom = 'FIDER' and objref = {1} ", selNod, SqlNumber(dr["paramval"].ToString()));
                                    string c = km.GetStringNE(@"select paramval from t_nodeparam np where paramdenom = 'POSTACH' and idnode = {0} 
and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = np.paramdenom AND nph.idnode = {0})", b);

                                    tbF15.Text = km.GetStringNE(@"select namecomp from ibs_company where idcomp = {0} ", SqlNumber(c));
                                }
                            }
                            catch (Exception)
                            {
                                tbC3_4.Tag = 0;
                                tbC3_4.Text = "";
                            }
                            break;
                        case "IBS_GZB2":
                            try
                            {
                                tbC3_5.Tag = dr["paramval"].ToString();
                                // Same feeder lookup for tbC3_5, with the same condition on tbF15.
                                tbC3_5.Text = km.GetStringNE(@"select namefider from t_fiders where idfiders = {0}", SqlNumber(tbC3_5.Tag.ToString()));
                                if (idRole == 2 && tbF15.Text == "")
                                {
                                    int b = km.GetNumberNE(@"select idnode from t_conftree where parentref = {0} and typedenom = 'FIDER' and objref = {1} ", selNod, SqlNumber(dr["paramval"].ToString()));
                                    string c = km.GetStringNE(@"select paramval from t_nodeparam np where paramdenom = 'POSTACH' and idnode = {0} 
and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = np.paramdenom AND nph.idnode = {0})", b);

                                    tbF15.Text = km.GetStringNE(@"select namecomp from ibs_company where idcomp = {0} ", SqlNumber(c));
                                }
                            }
                            catch (Exception)
                            {
                                tbC3_5.Tag = 0;
                                tbC3_5.Text = "";
                            }
                            break;
                        case "IBS_COSTBAL":
                            try
                            {
                                tbC20.Tag = dr["paramval"].ToString();
                                // Feeder lookup into tbC20 with no supplier check. A failure
                                // stores the integer 0 in Tag.
                                tbC20.Text = km.GetStringNE(@"select namefider from t_fiders where idfiders = {0}", SqlNumber(tbC20.Tag.ToString()));
                            }
                            catch (Exception)
                            {
                                tbC20.Tag = 0;
                                tbC20.Text = "";
                            }
                            break;
                        case "IBS_AVANS1":
                            // The five advance amounts and their dates are copied as raw strings.
                            // Unlike the contract dates, none of these values are parsed.
                            tbC7.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANS2":
                            tbC8.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANS3":
                            tbC9.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANS4":
                            tbC10.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANS5":
                            tbC11.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANSDT1":
                            tbC7d.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANSDT2":
                            tbC8d.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANSDT3":
                            tbC9d.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANSDT4":
                            tbC10d.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_AVANSDT5":
                            tbC11d.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_RASPRED1":
                            // The distribution values are also copied as raw text into their
                            // boxes.
                            tbC12.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_RASPRED2":
                            tbC13.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_RASPRED3":
                            tbC15.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_RASPRED4":
                            tbC16.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_RASPRED5":
                            tbC17.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_CONTROL_TAR":
                            tbC6.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TOLER":
                            tbC18.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_SENDMES":
                            // Only the exact string "1" checks a box. "0", an empty string or " 1"
                            // leave it unchecked.
                            cbSend.Checked = dr["paramval"].ToString() == "1";
                            break;
                        case "IBS_ONPOST":
                            cbPost.Checked = dr["paramval"].ToString() == "1";
                            break;
                        case "IBS_AUTOMAIL":
                            cbAutoMail.Checked = dr["paramval"].ToString() == "1";
                            break;
                        case "IBS_SIGNER":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same lookup pattern as IBS_PAY, against the IBS_SIGNER list.
                                    tbC43.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_SIGNER' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC43.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC43.Text = "";
                                    tbC43.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC43.Text = "";
                                tbC43.Tag = "1";
                            }
                            break;
                        case "IBS_SIGNER2":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same lookup pattern, against the IBS_SIGNER2 list.
                                    tbC432.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_SIGNER2' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC432.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC432.Text = "";
                                    tbC432.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC432.Text = "";
                                tbC432.Tag = "1";
                            }
                            break;
                        case "IBS_POSADA":
                            tbC45.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_BASE":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same lookup pattern, against the IBS_BASE list.
                                    tbC44.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_BASE' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC44.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC44.Text = "";
                                    tbC44.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC44.Text = "";
                                tbC44.Tag = "1";
                            }
                            break;
                        case "IBS_WEB":
                            tbF42.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_OBJ":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same lookup pattern, against the IBS_OBJ list.
                                    tbC46.Text = km.GetStringNE(@"select name_param from sp_list where denom = 'IBS_OBJ' and val = '{0}'", SqlText(dr["paramval"].ToString()));
                                    tbC46.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbC46.Text = "";
                                    tbC46.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbC46.Text = "";
                                tbC46.Tag = "1";
                            }
                            break;
                        case "IBS_OBJADR":
                            tbC462.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_D":
                            tbSD.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_BA1":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Template pattern also used by every IBS_BA*, IBS_BI, IBS_BK,
                                    // IBS_BR*, IBS_A* and IBS_R* case. A non-empty id is looked up
                                    // in ms_maket for maketname, and the raw id goes to Tag. An
                                    // empty id or an exception gives empty Text and Tag "1". The
                                    // id "12" is queried as 12, while "12a" becomes NULL and finds
                                    // no template.
                                    tbS1.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbS1.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbS1.Text = "";
                                    tbS1.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbS1.Text = "";
                                tbS1.Tag = "1";
                            }
                            break;
                        case "IBS_BA2":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbS2.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbS2.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbS2.Text = "";
                                    tbS2.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbS2.Text = "";
                                tbS2.Tag = "1";
                            }
                            break;
                        case "IBS_BA3":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbS3.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbS3.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbS3.Text = "";
                                    tbS3.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbS3.Text = "";
                                tbS3.Tag = "1";
                            }
                            break;
                        case "IBS_BA4":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbS4.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbS4.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbS4.Text = "";
                                    tbS4.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbS4.Text = "";
                                tbS4.Tag = "1";
                            }
                            break;
                        case "IBS_BA5":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbS5.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbS5.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbS5.Text = "";
                                    tbS5.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbS5.Text = "";
                                tbS5.Tag = "1";
                            }
                            break;
                        case "IBS_BI":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same template lookup, filling tbSI.
                                    tbSI.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSI.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSI.Text = "";
                                    tbSI.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSI.Text = "";
                                tbSI.Tag = "1";
                            }
                            break;
                        case "IBS_BK":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSK.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSK.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSK.Text = "";
                                    tbSK.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSK.Text = "";
                                tbSK.Tag = "1";
                            }
                            break;
                        case "IBS_BR":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same template lookup, filling tbSR. The IBS_BR2 to IBS_BR5
                                    // and IBS_BRI cases repeat it for their own boxes.
                                    tbSR.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSR.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSR.Text = "";
                                    tbSR.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSR.Text = "";
                                tbSR.Tag = "1";
                            }
                            break;
                        case "IBS_BR2":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSR2.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSR2.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSR2.Text = "";
                                    tbSR2.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSR2.Text = "";
                                tbSR2.Tag = "1";
                            }
                            break;
                        case "IBS_BR3":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSR3.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSR3.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSR3.Text = "";
                                    tbSR3.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSR3.Text = "";
                                tbSR3.Tag = "1";
                            }
                            break;
                        case "IBS_BR4":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSR4.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSR4.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSR4.Text = "";
                                    tbSR4.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSR4.Text = "";
                                tbSR4.Tag = "1";
                            }
                            break;
                        case "IBS_BR5":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSR5.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSR5.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSR5.Text = "";
                                    tbSR5.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSR5.Text = "";
                                tbSR5.Tag = "1";
                            }
                            break;
                        case "IBS_BRI":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSRI.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSRI.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSRI.Text = "";
                                    tbSRI.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSRI.Text = "";
                                tbSRI.Tag = "1";
                            }
                            break;
                        case "IBS_A1":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same template lookup for tbSA1, with IBS_A2 filling tbSA2.
                                    tbSA1.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSA1.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSA1.Text = "";
                                    tbSA1.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSA1.Text = "";
                                tbSA1.Tag = "1";
                            }
                            break;
                        case "IBS_A2":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSA2.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSA2.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSA2.Text = "";
                                    tbSA2.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSA2.Text = "";
                                tbSA2.Tag = "1";
                            }
                            break;
                        case "IBS_R1":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    // Same template lookup for tbSP1, with IBS_R2 filling tbSP2.
                                    tbSP1.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSP1.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSP1.Text = "";
                                    tbSP1.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSP1.Text = "";
                                tbSP1.Tag = "1";
                            }
                            break;
                        case "IBS_R2":
                            try
                            {
                                if (dr["paramval"].ToString() != "")
                                {
                                    tbSP2.Text = km.GetStringNE(@"select maketname from ms_maket where idmaket = {0}", SqlNumber(dr["paramval"].ToString()));
                                    tbSP2.Tag = dr["paramval"].ToString();
                                }
                                else
                                {
                                    tbSP2.Text = "";
                                    tbSP2.Tag = "1";
                                }
                            }
                            catch (Exception)
                            {
                                tbSP2.Text = "";
                                tbSP2.Tag = "1";
                            }
                            break;
                        case "IBS_TP_NAME":
                            // The third-party fields are copied as raw text into the pThirdPerson
                            // boxes, which were cleared earlier.
                            tbTPName.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_ADDR":
                            tbTPAddr.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_EDRPOU":
                            tbTPKode.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_INN":
                            tbTPINN.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_BANK":
                            tbTPBank.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_BILL":
                            tbTPAc.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_MFO":
                            tbTPMFO.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_NDOG":
                            tbTPDogNum.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_DDOG":
                            DateTime tpDogDate;
                            // This date uses TryParse with the current culture, not the fixed
                            // dd.MM.yyyy format, so the accepted layout follows the machine's
                            // settings. A failed parse leaves the picker at today.
                            if (DateTime.TryParse(dr["paramval"].ToString(), out tpDogDate))
                            {
                                tpTPDogDate.Value = tpDogDate;
                            }
                            break;
                        case "IBS_TP_PHONE":
                            tbTPPhone.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_EMAIL":
                            tbTPEMail.Text = dr["paramval"].ToString();
                            break;
                        case "IBS_TP_WEB":
                            tbTPWeb.Text = dr["paramval"].ToString();
                            break;
                        // Parameter names with no case here are read but shown nowhere.
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // The exception is dropped. Rows handled before it stay on screen, and later rows
                // are not shown.
                ;
            }

            // Excel is enabled only when the full name is non-blank after trimming, so "   "
            // disables it. This runs even after an exception or when no rows were found.
            btExcel.Enabled = tbF1.Text.Trim() != "" ? true : false;

            // btDog copies btExcel's state, so both buttons are always enabled or disabled
            // together.
            btDog.Enabled = btExcel.Enabled;
        }

        // значение для строкового литерала SQL
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can be placed between quotes in a formatted
            // SQL string. For example, a'b becomes a''b, and a lone ' becomes ''. A null argument
            // throws, but the callers pass ToString() results.
            return value.Replace("'", "''");
        }

        // значение для числового идентификатора в SQL
        private static string SqlNumber(string value)
        {
            long n;
            // Accepts only text that parses as a long with the default integer style, which allows
            // surrounding spaces and a sign. " 42 " gives "42" and "-7" gives "-7". "12.5", an
            // empty string or a value beyond the long range gives "NULL". Output is formatted with
            // the invariant culture.
            return long.TryParse(value, out n) ? n.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL";
        }

    }
}
