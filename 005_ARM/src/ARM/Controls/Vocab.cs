/*
 * Shows the rows that SelectStr returns in a read-only grid and lets the user add, edit, delete or
 * pick one of them from a button bar. On Load the form reads its saved parameters, runs the query
 * into a fresh DataSet, heads the columns and sets the buttons, in that order, because SetFields
 * and MenuRefresh need the grid's columns and the State that the query leaves. State moves from
 * VIEW to NEW or EDIT and back. PostEdit hands the current row to InsertRecord or UpdateRecord and
 * returns to VIEW only when that succeeds, while CancelEdit rolls back every pending change. Each
 * write goes through VocDM, as a stored procedure when its number is nonzero and otherwise as the
 * matching SQL text, with the row's values as arguments.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The base of the dictionary windows: a grid over the rows of SelectStr (table TblName, key
    /// KeyField, headers Fields for the columns after the key) with New, Edit, Post, Cancel, Delete,
    /// Choose and Close. A new row is written by InsStr (or the procedure InsNum) with the key and the
    /// column values, an edited one by UpdStr (values, then the key), a deleted one by DelStr (the key);
    /// the derived windows override what differs.
    /// </summary>
    public class Vocab : KryptonForm
    {
        /// <summary>
        /// Defaults to the shared localDM; a derived window can point it elsewhere before Load runs
        /// the query.
        /// </summary>
        public DM VocDM = MainVar.localDM;
        /// <summary>
        /// Single full-row selection makes CurrentRow the one row that every button acts on;
        /// MenuRefresh lifts ReadOnly only while State is NEW or EDIT.
        /// </summary>
        public KryptonDataGridView VocGrd = new KryptonDataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        public DataSet VocDS = new DataSet();
        public string SelectStr = "", InsStr = "", UpdStr = "", DelStr = "";
        public string TblName = "", KeyField = "";
        /// <summary>
        /// A nonzero number makes the write go through ExecProc with that procedure, where only the
        /// reply "OK" counts as success; zero uses the command text instead.
        /// </summary>
        public int InsNum, UpdNum, DelNum;
        public string[] Fields = new string[0];
        /// <summary>VIEW, NEW or EDIT.</summary>
        public string State = "VIEW";
        /// <summary>
        /// isReadOnly keeps New, Edit and Delete disabled; isChoose shows Choose and lets a double
        /// click pick the row.
        /// </summary>
        public bool isReadOnly, isChoose;
        /// <summary>The row chosen by Choose.</summary>
        public DataRow CurRow;
        /// <summary>
        /// Set only while RefreshQry rebinds the grid; the finally clears it even when the query
        /// throws.
        /// </summary>
        protected bool isRefresh;
        public KryptonButton btNew, btEdit, btPost, btCancel, btDelete, btChoose, btClose;

        public Vocab() : this(false, false)
        {
        }

        public Vocab(bool ReadOnly, bool Choose)
        {
            isReadOnly = ReadOnly;
            isChoose = Choose;
            Size = new Size(800, 500);
            StartPosition = FormStartPosition.CenterParent;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            // Every button calls a virtual method, so a derived window changes what a button does
            // by overriding that method, not by rewiring the click.
            btNew = Button(bar, CommonResource.lblAdd, (s, e) => NewRow());
            btEdit = Button(bar, CommonResource.btEdit, (s, e) => EditRow());
            btPost = Button(bar, CommonResource.btOk, (s, e) => PostEdit());
            btCancel = Button(bar, CommonResource.btCancel, (s, e) => CancelEdit());
            btDelete = Button(bar, CommonResource.btDelete, (s, e) => DeletelRow());
            btChoose = Button(bar, CommonResource.cChoose, (s, e) => ChooseRow());
            btClose = Button(bar, CommonResource.btnClose, (s, e) => Close());
            btChoose.Visible = Choose;
            Controls.Add(VocGrd);
            Controls.Add(bar);
            // RowIndex >= 0 ignores double clicks on the header, and outside VIEW a double click
            // stays an ordinary edit gesture.
            VocGrd.CellDoubleClick += (s, e) => { if (isChoose && State == "VIEW" && e.RowIndex >= 0) ChooseRow(); };
            Load += (s, e) =>
            {
                LoadFormParam();
                RefreshQry();
                SetFields();
                MenuRefresh();
            };
            // Runs on every close, including the one that ChooseRow causes by setting
            // DialogResult.
            FormClosing += (s, e) => SaveFormParam();
        }

        private static KryptonButton Button(FlowLayoutPanel bar, string text, EventHandler click)
        {
            var bt = new KryptonButton { Text = text, AutoSize = true };
            bt.Click += click;
            bar.Controls.Add(bt);
            return bt;
        }

        public virtual void LoadFormParam() { }

        public virtual void SaveFormParam() { }

        public virtual void RefreshQry()
        {
            isRefresh = true;
            try
            {
                // A new DataSet each time drops unposted rows and stale tables, and DataMember
                // picks the table that ExecQry filled under TblName.
                VocDS = new DataSet();
                VocDM.ExecQry(VocDS, TblName, SelectStr);
                VocGrd.DataSource = VocDS;
                VocGrd.DataMember = TblName;
                // The buttons follow the new State only when MenuRefresh runs afterwards, as it
                // does in Load.
                State = "VIEW";
            }
            finally
            {
                isRefresh = false;
            }
        }

        /// <summary>Hides the key column and heads the others with Fields.</summary>
        public virtual void SetFields()
        {
            if (VocGrd.Columns.Count == 0)
                return;
            VocGrd.Columns[0].Visible = false;
            // The loop stops when either side runs out: with 3 Fields and 3 grid columns, columns
            // 1 and 2 get Fields[0] and Fields[1], and Fields[2] is unused.
            for (int i = 0; i < Fields.Length && i + 1 < VocGrd.Columns.Count; i++)
                VocGrd.Columns[i + 1].HeaderText = Fields[i];
        }

        public virtual void MenuRefresh()
        {
            bool view = State == "VIEW";
            btNew.Enabled = view && !isReadOnly;
            // Edit and Delete need a current row, so an empty table leaves both disabled.
            btEdit.Enabled = view && !isReadOnly && VocGrd.CurrentRow != null;
            btDelete.Enabled = btEdit.Enabled;
            btPost.Enabled = !view;
            btCancel.Enabled = !view;
            btChoose.Enabled = isChoose && view;
            VocGrd.ReadOnly = view;
            // The key column stays read-only while editing, so its value either comes from
            // InsertRecord or stays as it was loaded.
            if (!view && VocGrd.Columns.Count > 0)
                VocGrd.Columns[0].ReadOnly = true;
        }

        public virtual void NewRow()
        {
            DataTable table = VocDS.Tables[TblName];
            DataRow row = table.NewRow();
            // The empty row goes into the table before editing starts; CancelEdit's RejectChanges
            // removes it again.
            table.Rows.Add(row);
            State = "NEW";
            MenuRefresh();
            // The new row is the last grid row. FirstVisible picks its first visible, editable
            // column, or column 0 when there is none.
            VocGrd.CurrentCell = VocGrd.Rows[VocGrd.Rows.Count - 1].Cells[FirstVisible()];
            VocGrd.BeginEdit(true);
        }

        public virtual void EditRow()
        {
            if (VocGrd.CurrentRow == null)
                return;
            State = "EDIT";
            MenuRefresh();
            VocGrd.BeginEdit(true);
        }

        private int FirstVisible()
        {
            foreach (DataGridViewColumn c in VocGrd.Columns)
                if (c.Visible && !c.ReadOnly)
                    return c.Index;
            return 0;
        }

        /// <summary>Writes the row being added or edited; it stays in edit when the writing fails.</summary>
        public virtual void PostEdit()
        {
            // EndEdit pushes the cell still being typed into the DataRow before its values are
            // read.
            VocGrd.EndEdit();
            if (VocGrd.CurrentRow == null)
                return;
            DataRow row = ((DataRowView)VocGrd.CurrentRow.DataBoundItem).Row;
            // When the write fails, the method returns before AcceptChanges and State stays NEW or
            // EDIT, so the user can correct the row and post again, or cancel.
            bool ok = State == "NEW" ? InsertRecord(row) : UpdateRecord(row);
            if (!ok)
                return;
            // Marks only this row as unchanged, so that a later CancelEdit's RejectChanges keeps
            // it.
            row.AcceptChanges();
            State = "VIEW";
            MenuRefresh();
        }

        public virtual void CancelEdit()
        {
            VocGrd.CancelEdit();
            // Rejects across the whole DataSet: a row added by NewRow disappears and edited values
            // return, while rows already accepted stay as they are.
            VocDS.RejectChanges();
            State = "VIEW";
            MenuRefresh();
        }

        public virtual void DeletelRow()
        {
            if (VocGrd.CurrentRow == null)
                return;
            if (MessageBox.Show(this, CommonResource.cDelAccept, CommonResource.cDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            DataRow row = ((DataRowView)VocGrd.CurrentRow.DataBoundItem).Row;
            // DeleteRecord marks the row deleted and AcceptChanges then removes it from the table;
            // when the database write fails, the row and the DataSet are left as they were.
            if (DeleteRecord(row))
                VocDS.AcceptChanges();
            MenuRefresh();
        }

        public virtual void ChooseRow()
        {
            if (VocGrd.CurrentRow == null)
                return;
            CurRow = ((DataRowView)VocGrd.CurrentRow.DataBoundItem).Row;
            // Setting DialogResult closes a form shown modally; the caller then reads CurRow.
            DialogResult = DialogResult.OK;
        }

        public virtual bool CheckFields()
        {
            return true;
        }

        /// <summary>The row's values in column order, the key first (a new key when the row has none).</summary>
        private string[] Values(DataRow row)
        {
            // One string per table column, in column order, each from ToString with single quotes
            // doubled so it fits inside a quoted SQL literal; DBNull gives an empty string.
            string[] values = new string[row.Table.Columns.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = row[i].ToString().Replace("'", "''");
            return values;
        }

        public virtual bool InsertRecord(DataRow Row)
        {
            // The key is overwritten with GetMaxInt on the key column before the values are taken,
            // so the new key is the first argument.
            Row[KeyField] = VocDM.GetMaxInt(KeyField, TblName);
            string[] values = Values(Row);
            return InsNum != 0 ? VocDM.ExecProc(InsNum, values) == "OK" : VocDM.ExecCommand(InsStr, values);
        }

        public virtual bool UpdateRecord(DataRow Row)
        {
            string[] values = Values(Row);
            string[] args = new string[values.Length + 1];
            values.CopyTo(args, 0);
            // The key is appended after every value: for columns (id, name) the arguments are id,
            // name, id.
            args[values.Length] = Row[KeyField].ToString();
            return UpdNum != 0 ? VocDM.ExecProc(UpdNum, args) == "OK" : VocDM.ExecCommand(UpdStr, args);
        }

        public virtual bool DeleteRecord(DataRow Row)
        {
            string key = Row[KeyField].ToString();
            // Row.Delete runs only after the database write succeeds.
            bool ok = DelNum != 0 ? VocDM.ExecProc(DelNum, key) == "OK" : VocDM.ExecCommand(DelStr, key);
            if (ok)
                Row.Delete();
            return ok;
        }
    }
}
