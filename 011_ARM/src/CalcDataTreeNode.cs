/*
 * A tree node for calculation data that adds a folder flag and a per-user read-only flag to the
 * fields it inherits.
 */
using System.Windows.Forms;

namespace ARM
{
    public class CalcDataTreeNode : ViewTreeNode
    {
        private bool isDir;
        public bool ReadOnlyForUser;

        public bool IsDir
        {
            get { return isDir; }
            set { isDir = value; }
        }

        public CalcDataTreeNode()
        { }

        public CalcDataTreeNode(string name, string text, int imgIndex, bool isDir)
        {
            Name = name;
            Text = text;
            // One index serves both states, so the icon stays the same when the node is selected.
            ImageIndex = SelectedImageIndex = imgIndex;
            IsDir = isDir;
        }
    }
}
