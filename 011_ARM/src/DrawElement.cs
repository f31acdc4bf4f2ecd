/*
 * Holds one scheme element: its ids, its type, its rectangle in unscaled scheme coordinates, its
 * colour and its data triples. It is built from a database row or filled field by field, and it
 * can write a user colour back to the database.
 */
using System;
using System.Drawing;
using System.Linq;

namespace ARM
{
    public class DrawElement
    {
        public int Id;
        public int RealId;
        public ElmType Mode;

        public Rectangle Rect;
        public Color Color;
        public System.Collections.ArrayList Hint;
        public ElemState State;

        public DrawElement()
        {
        }

        public DrawElement(System.Data.DataRow elm)
        {
            Id = int.Parse(elm["el_id"].ToString());
            RealId = int.Parse(elm["el_realid"].ToString());
            Mode = (ElmType)int.Parse(elm["el_type"].ToString());
            // A devtype of 1000 overrides the stored el_type and makes the element a switch.
            if (int.Parse(elm["devtype"].ToString()) == 1000)
            {
                Mode = ElmType.etSwitch;
            }
            int x1 = int.Parse(elm["el_x1"].ToString());
            int x2 = int.Parse(elm["el_x2"].ToString());
            int y1 = int.Parse(elm["el_y1"].ToString());
            int y2 = int.Parse(elm["el_y2"].ToString());
            // The row stores two corners, so width and height are differences: x1=10 and x2=50
            // give width 40.
            Rect = new Rectangle(x1, y1, x2 - x1, y2 - y1);
            Hint = SchemeDataModule.GetElemData(this.Id, this.RealId);
            State = Funcs.GetState(this.Hint);
            Color = Funcs.Type2Color(Mode);

            int colorIndx = Convert.ToInt32(elm["el_color"]);
            // A nonzero el_color is a stored ARGB value that replaces the type colour; zero keeps
            // the type colour and the state computed from the data.
            if (colorIndx != 0)
            {
                State = ElemState.UserColored;
                Color = Color.FromArgb(colorIndx);
            }
        }

        public bool CommitColor()
        {
            return SchemeDataModule.localDM.ExecCommand("update sh_elements set el_color = {1} where el_id = {0}", new object[] { this.Id, Color.ToArgb() });
        }

        public bool Contains(int x, int y, float scale)
        {
            return this.Rect.Contains((int)(x * scale), (int)(y * scale));
        }

        /// <summary>
        /// Unlike the row constructor, this does not read el_color, so Color returns to the type
        /// colour.
        /// </summary>
        public void Refresh()
        {
            this.Hint = SchemeDataModule.GetElemData(this.Id, this.RealId);
            this.State = Funcs.GetState(this.Hint);
            this.Color = Funcs.Type2Color(this.Mode);
        }
    }
}
