using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The name mask of a task's file (or of its mail subject): text with the report date's parts
    /// in angle brackets, e.g. "30817_&lt;yyyy_MM_dd&gt;.txt", and &lt;OBJ&gt; for the task's
    /// object code. The window edits a mask and shows the name it gives for today.
    /// </summary>
    public class MaskEditF : KryptonForm
    {
        private static readonly Regex Part = new Regex("<([^<>]+)>");
        private readonly KryptonTextBox txtMask = new KryptonTextBox { Location = new Point(12, 32), Width = 360 };
        private readonly KryptonLabel lblExample = new KryptonLabel { Location = new Point(12, 60), AutoSize = true };
        private readonly bool applayNetMask;

        public string Mask => txtMask.Text;

        public MaskEditF(string taskName, string maketName, string mask, bool applayNetMask)
        {
            this.applayNetMask = applayNetMask;
            Text = applayNetMask ? CommonResource.lblMaskFile : CommonResource.lblMask;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(384, 130);
            MaximizeBox = MinimizeBox = false;
            var lbl = new KryptonLabel { Location = new Point(12, 8), AutoSize = true, Text = string.Join(" - ", new[] { taskName, maketName }.Where(s => !string.IsNullOrEmpty(s))) };
            var ok = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK, Location = new Point(212, 92), Width = 80 };
            var cancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel, Location = new Point(296, 92), Width = 80 };
            txtMask.Text = mask;
            txtMask.TextChanged += (s, e) => ShowExample();
            Controls.AddRange(new Control[] { lbl, txtMask, lblExample, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ShowExample();
        }

        private void ShowExample()
        {
            string name = GetFileNameByMask(txtMask.Text, DateTime.Now, "0");
            lblExample.Text = name;
            lblExample.ForeColor = applayNetMask && name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? Color.Red : Color.Black;
        }

        /// <summary>The name the mask gives for a report date and an object code.</summary>
        public static string GetFileNameByMask(string mask, DateTime date, string objectId)
        {
            return Part.Replace(mask ?? string.Empty, m => m.Groups[1].Value.Equals("OBJ", StringComparison.OrdinalIgnoreCase) ? objectId ?? string.Empty : date.ToString(m.Groups[1].Value));
        }

        /// <summary>The wildcard that finds the files of the mask: each part in brackets as many '?' as its text is long.</summary>
        public static string GetSearchMask(string mask, int objectIdLength)
        {
            if (string.IsNullOrEmpty(mask))
                return string.Empty;
            return Part.Replace(mask, m => new string('?', m.Groups[1].Value.Equals("OBJ", StringComparison.OrdinalIgnoreCase) ? objectIdLength : DateTime.Now.ToString(m.Groups[1].Value).Length));
        }

        public static bool IsExcel(string mask)
        {
            string ext = Path.GetExtension(mask ?? string.Empty).ToLower();
            return ext == ".xls" || ext == ".xlsx";
        }
    }
}
