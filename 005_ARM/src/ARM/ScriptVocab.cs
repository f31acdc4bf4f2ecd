/*
 * Manages the script vocabulary, with a grid that lists t_script rows joined to their script type
 * description from t_sysparam. The insert, update and delete strings are left empty, and the
 * overrides build their own SQL. New and edited scripts come from ScriptWizardForm, whose
 * GetExtParams array fills one t_script row plus one t_script_nodes row per listed node. Deletion
 * clears the dependent script tables before the script row.
 */
#region

using System;
using System.Windows.Forms;
using English = ARM.Properties.CommonResource;

#endregion

namespace ARM
{
    public class ScriptVocab : Vocab
    {
        public ScriptVocab(bool ReadOnly)
            : base(ReadOnly, false)
        {
            Text = English.mScriptVocab;

            TblName = "t_script";
            KeyField = "s_id";
            // The left join matches s_type to t_sysparam.val, but the where clause filters on
            // paramname, so scripts without a matching SCRIPT_TYPE parameter do not appear.
            SelectStr =
                "select s_Id,s_Name,s_Descr,s_Text, p.paramdescr,s_Denom,s_Active,s_Type\r\n" +
                "from t_script s left join t_sysparam p on s_type=p.val where paramname='SCRIPT_TYPE' order by s_id";
            InsStr = string.Empty;
            UpdStr = string.Empty;
            DelStr = string.Empty;
            Fields = new[] { English.fName, English.fDescr, English.fScript, English.fType, English.fDenom, English.fActive };
            VocGrd.ReadOnly = ReadOnly;
            // Cells are not edited in place; changes go through the wizard opened by NewRow and
            // EditRow.
            VocGrd.EditMode = DataGridViewEditMode.EditProgrammatically;
            Width = 880;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, so it's becomes
        /// it''s; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public override void NewRow()
        {
            var NewScriptForm = new ScriptWizardForm(VocDM, -1);

            // Reopens the same wizard after a failed save so the user can correct input; a cancel
            // or a successful save breaks out.
            while (true)
            {
                try
                {
                    if (NewScriptForm.ShowDialog(this) == DialogResult.OK)
                    {
                        var Line = NewScriptForm.GetExtParams();

                        var formula = NewScriptForm.getFormula();
                        // Uses the next id after the largest, or 1 when the table is empty.
                        var id = VocDM.GetNumber("SELECT coalesce (max(s_id) + 1, 1) FROM t_script");
                        VocDM.ExecCommand(false, "insert into t_script (s_Id,s_Name,s_Denom,s_Descr, s_Type,s_Active,s_Text) "
                            + "values ({0}, '{1}', '{2}', '{3}', {4}, '{5}', '{6}')", id, SqlText(Line[0]), SqlText(Line[1]),
                            (Line[2] == string.Empty) ? "0" : SqlText(Line[2]), Line[3], Line[4], MainVar.FormatValueV3(formula));
                        // Line[5] and Line[6] are parallel comma lists, so node ids "3,7" with
                        // flags "1,0" pair node 3 with 1 and node 7 with 0.
                        var Ids_mas = Line[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        var ActiveMas = Line[6].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        try
                        {
                            for (var i = 0; i < Ids_mas.Length; i++)
                            {
                                VocDM.ExecCommand(false,
                                    "INSERT INTO t_script_nodes (s_ref, idnode, isactive) VALUES ({0}, {1}, {2})", id, Ids_mas[i], ActiveMas[i]);
                            }
                        }
                        catch
                        {
                            // If any node insert fails, the node rows and the new script row are
                            // removed before the error is rethrown to the outer handler, which
                            // shows it and loops.
                            VocDM.ExecCommand(false, "DELETE FROM t_script_nodes WHERE s_ref = {0}", new object[] { id });
                            VocDM.ExecCommand(false, "delete from t_script where s_id={0}", new object[] { id });
                            throw;
                        }
                        RefreshQry();
                    }
                    break;
                }
                catch (Exception x)
                {
                    Err.ShowError(English.mSavingError, English.mSaveScriptError,
                        x.Message);
                }
            }
        }

        public override void EditRow()
        {
            if (VocGrd.CurrentRow == null)
                return;
            // Column 0 holds s_Id, per the select order.
            var Id = int.Parse(VocGrd.CurrentRow.Cells[0].Value.ToString());

            var EditScriptForm = new ScriptWizardForm(VocDM, Id);

            if (EditScriptForm.ShowDialog(this) == DialogResult.OK)
            {


                var Line = EditScriptForm.GetExtParams();
                var formula = EditScriptForm.getFormula();
                VocDM.ExecCommand("update t_script set s_name='{1}',s_denom='{2}', s_descr='{3}',s_type={4},s_active={5},s_text='{6}' where s_id={0}", Id, SqlText(Line[0]), SqlText(Line[1]), SqlText(Line[2]), Line[3], Line[4], MainVar.FormatValueV3(formula));
                // Node links are replaced wholesale: all old rows go, then the wizard's list is
                // inserted again.
                VocDM.ExecCommand(false, "DELETE FROM t_script_nodes WHERE s_ref = {0}", new object[] { Id });
                var Ids_mas = Line[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                var ActiveMas = Line[6].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                for (var i = 0; i < Ids_mas.Length; i++)
                {
                    VocDM.ExecCommand(false,
                        "INSERT INTO t_script_nodes (s_ref, idnode, isactive) VALUES ({0}, {1}, {2})", Id, Ids_mas[i], ActiveMas[i]);
                }
                RefreshQry();

            }
        }

        public override void DeletelRow()
        {
            if (VocGrd.CurrentRow == null)
                return;
            // Despite its name, this holds the s_id from column 0 and is used as the key in every
            // delete below.
            var NewName = VocGrd.CurrentRow.Cells[0].Value.ToString();
            // Column 2 is s_Descr, shown in the confirmation text.
            var NewDescr = VocGrd.CurrentRow.Cells[2].Value.ToString();
            if (
                    MessageBox.Show(string.Format(English.mDelScriptQuestion, NewDescr),
                        English.mDelScript, MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question) == DialogResult.OK)
            {
                // Rows that reference the script through s_ref are deleted before the t_script row
                // itself.
                VocDM.ExecCommand("DELETE FROM t_script_email WHERE s_ref = {0}", new object[] { NewName });
                VocDM.ExecCommand("DELETE FROM t_script_errdescr WHERE s_ref = {0}", new object[] { NewName });
                VocDM.ExecCommand("DELETE FROM t_script_nodes WHERE s_ref = {0}", new object[] { NewName });
                VocDM.ExecCommand("DELETE FROM t_script_result WHERE s_ref = {0}", new object[] { NewName });
                VocDM.ExecCommand("delete from t_script where s_id={0}", new object[] { NewName });
                RefreshQry();
            }
        }
    }
}
