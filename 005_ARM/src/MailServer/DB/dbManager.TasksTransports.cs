/*
 * Loads, saves and deletes mail-exchange tasks and their transports, and maintains ms_mailfiders,
 * the link table that attaches fiders and groups to a task. Most reads run a query through
 * dmExecQry into a named table of the shared dbSet and map each row onto a record. Writes are
 * formatted SQL strings sent through dm.ExecCommand, or counted through dm.GetNumber. Boolean
 * options of tasks and transports are packed into the integer combine_bitmap column; GetCBValue
 * unpacks them and SetCBValue packs them, while GetInt turns empty or unreadable column text into
 * 0. When the user's role restricts access, queries are narrowed to the id lists in
 * ARM.MainVar.UserInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Collections;
using MailServer.Parser;

namespace MailServer.DB
{
    internal partial class dbManager
    {
        /// <summary>
        /// Returns one MailTaskRecord per ms_tasks row that matches inCriterion, an SQL condition
        /// placed right after where. The transport direction comes from a left join to
        /// ms_transport, and every record gets inReportTime and inUPPDManualStep. Returns null when
        /// nothing matches. On any failure it logs the message for inTransport and throws a new
        /// Exception carrying that message. inCriterion must be non-empty unless the role filter
        /// supplies a condition.
        /// </summary>
        public ArrayList getTasksBy(String inCriterion, DateTime inReportTime, DateTime inEndDate, UPPDManualStep inUPPDManualStep,int inTransport)
        {
            ArrayList tasks = new ArrayList();
            int combineBitmap;
            try
            {
                string whereCriterion = "";
                // The role filter applies only when useEcRole is set and FindInList does not find
                // "0" in MaketList. An empty MaketList becomes "in (0)", so only idtask 0 could
                // match.
                if (ARM.MainVar.UserInfo.useEcRole && !ARM.MainVar.FindInList(ARM.MainVar.UserInfo.MaketList, "0"))
                {
                    whereCriterion = "tsk.idtask in (" + (ARM.MainVar.UserInfo.MaketList.Trim().Length > 0 ? ARM.MainVar.UserInfo.MaketList : "0") + ")";
                    // The " and " joins the role filter to inCriterion only when the caller gave a
                    // criterion; with an empty criterion the role filter stands alone after where.
                    if (inCriterion != "") { whereCriterion += " and "; }
                }

                // The role filter and the caller's criterion fill {0}{1} back to back, which is
                // why the filter carries its own trailing " and ".
                dmExecQry(dbSet, "ms_tasks", "SELECT tsk.*, tr.direction as transport_direction FROM ms_tasks tsk left join ms_transport tr on tsk.idtransport = tr.idtransport where {0}{1}", whereCriterion, inCriterion);
                DataTable t = dbSet.Tables["ms_tasks"];
                DataRowCollection rowCollection = t.Rows;
                MailTaskRecord mtr = new MailTaskRecord();
                if (rowCollection.Count != 0)
                {
                    foreach (DataRow r in rowCollection)
                    {
                        // Bits of combine_bitmap read here: 1 IsActive, 2 final_colon, 4 final_cr,
                        // 8 useKoef, 32 useLoss, 64 sendFullDataOnly, 128 without4950HH, 256
                        // LossOnly, 512 RawIDasGroupID, 1024 autoCompensation. For example, 67 =
                        // 64 + 2 + 1 gives an active task with final_colon and sendFullDataOnly
                        // and every other flag false.
                        combineBitmap = GetInt(r["combine_bitmap"].ToString());
                        // idtask is parsed strictly, so non-numeric text throws and ends in the
                        // catch below. The other numeric columns go through GetInt and fall back
                        // to 0.
                        mtr.IDTask = int.Parse(r["idtask"].ToString());
                        mtr.IDMaket = GetInt(r["idmaket"].ToString());
                        mtr.IDTransport = GetInt(r["idtransport"].ToString());
                        mtr.TaskName = r["taskname"].ToString();
                        // An empty direction, which is what a task with no matching transport gets
                        // from the left join, defaults to SENDING. 'O' and 'I' are compared
                        // case-insensitively. Any other single character leaves Direct as it was,
                        // and text longer than one character makes char.Parse throw.
                        if (r["transport_direction"].ToString() != string.Empty)
                        {
                            if (char.ToUpper(char.Parse(r["transport_direction"].ToString())) == 'O')
                                mtr.Direct = TransferDirections.SENDING;
                            else if (char.ToUpper(char.Parse(r["transport_direction"].ToString())) == 'I')
                                mtr.Direct = TransferDirections.RECEIVING;
                        }
                        else
                            mtr.Direct = TransferDirections.SENDING;
                        mtr.FileMask = r["filemask"].ToString();
                        mtr.ReportTime = inReportTime;
                        mtr.IsActive = GetCBValue(combineBitmap, 1);
                        mtr.email_addres_list = r["email_addres_list"].ToString();
                        mtr.email_subject = r["email_subject"].ToString();
                        // Reading a column that is absent from the result makes the DataRow
                        // indexer throw. This catch, and the ones for null_value and objectid, let
                        // a missing column leave the field as it was instead of failing the whole
                        // load.
                        try { mtr.email_inbodytext = r["email_inbodytext"].ToString(); }
                        catch (Exception) { }
                        mtr.date_mask = r["date_mask"].ToString();
                        mtr.number_mask = r["number_mask"].ToString();
                        // decimal_separator must be empty or exactly one character, because
                        // Convert.ToChar throws on longer text and fails the whole call. Empty
                        // maps to (char)0, which setTasksByID writes back as an empty string.
                        string ds = r["decimal_separator"].ToString();
                        if (ds != string.Empty)
                            mtr.decimal_separator = Convert.ToChar(ds);
                        else
                            mtr.decimal_separator = (char) 0;
                        mtr.zero_value = r["zero_value"].ToString();
                        // null_value is reset to "" before the guarded read, so a missing column
                        // yields an empty string rather than an earlier value.
                        mtr.null_value = "";
                        try { mtr.null_value = r["null_value"].ToString(); }
                        catch { }
                        mtr.final_colon = GetCBValue(combineBitmap, 2);
                        mtr.final_cr = GetCBValue(combineBitmap, 4);
                        mtr.RawIDasGroupID = GetCBValue(combineBitmap, 512);
                        // roundtype is the stored integer cast to ERoundType; empty or non-numeric
                        // text gives 0.
                        mtr.roundtype = (ERoundType)GetInt(r["roundtype"].ToString());
                        mtr.roundplace = GetInt(r["roundplace"].ToString());
                        // Each direction-mask and quadrant value goes through GetInt, so NULL or
                        // empty columns become 0.
                        mtr.DrMask.DrAPlus = GetInt(r["draplus"].ToString());
                        mtr.DrMask.DrAMinus = GetInt(r["draminus"].ToString());
                        mtr.DrMask.DrRPlus = GetInt(r["drrplus"].ToString());
                        mtr.DrMask.DrRMinus = GetInt(r["drrminus"].ToString());
                        mtr.Quadrant.ROne = GetInt(r["qrone"].ToString());
                        mtr.Quadrant.RTwo = GetInt(r["qrtwo"].ToString());
                        mtr.Quadrant.RThree = GetInt(r["qrthree"].ToString());
                        mtr.Quadrant.RFour = GetInt(r["qrfour"].ToString());
                        try { mtr.objectid = r["objectid"].ToString(); }
                        catch { }
                        mtr.useKoef = GetCBValue(combineBitmap, 8);
                        // An empty energyunit or 0 means kwh, and any other integer means kvarh;
                        // for example, 2 gives kvarh. Non-numeric text throws from int.Parse.
                        // setTasksByID stores the value back as 0 or 1.
                        mtr.energyUnit = (r["energyunit"].ToString() == string.Empty || int.Parse(r["energyunit"].ToString()) == 0 ? EnergyUnits.kwh : EnergyUnits.kvarh);
                        mtr.revertDr = false;
                        mtr.useLoss = GetCBValue(combineBitmap, 32);
                        mtr.LossOnly = GetCBValue(combineBitmap, 256);
                        mtr.sendFullDataOnly = GetCBValue(combineBitmap, 64);
                        mtr.without4950HH = GetCBValue(combineBitmap, 128);
                        mtr.autoCompensation = GetCBValue(combineBitmap, 1024);
                        mtr.UPPD_ManualStep = inUPPDManualStep;
                        tasks.Add(mtr);    
                    }
                    return tasks;
                }
            }
            catch(Exception e)
            {
                // The error is logged first, at level 1 with the transport id. The rethrow wraps
                // only the message, so the original exception type and stack trace are not passed
                // on.
                ARM.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.mErrTaskData + " " + e.Message);
                throw new Exception(ARM.Properties.CommonResource.mErrTaskData + " " + e.Message);
            }
            // Reached only when the query returned no rows.
            return null;
        }

        /// <summary>
        /// Same as the five-argument overload, with DateTime.MinValue passed as the end date.
        /// </summary>
        public ArrayList getTasksBy(string inCriterion, DateTime inReportTime, UPPDManualStep inUPPDManualStep, int inTransport)
        {
            return getTasksBy(inCriterion, inReportTime, DateTime.MinValue, inUPPDManualStep, inTransport);
        }
        /// <summary>
        /// Writes every editable field of inSelectedTask to the ms_tasks row whose idtask equals
        /// inSelectedTaskIndex, and returns dm.ExecCommand's result. Text values go through
        /// EscapeSql and are quoted, while numbers are formatted in directly.
        /// </summary>
        public bool setTasksByID(MailTaskRecord inSelectedTask, int inSelectedTaskIndex)
        {
            // The bitmap is rebuilt from zero, so only the eleven bits set below can end up
            // stored. They mirror getTasksBy, plus 16 for revertDr. For example, IsActive and
            // useLoss true with all else false gives 1 + 32 = 33.
            int combineBitmap = 0;
            combineBitmap = SetCBValue(combineBitmap, 2, inSelectedTask.final_colon);
            combineBitmap = SetCBValue(combineBitmap, 4, inSelectedTask.final_cr);
            combineBitmap = SetCBValue(combineBitmap, 1, inSelectedTask.IsActive);
            combineBitmap = SetCBValue(combineBitmap, 16, inSelectedTask.revertDr);
            combineBitmap = SetCBValue(combineBitmap, 64, inSelectedTask.sendFullDataOnly);
            combineBitmap = SetCBValue(combineBitmap, 8, inSelectedTask.useKoef);
            combineBitmap = SetCBValue(combineBitmap, 32, inSelectedTask.useLoss);
            combineBitmap = SetCBValue(combineBitmap, 128, inSelectedTask.without4950HH);
            combineBitmap = SetCBValue(combineBitmap, 256, inSelectedTask.LossOnly);
            combineBitmap = SetCBValue(combineBitmap, 512, inSelectedTask.RawIDasGroupID);
            combineBitmap = SetCBValue(combineBitmap, 1024, inSelectedTask.autoCompensation);
            // null_value is written only when DB_VERS compares at least 3.0.4, and
            // email_inbodytext only when it is at least 3.0.5. When a column is left out, its
            // argument ({24} or {25}) is simply unused by string.Format. idtask is {23}, so
            // inSelectedTaskIndex must hold the task id. energyUnit 0 is stored as 0 and any other
            // unit as 1.
            string qry = string.Format(
                "update ms_tasks set idmaket = {0}, idtransport={1},taskname='{2}',filemask = '{3}', combine_bitmap = {4}, date_mask = '{5}',number_mask='{6}',decimal_separator='{7}', zero_value = '{8}', objectid = '{9}', energyunit={10}, roundtype = {11}, roundplace = {12}, draplus = {13}, draminus = {14}, drrplus = {15}, drrminus = {16}, email_addres_list = '{17}', email_subject = '{18}', qrone = {19}, qrtwo = {20}, qrthree = {21}, qrfour = {22} " +
                (ARM.MainVar.CompareVersion(ARM.MainVar.DB_VERS, "3.0.4") >= 0 ? ", null_value = '{24}' " : "") +
                (ARM.MainVar.CompareVersion(ARM.MainVar.DB_VERS, "3.0.5") >= 0 ? ", email_inbodytext = '{25}' " : "") +
                "where idtask = {23}",
                inSelectedTask.IDMaket, inSelectedTask.IDTransport, EscapeSql(inSelectedTask.TaskName), EscapeSql(inSelectedTask.FileMask),
                combineBitmap, EscapeSql(inSelectedTask.date_mask), EscapeSql(inSelectedTask.number_mask),
                inSelectedTask.decimal_separator == 0 ? "" : EscapeSql(inSelectedTask.decimal_separator.ToString()), EscapeSql(inSelectedTask.zero_value), EscapeSql(inSelectedTask.objectid), (int)inSelectedTask.energyUnit == 0 ? 0 : 1, (int)inSelectedTask.roundtype, inSelectedTask.roundplace,
                 inSelectedTask.DrMask.DrAPlus, inSelectedTask.DrMask.DrAMinus, inSelectedTask.DrMask.DrRPlus, inSelectedTask.DrMask.DrRMinus,
                EscapeSql(inSelectedTask.email_addres_list), EscapeSql(inSelectedTask.email_subject), inSelectedTask.Quadrant.ROne, inSelectedTask.Quadrant.RTwo, inSelectedTask.Quadrant.RThree, inSelectedTask.Quadrant.RFour,  inSelectedTaskIndex, EscapeSql(inSelectedTask.null_value), EscapeSql(inSelectedTask.email_inbodytext));

            return dm.ExecCommand(qry);
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s. Null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string EscapeSql(string inValue)
        {
            return inValue == null ? null : inValue.Replace("'", "''");
        }
        /// <summary>
        /// Inserts a task row prefilled with the common template settings from ARM.Config and
        /// returns its new id, or 0 when the insert fails. The id is max(idtask) + 1; with tasks 1,
        /// 2 and 7, the new task gets 8. idmaket, idtransport, taskname and the other columns are
        /// left out of the insert.
        /// </summary>
        public int addNewTask()
        {
            int combineBitmap = 0;
            // CommonMaket_CR goes into bit 2 and CommonMaket_ld into bit 4, which getTasksBy reads
            // as final_colon and final_cr. Bit 64 (sendFullDataOnly) is always on and bit 1
            // (IsActive) stays off, so a new task starts inactive.
            combineBitmap = SetCBValue(combineBitmap, 2, ARM.Config.Instance.CommonMaket_CR);
            combineBitmap = SetCBValue(combineBitmap, 4, ARM.Config.Instance.CommonMaket_ld);
            combineBitmap = SetCBValue(combineBitmap, 64, true);
            int maxCode = dm.GetNumber("select max(idtask) from ms_tasks") + 1;
            if (dm.ExecCommand("insert into ms_tasks (idtask, date_mask, number_mask, decimal_separator, zero_value, combine_bitmap) values ({0}, '{1}', '{2}', '{3}', '{4}', {5})", maxCode, ARM.Config.Instance.CommonMaket_dm, ARM.Config.Instance.CommonMaket_nm, ARM.Config.Instance.CommonMaket_ds, ARM.Config.Instance.CommonMaket_0, combineBitmap))
                return maxCode;
            else
                return 0;
        }
        /// <summary>
        /// Deletes a task and its fider and group links, and, after the user confirms, its archive
        /// records. Returns true only when every delete succeeds; each failure is logged and shown
        /// to the user before returning false. Because it can show a MessageBox, it must run where
        /// a Windows Forms dialog can be displayed.
        /// </summary>
        public bool removeTask(int inTaskID)
        {
            int arcRows = dm.GetNumber("select count(*) from ms_Archive where idTask={0}", inTaskID);
            if (arcRows > 0)
            {
                // Any archive row triggers the confirmation. Any answer but OK cancels the removal
                // before anything is deleted.
                if (MessageBox.Show(ARM.Properties.CommonResource.msgArcRecordFound, ARM.Properties.CommonResource.mAttention, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                {
                    ARM.WWErrors.ToConsole(1, 0, ARM.Properties.CommonResource.logFailRemove);
                    return false;
                }
                else
                {
                    // Delete all arc records 
                    if (!DelFromArchiveByTaskID(inTaskID))
                    {
                        ARM.WWErrors.ToConsole(1, 0, ARM.Properties.CommonResource.logErrDelArcRecord + ".");
                        ARM.Err.ShowError(ARM.Properties.CommonResource.cError + "!", ARM.Properties.CommonResource.logErrDelArcRecord + "!");
                        return false;
                    }
                }
            }
            // Links in ms_mailfiders are deleted before the task row, and if that fails the task
            // is kept. If the link delete succeeds but the task delete fails, the links and any
            // confirmed archive rows are already gone.
            if (dm.ExecCommand("delete from ms_mailfiders where idtask = {0}", inTaskID))
                if (dm.ExecCommand("delete from ms_tasks where idtask = {0}", inTaskID))
                    return true;
                else
                {
                    ARM.WWErrors.ToConsole(1,0,ARM.Properties.CommonResource.logErrDelTask + ".");
                    ARM.Err.ShowError(ARM.Properties.CommonResource.cError + "!", ARM.Properties.CommonResource.logErrDelTask + "!");
                    return false;
                }
            else
            {
                ARM.WWErrors.ToConsole(1,0,ARM.Properties.CommonResource.logErrDelLinkFider + ".");
                ARM.Err.ShowError(ARM.Properties.CommonResource.cError + "!", ARM.Properties.CommonResource.logErrDelLinkFider + "!");
                return false;
            }
        }

        /// <summary>
        /// Lists the fiders linked to a task as type 'F' rows, ordered by sortnum, with object
        /// name, path, meter serial and code in maket. Returns null rather than an empty list when
        /// there are none. A fider appears only if it has a FIDER or CALCDATA node in t_ConfTree.
        /// The SHINA and OBJECT parent levels are left joins, so a missing parent just leaves
        /// NameObjects empty.
        /// </summary>
        public List<fiders_info> getAcceptedFiders(int inTaskID)
        {
            List<fiders_info> fIdarList = new List<fiders_info>();
            // FuncPrefix fills {1} and is put in front of the database functions fgetfiderpath and
            // fgetidschet.
            dmExecQry(dbSet, "Fiders",
                "select obj.NodeName as NameObjects, f.idFiders, mf.codeinmaket, f.namefider, mf.direction, f.idtypefider, {1}fgetfiderpath(f.idFiders,0) as pathfider, sch.serial, mf.sortnum "+
                "from t_fiders f join ms_mailfiders mf on mf.idtask={0} and f.idfiders = mf.subelement_id and mf.subelement_type = 'F' "+
                "join t_ConfTree fid on fid.ObjRef=f.idFiders and (fid.TypeDenom='FIDER' OR fid.typedenom = 'CALCDATA') "+
                "left join t_ConfTree sh on sh.idNode=fid.ParentRef and sh.TypeDenom='SHINA' "+
                "left join t_ConfTree obj on obj.idNode=sh.ParentRef and obj.TypeDenom='OBJECT' "+
                "LEFT JOIN (SELECT serial, idschet FROM t_schet) sch ON (sch.idschet = {1}fgetidschet(f.idfiders, null)) "+
                "ORDER BY mf.sortnum",
                inTaskID, ARM.MainVar.FuncPrefix);
            DataTable t = dbSet.Tables["Fiders"];

            
            DataRowCollection rowCollection = t.Rows;
            fiders_info fr = new fiders_info();

            if (rowCollection.Count != 0)
            {
                foreach (DataRow r in rowCollection)
                {
                    fr.FiderObject = r["nameobjects"].ToString();
                    fr.FiderCode = int.Parse(r["idfiders"].ToString());
                    fr.FiderCodeInMaket = r["codeinmaket"].ToString();
                    fr.FiderName = r["namefider"].ToString();
                    // direction is parsed strictly and turned into display text by DirectionToStr;
                    // a NULL direction throws here.
                    fr.Direction = ARM.MainVar.DirectionToStr(int.Parse(r["direction"].ToString()));
                    // idtypefider -2 marks a calculated-data fider. Convert.ToInt32 reads the raw
                    // column, so a NULL there throws.
                    fr.IsCalcData = Convert.ToInt32(r["idtypefider"]) == -2 ? true : false;
                    fr.FiderPath = r["pathfider"].ToString();
                    fr.SerialNumber = r["serial"].ToString();
                    fr.SortNum = r["sortnum"].ToString();
                    fIdarList.Add(fr);
                }
                return fIdarList;
            }
            return null;
        }

        /// <summary>
        /// Lists the groups linked to a task as fiders_info entries, with the group id in FiderCode
        /// and its name in FiderName; FiderObject is empty and IsCalcData is false for every entry.
        /// Returns null when there are none. Unlike getAcceptedFiders, the query has no ORDER BY.
        /// </summary>
        public ArrayList getAcceptedGroups(int inTaskID)
        {
            ArrayList gIdarList = new ArrayList();
            // The join through ms_tasks means that link rows for a task id with no ms_tasks row
            // return nothing.
            dmExecQry(dbSet, "Groups",
                "select a.idgr, c.codeinmaket, a.namegr from gr_descr a, ms_tasks b, ms_mailfiders c where b.idtask = {0} and c.idtask = b.idtask and a.idgr = c.subelement_id and c.subelement_type = 'G'",
                inTaskID);
            DataTable t = dbSet.Tables["Groups"];


            DataRowCollection rowCollection = t.Rows;
            fiders_info fr = new fiders_info();

            if (rowCollection.Count != 0)
            {
                foreach (DataRow r in rowCollection)
                {
                    fr.FiderObject = "";
                    fr.FiderCode = int.Parse(r["idgr"].ToString());
                    fr.FiderCodeInMaket = r["codeinmaket"].ToString();
                    fr.FiderName = r["namegr"].ToString();
                    fr.IsCalcData = false;
                    gIdarList.Add(fr);
                }
                return gIdarList;
            }
            return null;
        }
        /// <summary>
        /// Builds a comma-separated list of fider ids not yet linked to the task, always starting
        /// with -1, for example "-1,3,8". With no such fiders the result is just "-1", so it is
        /// never empty. Under a role restriction only fiders in FidList are considered, and an
        /// empty FidList narrows it to id 0.
        /// </summary>
        public string getRejectedFiders(int inTaskID)
        {
            string retString = "-1";
            string whereCriterion = "";
            if (ARM.MainVar.UserInfo.useEcRole && !ARM.MainVar.FindInList(ARM.MainVar.UserInfo.FidList, "0"))
            {
                // The filter ends with " and " because {1} puts it directly in front of the NOT IN
                // condition.
                whereCriterion = " idfiders in (" + (ARM.MainVar.UserInfo.FidList.Trim().Length > 0 ? ARM.MainVar.UserInfo.FidList : "0") + ") and ";
            }

            dmExecQry(dbSet, "NAccFiders",
                "select idfiders from t_fiders where {1} idfiders not in (select subelement_id from ms_mailfiders where idtask = {0} and subelement_type = 'F')",
                inTaskID, whereCriterion);
            DataTable t = dbSet.Tables["NAccFiders"];
            DataRowCollection rowCollection = t.Rows;
            foreach (DataRow r in rowCollection)
            {
                retString += "," + r["idfiders"];
            }
            return retString;
        }

        /// <summary>
        /// Builds the list of fider codes and directions for a task, filtered through direction and
        /// quadrant masks. A link row with a nonzero direction yields at most one entry, checked
        /// against inMask. A row with direction 0 is expanded: for each i from 1 to 4 it checks +i
        /// against a direction mask and -i against a quadrant mask, so it yields up to eight
        /// entries. Returns null when the query returns no rows.
        /// </summary>
        public List<sWaitingFiderList> getWaitingFidersList(int inTaskID, DirectionMask inMask, SQuadrant inQadrants, Parser.IPMaket.DBProcessTypeEnum inDBUpdateType, DateTime inDate)
        {
            List<sWaitingFiderList> retList = new List<sWaitingFiderList>();
            string query;
            // In Paradox mode the code is the meter serial from t_schet, found by fGetidSchet for
            // each linked element with the formatted inDate as its second argument, instead of
            // codeinmaket. This branch does not filter on subelement_type, and elements whose
            // meter id has no t_schet row drop out of the join.
            if (inDBUpdateType == Parser.IPMaket.DBProcessTypeEnum.Paradox)
            {
                query = string.Format(
                @"
select sc.serial as codeinmaket, direction, draplus, draminus, drrplus, drrminus, qrone, qrtwo, qrthree, qrfour
from
(
	select {0}fGetidSchet(subelement_id, {1}) as idschet, direction, draplus, draminus, drrplus, drrminus, qrone, qrtwo, qrthree, qrfour
	from ms_mailfiders mf where mf.idtask = {2}
) as m1, t_schet as sc
where m1.idschet = sc.idschet", ARM.MainVar.FuncPrefix, ARM.MainVar.StrToDateFormat(inDate.ToString(ARM.MainVar.cDT)), inTaskID);
            }
            else
            {
                query = string.Format(
            @"
select codeinmaket, direction, draplus, draminus, drrplus, drrminus, qrone, qrtwo, qrthree, qrfour
from ms_mailfiders
where idtask = {0} and subelement_type = 'F'", inTaskID);
            }
            dmExecQry(dbSet, "WaitLst",
                query);
            DataTable t = dbSet.Tables["WaitLst"];
            DataRowCollection rowCollection = t.Rows;
            sWaitingFiderList f = new sWaitingFiderList();

            if (rowCollection.Count != 0)
            {
                foreach (DataRow r in rowCollection)
                {
                    f.Direction = int.Parse(r["direction"].ToString());
                    f.FiderCodeInMaket = r["codeinmaket"].ToString();
                    // For example, a row with direction 0 and all four per-row direction columns 0
                    // uses inMask for checks 1 to 4. If draplus is 1 and the others are 0, the
                    // row's own mask replaces inMask for all four positive checks.
                    if (f.Direction == 0)
                        for (int i = 1; i < 5; i++)
                        {
                            f.Direction = i;
                            DirectionMask outMask = new DirectionMask();
                            // The row's own direction mask overrides the task-level inMask only
                            // when at least one of its four values is nonzero.
                            List<int> lst = new List<object>
                            {
                                r["draplus"], r["draminus"], r["drrplus"], r["drrminus"]
                    
                            }.Select(d => d != null ? Convert.ToInt32(d) : 0).ToList();
                            if (lst.Any(d => d != 0))
                                outMask = new DirectionMask
                                {
                                    DrAPlus = lst[0],
                                    DrAMinus = lst[1],
                                    DrRPlus = lst[2],
                                    DrRMinus = lst[3]
                                };
                            else
                                outMask = inMask;

                            // MaskDirection takes f.Direction by ref, so Direction is assigned
                            // afresh for the negative check below rather than reused.
                            if (MaskDirection(outMask, ref f.Direction))
                                retList.Add(f);

                            f.Direction = -i;
                            SQuadrant outQuadrants = new SQuadrant();
                            // The quadrant values follow the same rule: the row's own quadrants
                            // replace inQadrants only when one of them is nonzero.
                            List<int> lst2 = new List<object>
                            {
                                r["qrone"], r["qrtwo"], r["qrthree"], r["qrfour"]
                    
                            }.Select(d => d != null ? Convert.ToInt32(d) : 0).ToList();
                            if (lst2.Any(q => q != 0))
                                outQuadrants = new SQuadrant
                                {
                                    ROne = lst2[0],
                                    RTwo = lst2[1],
                                    RThree = lst2[2],
                                    RFour = lst2[3]
                                };
                            else
                                outQuadrants = inQadrants;

                            if (MaskQuadrant(outQuadrants, ref f.Direction))
                                retList.Add(f);
                        }
                    else
                    {
                        // A nonzero direction is checked only against the task-level inMask; the
                        // row's own mask columns are not consulted.
                        if (MaskDirection(inMask, ref f.Direction))
                            retList.Add(f);
                    }
                }
                return retList;
            }
            return null;
        }
        /// <summary>
        /// Same as getRejectedFiders, but for groups in gr_descr and restricted by GrpList; for
        /// example, "-1,2".
        /// </summary>
        public string getRejectedGroups(int inTaskID)
        {
            string retString = "-1";
            string whereCriterion="";
            if (ARM.MainVar.UserInfo.useEcRole && !ARM.MainVar.FindInList(ARM.MainVar.UserInfo.GrpList, "0"))
            {
                whereCriterion = " idgr in (" + (ARM.MainVar.UserInfo.GrpList.Trim().Length > 0 ? ARM.MainVar.UserInfo.GrpList : "0") + ") and ";
            }
            dmExecQry(dbSet, "NAccGroups",
                "select idgr from gr_descr where {1} idgr not in (select subelement_id from ms_mailfiders where idtask = {0} and subelement_type = 'G')",
                inTaskID, whereCriterion);
            DataTable t = dbSet.Tables["NAccGroups"];
            DataRowCollection rowCollection = t.Rows;
            foreach (DataRow r in rowCollection)
            {
                retString += "," + r["idgr"];
            }
            return retString;
        }
        /// <summary>
        /// Links a fider to a task, setting codeinmaket to the fider's SortNum from t_ConfTree as
        /// text. The insert selects from t_fiders and t_ConfTree, so nothing is inserted when the
        /// fider has no FIDER or CALCDATA node, and one row per node is inserted when it has
        /// several. When cDB_TYPE is "ORA" the cast target becomes varchar2(20); otherwise it is
        /// plain varchar.
        /// </summary>
        public bool FiderAccept(int inTaskID, string inFiderID)
        {
            return dm.ExecCommand(
                "insert into ms_mailfiders (idtask, subelement_id, codeinmaket, subelement_type) select {0}, {1}, CAST(tct.SortNum AS varchar{2}) as SortNum, 'F' from t_fiders tf, t_ConfTree tct where tf.idFiders = {1} and tf.idFiders = tct.ObjRef and (TypeDenom = 'FIDER' OR typedenom = 'CALCDATA')",
                inTaskID, inFiderID, ARM.MainVar.cDB_TYPE == "ORA" ? "2(20)" : "");
        }

        /// <summary>
        /// Like the two-argument overload, and also stores sortNum in the sortnum column.
        /// </summary>
        public bool FiderAccept(int inTaskID, string inFiderID, int sortNum)
        {
            return dm.ExecCommand(
                "insert into ms_mailfiders (idtask, subelement_id, codeinmaket, subelement_type, sortnum) select {0}, {1}, CAST(tct.SortNum AS varchar{3}) as SortNum, 'F', {2} from t_fiders tf, t_ConfTree tct where tf.idFiders = {1} and tf.idFiders = tct.ObjRef and (TypeDenom = 'FIDER' OR typedenom = 'CALCDATA')",
                inTaskID, inFiderID, sortNum, ARM.MainVar.cDB_TYPE == "ORA" ? "2(20)" : "");
        }

        /// <summary>
        /// Like the three-argument overload, and also stores useSufix as 1 or 0 in usesufix.
        /// </summary>
        public bool FiderAccept(int inTaskID, string inFiderID, int sortNum, bool useSufix)
        {
            return dm.ExecCommand(
                @"
INSERT INTO ms_mailfiders (idtask, subelement_id, codeinmaket, subelement_type, usesufix, sortnum)
SELECT {0}, {1}, CAST(tct.sortnum as varchar{2}) as sortnum, 'F', {3}, {4}
FROM t_fiders tf, t_conftree tct
WHERE tf.idFiders = {1} AND tf.idfiders = tct.objref AND (typedenom = 'FIDER' OR typedenom = 'CALCDATA')",
                inTaskID, inFiderID, ARM.MainVar.cDB_TYPE == "ORA" ? "2(20)" : string.Empty, useSufix ? 1 : 0, sortNum);
        }
        
        
        /// <summary>
        /// Removes only the 'F' link; a group with the same id in the same task is untouched.
        /// </summary>
        public bool FiderReject(int inTaskID, string inFiderID)
        {
            return dm.ExecCommand(
                "delete from ms_mailfiders where idtask = {0} and subelement_id = {1} and subelement_type = 'F'", inTaskID, inFiderID);
        }
        /// <summary>
        /// Inserts the link directly, with codeinmaket set to the group id as text; group 12 gets
        /// code '12'. No lookup in gr_descr is made.
        /// </summary>
        public bool GroupAccept(int inTaskID, string inGroupID)
        {
            return dm.ExecCommand(
                "insert into ms_mailfiders (idtask, subelement_id, codeinmaket, subelement_type) values ({0}, {1}, '{1}', 'G')",
                inTaskID, inGroupID);
        }
        public bool GroupReject(int inTaskID, string inGroupID)
        {
            return dm.ExecCommand(
                "delete from ms_mailfiders where idtask = {0} and subelement_id = {1} and subelement_type = 'G'", inTaskID, inGroupID);
        }

        /// <summary>
        /// Changes only the 'F' link row; the new code is escaped and quoted.
        /// </summary>
        public bool FiderCodeinmaketChange(int inTaskID, string inFiderID, string inNewCode)
        {
            return dm.ExecCommand(
                "update ms_mailfiders set codeinmaket = '{0}' where idtask = {1} and subelement_id = {2} and subelement_type = 'F'", EscapeSql(inNewCode), inTaskID, inFiderID);
        }

        public bool GroupCodeinmaketChange(int inTaskID, string inGroupID, string inNewCode)
        {
            return dm.ExecCommand(
                "update ms_mailfiders set codeinmaket = '{0}' where idtask = {1} and subelement_id = {2} and subelement_type = 'G'", EscapeSql(inNewCode), inTaskID, inGroupID);
        }

        /// <summary>
        /// Copies every link row of the source task, fiders and groups alike, with codes, masks,
        /// usesufix and sortnum, to the target task. Existing links of the target are not removed
        /// first.
        /// </summary>
        public bool CopyFidersGroups(int inFromTaskID, int inToTaskID)
        {
            return dm.ExecCommand(
@"
INSERT INTO ms_mailfiders (idtask, subelement_id, codeinmaket, subelement_type, direction, draplus, draminus, drrplus, drrminus, qrone, qrtwo, qrthree, qrfour, usesufix, sortnum)
SELECT {0}, subelement_id, codeinmaket, subelement_type, direction, draplus, draminus, drrplus, drrminus, qrone, qrtwo, qrthree, qrfour, usesufix, sortnum
FROM ms_mailfiders WHERE idtask = {1}",
                inToTaskID, inFromTaskID);
        }

        /// <summary>
        /// True when another element of the same task already uses inNewCode. Rows whose
        /// subelement_id equals objID are skipped whatever their type, so an element's current code
        /// never counts against itself.
        /// </summary>
        public bool CodeinmaketDuplicationCheck(int inTaskID, string objID, string inNewCode)
        {
            return dm.GetNumber("select count(*) from ms_mailfiders where idtask = {0} and subelement_id<>{1} and codeinmaket = '{2}'", inTaskID, objID, EscapeSql(inNewCode))>0;
        }

        /// <summary>
        /// Change Sortnum for fider
        /// </summary>
        public bool FiderSortnumChange(int inTaskID, string inFiderID, char inElemType, string inSortNum)
        {
            // sortnum is written as a quoted literal, and inElemType chooses whether an 'F' or a
            // 'G' link is changed, where the code-change methods above are each fixed to one type.
            return dm.ExecCommand("update ms_mailfiders set sortnum = '{0}' where idtask = {1} and subelement_id = {2} and subelement_type = '{3}'", EscapeSql(inSortNum), inTaskID, inFiderID, inElemType);
        }

        /// <summary>
        /// True when any bit of inField is set. With bitmap 67, field 2 gives true and field 4
        /// gives false.
        /// </summary>
        private static bool GetCBValue(int inCombineBitmap, int inField)
        {
            if ((inCombineBitmap & inField) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Sets or clears the bits of inField and keeps all other bits. SetCBValue(5, 4, false)
        /// gives 1, and SetCBValue(1, 64, true) gives 65.
        /// </summary>
        private static int SetCBValue(int inCombineBitmap, int inField, bool inValue)
        {
            int cb = inCombineBitmap;
            if (inValue)
                cb |= inField;
            else
                cb &= ~inField;
            return cb;
        }
        /// <summary>
        /// Returns one STransportInfo per ms_transport row that matches inCriterion, ordered by
        /// idtransport, or null when none match. inCriterion must be non-empty unless the role
        /// filter applies, since it follows where directly; getTransport passes 1=1. Nothing here
        /// is caught, so a parse failure propagates to the caller.
        /// </summary>
        public ArrayList getTransportBy(String inCriterion)
        {
            ArrayList trs = new ArrayList();
            string whereCriterion = "";
                // The role filter is skipped when TransportList is empty, so an empty list means
                // no restriction here, unlike the in (0) used for tasks.
                if (ARM.MainVar.UserInfo.useEcRole && ARM.MainVar.UserInfo.TransportList!="" && !ARM.MainVar.FindInList(ARM.MainVar.UserInfo.TransportList, "0"))
            {
                whereCriterion = "idtransport in (" + ARM.MainVar.UserInfo.TransportList + ")";
                if (inCriterion != "") { whereCriterion += " and "; }
            }
            
            dmExecQry(dbSet, "AllTransports", "select * from ms_transport where {0}{1} order by idtransport", 
                whereCriterion, inCriterion);
            
            DataTable t = dbSet.Tables["AllTransports"];
            DataRowCollection rowCollection = t.Rows;
            STransportInfo trInfo = new STransportInfo();
            if (rowCollection.Count != 0)
            {
                foreach (DataRow r in rowCollection)
                {
                    int combineBitmap = GetInt(r["combine_bitmap"].ToString());
                    trInfo.idtransport = int.Parse(r["idtransport"].ToString());
                    trInfo.transportname = r["transportname"].ToString();
                    // direction must be exactly one character here: empty text makes char.Parse
                    // throw. Characters other than 'O' or 'I' in either case keep the previous
                    // value.
                    if (char.ToUpper(char.Parse(r["direction"].ToString())) == 'O')
                        trInfo.direction = TransferDirections.SENDING;
                    else if (char.ToUpper(char.Parse(r["direction"].ToString())) == 'I')
                        trInfo.direction = TransferDirections.RECEIVING;
                    trInfo.email_sender = r["email_sender"].ToString();
                    trInfo.uppd_server_addr = r["uppd_server_addr"].ToString();
                    trInfo.uppd_server_port = GetInt(r["uppd_server_port"].ToString());
                    trInfo.uppd_user = r["uppd_user"].ToString();
                    trInfo.uppd_password = r["uppd_password"].ToString();
                    trInfo.savefile_path = r["savefile_path"].ToString();                    
                    trInfo.savefile_TypeFTP = (FTPType)GetInt(r["savefile_typeftp"].ToString());
              
                    // Bits 4, 2 and 1 choose the transport type in that priority, with bit 2
                    // giving ByUPPD; with none set it stays ByFile. For example, 6 gives ByFTP and
                    // 3 gives ByUPPD.
                    bool isFTP = GetCBValue(combineBitmap, 4);
                    bool isFile = GetCBValue(combineBitmap, 2);
                    bool isEMail = GetCBValue(combineBitmap, 1);
                    trInfo.transportType = TransportType.ByFile;
                    if (isFTP)
                        trInfo.transportType = TransportType.ByFTP;
                    else if (isFile)
                        trInfo.transportType = TransportType.ByUPPD;
                    else if (isEMail)
                        trInfo.transportType = TransportType.ByEmail;
                    // A prefix before a colon is split off: "S:host" gives address "host" and type
                    // 'S', and text without a colon gets type 'P'. Only the part between the first
                    // and second colon is kept, so "S:host:110" gives "host". An empty prefix, as
                    // in ":host", makes serverSplitted[0][0] throw.
                    trInfo.email_pop3_addres = r["email_pop3_addres"].ToString(); 
                    if (trInfo.email_pop3_addres.IndexOf(':') > -1)
                    {
                        var serverSplitted = trInfo.email_pop3_addres.Split(':');
                        trInfo.email_pop3_addres = serverSplitted[1];
                        trInfo.email_pop3_type = serverSplitted[0][0];
                    }
                    else
                        trInfo.email_pop3_type = 'P';

                    trInfo.email_pop3_port = GetInt(r["email_pop3_port"].ToString());
                    trInfo.email_pop3_login = r["email_pop3_login"].ToString();
                    trInfo.email_pop3_passwd = r["email_pop3_passwd"].ToString();
                    // The remaining transport flags are bits 8 for the shared POP3/SMTP password,
                    // 16 for SMTP SSL, 32 for the proxy, 64 for email_inbody, 128 for
                    // continuously, 256 for POP3 SSL, 512 for the old sending type, 1024 for
                    // UUEncode and 2048 for send_permanently.
                    trInfo.email_pop3_smtp_same_password = GetCBValue(combineBitmap, 8);
                    trInfo.email_smtp_addres = r["email_smtp_addres"].ToString();
                    trInfo.email_smtp_port = GetInt(r["email_smtp_port"].ToString());
                    trInfo.email_smtp_ssl = GetCBValue(combineBitmap, 16);
                    trInfo.email_smtp_login = r["email_smtp_login"].ToString();
                    trInfo.email_smtp_passwd = r["email_smtp_passwd"].ToString();
                    trInfo.email_smtp_ad_domen = r["email_smtp_ad_domen"].ToString();
                    trInfo.email_proxy_enable = GetCBValue(combineBitmap, 32);
                    trInfo.email_proxy_addr = r["email_proxy_addr"].ToString();
                    trInfo.email_proxy_port = GetInt(r["email_proxy_port"].ToString());
                    trInfo.email_proxy_login = r["email_proxy_login"].ToString();
                    trInfo.email_proxy_passwd = r["email_proxy_passwd"].ToString();
                    trInfo.email_smtp_auth_type = GetInt(r["email_smtp_auth_type"].ToString());
                    trInfo.email_UUEncode = GetCBValue(combineBitmap, 1024);
                    trInfo.email_codepage = GetInt(r["email_codepage"].ToString());
                    trInfo.inbox = r["inbox"].ToString();
                    trInfo.outbox = r["outbox"].ToString();
                    trInfo.periodity = GetInt(r["periodity"].ToString());
                    trInfo.week_schedule = GetInt(r["week_schedule"].ToString());
                    trInfo.retry_number = GetInt(r["retry_number"].ToString());
                    trInfo.email_inbody = GetCBValue(combineBitmap, 64);
                    trInfo.ConnectionPeriodStart = r["connection_start"].ToString();
                    trInfo.ConnectionPeriodFinish = r["connection_finish"].ToString();
                    trInfo.continuously = GetCBValue(combineBitmap, 128);
                    trInfo.email_pop3_ssl = GetCBValue(combineBitmap, 256);
                    trInfo.email_old_sending_type = GetCBValue(combineBitmap, 512);
                    trInfo.send_permanently = GetCBValue(combineBitmap, 2048);
                    trs.Add(trInfo);                    
                }
                return trs;
            }
            return null;
        }        

        public int getTransportByTaskId(int inTaskId)
        {
            return dm.GetNumber("select idtransport from ms_tasks where idtask = {0}", inTaskId);
        }

        /// <summary>
        /// Reads only the scheduling fields of every transport, ordered by direction and without
        /// the role filter, and returns null when the table is empty. continuously is bit 128, as
        /// in getTransportBy.
        /// </summary>
        public ArrayList getTransportPeriodity()
        {
            ArrayList trInfo = new ArrayList();

            dmExecQry(dbSet, "TransportsPeriodity", "select idtransport, periodity, week_schedule, retry_number, connection_start, connection_finish, combine_bitmap, direction from ms_transport order by direction");

            DataTable t = dbSet.Tables["TransportsPeriodity"];
            DataRowCollection rowCollection = t.Rows;
            STransportPeriodity tr = new STransportPeriodity();
            if (rowCollection.Count != 0)
            {
                foreach (DataRow r in rowCollection)
                {
                    tr.idtransport = int.Parse(r["idtransport"].ToString());
                    tr.periodity = GetInt(r["periodity"].ToString());
                    tr.week_schedule = GetInt(r["week_schedule"].ToString());
                    tr.retry_number = GetInt(r["retry_number"].ToString());
                    tr.ConnectionPeriodStart = r["connection_start"].ToString();
                    tr.ConnectionPeriodFinish = r["connection_finish"].ToString();
                    tr.continuously = GetCBValue(GetInt(r["combine_bitmap"].ToString()), 128);
                    // direction is mapped by exact match: "O" becomes -1 and any other text,
                    // including "o" or empty, becomes 1. That number is then cast to
                    // TransferDirections.
                    tr.direction = (TransferDirections)(r["direction"].ToString() == "O" ? -1 : 1);
                    trInfo.Add(tr);
                }
                return trInfo;
            }
            return null;
        }
        /// <summary>
        /// Parses an integer column's text and returns 0 for empty, non-numeric or overflowing
        /// text: "42" gives 42, while "", "abc" and "99999999999" give 0. NULL columns arrive as ""
        /// through ToString, so a stored 0 and a missing value look the same.
        /// </summary>
        private static int GetInt(string InStr)
        {
            int returnValue = 0;
            if (string.Empty == InStr)
                return 0;
            else
            {
                try
                {
                    returnValue = int.Parse(InStr);
                }
                catch (Exception)
                { return 0; }
                return returnValue;
            }
        }
        /// <summary>
        /// Only text that parses to 1 gives true; "2", "", "x" and unparsable text give false.
        /// </summary>
        private static bool GetBool(string InStr)
        {
            if (string.Empty == InStr)
                return false;
            else
            { 
                try{ return int.Parse(InStr) == 1 ? true : false;}
                catch (Exception)
                { return false; }            
            }
        }
        /// <summary>
        /// Returns all transports, subject to the role filter, by passing the always-true criterion
        /// 1=1.
        /// </summary>
        public ArrayList getTransport()
        {
            return getTransportBy("1=1");            
        }
    }
}
