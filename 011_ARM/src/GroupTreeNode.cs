/*
 * A tree node whose Name holds a group id, optionally followed by "-" and a fider id.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    public class GroupTreeNode:TreeNode
    {
        public int idGroup { get { return int.Parse(Name); } }
        /// <summary>
        /// "5-12" gives 12 and a Name without "-" gives -1; idGroup needs a Name that is a plain
        /// integer.
        /// </summary>
        public int idFider { get { return Name.Contains("-") ? int.Parse(Name.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries)[1]) : -1; } }

        string nodeType;
        public string NodeType
        {
            get { return nodeType; }
            set { nodeType = value; }
        }

    }
}
