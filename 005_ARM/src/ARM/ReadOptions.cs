/*
 * Lets the user choose, for each data table of one meter on one port, whether it is read and how
 * many days back. The constructor loads the stored settings into OldParams, puts one Clone of each
 * into NewParams and shows them in the controls. BtOK_Click writes the controls back into
 * NewParams only. Each control is matched to a setting by its Tag, which holds the table id, so a
 * check box and a depth box with the same Tag edit one ExtMeterParam. Saving is left to the caller
 * through CommitNewParams or CommitOldParams.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ARM
{
    public partial class ReadOptions : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        private readonly int _portId;
        private readonly int _meterId;
        private readonly DM _dm;
        /// <summary>
        /// The form reads these entries but never edits them.
        /// </summary>
        public readonly List<ExtMeterParam> OldParams;
        /// <summary>
        /// Starts with one Clone of each OldParams entry; BtOK_Click edits these and may append new
        /// ones.
        /// </summary>
        public readonly List<ExtMeterParam> NewParams;

        public ReadOptions(DM dm, int portId, int meterId)
        {
            // Must run before SetLang and the Tag loop, because both use the controls it creates.
            InitializeComponent();
            SetLang();
            _portId = portId;
            _meterId = meterId;
            _dm = dm;
            OldParams = ExtMeterParam.GetParams(_dm, _portId, _meterId);
            NewParams = new List<ExtMeterParam>();
            foreach (var param in OldParams)
            {
                NewParams.Add((ExtMeterParam)param.Clone()); 
            }
            foreach (Control cont in groupBoxForParams.Controls)
            {
                if (cont.Tag != null)
                {
                    // Every tagged control has a digit Tag, e.g. "7" for both CBReadQParam and
                    // EDQParamDepth. A table with no stored setting keeps the designer default:
                    // checked or unchecked, and depth 30.
                    var tableId = int.Parse(cont.Tag.ToString());
                    var parm = OldParams.Find((x=>x.IdTable == tableId));
                    if (parm != null)
                    {
                        if (cont is ComponentFactory.Krypton.Toolkit.KryptonCheckBox)
                        {
                            (cont as ComponentFactory.Krypton.Toolkit.KryptonCheckBox).Checked = parm.Active;
                        }
                        else if (cont is ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown)
                        {
                            (cont as ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown).Value = parm.Deep;
                        }
                    }
                }
            }
        }

        public void SetLang()
        {
            Text = Properties.CommonResource.cReadParam;
            groupBoxForParams.Text = Properties.CommonResource.cDataRead;
            kryptonLabel18.Text = Properties.CommonResource.lblReadCounter;
            kryptonLabel15.Text = Properties.CommonResource.lblReadProfile;
            LReadJurnal.Text = Properties.CommonResource.lblReadJournal;
            LReadMultim.Text = Properties.CommonResource.lblReadParams;
            LReadQParam.Text = Properties.CommonResource.lblReadQParams;
            kryptonLabel6.Text = Properties.CommonResource.lblReadGraph;
            kryptonLabel14.Text = Properties.CommonResource.lblReadOnce;
            kryptonLabel16.Text = Properties.CommonResource.lblDepthDay;
            kryptonLabel17.Text = Properties.CommonResource.lblDepthDay;
            kryptonLabel7.Text = Properties.CommonResource.lblDepthDay;
            LJurnalDepth.Text = Properties.CommonResource.lblDepthDay;
            LQParamDepth.Text = Properties.CommonResource.lblDepthDay;
        }

        /// <summary>
        /// BtCancel's designer DialogResult is Cancel, so the form closes with that result and
        /// NewParams still holds the unedited clones.
        /// </summary>
        private void BtCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BtOK_Click(object sender, EventArgs e)
        {
            foreach (Control cont in groupBoxForParams.Controls)
            {
                if (cont.Tag != null)
                {
                    var tableId = int.Parse(cont.Tag.ToString());
                    var parm = NewParams.Find((x=>x.IdTable == tableId));
                    // A table with no stored setting gets a new entry. For tag "7", the first of
                    // its two controls creates it and the second finds it. CBJurnalOneTime (tag
                    // "8") has no depth box, so its new entry keeps Deep 0.
                    if (parm == null)
                    {
                        parm = new ExtMeterParam(_dm)
                        {
                            IdSchet = _meterId,
                            IdPort = _portId,
                            IdTable = (short) tableId,
                            Active = false,
                            Deep = 0
                        };
                        NewParams.Add(parm);
                    }
                    if (cont is ComponentFactory.Krypton.Toolkit.KryptonCheckBox)
                    {
                        parm.Active = (cont as ComponentFactory.Krypton.Toolkit.KryptonCheckBox).Checked;
                    }
                    else if(cont is ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown)
                    {
                        // Drops any fraction of the decimal; the designer caps each depth box at
                        // 999.
                        parm.Deep = (int)(cont as ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown).Value;
                    }
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        public bool  CommitNewParams()
	    {
            bool res = true;
            foreach (var param in NewParams)
            {
                // &= does not short-circuit, so every entry is committed even after one fails. The
                // result is true only if all succeed, and true for an empty list.
                res &= param.CommitUpdate();
            }
            return res;
	    }

        public bool CommitOldParams()
	    {
            bool res = true;
            foreach (var param in OldParams)
            {
                // Same pattern, over the settings as loaded.
                res &= param.CommitUpdate();
            }
            return res;
	    }
    }
}
