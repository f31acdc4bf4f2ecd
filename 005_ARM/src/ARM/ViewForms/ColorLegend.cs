/*
 * Shows a popup legend that pairs each MainVar.Rcode caption from the common resources with the
 * color that MainVar.Rcode2Color returns for it. The constructor adds one row per code in a fixed
 * order and colors its first cell. On Load the form sizes itself to the rows and centers on its
 * owner. It closes itself once it is deactivated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ARM.ViewForms
{
    public partial class ColorLegend : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        public ColorLegend()
        {
            InitializeComponent();
            int i = grd.Rows.Add(Properties.CommonResource.RCodeAutoData);
            // Only the AutoData row replaces Color.Empty with white. The other rows use whatever
            // Rcode2Color returns.
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.AutoData) == Color.Empty ? Color.White : MainVar.Rcode2Color(MainVar.Rcode.AutoData);
            i = grd.Rows.Add(Properties.CommonResource.RCodeBypassFiderData);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.BypassFiderData);
            i = grd.Rows.Add(Properties.CommonResource.RCodeFromMaketData);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.FromMaketData);
            i = grd.Rows.Add(Properties.CommonResource.RCodeManual);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.Manual);
            i = grd.Rows.Add(Properties.CommonResource.RCodeManualFixed);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.ManualFixed);
            i = grd.Rows.Add(Properties.CommonResource.RCodeCalculatedData);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.CalculatedData);
            i = grd.Rows.Add(Properties.CommonResource.RCodeCalculatedDataNotFull);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.CalculatedDataNotFull);
            i = grd.Rows.Add(Properties.CommonResource.RCodeFillData);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.FillData);
            i = grd.Rows.Add(Properties.CommonResource.RCodeCompensationData);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.CompensationData);
            i = grd.Rows.Add(Properties.CommonResource.RCodeNotFull);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.NotFull);
            i = grd.Rows.Add(Properties.CommonResource.RCodeNoData);
            grd.Rows[i].Cells[0].Style.BackColor = MainVar.Rcode2Color(MainVar.Rcode.NoData);

            // Setting the selection color to the same value keeps a selected row's swatch in its
            // own color instead of the grid's highlight.
            for (int j = 0; j < grd.Rows.Count; j++)
            {
                grd.Rows[j].Cells[0].Style.SelectionBackColor = grd.Rows[j].Cells[0].Style.BackColor;
            }
        }

        /// <summary>
        /// Closing on Deactivate makes the legend disappear as soon as focus moves elsewhere.
        /// </summary>
        private void ColorLegend_Deactivate(object sender, EventArgs e)
        {
            Close();
        }

        private void ColorLegend_Load(object sender, EventArgs e)
        {
            // Every row is taken to be as tall as the first. For example, 11 rows of 22 px give a
            // height of 243.
            int height = grd.Rows[0].Height * grd.Rows.Count + 1;
            int width = grd.Columns[0].Width + 1;
            Size = new Size(width, height);
            // Owner must be set before the form loads, because its location and size are read
            // here.
            Location = new Point(Owner.Location.X + (Owner.Size.Width - Width) / 2, Owner.Location.Y + (Owner.Size.Height - Height) / 2);
        }
    }
}
