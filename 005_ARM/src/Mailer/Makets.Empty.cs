using Common;
using Mailer;
using Npgsql;
using ARM;
using System.Security.Cryptography;
using System.Windows.Forms;
using ESignLib;
using MimeKit.Text;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;

namespace Mailer
{
    public partial class Makets : Form
    {
    }
}
