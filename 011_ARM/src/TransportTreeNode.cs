/*
 * A tree node carrying NameEnt text; Id is Name converted to an integer, or 0 for a null Name.
 */
using System;
using System.Windows.Forms;

namespace ARM
{
    public class TransportTreeNode : TreeNode
    {

        private string nameEnt;
        public string NameEnt { get { return nameEnt; } set { nameEnt = value; } }

        public int Id
        {
            get
            {
                return Convert.ToInt32(Name);
            }
        }
    }
}
