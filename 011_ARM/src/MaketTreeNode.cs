/*
 * Two tree node types with a folder flag and a constructor that fills name, text and both image
 * indexes; MaketTreeNode also carries transport data and an integer id read from Name.
 */
using System;
using System.Windows.Forms;

namespace ARM
{
    public class MaketTreeNode : TreeNode
    {
        public string NameEnt { get; set; }
        public int IdTransport { get; set; }
        public TrDirs Direction { get; set; }
        public bool IsDir { get; set; }
        public int Id
        {
            get
            {
                // Convert.ToInt32 gives 0 for a null Name and throws for text that is not an
                // integer.
                return Convert.ToInt32(Name);
            }
        }

        public MaketTreeNode()
        { }

        public MaketTreeNode(string name, string text, int imgIndex, bool isDir)
        {
            Name = name;
            Text = text;
            ImageIndex = SelectedImageIndex = imgIndex;
            IsDir = isDir;
        }
    }

    public class LossTreeNode : TreeNode
    {
        public bool IsDir { get; set; }

        public LossTreeNode()
        { }

        public LossTreeNode(string name, string text, int imgIndex, bool isDir)
        {
            Name = name;
            Text = text;
            ImageIndex = SelectedImageIndex = imgIndex;
            IsDir = isDir;
        }
    }
}
