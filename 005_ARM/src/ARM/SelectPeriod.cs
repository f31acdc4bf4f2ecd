using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

using ARM.Properties;

namespace ARM
{
    public partial class SelectPeriod : KryptonForm
    {
        int _mode = 0;

        /// <summary>
        /// 0 - dates only, 1 - dates + time, 3 - dates + time selectors, 4 - single date, 5 - single date + time selector
        /// </summary>
        public int Mode { 
            get { return _mode; } 
            set {
                switch (value)
                {
                    case 0:
                        dtBeg.CustomFormat = "dd.MM.yyyy";
                        dtEnd.CustomFormat = "dd.MM.yyyy";
                        dtEnd.Size = dtBeg.Size = new System.Drawing.Size(86, dtBeg.Height);
                        Width = 375;
                        selectTimeBeg.Visible = selectTimeEnd.Visible = false;
                        break;
                    case 1:
                        dtBeg.CustomFormat = "dd.MM.yyyy HH:mm";
                        dtEnd.CustomFormat = "dd.MM.yyyy HH:mm";
                        dtEnd.Size = dtBeg.Size = new System.Drawing.Size(117, dtBeg.Height);
                        Width = 400;
                        selectTimeBeg.Visible = selectTimeEnd.Visible = false;
                        break;
                    case 3:
                        dtBeg.CustomFormat = "dd.MM.yyyy";
                        dtEnd.CustomFormat = "dd.MM.yyyy";
                        dtEnd.Size = dtBeg.Size = new System.Drawing.Size(86, dtBeg.Height);
                        Width = 420;
                        selectTimeBeg.Visible = selectTimeEnd.Visible =true;
                        break;
                    case 4:
                        dtBeg.CustomFormat = "dd.MM.yyyy";
                        dtBeg.Size = new System.Drawing.Size(86, dtBeg.Height);
                        Width = 300;
                        selectTimeBeg.Visible = selectTimeEnd.Visible = false;
                        lTo.Visible = dtEnd.Visible = false;
                        break;
                    case 5:
                        dtBeg.CustomFormat = "dd.MM.yyyy";
                        dtBeg.Size = new System.Drawing.Size(86, dtBeg.Height);
                        Width = 300;
                        selectTimeBeg.Visible = true;
                        lTo.Visible = dtEnd.Visible = false;
                        selectTimeEnd.Visible = false;
                        break;
                }
                _mode = value;
            } 
        }

        public DateTime BeginDate
        {
            get
            {
                if (Mode == 3 || Mode == 5) return dtBeg.Value.Date + selectTimeBeg.Value;
                else return dtBeg.Value;
            }
        }

        public DateTime EndDate
        {
            get
            {
                if (Mode == 3 || Mode == 5) return dtEnd.Value.Date + selectTimeEnd.Value;
                else return dtEnd.Value;
            }
        }

        public SelectPeriod()
        {
            InitializeComponent();

            SetLang();

            dtBeg.Value = DateTime.Today;
            dtEnd.Value = DateTime.Today;

            dtBeg.CalendarTodayDate = DateTime.Today;
            dtEnd.CalendarTodayDate = DateTime.Today;

            Mode = 0;
        }

        public SelectPeriod(DateTime d1, DateTime d2)
        {
            InitializeComponent();

            SetLang(); 

            dtBeg.Value = d1;
            dtEnd.Value = d2;

            dtBeg.CalendarTodayDate = DateTime.Today;
            dtEnd.CalendarTodayDate = DateTime.Today;

            Mode = 0;
        }

		public void SetLang()
		{
			Text = CommonResource.txtSelectInterval;
			btOK.Text = CommonResource.btChoose;
			btCancel.Text = CommonResource.btnClose;
			lFrom.Text = CommonResource.lblFrom.Trim();
			lTo.Text = CommonResource.lblTo.Trim();
		}

        private void dtBeg_ValueChanged(object sender, EventArgs e)
        {
            if (dtBeg.Value > dtEnd.Value) dtEnd.Value = dtBeg.Value;
        }
	}
}
