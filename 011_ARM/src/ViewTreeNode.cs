/*
 * Adds Serial, EicCode and a NodeParam table to ecTreeNode and keeps them through cloning.
 */
using System.Collections;

namespace ARM
{
    public class ViewTreeNode : ARM.ecTreeNode
    {
        public long Serial { get; set; }
        public string EicCode { get; set; }
        public Hashtable NodeParam;

        public override object Clone()
        {
            // TreeNode.Clone copies only standard node data, so the added properties are copied
            // here; NodeParam gets a shallow Hashtable copy.
            ViewTreeNode c = (ViewTreeNode)base.Clone();
            c.IdReal = this.IdReal;
            c.TypeDenom = this.TypeDenom;
            c.EType = this.EType;
            c.Serial = this.Serial;
            c.EicCode = this.EicCode;
            c.NodeParam = (this.NodeParam != null) ? (Hashtable)this.NodeParam.Clone() : null;
            return c;
        }
    }
}
