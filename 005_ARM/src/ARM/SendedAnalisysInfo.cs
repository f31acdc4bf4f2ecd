/*
 * Fills a tree with the analysis results of one task over one day and the log messages behind
 * each. When the form loads, one query reads the task's archive rows for that day. A second query
 * reads the log rows whose session id matches any of those archive ids. Each archive row becomes a
 * coloured top node, with its log messages beneath it in dt order. Both result sets are kept in
 * one shared DataSet.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using ARM.Properties;

namespace ARM
{
    public partial class SendedAnalisysInfo : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        /// <summary>
        /// Each value is a packed ARGB integer that Color.FromArgb turns into the text colour of a
        /// result node.
        /// </summary>
        private enum MaketState { SEND_OK = -6632142, SEND_NOT_FULL = -10496, SEND_NOT_STARTED = -2894893, SEND_ERROR = -47872 } // Состояние макетов
        /// <summary>
        /// Holds the "tblInfo" table (archive rows) and the "tblLog" table (log rows), both filled
        /// by FillGrid.
        /// </summary>
        private DataSet ds = new DataSet();

        private DM dm;
        private int taskId;
        private DateTime date;
        private TrDirs direction;
        private bool maketData;

        private ToolTip tltInfo = new ToolTip();

        public SendedAnalisysInfo()
        {
            taskId = 0;
            maketData = false;
            InitializeComponent();
        }

        public SendedAnalisysInfo(int taskId, DateTime date, TrDirs direction, DM dm, bool maketData)
        {
            this.dm = dm;
            this.taskId = taskId;
            this.date = date;
            this.direction = direction;
            this.maketData = maketData;
            InitializeComponent();
            btnOk.Text = CommonResource.btnClose;
        }

        /// <summary>
        /// Загружает информацию о результатах анализов по заданному заданию в дерево
        /// </summary>
        private void FillGrid()
        {
            // The parameterless constructor leaves taskId at 0, so such a form shows an empty tree
            // and never touches dm.
            if (taskId == 0) return;

            string prc, errDescr;

            // Чтение заданий
            StringBuilder idsStr = new StringBuilder();
            tvInfo.Nodes.Clear();
            TreeNode node;
            // Selects a half-open 24-hour window, from date up to but not including date plus one
            // day. maketData picks whether dt or dtdata is compared.
            string qry = String.Format(
@"
SELECT ismanual, result, dt, dtdata, idarc
FROM ms_archive
WHERE idtask = {0} AND {1} >= {2} AND {1} < {3} AND isdel = 0
ORDER BY dt", 
            taskId, maketData ? "dt" : "dtdata", MainVar.DateToDateFormat(date), MainVar.DateToDateFormat(date.AddDays(1)));
            // On a failed query the tree stays cleared and nothing more is read.
            if (!dm.ExecQry(ds, "tblInfo", qry)) return;

            #region Формирование списка ID результатов анализов

            foreach (DataRow row in ds.Tables["tblInfo"].Rows)
            {
                idsStr.Append(row["idarc"].ToString());
                idsStr.Append(",");
            }
            // With no archive rows there are no ids, so the method returns before building an
            // empty IN list.
            if (idsStr.Length == 0) return;

            // The trailing comma is trimmed, so ids 5 and 7 give "IN (5,7)".
            qry = String.Format("SELECT * FROM d_log WHERE (idapp = {0} OR idports = -13) AND idsession in ({1})",
                106, idsStr.ToString().TrimEnd(new char[] { ',' }));

            dm.ExecQry(ds, "tblLog", qry);

            #endregion Формирование списка ID результатов анализов

            #region Вывод результатов
            string txt = string.Empty;
            Color showColor = Color.Black;
            foreach (DataRow row in ds.Tables["tblInfo"].Rows)
            {
                // Expects at least three colon-separated parts, the second containing '%'. For
                // "x:85%:ok", prc is "85" and errDescr is "ok".
                string[] rs = row["result"].ToString().Split(':');
                prc = rs[1].Substring(0, rs[1].IndexOf('%'));
                errDescr = rs[2];

                // The error prefixes are checked first, so "x:100%:error" counts as an error even
                // at 100 percent. Below 100 means partial, otherwise success.
                if (errDescr.ToLower().StartsWith("ошибка")
                    || errDescr.ToLower().StartsWith("помилка")
                    || errDescr.ToLower().StartsWith("error")
                    || errDescr.ToLower().StartsWith("3"))
                {
                    //ошибка
                    txt = CommonResource.cError;

                    showColor = Color.FromArgb((int)MaketState.SEND_ERROR);
                }
                else if (Convert.ToDouble(prc) < 100)
                {
                    //недогруз
                    txt = CommonResource.txtNoData;

                    showColor = Color.FromArgb((int)MaketState.SEND_NOT_FULL);
                }
                else
                {
                    //макет отправлен
                    txt = direction == TrDirs.SENDING ? CommonResource.txtSendOk :
                                                        CommonResource.txtReceiveOk;

                    showColor = Color.FromArgb((int)MaketState.SEND_OK);
                }

                node = tvInfo.Nodes.Add(String.Format("{0} ({1} {2}) ({3})", Convert.ToDateTime(row["dt"]).ToString(MainVar.cDTime),
                                                                        CommonResource.lblOf,
                                                                        Convert.ToDateTime(row["dtdata"]).ToString(MainVar.cDTime),
                                                                        txt));
                node.ForeColor = showColor;

                // Picks the log rows of this archive id, sorted by dt, to become child nodes.
                DataRow[] rows = ds.Tables["tblLog"].Select(
                    String.Format("idsession = {0}", row["idarc"]), "dt");

                foreach (DataRow r in rows)
                {
                    node.Nodes.Add(r["mes"].ToString());
                }
            }
            #endregion Вывод результатов
        }

        /// <summary>
        /// The same button is the form's CancelButton, so Escape also closes the form.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void DataAnalisysInfo_Load(object sender, EventArgs e)
        {
            FillGrid();
        }
    }
}
