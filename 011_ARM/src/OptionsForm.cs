/*
 * Builds an options dialog that works directly on the shared Config.Instance object. The
 * constructor sets localized captions, then copies each stored setting into its control, and binds
 * the zone-group combo to rows from the local data module. After that, each control's change
 * handler writes its new value straight back to Config.Instance, so changes are stored as the user
 * makes them. The player field is shared by the play toggle and the closing handler, so a looping
 * sound preview is stopped when the form closes.
 */
using System;
using System.Linq;
using System.IO;
using System.Media;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    public partial class OptionsForm : KryptonForm
    {
        /// <summary>
        /// Holds the most recently created preview player, or null if no preview has been started;
        /// the play toggle and FormClosing both use it to stop looping playback.
        /// </summary>
        SoundPlayer player;
        public OptionsForm()
        {
            InitializeComponent();

            // Captions and the sound dialog's title and filter come from resources before any
            // values are loaded.
            SetLang();
      
            // If the change handlers are already wired when these assignments run, they fire and
            // write the same values back to Config.Instance, which changes nothing.
            this.cbCache.Checked = Config.Instance.useImageCache;
            this.tbRefreshPeriod.Text = Config.Instance.sfRefreshInterval.ToString();            
            // The font size is cast to int only for display, so a stored 9.75 shows as "9".
            this.btnDatasFont.Text = Config.Instance.datasFontName + ", " + ((int)Config.Instance.datasFontSize).ToString();
            
            this.cbtnFider.SelectedColor = Config.Instance.fiderColor;
            this.cbtnMeter.SelectedColor= Config.Instance.meterColor;
            this.cbtnSwitch.SelectedColor = Config.Instance.switchColor;
            // Transparency is kept in steps of ten, one combo item per step, so 70 selects index
            // 7; integer division maps 75 to index 7 as well.
            this.cbAlpha.SelectedIndex = Config.Instance.elemAlpha / 10;
            this.tbSelectedWidth.Text = Config.Instance.selectedWidth.ToString();
            this.cbtnSelectedColor.SelectedColor = Config.Instance.selectedColor;

            this.cbtnState0Color.SelectedColor = Config.Instance.state0Color;

            this.cbUseLastUpdate.Checked = Config.Instance.useLastDate;

            this.cbtnColorLimit1.SelectedColor = Config.Instance.stateLimit1Color;
            this.cbtnColorMaximum.SelectedColor = Config.Instance.stateMaximumColor;
            this.cbUseSignal.Checked = Config.Instance.useUpdateSignal;
            this.cbUseSignalLimit.Checked = Config.Instance.useUpdateSignalLimit;

            // With no stored file, the text box keeps its designer text and Tag stays null, which
            // the play toggle treats as the built-in alarm.
            if (Config.Instance.soundFile != null)
            {
                this.tbSoundFile.Text = Path.GetFileNameWithoutExtension(Config.Instance.soundFile);
                this.tbSoundFile.Tag = Config.Instance.soundFile;
            }

            // The member names are set before DataSource, so binding uses the idstree and name
            // columns from the start.
            cbZoneGroup.DisplayMember = "name";
            cbZoneGroup.ValueMember = "idstree";
            cbZoneGroup.DataSource = SchemeDataModule.localDM.ExecQryNE("select idstree, name from sp_seasonw");
            cbZoneGroup.SelectedValue = Config.Instance.zoneGroup;

            // A stored zone group with no matching row leaves SelectedValue null, so the first row
            // is shown instead; Config.Instance is not changed, because SelectionChangeCommitted
            // fires only on user action.
            if(cbZoneGroup.SelectedValue == null)
                cbZoneGroup.SelectedIndex = 0;            

        }
        public void SetLang()
        {
            this.Text = Properties.CommonResource.txtOptions;
            this.cbCache.Text = Properties.CommonResource.cCacheImg;
            this.btnCleanCache.Text = Properties.CommonResource.btCleanCache;
            this.kryptonLabel1.Text = Properties.CommonResource.cFreqUpdateTree;
            this.cbUseLastUpdate.Text = Properties.CommonResource.cDateSchemeRefresh;

            this.kryptonLabel14.Text = Properties.CommonResource.cDayType;

            this.cbUseSignal.Text = Properties.CommonResource.cSignUpdate;
            this.cbUseSignalLimit.Text = Properties.CommonResource.cSignFirstLimit;
            this.kryptonLabel13.Text = Properties.CommonResource.cSignDisable;


            this.kryptonLabel2.Text = Properties.CommonResource.lblFont1;
            this.kryptonLabel3.Text = Properties.CommonResource.lblColorMeter;
            this.kryptonLabel5.Text = Properties.CommonResource.lblColorFider;
            this.kryptonLabel4.Text = Properties.CommonResource.lblColorSwich;
            this.kryptonLabel6.Text = Properties.CommonResource.cColorTransp;
            this.kryptonLabel7.Text = Properties.CommonResource.cColorElem;
            this.kryptonLabel8.Text = Properties.CommonResource.cWidthSelection;
            this.kryptonLabel10.Text = Properties.CommonResource.cColorState;
            this.kryptonLabel9.Text = Properties.CommonResource.cColorOff;
            this.kryptonLabel11.Text = Properties.CommonResource.cColorFirstLimit;
            this.kryptonLabel12.Text = Properties.CommonResource.cColorMax;

            openWawDialog.Title = Properties.CommonResource.cWawSelect;
            openWawDialog.Filter = Properties.CommonResource.cWawFile;

        }

        /// <summary>
        /// Asks for confirmation with the number of files directly inside the cache folder, then
        /// deletes the folder with everything in it; any exception from counting or deleting goes
        /// to Err.ShowError with the full exception text.
        /// </summary>
        private void kryptonButton2_Click(object sender, EventArgs e)
        {
            try
            {
                if (Directory.Exists(Config.Instance.imageCachePath))
                {
                    DialogResult res = MessageBox.Show(this,
                        string.Format(Properties.CommonResource.cCacheDel, Directory.GetFiles(Config.Instance.imageCachePath).Length),
                        string.Format(Properties.CommonResource.cDirDel, Config.Instance.imageCachePath),
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                    if (res == DialogResult.OK)
                    {
                        // The folder itself is removed, so Directory.Exists is false on the next
                        // click and the empty-cache message is shown instead.
                        Directory.Delete(Config.Instance.imageCachePath, true);
                        MessageBox.Show(Properties.CommonResource.cCacheEmptySuc, Properties.CommonResource.cCleanCache);
                    }
                }
                else
                {
                    MessageBox.Show(Properties.CommonResource.cCacheEmpty, Properties.CommonResource.cCleanCache);
                }
            }
            catch (Exception ex)
            {
                Err.ShowError(Properties.CommonResource.errCleanCache,
                    Properties.CommonResource.txtCleanCache, ex.ToString());
            }
        }

        private void cbCache_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.useImageCache = cbCache.Checked;
        }

        private void btnDatasFont_Click(object sender, EventArgs e)
        {
            // The dialog starts with its default font rather than the stored one; the name and
            // size are saved only when the user confirms with OK.
            FontDialog f1 = new FontDialog();
            DialogResult res = f1.ShowDialog();
            if (res == DialogResult.OK)
            {
                Config.Instance.datasFontName = f1.Font.Name;
                Config.Instance.datasFontSize = f1.Font.Size;
                this.btnDatasFont.Text = Config.Instance.datasFontName + ", " + ((int)Config.Instance.datasFontSize).ToString();
            }
        }

        private void cbtnMeter_SelectedColorChanged(object sender, ColorEventArgs e)
        {
            Config.Instance.meterColor = cbtnMeter.SelectedColor;
        }

        private void cbtnFider_SelectedColorChanged(object sender, ColorEventArgs e)
        {
            Config.Instance.fiderColor = cbtnFider.SelectedColor;
        }

        private void cbtnSwitch_SelectedColorChanged(object sender, ColorEventArgs e)
        {
            Config.Instance.switchColor = cbtnSwitch.SelectedColor;
        }

        private void cbAlpha_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This is the reverse of the constructor's mapping: index 7 stores 70.
            Config.Instance.elemAlpha = this.cbAlpha.SelectedIndex * 10;
        }

        private void cbtnSelectedColor_SelectedColorChanged(object sender, ColorEventArgs e)
        {
            Config.Instance.selectedColor = cbtnSelectedColor.SelectedColor;
        }

        /// <summary>
        /// Parses on every text change. Empty or non-numeric text throws, and the catch puts back
        /// the last stored value; for example, typing "1a" after "1" reverts to "1". That
        /// reassignment raises TextChanged again, and the restored text then parses.
        /// </summary>
        private void tbSelectedWidth_TextChanged(object sender, EventArgs e)
        {
            try
            {
                Config.Instance.selectedWidth = Int32.Parse(tbSelectedWidth.Text);
            }
            catch
            {
                tbSelectedWidth.Text = Config.Instance.selectedWidth.ToString();
            }
        }

        /// <summary>
        /// Works the same way as the selection width: invalid text is replaced by the last stored
        /// interval.
        /// </summary>
        private void tbRefreshPeriod_TextChanged(object sender, EventArgs e)
        {
            try
            {
                Config.Instance.sfRefreshInterval = Int32.Parse(tbRefreshPeriod.Text);
            }
            catch
            {
                tbRefreshPeriod.Text = Config.Instance.sfRefreshInterval.ToString();
            }
        }

        private void cbtnState0Color_SelectedColorChanged(object sender, ColorEventArgs e)
        {
            Config.Instance.state0Color = cbtnState0Color.SelectedColor;
        }


        private void cbUseLastUpdate_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.useLastDate = this.cbUseLastUpdate.Checked;
        }

        private void cbtnColorLimit1_SelectedColorChanged(object sender, ColorEventArgs e)
        {
            Config.Instance.stateLimit1Color = cbtnColorLimit1.SelectedColor;
        }

        private void cbtnColorMaximum_SelectedColorChanged(object sender, ColorEventArgs e)
        {
            Config.Instance.stateMaximumColor = cbtnColorMaximum.SelectedColor;
        }

        private void cbUseSignal_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.useUpdateSignal = cbUseSignal.Checked;
        }

        /// <summary>
        /// Tag and Config.Instance keep the full path, while the text box shows only the file name
        /// without its extension.
        /// </summary>
        private void btnSelectSoundFile_Click(object sender, EventArgs e)
        {
            if (this.openWawDialog.ShowDialog() == DialogResult.OK)
            {
                this.tbSoundFile.Text = Path.GetFileNameWithoutExtension(this.openWawDialog.FileName);
                this.tbSoundFile.Tag = this.openWawDialog.FileName;
                Config.Instance.soundFile = this.openWawDialog.FileName;
            }
        }

        /// <summary>
        /// Clearing Tag makes the play toggle fall back to the built-in alarm, and a null soundFile
        /// matches what the constructor treats as no custom file.
        /// </summary>
        private void btnDefaultSoundFile_Click(object sender, EventArgs e)
        {
            this.tbSoundFile.Text = Properties.CommonResource.cSoundFile;
            this.tbSoundFile.Tag = null;
            Config.Instance.soundFile = null;
        }

        /// <summary>
        /// This is a toggle. Unchecking stops the current player. Checking creates a new player
        /// every time, from the custom path in Tag or from the built-in alarm.
        /// </summary>
        private void btnPlay_CheckedChanged(object sender, EventArgs e)
        {
            if (!btnPlay.Checked)
            {
                if (player != null)
                {
                    player.Stop();
                }
            }
            else if (btnPlay.Checked)
            {
                try
                {
                    if (tbSoundFile.Tag == null)
                    {
                        player = new SoundPlayer(Properties.Resources.alarm);
                    }
                    else
                    {
                        player = new SoundPlayer(tbSoundFile.Tag.ToString());
                    }

                    // Load reads the sound synchronously, so a missing or unreadable file throws
                    // here before looping starts.
                    player.Load();
                    player.PlayLooping();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message);
                    // Unchecking the button raises this handler again in the unchecked branch,
                    // which calls Stop on the player that just failed.
                    btnPlay.Checked = false;
                }
            }
        }

        /// <summary>
        /// Without this stop, a preview started with PlayLooping would keep playing after the form
        /// is gone.
        /// </summary>
        private void OptionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (player != null)
            {
                player.Stop();
            }
        }

        private void cbUseSignalLimit_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.useUpdateSignalLimit = cbUseSignalLimit.Checked;
        }

        private void cbZoneGroup_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The unboxing cast requires the idstree values to be Int32; any other type throws
            // InvalidCastException here.
            Config.Instance.zoneGroup = (int)cbZoneGroup.SelectedValue;
        }
    }
}
