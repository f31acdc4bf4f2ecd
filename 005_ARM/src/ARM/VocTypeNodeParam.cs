/*
 * Edits the sp_TypeNodeParam table of node parameter types in a grid form built on Vocab. The SQL
 * texts and column labels are chosen once, by whether the database version is at least 3.0.6,
 * which adds a withHistory column. RefreshQry loads the grid, and SetFields turns the type column
 * into a drop-down list. InsertRecord and UpdateRecord fill their SQL placeholders from the
 * visible grid columns in order. DeleteRecord also removes rows in t_nodeparam and
 * sp_typenodeparamset that match the parameter's denomination.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using M=ARM.MainVar;
using _=ARM.Properties.CommonResource;

namespace ARM
{
    public class VocTypeNodeParam : Vocab
    {
        /// <summary>
        /// C# runs field initializers before the base constructor, so this flag is set before any
        /// code in this class reads it.
        /// </summary>
        bool useHistory = M.CompareVersion(M.DB_VERS, "3.0.6")>=0;
        public VocTypeNodeParam(bool ReadOnly, bool Choose) : base(ReadOnly, Choose)
        {
            if (useHistory)
            {
                // Only history-mode databases are filtered on isHint; the other select returns
                // every row.
                SelectStr = "select idparam, paramdenom, paramtype, nameparam, vocsql, valsql, defval, withHistory from sp_TypeNodeParam where isHint not in (1, 2)";
                Fields = new string [] { _.lblIdentificator, _.fType, _.lblName, _.lblVocSql, _.lblValSql, _.lblDefault, _.lblTimeInterval };
                // eType is always written as 0, and withHistory is passed as the quoted text "1"
                // or "0" made by InsertRecord.
                InsStr = "insert into sp_TypeNodeParam (idParam, ParamDenom, ParamType, NameParam, vocsql, valsql, defval, eType, withHistory) values ({0}, '{1}', '{2}', '{3}', '{4}', '{5}','{6}', 0, '{7}')";
                UpdStr = "update sp_TypeNodeParam set ParamDenom='{1}', ParamType='{2}', NameParam='{3}', vocsql='{4}', valsql='{5}', defval='{6}', withHistory='{7}' where idParam={8}";
                DelStr = "delete from sp_TypeNodeParam where idParam={0}";
            }
            else
            {
                SelectStr = "select idparam, paramdenom, paramtype, nameparam, vocsql, valsql, defval from sp_TypeNodeParam";
                Fields = new string [] { _.lblIdentificator, _.fType, _.lblName, _.lblVocSql, _.lblValSql, _.lblDefault };
                InsStr = "insert into sp_TypeNodeParam (idParam, ParamDenom, ParamType, NameParam, vocsql, valsql, defval, eType) values ({0}, '{1}', '{2}', '{3}', '{4}', '{5}','{6}', 0)";
                UpdStr = "update sp_TypeNodeParam set ParamDenom='{1}', ParamType='{2}', NameParam='{3}', vocsql='{4}', valsql='{5}', defval='{6}' where idParam={7}";
                DelStr = "delete from sp_TypeNodeParam where idParam={0}";
            }
            Text = _.cNodeParamJournal;
            TblName="sp_TypeNodeParam";
            KeyField="idParam";
            // Zero numbers make the insert, update and delete methods run the SQL strings above
            // instead of a stored procedure.
            InsNum = 0;
            UpdNum= 0;
            DelNum=0;

            VocGrd.CellMouseClick += new DataGridViewCellMouseEventHandler(VocGrd_CellMouseClick);
        }
		/// <summary>
		/// Form layout is stored in the config under the key "TypeNodeParam", which SaveFormParam
		/// also uses.
		/// </summary>
		public override void LoadFormParam() {
			M.SetFormConfigParam(this, "TypeNodeParam");
		}
		public override void SaveFormParam()
		{
			M.SaveFormParamInConfig(this, "TypeNodeParam");
			base.SaveFormParam();
		}
        public override void RefreshQry()
        {
            try
            {
                isRefresh = true;
                if (useHistory)
                {
                    // A column's DataType can't be changed once its table has rows, so the schema
                    // is cloned empty first. withhistory is made Boolean, and then the rows are
                    // imported with their values converted.
                    DataSet ds = new DataSet();
                    VocDM.ExecQry(ds, TblName, SelectStr);
                    VocDS = ds.Clone();
                    VocDS.Tables[0].Columns["withhistory"].DataType = typeof(Boolean);
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        VocDS.Tables[0].ImportRow(row);
                    }
                }
                else
                {
                    VocDM.ExecQry(VocDS, TblName, SelectStr);
                }
                this.VocGrd.DataSource=VocDS;
                this.VocGrd.DataMember=TblName;
                this.State="VIEW";
            }
            finally
            {
                // The flag is cleared even when the query throws.
                isRefresh = false;
            }
        }

        /// <summary>
        /// Both branches double single quotes, so every column gets the same escaping; for example
        /// O'Neil becomes O''Neil.
        /// </summary>
        static string EscapeValue(string columnName, string value)
        {
            if (string.Equals(columnName, "vocsql", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(columnName, "valsql", StringComparison.OrdinalIgnoreCase))
                return value.Replace("'", "''");
            return value.Replace("'", "''");
        }

        public override bool InsertRecord(DataRow Row)
        {
            Row[KeyField]=VocDM.GetMaxInt(KeyField, TblName);
            // Hidden columns leave null entries, so placeholder {n} matches grid column n only
            // while the grid shows the selected fields in select order.
            string[] sParams = new string[VocGrd.ColumnCount];
            for (int i=0; i<VocGrd.ColumnCount; i++)
                if (VocGrd.Columns[i].Visible)
                    sParams[i] = EscapeValue(VocGrd.Columns[i].Name, Row[VocGrd.Columns[i].Name].ToString());
            // Slot 0 takes the new key from GetMaxInt, which is already stored in the row.
            sParams[0] = Row[KeyField].ToString();
            if (useHistory)
            {
                // The last grid column is taken to be withHistory, and its Boolean text "True" or
                // "False" becomes "1" or "0".
                if(sParams[VocGrd.ColumnCount-1].Equals("True"))
                 sParams[VocGrd.ColumnCount-1]="1";
                else
                  sParams[VocGrd.ColumnCount-1]="0";
            }
            if (InsNum!=0)
            {
                if (VocDM.ExecProc(InsNum, sParams) == "OK")
                    return true;
            }
            else
                return VocDM.ExecCommand(InsStr, sParams);
            return false;
        }

        public override bool UpdateRecord(DataRow Row)
        {
            // The extra slot after the grid columns holds the key. It matches the {8} or {7}
            // placeholder in UpdStr when the grid has eight or seven columns.
            string[] sParams = new string[VocGrd.ColumnCount+1];
            for (int i=0; i<VocGrd.ColumnCount; i++)
                if (VocGrd.Columns[i].Visible)
                    sParams[i] = EscapeValue(VocGrd.Columns[i].Name, Row[VocGrd.Columns[i].Name].ToString());
            if (useHistory)
            {
                if(sParams[VocGrd.ColumnCount-1].Equals("True")) sParams[VocGrd.ColumnCount - 1] = "1";
                else sParams[VocGrd.ColumnCount-1] = "0";
            }
            sParams[VocGrd.ColumnCount] = Row[KeyField].ToString();
            if (UpdNum!=0)
            {
                if (VocDM.ExecProc(UpdNum, sParams) == "OK")
                    return true;
            }
            else
                return VocDM.ExecCommand(UpdStr, sParams);
            return false;
        }
        public override void SetFields()
        {
            base.SetFields();
            DataGridViewComboBoxColumn cboParamType =new DataGridViewComboBoxColumn();
            cboParamType.Items.Add("STR");
            cboParamType.Items.Add("INT");
            cboParamType.Items.Add("NUM");
            cboParamType.Items.Add("VOC");
            cboParamType.Items.Add("YESNO");
            cboParamType.Items.Add("DT");
            cboParamType.Items.Add("FIDER");
            cboParamType.Name = "ParamType";
            cboParamType.HeaderText = _.fType;
            cboParamType.DataPropertyName = "paramtype";
            
            // The new column replaces the bound text column at index 2. Its name "ParamType" is
            // what the click handler checks.
            VocGrd.Columns.Remove(VocGrd.Columns["paramtype"]);
            VocGrd.Columns.Insert(2, cboParamType);
        }
        void VocGrd_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // A click on a row header gives ColumnIndex -1, and the indexer then throws
                // ArgumentOutOfRangeException, which the outer catch swallows.
                if (VocGrd.Columns[e.ColumnIndex].Name == "ParamType" && e.Button == MouseButtons.Left)
                {
                    try
                    {
                        // A single left click starts editing and opens the list at once, so the
                        // user needs no second click.
                        VocGrd.BeginEdit(true);
                        ((DataGridViewComboBoxEditingControl)VocGrd.EditingControl).DroppedDown = true;
                    }
                    catch { }
                }
            }
            catch (ArgumentOutOfRangeException) { }
        }

        public override void PostEdit()
        {
            VocGrd.EndEdit();
            DataRow Row = ((DataRowView)VocGrd.CurrentRow.DataBoundItem).Row;
            // The base post runs only when CheckFields accepts the current row.
            if(CheckFields()) base.PostEdit();
        }
        public override bool CheckFields()
        {
            string sql = ((DataRowView)VocGrd.CurrentRow.DataBoundItem).Row["vocsql"].ToString();
            // A vocsql value that starts with a quote is rejected; an empty value passes.
            return !sql.StartsWith("'");
        }
        public override bool DeleteRecord(DataRow Row)
        {
            // Undoing pending edits first means the key and denomination read below are the stored
            // values, not unsaved ones.
            Row.RejectChanges();
            if (VocDM.ExecCommand(DelStr, new string [] {Row[KeyField].ToString()}))
            {
                try
                {
                    // Column 1 is paramdenom, the second field of the select.
                    string paramdenom = Row[1].ToString().Replace("'", "''");
                    VocDM.ExecCommand("delete from t_nodeparam where paramdenom='{0}'; delete from sp_typenodeparamset where paramdenom='{0}'", new string[] { paramdenom });
                }
                catch { }
                Row.Delete();
                return true;
            }
            return false;
        }
    }
}
