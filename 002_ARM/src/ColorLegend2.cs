using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM.ViewForms
{
    /// <summary>
    /// The filter of the data analysis by the result codes of the data: a check box per code's colour
    /// (the meter's own data: White), "all" first (Color.Empty). The checks go straight into the
    /// analysis's dictionary; Cancel gives it back as it was.
    /// </summary>
    public class ColorLegend2 : KryptonForm
    {
        private readonly Dictionary<Color, bool> check;
        private readonly Dictionary<Color, bool> copy;
        private readonly DataAnalysis2 owner;
        private readonly KryptonDataGridView grd = new KryptonDataGridView
        {
            Dock = DockStyle.Fill, ColumnHeadersVisible = false, RowHeadersVisible = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            ReadOnly = true, MultiSelect = false, ScrollBars = ScrollBars.None
        };

        public ColorLegend2(Dictionary<Color, bool> checkLocal, DataAnalysis2 dataAnalysis)
        {
            check = checkLocal;
            copy = new Dictionary<Color, bool>(checkLocal);
            owner = dataAnalysis;
            Text = CommonResource.btAnalysisColorsExt;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            grd.Columns.Add(new DataGridViewCheckBoxColumn { Width = 30 });
            grd.Columns.Add("name", "");
            grd.Columns[1].Width = 260;
            var ok = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK, Dock = DockStyle.Left, Width = 110 };
            var cancel = new KryptonButton { Text = CommonResource.btCancel, Dock = DockStyle.Right, Width = 110 };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);
            Controls.Add(grd);
            Controls.Add(bottom);

            Add(Color.Empty, CommonResource.lbFullAll);
            Add(Color.White, CommonResource.RCodeAutoData);
            Add(MainVar.Rcode.BypassFiderData, CommonResource.RCodeBypassFiderData);
            Add(MainVar.Rcode.FromMaketData, CommonResource.RCodeFromMaketData);
            Add(MainVar.Rcode.Manual, CommonResource.RCodeManual);
            Add(MainVar.Rcode.ManualFixed, CommonResource.RCodeManualFixed);
            Add(MainVar.Rcode.CalculatedData, CommonResource.RCodeCalculatedData);
            Add(MainVar.Rcode.CalculatedDataNotFull, CommonResource.RCodeCalculatedDataNotFull);
            Add(MainVar.Rcode.FillData, CommonResource.RCodeFillData);
            Add(MainVar.Rcode.CompensationData, CommonResource.RCodeCompensationData);
            Add(MainVar.Rcode.NotFull, CommonResource.RCodeNotFull);
            Add(MainVar.Rcode.NoData, CommonResource.RCodeNoData);

            grd.CellContentClick += grd_CellContentClick;
            cancel.Click += (s, e) =>
            {
                owner.InitCheckLocal(copy);
                Close();
            };
            ClientSize = new Size(292, grd.RowTemplate.Height * grd.Rows.Count + bottom.Height + 4);
        }

        private void Add(MainVar.Rcode rcode, string text)
        {
            Add(MainVar.Rcode2Color(rcode), text);
        }

        private void Add(Color color, string text)
        {
            bool value;
            check.TryGetValue(color, out value);
            int row = grd.Rows.Add(value, text);
            grd.Rows[row].Cells[1].Style.BackColor = grd.Rows[row].Cells[1].Style.SelectionBackColor = color;
            grd.Rows[row].Cells[1].Style.SelectionForeColor = grd.DefaultCellStyle.ForeColor;
            grd.Rows[row].Tag = color;
        }

        /// <summary>A click switches the code's check; "all" switches every code, and is checked while every code is.</summary>
        private void grd_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != 0 || e.RowIndex < 0)
                return;
            bool state = !(bool)grd.Rows[e.RowIndex].Cells[0].Value;
            grd.Rows[e.RowIndex].Cells[0].Value = state;
            check[(Color)grd.Rows[e.RowIndex].Tag] = state;
            if (e.RowIndex == 0)
                for (int i = 1; i < grd.Rows.Count; i++)
                {
                    grd.Rows[i].Cells[0].Value = state;
                    check[(Color)grd.Rows[i].Tag] = state;
                }
            bool all = grd.Rows.Cast<DataGridViewRow>().Skip(1).All(r => (bool)r.Cells[0].Value);
            grd.Rows[0].Cells[0].Value = all;
            check[Color.Empty] = all;
        }
    }
}
