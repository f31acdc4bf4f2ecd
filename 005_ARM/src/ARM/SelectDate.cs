using System;
using System.Windows.Forms;

using ARM.Properties;

namespace ARM
{
    public partial class SelectDate : System.Windows.Forms.Form
    {
        public DateTime Date
        {
            get
            {
                return edDate.Value;
            }
        }

        public SelectDate()
        {
            InitializeComponent();

            SetLang();

            edDate.Value = DateTime.Today;
        }

        public void SetLang()
        {
            Text = CommonResource.txtSelectDate;

            btOK.Text = CommonResource.cOk;
            btCancel.Text = CommonResource.btnClose;

            lDate.Text = CommonResource.lblDate;
        }
    }
}
