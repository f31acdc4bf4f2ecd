/*
 * A base tree node with a real id, a type denom and EType; IsFider is true only when TypeDenom is
 * exactly "FIDER".
 */
using System.Windows.Forms;

namespace ARM
{
    public class ecTreeNode : TreeNode
    {
        public int IdReal { get; set; }
        public string TypeDenom { get; set; }
        public int EType { get; set; }
        public bool IsFider { get { return TypeDenom == "FIDER"; } }
    }
}
