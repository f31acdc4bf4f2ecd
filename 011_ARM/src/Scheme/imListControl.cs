using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// The holder of the object trees' image list (ilConfTree): empty at first, DM.LoadTreeImg fills
    /// it with the node types' pictures (sp_typenode) by type name.
    /// </summary>
    public class imListControl : UserControl
    {
        public ImageList ilConfTree = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
    }
}
