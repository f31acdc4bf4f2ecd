/*
 * Localizes and mode-switches a form that views and edits a firm record, with sections for the
 * contract, consumption, advances, document templates, managers and platforms. SetLang fills
 * tooltips, captions and grid headers from CommonResource. RefreshButtonEn enables toolbar buttons
 * from isEdit, viewF.isFirma, _state and the manager grid's row count. RefreshControlEn(isV) makes
 * inputs read-only or disabled when isV is true and editable otherwise, then looks up nodeId to
 * decide the auto-mail checkbox. RefreshControlEn reads isEdit for the tbC20 rule, so isEdit
 * should already hold the new mode when it is called.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM {
    public partial class fViewVocFirm : fBaseViewForm {

        //==========================================================================
        public void SetLang() {
            // The four clear buttons btDel1–btDel4 share one tooltip text, and btP and btPPlatform
            // both reuse the add caption.
            toolTip1.SetToolTip(btEdit, CommonResource.btEdit);
            toolTip1.SetToolTip(btSave, CommonResource.btSave);
            toolTip1.SetToolTip(btCancel, CommonResource.btCancel2);
            toolTip1.SetToolTip(btExcel, CommonResource.mnExcelExport);
            toolTip1.SetToolTip(btDog, CommonResource.txtCreateDog);
            toolTip1.SetToolTip(btP, CommonResource.lblAdd);
            toolTip1.SetToolTip(btM, CommonResource.btDelete);
            toolTip1.SetToolTip(btPPlatform, CommonResource.lblAdd);
            toolTip1.SetToolTip(btEPlatform, CommonResource.btEdit);
            toolTip1.SetToolTip(btDel1, CommonResource.btnClean);
            toolTip1.SetToolTip(btDel2, CommonResource.btnClean);
            toolTip1.SetToolTip(btDel3, CommonResource.btnClean);
            toolTip1.SetToolTip(btDel4, CommonResource.btnClean);

            gbFirma.Text = CommonResource.mnFirma;
            lbF1.Text = CommonResource.txtFullName;
            lbF2.Text = CommonResource.txtFullAddr;
            lbF3.Text = CommonResource.txtFullUrAddr;
            lbF4.Text = CommonResource.txtEmail;
            lbF42.Text = CommonResource.txtWeb;
            lbF41.Text = CommonResource.txtTelefon;
            lbF5.Text = CommonResource.txtFioD1;
            lbF6.Text = CommonResource.txtFioD2;
            lbF7.Text = CommonResource.txtFioE1;
            lbF8.Text = CommonResource.txtTelefonE;
            lbF43.Text = CommonResource.txtSignD;
            lbF44.Text = CommonResource.txtSignP;
            lbF14.Text = CommonResource.txtPerson;
            lbF45.Text = CommonResource.txtPosada;
            lbF15.Text = CommonResource.txtDistrib;
            lbF9.Text = CommonResource.txtEDRPOU;
            lbF10.Text = CommonResource.txtINN;
            lbF11.Text = CommonResource.txtBank;
            lbF12.Text = CommonResource.txtBill;
            lbF13.Text = CommonResource.txtMFO;
            lbFirmType.Text = CommonResource.txtFirmType;

            hgDog.Text = CommonResource.lblDogovor;
            lbD1.Text = CommonResource.txtDogNum;
            lbD2.Text = CommonResource.txtDogD3;
            lbD3.Text = CommonResource.txtDogD1;
            lbD4.Text = CommonResource.txtDogD2;
            lbD5.Text = CommonResource.lblLIC;

            hgCons.Text = CommonResource.tabConsumption;
            lbC1.Text = CommonResource.txtCategor;
            lbC2.Text = CommonResource.txtOperator;
            lbC5.Text = CommonResource.txtOperatorE;
            lbC4.Text = CommonResource.txtObj;
            lbC462.Text = CommonResource.cAdresObj;
            lbC3.Text = CommonResource.txtTarifPlan;
            lbC14.Text = CommonResource.lblTradeZone;
            lbC6.Text = CommonResource.lblControlTar;
            lbC18.Text = CommonResource.lblToler;
            lbC19.Text = CommonResource.lblLiability;
            lbC20.Text = CommonResource.lblCostBal;

            lbC3_2.Text = CommonResource.lblGZA1;
            lbC3_3.Text = CommonResource.lblGZA2;
            lbC3_4.Text = CommonResource.lblGZB1;
            lbC3_5.Text = CommonResource.lblGZB2;

            hgVol.Text = CommonResource.lblAvans;
            // Each advance label joins three parts, so lbC7 shows the lblAvans1 text, then " №1/",
            // then the txtDPay text; lbC8 to lbC11 differ only in the number.
            lbC7.Text = CommonResource.lblAvans1 + " №1/" + CommonResource.txtDPay;
            lbC8.Text = CommonResource.lblAvans1 + " №2/" + CommonResource.txtDPay;
            lbC9.Text = CommonResource.lblAvans1 + " №3/" + CommonResource.txtDPay;
            lbC10.Text = CommonResource.lblAvans1 + " №4/" + CommonResource.txtDPay;
            lbC11.Text = CommonResource.lblAvans1 + " №5/" + CommonResource.txtDPay;

            hgTemplate.Text = CommonResource.cTemplates;
            lbS1.Text = CommonResource.lblAvans1 + " №1";
            lbS2.Text = CommonResource.lblAvans1 + " №2";
            lbS3.Text = CommonResource.lblAvans1 + " №3";
            lbS4.Text = CommonResource.lblAvans1 + " №4";
            lbS5.Text = CommonResource.lblAvans1 + " №5";
            lbSA1.Text = CommonResource.cAkt1;
            lbSA2.Text = CommonResource.cAkt2;
            lbSI.Text = CommonResource.cBillItog;
            lbSK.Text = CommonResource.cCorrect;
            lbSR.Text = CommonResource.cBillR + " №1";
            lbSR2.Text = CommonResource.cBillR + " №2";
            lbSR3.Text = CommonResource.cBillR + " №3";
            lbSR4.Text = CommonResource.cBillR + " №4";
            lbSR5.Text = CommonResource.cBillR + " №5";
            lbSRI.Text = CommonResource.cBillRI;
            lbC12.Text = CommonResource.cBillR + " №1";
            lbC13.Text = CommonResource.cBillR + " №2";
            lbC15.Text = CommonResource.cBillR + " №3";
            lbC16.Text = CommonResource.cBillR + " №4";
            lbC17.Text = CommonResource.cBillR + " №5";
            lbSD.Text = CommonResource.lblDogovorTempl;
            lbSP1.Text = CommonResource.cLetter1;
            lbSP2.Text = CommonResource.cLetter2;
            // CalendarTodayDate is captured once, when SetLang runs, so the pickers' "today" mark
            // keeps that moment until SetLang is called again.
            tbD2d.CalendarTodayDate = DateTime.Now;
            tbD3d.CalendarTodayDate = DateTime.Now;
            tbD4d.CalendarTodayDate = DateTime.Now;

            hgManag.Text = CommonResource.colManager;
            cbSend.Text = CommonResource.cbSend;
            cbPost.Text = CommonResource.cbPost;
            cbAutoMail.Text = CommonResource.txtAutoMail;
            colFio.HeaderText = CommonResource.colManager;

            lTPName.Text = CommonResource.cName;
            lTPAddr.Text = CommonResource.cRegAddr;
            lTPKode.Text = CommonResource.txtEDRPOU;
            lTPINN.Text = CommonResource.txtINN;
            lTPBank.Text = CommonResource.txtBank;
            lTPAc.Text = CommonResource.txtBill;
            lTPMFO.Text = CommonResource.txtMFO;
            lTPDogNum.Text = CommonResource.txtDogNum;
            lTPDogDate.Text = CommonResource.txtDogD1;
            lTPEMail.Text = CommonResource.txtEmail;
            lTPPhone.Text = CommonResource.txtTelefon;
            lTPWeb.Text = CommonResource.txtWeb;
            hgPlatform.Text = CommonResource.hgPlatforms;

            // The point column header joins two resource strings with a slash.
            colNameFider.HeaderText = CommonResource.cPoint + "/" + CommonResource.sRP;
            colNamePostach.HeaderText = CommonResource.txtPostach1;
            colNameOSR.HeaderText = CommonResource.txtOperator2;
            colNameClass.HeaderText = CommonResource.colConsClass;
            colNameGr.HeaderText = CommonResource.cGroupAcc;

            colD1.HeaderText = CommonResource.mnStartDate;
            colD2.HeaderText = CommonResource.mnEndDate;
            colNameUser.HeaderText = CommonResource.cUser;
        }
        //==========================================================================
        #region === REFRESH ====
        private void RefreshButtonEn() {
            // Any exception here is swallowed; if it happens part way, for example when viewF is
            // null, the buttons not yet reached keep their previous Enabled state.
            try {
                // Edit is offered only outside edit mode, Save and Cancel only inside it, and all
                // three only when viewF.isFirma is true; btP does not check isFirma.
                btEdit.Enabled = !isEdit && viewF.isFirma;
                btSave.Enabled = isEdit && viewF.isFirma;
                btCancel.Enabled = isEdit && viewF.isFirma;
                btP.Enabled = isEdit;
                // Deleting a manager needs edit mode and at least one row in grdManag.
                btM.Enabled = isEdit && grdManag.Rows.Count > 0;
                // The platform buttons compare _state to the literal "VIEW", so any other state
                // value disables them even in edit mode.
                btPPlatform.Enabled = isEdit && _state == "VIEW";
                btEPlatform.Enabled = isEdit && _state == "VIEW";
            }
            catch (Exception) {
            }
        }

        //==========================================================================
        //==========================================================================
        private void RefreshControlEn(bool isV) {
            // Only direct children that are KryptonTextBox are switched; text boxes nested inside
            // another container on panFirma are not reached by this loop.
            foreach (Control ctrl in panFirma.Controls) {
                KryptonTextBox b = ctrl as KryptonTextBox;
                if (b != null) { b.ReadOnly = isV; }
            }
            foreach (Control ctrl in panP.Controls) {
                KryptonTextBox b = ctrl as KryptonTextBox;
                if (b != null) { b.ReadOnly = isV; }
            }
            foreach (Control ctrl in panB.Controls) {
                KryptonTextBox b = ctrl as KryptonTextBox;
                if (b != null) { b.ReadOnly = isV; }
            }

            // In view mode the plain text boxes tbD2–tbD4 are shown, and in edit mode the date
            // pickers tbD2d–tbD4d take their place, so only one of each pair is visible at a time.
            foreach (Control ctrl in gbDog.Panel.Controls) {
                tbD1.ReadOnly = isV;
                tbD5.ReadOnly = isV;
                tbSD.ReadOnly = isV;

                tbD2.ReadOnly = tbD3.ReadOnly = tbD4.ReadOnly = isV;
                tbD2.Visible = tbD3.Visible = tbD4.Visible = isV;
                tbD2d.Enabled = tbD3d.Enabled = tbD4d.Enabled = !isV;
                tbD2d.Visible = tbD3d.Visible = tbD4d.Visible = !isV;
            }

            foreach (Control ctrl in gdCons.Panel.Controls) {
                KryptonTextBox b = ctrl as KryptonTextBox;
                if (b != null) { b.ReadOnly = isV; }
            }
            foreach (Control ctrl in gdVol.Panel.Controls) {
                KryptonTextBox b = ctrl as KryptonTextBox;
                if (b != null) { b.ReadOnly = isV; }
            }

            foreach (Control ctrl in gbTemplate.Panel.Controls) {
                KryptonTextBox b = ctrl as KryptonTextBox;
                if (b != null) { b.ReadOnly = isV; }
            }

            // Selector controls and buttons are toggled through Enabled rather than ReadOnly, so
            // they are greyed out in view mode.
            tbC1.Enabled = !isV;

            tbC2.Enabled = !isV;
            tbC43.Enabled = !isV;
            tbC432.Enabled = !isV;
            tbC44.Enabled = !isV;
            tbC46.Enabled = !isV;
            tbC462.Enabled = !isV;
            tbC6.Enabled = !isV;
            tbC18.Enabled = !isV;
            tbC14.Enabled = !isV;

            tbC19.Enabled = !isV;

            // The cast to object makes this a reference comparison, so the button is disabled only
            // when tbF15.Tag holds the same string instance as the literal "POSTACH", such as an
            // interned literal stored in Tag.
            btSelOSR.Enabled = (tbF15.Tag != (object)"POSTACH") && !isV;
            btSelRP1.Enabled = !isV;
            btSelG1.Enabled = !isV;
            btSelG2.Enabled = !isV;
            btSelG3.Enabled = !isV;
            btSelG4.Enabled = !isV;
            btDel1.Enabled = !isV;
            btDel2.Enabled = !isV;
            btDel3.Enabled = !isV;
            btDel4.Enabled = !isV;

            cbFirmType.Enabled = !isV;

            // The rule checks isEdit rather than isV. With Tag 2 or "2", ToString gives "2" and
            // tbC20 is enabled. With any other tag, a null tag or isEdit false, tbC20 is disabled.
            // bt20 always follows tbC20.
            if (tbC19.Tag != null && isEdit) {
                tbC20.Enabled = tbC19.Tag.ToString() == "2";
                bt20.Enabled = tbC20.Enabled;
            }
            else {
                tbC20.Enabled = false;
                bt20.Enabled = tbC20.Enabled;
            }
            // These three are forced read-only in both modes. They come after the panel loops so
            // that they override whatever those loops set.
            tbF15.ReadOnly = true;
            tbC3.ReadOnly = true;
            tbC3_2.ReadOnly = true;

            // The template picker buttons, from the advance templates through the contract
            // template, are usable only in edit mode.
            btS1.Enabled = !isV;
            btS2.Enabled = !isV;
            btS3.Enabled = !isV;
            btS4.Enabled = !isV;
            btS5.Enabled = !isV;
            btSK.Enabled = !isV;
            btSI.Enabled = !isV;
            btSR.Enabled = !isV;
            btSR2.Enabled = !isV;
            btSR3.Enabled = !isV;
            btSR4.Enabled = !isV;
            btSR5.Enabled = !isV;
            btSRI.Enabled = !isV;
            btSA1.Enabled = !isV;
            btSA2.Enabled = !isV;
            btSP1.Enabled = !isV;
            btSP2.Enabled = !isV;
            btSD.Enabled = !isV;

            cbPost.Enabled = !isV;
            cbSend.Enabled = !isV;

            // The platform detail fields switch with the same flag. The contract date uses a
            // picker, so Enabled is toggled instead of ReadOnly.
            tbTPName.ReadOnly = isV;
            tbTPAddr.ReadOnly = isV;
            tbTPKode.ReadOnly = isV;
            tbTPINN.ReadOnly = isV;
            tbTPBank.ReadOnly = isV;
            tbTPAc.ReadOnly = isV;
            tbTPMFO.ReadOnly = isV;
            tbTPDogNum.ReadOnly = isV;
            tpTPDogDate.Enabled = !isV;
            tbTPEMail.ReadOnly = isV;
            tbTPPhone.ReadOnly = isV;
            tbTPWeb.ReadOnly = isV;
            // Any failure reading the selected node's name, for example when viewF or selNode is
            // null, falls back to node id "0".
            try {
                nodeId = viewF.selNode.Name;
            }
            catch (Exception) {
                nodeId = "0";
            }
            // nodeId is substituted for {0}. The checkbox is enabled only in edit mode when the
            // node has at least one non-null IBS_AUTOMAIL parameter value. The query runs on every
            // call, including in view mode, because the database call is the left operand's
            // partner in the && only after !isV, so it is skipped when isV is true.
            cbAutoMail.Enabled = !isV && km.GetNumberNE("SELECT count(paramval)  FROM t_nodeparam  WHERE  idnode = {0} and paramdenom = 'IBS_AUTOMAIL' ", nodeId) > 0;
        }

        /// <summary>
        /// Always returns true for this form.
        /// </summary>
        public override bool isTxtMode() => true;
        #endregion
    }
}
