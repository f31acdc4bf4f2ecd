/*
 * A tree node carrying a real id, a type string, an active flag, a mode number and an IdSchet
 * value, all as plain properties.
 */
using System.Windows.Forms;

namespace ARM
{
    public class ReqTreeNode : TreeNode
    {
        public int IdReal
        {
            get;
            set;
        }
        public string TypeNode
        {
            get;
            set;
        }
        public bool IsActive
        {
            get;
            set;
        }
        public int Mode
        {
            get;
            set;
        }
        public int IdSchet
        {
            get;
            set;
        }


    }
}
