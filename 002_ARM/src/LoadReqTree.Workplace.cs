using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>LoadReqTree: the request points (PORT nodes) of a part of the request tree, for the data analysis.</summary>
    public static partial class LoadReqTree
    {
        /// <summary>The ids (t_ports) of the request points in the node's subtree, comma separated; "" when there are none.</summary>
        public static string GetPortsListStr(ReqTreeNode node)
        {
            var ports = new List<string>();
            Collect(node, ports);
            return string.Join(",", ports.Distinct());
        }

        private static void Collect(TreeNode node, List<string> ports)
        {
            var req = node as ReqTreeNode;
            if (req != null && req.TypeNode == "PORT")
                ports.Add(req.IdReal.ToString());
            foreach (TreeNode child in node.Nodes)
                Collect(child, ports);
        }
    }
}
