/*
 * A Label that shows one DrawElement on a scheme picture. It paints a selection border and lays
 * the element's hint entries out as its own text, a tooltip, and caption labels placed around it
 * on the parent. It also loops an alarm sound while the element is in the Limit1 or Maximum state.
 * Funcs.ReDraw creates one per element node, setting Tag to the element's hint list and Scheme to
 * the owning form. The alarm is started and stopped from OnPaint, so it follows the element state
 * as of the last repaint, and a click silences it until the state leaves the alarm states.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace ARM
{
    public class DrawLabel : Label
    {
        /// <summary>
        /// Element shown by this label. It is null for the update-time label that ReDraw docks at
        /// the bottom, and PlayStop then returns at once.
        /// </summary>
        public DrawElement DrawElement;
        public bool Selected;
        /// <summary>
        /// Alpha applied to caption backgrounds, read from the same elemAlpha setting that
        /// StateToColor uses for the label itself.
        /// </summary>
        public int DataAlpha;
        public int SelectedWidth;
        public Color SelectedColor;
        /// <summary>
        /// Set after the first tooltip is attached, so later paints do not create another ToolTip.
        /// </summary>
        public bool ToolTipWasSet;
        public Schemes Scheme;
        private SoundPlayer player;
        /// <summary>
        /// Becomes true on a click. While it is set, PlayStop will not restart the alarm; PlayStop
        /// clears it once the state leaves Limit1 and Maximum, so the next alarm sounds again.
        /// </summary>
        private bool alarmSilenced;
        /// <summary>
        /// Caption labels this control added to its parent on the last paint. They are owned here
        /// and disposed on the next paint.
        /// </summary>
        private readonly List<Label> captions = new List<Label>();

        public DrawLabel()
        {
            DataAlpha = Config.Instance.elemAlpha;
            SelectedColor = Config.Instance.selectedColor;
            SelectedWidth = Config.Instance.selectedWidth;
            this.Click += OnClick;
            this.DoubleClick += OnDoubleClick;
        }

        /// <summary>
        /// Switch elements get the SwitchState dialog and all others a ColorDialog seeded with the
        /// current back color. Color.Empty stands for a cancelled dialog, so nothing is stored
        /// then. A chosen color marks the element UserColored, which StateToColor renders with the
        /// element's own color, and the scheme form is refreshed.
        /// </summary>
        private void OnDoubleClick(object sender, EventArgs eventArgs)
        {
            var newColor = Color.Empty;

            switch ((ElmType) DrawElement.Mode)
            {
                case ElmType.etSwitch:
                {
                    var form = new ARM.Forms.SwitchState();
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        newColor = form.SelectedColor;
                    }
                    break;
                }
                default:
                {
                    var dlg = new ColorDialog {Color = this.BackColor};
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        newColor = dlg.Color;
                    }
                    break;
                }
            }

            if ( !newColor.IsEmpty )
            {
                this.DrawElement.State = ElemState.UserColored;
                this.DrawElement.Color = newColor;
                this.DrawElement.CommitColor();

                if ( this.Scheme != null )
                {
                    this.Scheme.RefreshScheme();
                }
            }
        }

        /// <summary>
        /// Stopping the player through OnClick keeps a looping alarm from playing on after ReDraw
        /// disposes this label.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            OnClick(null, null);
            base.Dispose(disposing);
        }

        private void OnClick(object sender, EventArgs eventArgs)
        {
            alarmSilenced = true;
            if (player != null)
            {
                player.Stop();
                player = null;
            }
        }

        /// <summary>
        /// Runs on every paint. Example: with useUpdateSignalLimit on and state Limit1, the first
        /// paint loads the configured file, or the built-in resource when soundFile is null, and
        /// loops it; later paints see a player and do nothing. After a click the player is null,
        /// but alarmSilenced blocks a restart.
        /// </summary>
        private void PlayStop()
        {
            if (this.DrawElement == null)
            {
                return;
            }
            if (Config.Instance.useUpdateSignalLimit && (this.DrawElement.State == ElemState.Maximum || this.DrawElement.State == ElemState.Limit1))
            {
                if (player == null && !alarmSilenced)
                {
                    if (Config.Instance.soundFile != null)
                    {
                        player = new SoundPlayer(Config.Instance.soundFile);
                    }
                    else
                    {
                        player = new SoundPlayer(Properties.Resources.alarm);
                    }
                    // A sound file that is gone or unreadable leaves the alarm silent.
                    try
                    {
                        player.Load();
                        player.PlayLooping();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                alarmSilenced = false;
                if (player != null)
                {
                    player.Stop();
                    player = null;
                }
            }
        }

        private void ClearCaptions()
        {
            foreach (var c in captions)
            {
                c.Dispose();
            }
            captions.Clear();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PlayStop();
            if (Selected)
            {
                ControlPaint.DrawBorder(e.Graphics, e.ClipRectangle, SelectedColor, SelectedWidth, ButtonBorderStyle.Solid,
                    SelectedColor, SelectedWidth, ButtonBorderStyle.Solid,
                    SelectedColor, SelectedWidth, ButtonBorderStyle.Solid,
                    SelectedColor, SelectedWidth, ButtonBorderStyle.Solid);
            }

            // Tag holds the hint list as triples. The first item is text and the second a
            // position: -1 adds to the tooltip, while 0 to 4 pick a slot (0 above, 1 right, 2
            // below, 3 left, 4 the label's own text). Entries with the same position are
            // concatenated, and the third item is not read here.
            var lbs = new string[5];
            var arr = (System.Collections.ArrayList)Tag;
            string hint = null;

            if (arr != null)
            {
                for (int i = 0; i < arr.Count; i += 3)
                {
                    if (arr[i + 1].ToString() != "-1")
                        lbs[int.Parse(arr[i + 1].ToString())] += arr[i];
                    else
                        hint += arr[i];
                }
            }

            if (hint != null && !ToolTipWasSet)
            {
                new ToolTip().SetToolTip(this, hint);
                ToolTipWasSet = true;
            }

            if (lbs[4] != null)
            {
                this.TextAlign = ContentAlignment.MiddleLeft;
                this.Text = lbs[4];
            }

            ClearCaptions();
            if (lbs[0] != null)
            {
                // Each paint replaces the caption labels it added to the parent last time;
                // ReDraw also clears them by rebuilding the container.
                var l0 = new Label();
                l0.BackColor = Color.FromArgb(this.DataAlpha, this.BackColor);
                l0.AutoSize = true;
                l0.Font = this.Font;
                l0.Text = lbs[0];
                // Centered above the label. Example: a label at X=100 and width 60 with a caption
                // 40 wide gives X = 100 + 30 - 20 = 110, and Y is the label's top minus the
                // caption height.
                l0.Location = new Point(this.Location.X + (this.Width / 2) - (l0.PreferredWidth / 2), this.Location.Y - l0.PreferredHeight);
                this.Parent.Controls.Add(l0);
                captions.Add(l0);
            }
            if (lbs[2] != null)
            {
                var l2 = new Label();
                l2.AutoSize = true;
                l2.BackColor = Color.FromArgb(this.DataAlpha, this.BackColor);
                l2.Font = this.Font;
                l2.Text = lbs[2];
                l2.Location = new Point(this.Location.X + (this.Width / 2) - (l2.PreferredWidth / 2), this.Location.Y + this.Height);
                this.Parent.Controls.Add(l2);
                captions.Add(l2);
            }
            if (lbs[3] != null)
            {
                var l3 = new Label();
                l3.AutoSize = true;
                l3.BackColor = Color.FromArgb(this.DataAlpha, this.BackColor);
                l3.Font = this.Font;
                l3.Text = lbs[3];
                // The left caption ends at the label's left edge and is vertically centered on it;
                // the right caption below starts at the right edge.
                l3.Location = new Point(this.Location.X - l3.PreferredWidth, this.Location.Y + (this.Height / 2) - (l3.PreferredHeight / 2));
                this.Parent.Controls.Add(l3);
                captions.Add(l3);
            }
            if (lbs[1] != null)
            {
                var l1 = new Label();
                l1.AutoSize = true;
                l1.BackColor = Color.FromArgb(this.DataAlpha, this.BackColor);
                l1.Font = this.Font;
                l1.Text = lbs[1];
                l1.Location = new Point(this.Location.X + this.Width, this.Location.Y + (this.Height / 2) - (l1.PreferredHeight / 2));
                this.Parent.Controls.Add(l1);
                captions.Add(l1);
            }
        }
    }
}
