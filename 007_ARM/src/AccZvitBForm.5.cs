using System.Windows.Forms;

namespace ARM
{
    public partial class AccZvitBForm : Form
    {
    }
}
