/*
 * A view tree node that also carries an integer IdEnt.
 */
using ARM;

namespace ARM
{
    public class FillTreeNode : ViewTreeNode
    {
        public int IdEnt { get; set; }
    }
}
