/*
 * Edits one bulk meter task and its meter list. The constructor fills the type and relay-state
 * lists and copies a given cMassTask's name, type, settings object and EIC codes into the
 * controls. It also picks the panel that fits the type. With byPart it takes only the codes the
 * source task did not complete, and builds a new task of the same type. Save rebuilds the settings
 * object from the controls, inserts or updates the t_MassTasks row, removes meters whose codes
 * were dropped, then resolves each code to a point and adds it through AddMeters. Typed values
 * reach the SQL as @p parameters through Exec and Scalar, both of which lock dm.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using static ARM.ClientAPI;

namespace ARM
{
    /// <summary>
    /// A bulk meter task (t_MassTasks): its name, its type (read or set the relay, read or set the
    /// power limiter), what a set writes (the relay state and control mode; the limiter's monitored
    /// value, threshold and durations: kept in data as the string of the concentrator's object) and
    /// the EIC codes of its meters. OK writes the task and adds its meters (t_MassFiders) under the
    /// concentrators they hang on (t_MassDCU); the meters whose codes left the list go. A new task
    /// may start from the meters another task did not get done (byPart); viewOnly shows a task.
    /// </summary>
    public class TaskF : KryptonForm
    {
        private readonly DM dm;
        /// <summary>
        /// Holds what Save writes; its id is idTask, and a value at or below zero means a row not
        /// yet inserted.
        /// </summary>
        private cMassTask task;
        private readonly bool viewOnly;

        private readonly KryptonTextBox tbName = new KryptonTextBox { Location = new Point(150, 10), Width = 350 };
        private readonly KryptonComboBox cbType = new KryptonComboBox { Location = new Point(150, 38), Width = 350, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly KryptonPanel panRelay = new KryptonPanel { Location = new Point(0, 66), Size = new Size(510, 56) };
        private readonly KryptonComboBox cbRelayState = new KryptonComboBox { Location = new Point(150, 2), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Relay control mode, 0 to 6, default 4; it is written only for SetRelay tasks.
        /// </summary>
        private readonly KryptonNumericUpDown nudControlMode = new KryptonNumericUpDown { Location = new Point(150, 30), Width = 60, Maximum = 6, Value = 4 };
        private readonly KryptonPanel panLimiter = new KryptonPanel { Location = new Point(0, 66), Size = new Size(510, 112) };
        /// <summary>
        /// Threshold up to 1,000,000 in steps of 100; both durations go up to 86400 s, one day.
        /// </summary>
        private readonly KryptonNumericUpDown nudThreshold = new KryptonNumericUpDown { Location = new Point(150, 2), Width = 100, Maximum = 1000000, Increment = 100, Value = 5000 };
        private readonly KryptonNumericUpDown nudOver = new KryptonNumericUpDown { Location = new Point(150, 30), Width = 100, Maximum = 86400, Value = 60 };
        private readonly KryptonNumericUpDown nudUnder = new KryptonNumericUpDown { Location = new Point(150, 58), Width = 100, Maximum = 86400, Value = 60 };
        /// <summary>
        /// These three give the limiter's monitored_value: logical name, class id and attribute
        /// index, with class and attribute in 0 to 255.
        /// </summary>
        private readonly KryptonTextBox tbObis = new KryptonTextBox { Location = new Point(150, 86), Width = 120, Text = "1.0.1.7.0.255" };
        private readonly KryptonNumericUpDown nudClassId = new KryptonNumericUpDown { Location = new Point(280, 86), Width = 50, Maximum = 255, Value = 3 };
        private readonly KryptonNumericUpDown nudAttr = new KryptonNumericUpDown { Location = new Point(340, 86), Width = 50, Maximum = 255, Value = 2 };
        private readonly KryptonTextBox tbEic = new KryptonTextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
        private readonly KryptonButton btOk = new KryptonButton { Text = CommonResource.btOk, Width = 100 };
        private readonly KryptonButton btCancel = new KryptonButton { Text = CommonResource.btCancel, Width = 100, DialogResult = DialogResult.Cancel };

        /// <param name="idTask">The task (-1: a new one).</param>
        /// <param name="task">The task's values, or the task whose undone meters a new task takes (byPart).</param>
        public TaskF(DM dm, int idTask, cMassTask task, bool viewOnly, bool byPart = false)
        {
            this.dm = dm;
            this.viewOnly = viewOnly;
            string lang = Config.Instance.activeLanguage;
            Text = MainVar.ToLang(lang, "Завдання", "Task", "Задание");
            Icon = Resources.ConfIcon;
            Size = new Size(530, 480);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            var top = new KryptonPanel { Dock = DockStyle.Top, Height = 210 };
            Label(top, CommonResource.cName, 10);
            Label(top, CommonResource.fType, 38);
            Label(panRelay, CommonResource.txtRelayState, 2);
            Label(panRelay, MainVar.ToLang(lang, "Режим керування", "Control mode", "Режим управления"), 30);
            Label(panLimiter, CommonResource.cLimit + ", W", 2);
            Label(panLimiter, MainVar.ToLang(lang, "Перевищення, с", "Over threshold, s", "Превышение, с"), 30);
            Label(panLimiter, MainVar.ToLang(lang, "Нижче порогу, с", "Under threshold, s", "Ниже порога, с"), 58);
            Label(panLimiter, "OBIS / class / attr.", 86);
            Label(top, CommonResource.lEICCode, 186);
            panRelay.Controls.AddRange(new Control[] { cbRelayState, nudControlMode });
            panLimiter.Controls.AddRange(new Control[] { nudThreshold, nudOver, nudUnder, tbObis, nudClassId, nudAttr });
            top.Controls.AddRange(new Control[] { tbName, cbType, panRelay, panLimiter });
            var bottom = new KryptonPanel { Dock = DockStyle.Bottom, Height = 40 };
            btOk.Location = new Point(300, 8);
            btCancel.Location = new Point(410, 8);
            bottom.Controls.AddRange(new Control[] { btOk, btCancel });
            Controls.Add(tbEic);
            Controls.Add(top);
            Controls.Add(bottom);
            AcceptButton = btOk;
            CancelButton = btCancel;

            cbType.DisplayMember = "Value";
            cbType.ValueMember = "Key";
            // The type list is the eTaskType descriptions without None, so TaskType yields None
            // only when nothing is selected.
            cbType.DataSource = EnumExt.GetDescriptionsMap<eTaskType>().Where(t => t.Key != eTaskType.None).ToList();
            cbRelayState.DisplayMember = "Value";
            cbRelayState.ValueMember = "Key";
            // Keys are the ClientAPI strings cConnected and cDisconnected, which Save writes as
            // output_state; ON and OFF are only shown.
            cbRelayState.DataSource = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(cConnected, "ON"), new KeyValuePair<string, string>(cDisconnected, "OFF")
            };
            cbType.SelectedIndexChanged += (s, e) => ShowTypePanel();
            btOk.Click += (s, e) => Save();

            if (task != null)
            {
                tbName.Text = task.name;
                cbType.SelectedValue = task.tp;
                if (task.viewObj is cApiDisconnectControl dc)
                {
                    // Stored values replace the defaults only when present and parseable; for
                    // example, a control_mode of "x" leaves 4.
                    if (!string.IsNullOrEmpty(dc.output_state))
                        cbRelayState.SelectedValue = dc.output_state;
                    if (int.TryParse(dc.control_mode, out int mode))
                        nudControlMode.Value = mode;
                }
                else if (task.viewObj is cApiLimiter lim)
                {
                    // ?? keeps the control's current default when the stored field is null.
                    nudThreshold.Value = lim.threshold_normal ?? nudThreshold.Value;
                    nudOver.Value = lim.min_over_threshold_duration ?? nudOver.Value;
                    nudUnder.Value = lim.min_under_threshold_duration ?? nudUnder.Value;
                    if (lim.monitored_value != null)
                    {
                        tbObis.Text = lim.monitored_value.logical_name;
                        nudClassId.Value = int.TryParse(lim.monitored_value.class_id, out int cid) ? cid : nudClassId.Value;
                        nudAttr.Value = int.TryParse(lim.monitored_value.attribute_index, out int atr) ? atr : nudAttr.Value;
                    }
                }
                // With byPart the codes come from the database: those of the source task not
                // completed, excluded ones included. Otherwise the saved list is used, or an empty
                // one.
                tbEic.Text = byPart ? getNotProcessedEicList(dm, task.id, true) : (task.eicList ?? "");
            }
            // byPart needs a source task, since its name is read here.
            if (byPart)
            {
                tbName.Text = task.name + " (" + MainVar.ToLang(lang, "невиконані", "not done", "невыполненные") + ")";
                // A fresh object leaves the source task as it was; the new one keeps the type and
                // settings object but not the name or codes.
                this.task = new cMassTask { id = -1, tp = task.tp, viewObj = task.viewObj };
            }
            else
                this.task = task ?? new cMassTask { id = -1 };
            // idTask overrides any id the object carried; at or below zero, Save inserts a new
            // row.
            this.task.id = idTask;
            ShowTypePanel();
            // In view mode every editor is disabled and OK is hidden; Save also returns at once in
            // this mode.
            if (viewOnly)
            {
                foreach (Control c in new Control[] { tbName, cbType, panRelay, panLimiter })
                    c.Enabled = false;
                tbEic.ReadOnly = true;
                btOk.Visible = false;
            }
        }

        private static void Label(Control parent, string text, int y)
        {
            parent.Controls.Add(new KryptonLabel { Text = text, Location = new Point(10, y + 2), AutoSize = false, Size = new Size(138, 20) });
        }

        private eTaskType TaskType
        {
            // SelectedValue can be null while the list is bound or empty; anything that is not an
            // eTaskType counts as None.
            get { return cbType.SelectedValue is eTaskType ? (eTaskType)cbType.SelectedValue : eTaskType.None; }
        }

        private void ShowTypePanel()
        {
            // Only SetRelay and SetThreshold have a panel; both sit at the same place and at most
            // one is visible.
            panRelay.Visible = TaskType == eTaskType.SetRelay;
            panLimiter.Visible = TaskType == eTaskType.SetThreshold;
        }

        /// <summary>The task as saved (id, type, name, data, EIC codes).</summary>
        public cMassTask GetTask()
        {
            return task;
        }

        /// <summary>The EIC codes of the list, each once, as written (spaces, commas, semicolons or lines apart).</summary>
        private List<string> EicCodes(string text)
        {
            // Example: "A1, B2;A1" plus a new line and "C3" gives A1, B2, C3; Distinct compares
            // case-sensitively, so a1 and A1 both stay.
            return (text ?? "").Split(new[] { ' ', ',', ';', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
        }

        private void Save()
        {
            // Returns without a message in view mode or with no type; an empty name shows an error
            // and leaves the form open, with no DialogResult set.
            if (viewOnly || TaskType == eTaskType.None)
                return;
            string lang = Config.Instance.activeLanguage;
            if (tbName.Text.Trim() == "")
            {
                Err.ShowError(CommonResource.cError, MainVar.ToLang(lang, "Вкажіть назву завдання", "Enter the name of the task", "Укажите название задания"));
                return;
            }
            cApiObj obj = null;
            // Both relay types get a disconnect-control object and every other type a limiter; for
            // the read types the object is left unfilled.
            if (TaskType == eTaskType.GetRelay || TaskType == eTaskType.SetRelay)
                obj = new cApiDisconnectControl();
            else
                obj = new cApiLimiter();
            if (TaskType == eTaskType.SetRelay)
            {
                ((cApiDisconnectControl)obj).output_state = cbRelayState.SelectedValue as string;
                ((cApiDisconnectControl)obj).control_mode = ((int)nudControlMode.Value).ToString();
            }
            else if (TaskType == eTaskType.SetThreshold)
            {
                var lim = (cApiLimiter)obj;
                lim.threshold_normal = (int)nudThreshold.Value;
                lim.min_over_threshold_duration = (int)nudOver.Value;
                lim.min_under_threshold_duration = (int)nudUnder.Value;
                lim.monitored_value = new cApiObis { class_id = ((int)nudClassId.Value).ToString(), logical_name = tbObis.Text.Trim(), attribute_index = ((int)nudAttr.Value).ToString() };
            }

            List<string> codes = EicCodes(tbEic.Text);
            // Old codes are read from the stored row before it is overwritten, so this edit's
            // removals can be found; a new task has none.
            List<string> oldCodes = EicCodes(task.id > 0 ? dm.GetStringNE("select listeic from t_MassTasks where idTask = {0}", task.id) : "");
            task.tp = TaskType;
            task.name = tbName.Text.Trim();
            task.viewObj = obj;
            task.data = obj.GetDataString();
            task.eicList = string.Join("\r\n", codes);
            // An id at or below zero marks a new task: it takes its id from GetMaxInt over
            // t_MassTasks.idTask and is inserted with state New, the current time and the user's
            // id.
            if (task.id <= 0)
            {
                task.id = dm.GetMaxInt("idTask", "t_MassTasks");
                Exec("insert into t_MassTasks (idTask, name, type, state, dtCreate, userid, data, listEIC) values ("
                    + task.id + ", @p0, " + (int)task.tp + ", " + (int)eTaskState.New + ", " + MainVar.SqlNow() + ", " + MainVar.UserInfo.userId + ", @p1, @p2)", task.name, task.data, task.eicList);
            }
            else
            {
                Exec("update t_MassTasks set name = @p0, type = " + (int)task.tp + ", data = @p1, listEIC = @p2 where idTask = " + task.id, task.name, task.data, task.eicList);
                // Only codes no longer listed lose their meters: old A, B, C and new B, D delete A
                // and C; B keeps its row and status, and D is added below.
                foreach (string code in oldCodes.Except(codes))
                    Exec("delete from t_MassFiders where idTask = " + task.id + " and eicCode = @p0", code);
                // Then every concentrator of the task left with no meter row is removed.
                dm.ExecCommand("delete from t_MassDCU where idTask = {0} and not exists (select 1 from t_MassFiders f where f.idTask = t_MassDCU.idTask and f.idDCU = t_MassDCU.idDCU)", task.id);
            }

            var fiders = new List<string>();
            var unknown = new List<string>();
            // Each code maps to the highest idfiders with that EIC code. Codes with no point are
            // collected and reported after the known ones are added, and the task stays saved.
            foreach (string code in codes)
            {
                object id = Scalar("select max(idfiders) from t_fiders where eiccode = @p0", code);
                if (id == null || id is DBNull)
                    unknown.Add(code);
                else
                    fiders.Add(id.ToString());
            }
            // Runs for new and updated tasks alike; AddMeters skips points already in the task, so
            // B in the example is not doubled.
            AddMeters(dm, task.id, fiders);
            if (unknown.Count > 0)
                Err.ShowError(CommonResource.cError, CommonResource.mEICCodeError + ": " + string.Join(", ", unknown));
            // Setting OK closes the modal form; GetTask then returns the saved values.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Adds the points to the task, each once, under the concentrator it hangs on (its
        /// t_fiderlink master that has a port; -1: none) with its EIC code, and the task's
        /// concentrators that are new.
        /// </summary>
        public static void AddMeters(DM dm, int idTask, IEnumerable<string> fiders)
        {
            // Each point gives one insert. Its select finds the point's concentrator: the highest
            // t_fiderlink master that has a t_portdescr row, or -1 when there is none. The not
            // exists test skips points already in the task, and an id absent from t_fiders inserts
            // nothing. Ids are parsed as int, so a non-numeric string throws before any statement
            // runs.
            var sql = new List<string>();
            foreach (string idF in fiders)
                sql.Add(string.Format(@"insert into t_MassFiders (idTask, idDCU, idF, eicCode) select {0}, coalesce((select max(l.idmaster) from t_fiderlink l
 where l.idslave = f.idfiders and exists (select 1 from t_portdescr d where d.idfiders = l.idmaster)), -1), f.idfiders, f.eiccode from t_fiders f
 where f.idfiders = {1} and not exists (select 1 from t_MassFiders m where m.idTask = {0} and m.idF = f.idfiders)", idTask, int.Parse(idF)));
            // This runs after the meter inserts: each concentrator now used by the task's meters
            // and not yet in t_MassDCU gets one row with state New. That includes -1 for meters
            // with no concentrator.
            sql.Add(string.Format(@"insert into t_MassDCU (idTask, idDCU, state) select distinct m.idTask, m.idDCU, {1} from t_MassFiders m
 where m.idTask = {0} and not exists (select 1 from t_MassDCU d where d.idTask = m.idTask and d.idDCU = m.idDCU)", idTask, (int)eTaskState.New));
            dm.ExecSQL(sql.ToArray());
        }

        /// <summary>
        /// The EIC codes of the task's meters that were not completed (no result yet, an error; the
        /// excluded ones too when includeExcluded), one a line.
        /// </summary>
        public static string getNotProcessedEicList(DM dm, int idTask, bool includeExcluded)
        {
            // A null status (no result yet) or any status other than completed counts as not done.
            // Without includeExcluded, excluded is left out too. Example: for statuses completed,
            // excluded, error and null, true gives the last three codes and false the last two.
            DataTable t = dm.ExecQryNE("select distinct eicCode from t_MassFiders where idTask = {0} and eicCode is not null and (status is null or status not in ('{1}'{2})) order by 1",
                idTask, cCompleted, includeExcluded ? "" : ", '" + cExcluded + "'");
            // A query that returns null gives an empty string.
            return t == null ? "" : string.Join("\r\n", t.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        private IDbCommand Command(string sql, object[] values)
        {
            IDbCommand cmd = dm.DBCon.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = values[i] ?? "";
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        private void Exec(string sql, params object[] values)
        {
            // Locking dm serialises use of its connection with any other code that locks the same
            // object.
            lock (dm)
                Command(sql, values).ExecuteNonQuery();
        }

        private object Scalar(string sql, params object[] values)
        {
            lock (dm)
                return Command(sql, values).ExecuteScalar();
        }
    }
}
