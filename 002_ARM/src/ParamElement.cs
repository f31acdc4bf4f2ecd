/*
 * Holds one field's output settings for a report parameter: show mode, row, column, sort index,
 * display name, and Krypton editor controls for them.
 */
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;


namespace fensaVel
{
    public class ParamElement
    {
        public enum ShowMode { NotShow = 0, InTitle = 1, InData = 2, InDataOne = 3 };
        public string ElementName, FieldName;
        public ShowMode isShow;
        public int rowNum, colNum, sortInd;
        public KryptonComboBox isShowComp;
        public KryptonNumericUpDown rowNumComp,
           colNumComp, sortIndComp;
    }
}
