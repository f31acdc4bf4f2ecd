using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The feeder (metering point) editor: its name, types, dates and parameters (t_fiders,
    /// t_fidersparam, t_nodeparam), time zone, transformer ratios (t_fiderskoef), bypass and its
    /// switching journal (t_bypassjournal), opening balance and the node's extra parameters.
    /// </summary>
    public partial class addFider : KryptonForm
    {
        private const string cCALC_DAY = "RECALC_DAY";
        private const string cZONE_SUT = "ZONE_SUT";
        private const string cIS_FIXED = "IS_FIXED";
        private const string cFIXED_DAY = "FIXED_DAY";
        private const string cCOMP_PERCENT = "COMP_PERCENT";
        private const string cCON_POWER = "CON_POWER";
        private const string cMAX_POWER = "MAX_POWER";
        private const string cPHASE_CNT = "PHASE_CNT";
        private const string cZONE_NAME = "ZONE_NAME";
        private const string cZONE_OFFSET = "ZONE_OFFSET";
        private const string cZONE_DST = "ZONE_DST";
        private const string cACCURACY_CLASS_TI = "ACCURACY_CLASS_TI";
        private const string cACCURACY_CLASS_TU = "ACCURACY_CLASS_TU";
        private const string cCALC_DR_IN = "CALC_DR_IN";
        private const string cCALC_DR_OUT = "CALC_DR_OUT";
        private const string cNEK_DR_IN = "NEK_DR_IN";
        private const string cNEK_DR_OUT = "NEK_DR_OUT";
        private const string cBYPASS_FIDER = "BYPASS_FIDER";
        private const string cBYPASS_SUM = "BYPASS_SUM";
        private const string cCONTROL_TAR = "CONTROL_TAR";

        private const string sqlInsertParam = "insert into t_fidersparam (idfiders, paramname, val) values ({0}, '{1}', '{2}')";
        private const string sqlDeleteParam = "delete from t_fidersparam where idfiders = {0} and paramname = '{1}'";
        private static readonly string sqlInsertNodeParam = "insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values ({0}, '{1}', '{2}', " + MainVar.DateToDateFormat(new DateTime(2000, 1, 1)) + ")";
        private const string sqlDeleteNodeParam = "delete from t_nodeparam where idnode = {0} and paramdenom = '{1}'";

        private readonly DM dm;
        private readonly addMode mode;
        private readonly bool readOnly;
        private readonly int parentRef;
        private int idFider;
        private int idNode;
        private int eType;
        private bool chKT;
        private bool chBypass;
        private bool isEICCode = true;
        private string nextstate = "ON";
        private InputRest inputRest;

        /// <summary>The id of the feeder written (a new one after adding).</summary>
        public int FiderId { get { return idFider; } }

        /// <param name="mode">addNew: a new feeder under the node parentRef; changeCur: the feeder id; viewInfo: the feeder id, read only.</param>
        public addFider(DM dm, addMode mode, int id, int parentRef, int eType)
        {
            InitializeComponent();
            this.dm = dm;
            this.mode = mode;
            this.parentRef = parentRef;
            this.eType = eType == 0 ? 1 : eType;
            readOnly = mode == addMode.viewInfo || MainVar.ConfReadOnly;
            Text = mode == addMode.addNew ? Properties.CommonResource.cAddElement : Properties.CommonResource.cEditElem;
            if (mode != addMode.addNew)
            {
                idFider = id;
                idNode = dm.GetNumberNE("select idnode from t_conftree where typedenom = 'FIDER' and objref = {0}", idFider);
            }
        }

        private void Bind(ComboBox cb, string sql, string value, string display)
        {
            DataTable table = dm.ExecQryNE(sql);
            cb.ValueMember = value;
            cb.DisplayMember = display;
            cb.DataSource = table;
        }

        private string Param(string name, string def)
        {
            string val = dm.GetStringNE("select val from t_fidersparam where idfiders = {0} and paramname = '{1}'", idFider, name);
            return val == "" ? def : val;
        }

        private string NodeParam(string name, string def)
        {
            string val = dm.GetStringNE("select paramval from t_nodeparam where idnode = {0} and paramdenom = '{1}' order by dateval desc", idNode, name);
            return val == "" ? def : val;
        }

        private static decimal Dec(string value)
        {
            decimal d;
            return decimal.TryParse(value.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out d) ? d : 0;
        }

        private void addFider_Load(object sender, EventArgs e)
        {
            Bind(cbType, "select idtypefider, nametype from sp_typefiders where idtypefider > 0 order by idtypefider", "idtypefider", "nametype");
            Bind(cbbTypeCalc, "select idtypecalc, nametypecalc from sp_typecalc order by idtypecalc", "idtypecalc", "nametypecalc");
            Bind(cbRes, "select cast(val as int) as idres, paramdescr as nameres from t_sysparam where paramname = 'ETYPE' order by 1", "idres", "nameres");
            Bind(cbbZoneSut, "select distinct idstree, cast(idstree as varchar(20)) as namestree from t_seasons order by 1", "idstree", "namestree");
            cbTimeZone.Items.AddRange(WorldClock.TimeZoneInformation.TimeZones.ToArray());
            isEICCode = dm.Exists("select 1 from information_schema.columns where table_name = 't_fiders' and column_name = 'eiccode'");
            edEICCode.Enabled = isEICCode;

            if (mode == addMode.addNew)
            {
                cbType.SelectedValue = Config.Instance.AddFiderTypeFider;
                cbbTypeCalc.SelectedValue = Config.Instance.AddFiderTypeCalc;
                cbRes.SelectedValue = eType;
                edDTStart.Value = DateTime.Today;
                edSortNum.Text = (dm.GetNumberNE("select coalesce(max(sortnum), 0) + 1 from t_conftree where parentref = {0}", parentRef)).ToString();
                cbPhase.SelectedIndex = 2;
                cbTimeZone.SelectedItem = WorldClock.TimeZoneInformation.CurrentTimeZone;
                rbtApIn.Checked = rbtApOut.Checked = rbtNEKApIn.Checked = rbtNEKApOut.Checked = true;
                cbRes.Enabled = true;
                inputRest = new InputRest(DateTime.Today, 0, 0, 0, 0, readOnly);
            }
            else
            {
                DataTable f = dm.ExecQryNE("select * from t_fiders where idfiders = {0}", idFider);
                if (f == null || f.Rows.Count == 0)
                {
                    Close();
                    return;
                }
                DataRow r = f.Rows[0];
                edName.Text = r["namefider"].ToString();
                if (r["data_set"] != DBNull.Value)
                    edDTStart.Value = Convert.ToDateTime(r["data_set"]);
                cbType.SelectedValue = Convert.ToInt32(r["idtypefider"] == DBNull.Value ? 20 : r["idtypefider"]);
                cbbTypeCalc.SelectedValue = Convert.ToInt32(r["idtypecalc"] == DBNull.Value ? 10 : r["idtypecalc"]);
                eType = Convert.ToInt32(r["etype"] == DBNull.Value ? 1 : r["etype"]);
                cbRes.SelectedValue = eType;
                cbRes.Enabled = false;
                if (isEICCode)
                    edEICCode.Text = r["eiccode"].ToString();
                edSortNum.Text = dm.GetStringNE("select sortnum from t_conftree where idnode = {0}", idNode);
                nudCalcDay.Value = Math.Min(31, Dec(Param(cCALC_DAY, "0")));
                cbbZoneSut.SelectedValue = Convert.ToInt32(Dec(Param(cZONE_SUT, "1001")));
                cbIsFixed.Checked = Param(cIS_FIXED, "0") == "1";
                txtFixedDay.Text = Param(cFIXED_DAY, "");
                edCompensation.Value = Dec(NodeParam(cCOMP_PERCENT, "0"));
                tbConPower.Value = Dec(Param(cCON_POWER, "0"));
                tbMaxPower.Value = Dec(Param(cMAX_POWER, "0"));
                cbPhase.SelectedIndex = Math.Max(0, Math.Min(2, (int)Dec(Param(cPHASE_CNT, "3")) - 1));
                string zone = Param(cZONE_NAME, "");
                cbTimeZone.SelectedItem = WorldClock.TimeZoneInformation.TimeZones.FirstOrDefault(z => z.Name == zone) ?? WorldClock.TimeZoneInformation.CurrentTimeZone;
                cbDSLT.Checked = Param(cZONE_DST, "0") == "1";
                cbbAccuracyClassTI.Text = Param(cACCURACY_CLASS_TI, "");
                cbbAccuracyClassTU.Text = Param(cACCURACY_CLASS_TU, "");
                rbtApIn.Checked = Param(cCALC_DR_IN, "1") != "2";
                rbtAmIn.Checked = !rbtApIn.Checked;
                rbtApOut.Checked = Param(cCALC_DR_OUT, "1") != "2";
                rbtAmOut.Checked = !rbtApOut.Checked;
                rbtNEKApIn.Checked = NodeParam(cNEK_DR_IN, "1") != "2";
                rbtNEKAmIn.Checked = !rbtNEKApIn.Checked;
                rbtNEKApOut.Checked = NodeParam(cNEK_DR_OUT, "1") != "2";
                rbtNEKAmOut.Checked = !rbtNEKApOut.Checked;
                cbControlTar.Checked = Param(cCONTROL_TAR, "0") == "1";
                string bypass = Param(cBYPASS_FIDER, "0");
                edBypass.Tag = Convert.ToInt32(Dec(bypass));
                edBypass.Text = bypass == "0" ? "" : dm.GetStringNE("select namefider from t_fiders where idfiders = {0}", bypass);
                rb_BpSum.Checked = Param(cBYPASS_SUM, "0") == "1";
                rb_BpReplace.Checked = !rb_BpSum.Checked;
                LoadFiderKoef();
                LoadSwitchJournal();
                AddParamFilling();
            }
            cbIsFixed_CheckedChanged(cbIsFixed, EventArgs.Empty);
            cbType.SelectedIndexChanged += cbType_SelectedIndexChanged;
            cbRes.SelectedIndexChanged += cbRes_SelectedIndexChanged;
            cbbTypeCalc.SelectedValueChanged += cbbTypeCalc_SelectedValueChanged;
            cbRes_SelectedIndexChanged(cbRes, EventArgs.Empty);
            chKT = chBypass = false;
            btnOK.Enabled = !readOnly && MainVar.IsEICCodeOK(edEICCode.Text);
        }

        /// <summary>Shows the direction groups the type of calculation and the resource use.</summary>
        private void setEType()
        {
            string typeCalc = cbbTypeCalc.SelectedValue == null ? "10" : cbbTypeCalc.SelectedValue.ToString();
            grDrIn.Enabled = typeCalc != "20";
            grDrOut.Enabled = typeCalc == "20" || typeCalc == "40";
            grNEKIn.Visible = grNEKOut.Visible = eType == 1;
        }

        /// <summary>Checks the required fields, then writes the feeder.</summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (edName.Text.Trim() == "")
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cErrFider1);
                edName.Focus();
                return;
            }
            int sort;
            decimal kt;
            if (!int.TryParse(edSortNum.Text, out sort) || !decimal.TryParse(edKT.Text.Replace(" ", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out kt)
                || new[] { edKtIH, edKtIL, edKtUH, edKtUL }.Any(t => !decimal.TryParse(t.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out kt)))
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cErrAddFider, Properties.CommonResource.pKT + " / N");
                return;
            }
            if (!MainVar.IsEICCodeOK(edEICCode.Text))
            {
                ShowEICCodeErrorHint();
                return;
            }
            if (add())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>The current transformer ratios (the open period of t_fiderskoef).</summary>
        private void LoadFiderKoef()
        {
            DataTable t = dm.ExecQryNE("select ki_h, ki_l, ku_h, ku_l, koef from t_fiderskoef where idfiders = {0} order by dtstart desc", idFider);
            if (t == null || t.Rows.Count == 0)
                return;
            DataRow r = t.Rows[0];
            edKtIH.Text = r["ki_h"].ToString();
            edKtIL.Text = r["ki_l"].ToString();
            edKtUH.Text = r["ku_h"].ToString();
            edKtUL.Text = r["ku_l"].ToString();
            edKT.Text = r["koef"].ToString();
            foreach (var tb in new[] { edKtIH, edKtIL, edKtUH, edKtUL, edKT })
            {
                tb.Text = tb.Text.Replace(",", ".");
                tb.ReadOnly = true;
            }
        }

        /// <summary>The bypass switching journal as periods from ON to OFF; the next state is the opposite of the last.</summary>
        private void LoadSwitchJournal()
        {
            DataTable t = dm.ExecQryNE("select dt, state from t_bypassjournal where idfider = {0} order by dt", idFider);
            var periods = new DataTable();
            periods.Columns.Add("dtBeg", typeof(DateTime));
            periods.Columns.Add("dtEnd", typeof(DateTime));
            DataRow open = null;
            nextstate = "ON";
            if (t != null)
                foreach (DataRow r in t.Rows)
                {
                    if (r["state"].ToString() == "ON")
                    {
                        open = periods.Rows.Add(r["dt"], DBNull.Value);
                        nextstate = "OFF";
                    }
                    else
                    {
                        if (open != null)
                            open["dtEnd"] = r["dt"];
                        open = null;
                        nextstate = "ON";
                    }
                }
            grJournal.DataSource = periods;
            btAddJur.Text = (nextstate == "ON" ? Properties.CommonResource.cOn : Properties.CommonResource.cOff);
            btAddJur.Enabled = edBypass.Text.Length > 0 && !readOnly;
        }

        /// <summary>Writes the bypass feeder and how its data is taken (summed or instead).</summary>
        private void InsertOrUpdateBypass()
        {
            string old = Param(cBYPASS_FIDER, "0") + "|" + Param(cBYPASS_SUM, "0");
            string now = (edBypass.Tag ?? 0) + "|" + (rb_BpSum.Checked ? "1" : "0");
            dm.ExecCommand(sqlDeleteParam, idFider, cBYPASS_FIDER);
            dm.ExecCommand(sqlDeleteParam, idFider, cBYPASS_SUM);
            if (edBypass.Tag != null && edBypass.Tag.ToString() != "0")
            {
                dm.ExecCommand(sqlInsertParam, idFider, cBYPASS_FIDER, edBypass.Tag);
                dm.ExecCommand(sqlInsertParam, idFider, cBYPASS_SUM, rb_BpSum.Checked ? 1 : 0);
            }
            if (old != now && mode == addMode.changeCur)
                chBypass = true;
        }

        private void SaveControlParam()
        {
            dm.ExecCommand(sqlDeleteParam, idFider, cCONTROL_TAR);
            dm.ExecCommand(sqlInsertParam, idFider, cCONTROL_TAR, cbControlTar.Checked ? 1 : 0);
        }

        /// <summary>The meters that give the feeder its data, with their ports.</summary>
        private void LoadDSInformation()
        {
            grdDS.DataSource = dm.ExecQryNE(@"select s.serial, t.nametype, s.dt_start, s.dt_end, p.nameports
from t_schet s left join sp_typeschet t on t.idtypeschet = s.idtypeschet
 left join t_portdescr d on d.idfiders = s.idfiders left join t_ports p on p.idports = d.idports
where s.idfiders = {0} order by s.dt_start", idFider);
        }
    }
}
