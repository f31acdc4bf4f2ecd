using System.Drawing;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>A grid column of TextAndImageCell: text with a small image before it.</summary>
    public class TextAndImageColumn : DataGridViewTextBoxColumn
    {
        public TextAndImageColumn()
        {
            CellTemplate = new TextAndImageCell();
        }
    }

    /// <summary>A text cell that draws its Image at the left, before the text.</summary>
    public class TextAndImageCell : DataGridViewTextBoxCell
    {
        private Image image;

        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                Style.Padding = new Padding(value == null ? 0 : value.Width + 2, 0, 0, 0);
            }
        }

        public override object Clone()
        {
            var cell = (TextAndImageCell)base.Clone();
            cell.image = image;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            if (image != null)
                graphics.DrawImage(image, cellBounds.Left + 1, cellBounds.Top + (cellBounds.Height - image.Height) / 2, image.Width, image.Height);
        }
    }
}
