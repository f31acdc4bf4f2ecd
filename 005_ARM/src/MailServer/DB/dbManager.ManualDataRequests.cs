/*
 * Gives the database and file helpers behind manual data entry, archives, remote requests, alarms
 * and task lists, mostly as SQL statements run through the dm, dmStatus and dmUPPD helpers. Query
 * results land in the shared static dbSet, and each method reads them back by the table name it
 * passed to the query helper. The ms_datamanual table works as a one-slot staging area: every save
 * method first deletes all its rows, and the restore methods rebuild in-memory graph objects from
 * it and by default empty it again. A ready maket text and per-point manual data share that table,
 * so saving one discards the other. CheckNPurgeArchive works on both the database and the log
 * folders on disk, optionally asking the user before each of its three deletions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

using ARM;
using ARM.Properties;
using ARM.Transport;
using ARM.UPPD;

namespace MailServer.DB
{
    partial class dbManager
    {
        #region GlobalProcedure
        /// <summary>
        /// Static, so every dbManager instance shares it; methods tell their results apart only by
        /// the table name given to dmExecQry, dmStatusExecQry or dmUPPDExecQry.
        /// </summary>
        static DataSet dbSet = new DataSet();

        /// <summary>
        /// Returns false at once when inNonCheckCondition is true. Otherwise it runs three separate
        /// purges against inBoundDate: ms_archive rows, entries in logDir\Arc\, and *.log files in
        /// logDir. Each purge shows its own OK/Cancel box only when inNeedMessageBox is set, and
        /// Cancel skips just that purge. The result reports only whether the database rows were
        /// deleted; file deletions do not affect it.
        /// </summary>
        public bool CheckNPurgeArchive(bool inNonCheckCondition, DateTime inBoundDate, bool inNeedMessageBox)
        {
            if (inNonCheckCondition)
                return false;
            bool acceptDeleted = false;
            DialogResult dlgResult;
            // The count and the delete below build the same date literal (bound formatted with
            // MainVar.cDT, then StrToDateFormat), so the delete removes exactly the rows that were
            // counted.
            if (dm.GetNumber("select count(*) from ms_archive where dt < " + MainVar.StrToDateFormat(inBoundDate.ToString(MainVar.cDT)), new object[0]) > 0)
            {
                dlgResult = DialogResult.OK;
                if (inNeedMessageBox)
                    dlgResult = MessageBox.Show(Program.form, CommonResource.txtOldRecArc, CommonResource.logDelOldArcRec, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (dlgResult == DialogResult.OK)
                {
                    dm.ExecCommand("delete from ms_archive where dt < " + MainVar.StrToDateFormat(inBoundDate.ToString(MainVar.cDT)), new object[0]);
                    acceptDeleted = true;
                }
            }
            string arcPath = Config.Instance.logDir + "\\Arc\\";
            if (Directory.Exists(arcPath))
            {
                // The first loop only finds out whether any entry is older than the bound, so the
                // question is asked at most once per folder. The delete loop then checks each
                // entry's creation time again.
                string[] info = Directory.GetFileSystemEntries(arcPath);
                bool oldRecs = false;
                foreach (string path in info)
                    if (File.GetCreationTime(path) < inBoundDate)
                    {
                        oldRecs = true;
                        break;
                    }

                if (oldRecs)
                {
                    dlgResult = DialogResult.OK;
                    if (inNeedMessageBox)
                        dlgResult = MessageBox.Show(Program.form, CommonResource.txtOldRecArcFiles, CommonResource.logDelOldArcRecFiles, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (dlgResult == DialogResult.OK)
                        foreach (string path in info)
                            if (File.GetCreationTime(path) < inBoundDate)
                                File.Delete(path);
                }
            }
            if (Directory.Exists(Config.Instance.logDir))
            {
                // Only files matching *.log directly in logDir are taken here; the Arc subfolder
                // was handled above.
                string[] info = Directory.GetFileSystemEntries(Config.Instance.logDir, "*.log");
                bool oldRecs = false;
                foreach (string path in info)
                    if (File.GetCreationTime(path) < inBoundDate)
                    {
                        oldRecs = true;
                        break;
                    }

                if (oldRecs)
                {
                    dlgResult = DialogResult.OK;
                    if (inNeedMessageBox)
                        dlgResult = MessageBox.Show(Program.form, CommonResource.txtOldLogs, CommonResource.logDelOldLogs, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (dlgResult == DialogResult.OK)
                        foreach (string path in info)
                            if (File.GetCreationTime(path) < inBoundDate)
                                File.Delete(path);
                }
            }

            return acceptDeleted;
        }

        /// <summary>
        /// Runs inReq as given, so its result must have idArc and TaskName columns. Each row
        /// becomes a child node keyed by idArc with text "idArc - TaskName"; for example, 12 and
        /// "Daily" give "12 - Daily". Tag "ARC" marks these nodes, and both image indexes use
        /// inImageIdx.
        /// </summary>
        public void ArchiveTreeSet(string inReq, int inImageIdx, ref TreeNode inTree)
        {

            dmExecQry(dbSet, "ArchByType", inReq);
            DataTable dt = dbSet.Tables["ArchByType"];
            DataRowCollection rows = dt.Rows;
            foreach (DataRow row in rows)
            {
                TreeNode node = inTree.Nodes.Add(row["idArc"].ToString(), row["idArc"].ToString() + " - " + row["TaskName"], inImageIdx, inImageIdx);
                node.Tag = "ARC";
            }
        }

        #endregion

        #region UPPD Maket List
        /// <summary>
        /// Does nothing unless the user has useEcRole set and MaketList does not contain "0". The
        /// web_UserLink row (link type 5) is inserted only when the id is not already listed. The
        /// id is then appended to the comma-separated MaketList, with a comma added only when the
        /// list is not blank: "3,8" plus 12 gives "3,8,12", and "" gives "12".
        /// </summary>
        public void AddURMaketListElement(int inTaskID)
        {
            if (MainVar.UserInfo.useEcRole && !MainVar.FindInList(MainVar.UserInfo.MaketList, "0"))
            {
                if (!MainVar.FindInList(MainVar.UserInfo.MaketList, inTaskID.ToString()))
                    dm.ExecCommand("insert into web_UserLink values({0},{1},{2})", MainVar.UserInfo.userId, 5, inTaskID);
                MainVar.UserInfo.MaketList += (MainVar.UserInfo.MaketList.Trim().Length > 0 ? ",":"") + inTaskID.ToString();
            }
        }

        /// <summary>
        /// Same guard as AddURMaketListElement. After deleting the type-5 link row, it rebuilds
        /// MaketList from every element that is not exactly the id's text, so "3,12,8" minus 12
        /// becomes "3,8". An element with extra spaces such as " 12" would stay.
        /// </summary>
        public void RemoveURMaketListElement(int inTaskID)
        {
            if (MainVar.UserInfo.useEcRole && !MainVar.FindInList(MainVar.UserInfo.MaketList, "0"))
            {
                dm.ExecCommand("delete from web_UserLink where iduser = {0} and tp = 5 and idlink = {1}", MainVar.UserInfo.userId, inTaskID);
                string[] parts = MainVar.UserInfo.MaketList.Split(new char[] { ',' });
                string newMaketList = "";
                foreach (string item in parts)
                    if (item != inTaskID.ToString())
                        newMaketList += (newMaketList.Trim().Length > 0 ? "," : "") + item;
                MainVar.UserInfo.MaketList = newMaketList;
            }
        }
        #endregion

        #region DataBase Common procedure
        /// <summary>
        /// Uses dm.GetString directly with the numeric id, whereas GetArchiveMaketBody below parses
        /// a text id and uses GetStringNE.
        /// </summary>
        public string GetMaketBody(int inId)
        {
            return dm.GetString("select maketbody from ms_archive where idarc = {0}", inId);
        }

        /// <summary>
        /// Reads through the status connection and returns the rows of the shared dbSet table, not
        /// a copy.
        /// </summary>
        public DataRowCollection chkRemoteRequest()
        {
            dmStatusExecQry(dbSet, "chkRemoteRequest", "select * from ms_remoterequest where isdone = 0");
            DataTable dt = dbSet.Tables["chkRemoteRequest"];
            return dt.Rows;
        }

        /// <summary>
        /// chkRemoteRequest picks only rows whose isdone is 0, so writing any other value here
        /// takes a request out of its results.
        /// </summary>
        public void SetDoneFlag(int inIdRequest, int inIsDone)
        {
            dmStatus.ExecCommand("UPDATE ms_remoterequest SET isdone={0} WHERE idrequest= {1}", inIsDone, inIdRequest);
        }

        public void DelRemoteRequest(int inIdRequest)
        {
            dmStatus.ExecCommand("DELETE FROM ms_remoterequest WHERE idrequest= {0}", inIdRequest);
        }

        /// <summary>
        /// Finds requests whose dtrequest is earlier than the start of today and turns each into
        /// one tab-indented line. It deletes the same date range only when at least one row was
        /// found, and returns the collected text, which is empty when nothing was old. Reading goes
        /// through dmExecQry and deleting through dmStatus.
        /// </summary>
        public string DelOldRemoteRequest()
        {
            dmExecQry(dbSet, "t_OldRemoteRequest", "SELECT idrequest, dtrequest, command, addinfo, dtdata FROM ms_remoterequest WHERE dtrequest < {0}", MainVar.DateToDateTimeFormat(DateTime.Now.Date));
            DataTable dt = dbSet.Tables["t_OldRemoteRequest"];
            DataRowCollection rows = dt.Rows;
            string strRecords = string.Empty;
            if (rows.Count > 0)
            {
                foreach (DataRow row in rows)
                {
                    // ItemArray positions follow the SELECT column order: idrequest, dtrequest,
                    // command, addinfo, dtdata.
                    strRecords += string.Format("\t Id:{0} Date request:{1} Command:{2} Add info:{3} Data date:{4}   \n", row.ItemArray[0].ToString(), row.ItemArray[1].ToString(), row.ItemArray[2].ToString(), row.ItemArray[3].ToString(), row.ItemArray[4].ToString());
                }
                dmStatus.ExecCommand("DELETE FROM ms_remoterequest WHERE dtrequest < {0}", MainVar.DateToDateTimeFormat(DateTime.Now.Date));
            }
            return strRecords;
        }

        /// <summary>
        /// A non-numeric session id returns an empty string without querying.
        /// </summary>
        public string GetArchiveMaketBody(string inSessionID)
        {
            int idArc;
            if (!int.TryParse(inSessionID, out idArc))
                return string.Empty;
            return dm.GetStringNE("select maketbody from ms_archive where idarc = {0}", idArc);
        }

        /// <summary>
        /// Clears the staging table, then writes 25 rows per item, with ind 0 to 24. Every item
        /// must be a fiders_GR_UPPD_info, or the cast fails. A negative Dr is stored as -1, and the
        /// item's DataPercentage is repeated on each of its rows. Commas in values become points so
        /// the SQL literal stays numeric: 12,5 is written as 12.5.
        /// </summary>
        public void SaveUPPDManualData(ArrayList inGraphData)
        {
            dmUPPD.ExecCommand("DELETE FROM ms_datamanual");
            fiders_GR_UPPD_info graphInfo;
            foreach (object item in inGraphData)
            {
                graphInfo = (fiders_GR_UPPD_info)item;
                for (int i = 0; i < 25; i++)
                    dmUPPD.ExecCommand("INSERT INTO ms_datamanual (idfiders, codeinmaket, dr, ind, value, rcode, datapercentage) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
                        graphInfo.IdFiders, graphInfo.Channel, graphInfo.Dr < 0 ? -1 : graphInfo.Dr, i, graphInfo.val[i].ToString().Replace(',', '.'), graphInfo.rcs[i], graphInfo.DataIntegrity.DataPercentage);
            }
        }

        /// <summary>
        /// Restores and then deletes the staged rows.
        /// </summary>
        public void RestoreUPPDManualData(ref FiderDataEnergy_UPPD inSUTData, ref ArrayList inGraphData)
        {
            RestoreUPPDManualData(ref inSUTData, ref inGraphData, true);
        }

        /// <summary>
        /// Rebuilds one fiders_GR_UPPD_info per codeinmaket from the staged rows, then replaces
        /// inSUTData with one record per group. If the table is empty, nothing is cleared or
        /// deleted, and inGraphData only gets created when it was null. Each group keeps the
        /// datapercentage of its last row, because dataPresent is overwritten on every row and read
        /// when the group is closed.
        /// </summary>
        public void RestoreUPPDManualData(ref FiderDataEnergy_UPPD inSUTData, ref ArrayList inGraphData, bool inDeleteData)
        {
            if (inGraphData == null)
                inGraphData = new ArrayList();
            // Rows arrive ordered by idfiders, codeinmaket and ind, so records for one channel are
            // contiguous and groups are split on codeinmaket.
            dmUPPDExecQry(dbSet, "RestoreUPPDManualData", "select * from ms_datamanual order by idfiders, codeinmaket, ind");
            DataTable dt = dbSet.Tables["RestoreUPPDManualData"];
            DataRowCollection rows = dt.Rows;
            if (rows.Count > 0)
            {
                inGraphData.Clear();
                inSUTData.Clear();
                // Channel 0 means no group is open yet, so the first row starts a group without
                // adding anything to inGraphData.
                fiders_GR_UPPD_info graphInfo = new fiders_GR_UPPD_info(25, true);
                graphInfo.Channel = 0;
                double val;
                double rcs;
                double dataPresent = 0;
                foreach (DataRow row in rows)
                {
                    // val and rcs are doubles used to hold integer codes; the row values are
                    // parsed as int and cast back to int where used.
                    val = int.Parse(row["codeinmaket"].ToString());
                    if (val != graphInfo.Channel)
                    {
                        if (graphInfo.Channel != 0)
                        {
                            graphInfo.SummCalculation();
                            graphInfo.DataIntegrity.DataPercentage = dataPresent;
                            graphInfo.DataIntegrity.ReturnCodeParse();
                            inGraphData.Add(graphInfo);
                        }

                        graphInfo = new fiders_GR_UPPD_info(25, true);
                        graphInfo.Channel = (int)val;
                        graphInfo.IdFiders = int.Parse(row["idfiders"].ToString());
                    }
                    // ind is used directly as the array slot; as SaveUPPDManualData writes them,
                    // it runs from 0 to 24.
                    rcs = int.Parse(row["ind"].ToString());
                    graphInfo.val[(int)rcs] = double.Parse(row["value"].ToString());
                    graphInfo.rcs[(int)rcs] = byte.Parse(row["rcode"].ToString());
                    dataPresent = double.Parse(row["datapercentage"].ToString());
                }
                // The loop leaves its last group open, so it is closed here in the same way as
                // inside the loop.
                if (graphInfo.Channel != 0)
                {
                    graphInfo.SummCalculation();
                    graphInfo.DataIntegrity.DataPercentage = dataPresent;
                    graphInfo.DataIntegrity.ReturnCodeParse();
                    inGraphData.Add(graphInfo);
                }
                // The caller's reference is replaced with a new object, so the Clear above affects
                // only the object passed in. Each record carries its group's summ_val and summ_rcs
                // in slot 0.
                inSUTData = new FiderDataEnergy_UPPD(new byte[] { 1 });
                FiderDataEnergy_UPPDRecord rec;
                foreach (fiders_GR_UPPD_info graphInfo_item in inGraphData)
                {
                    rec = new FiderDataEnergy_UPPDRecord(1);
                    rec.Channel = graphInfo_item.Channel;
                    rec.val[0] = graphInfo_item.summ_val;
                    rec.rcs[0] = graphInfo_item.summ_rcs;
                    inSUTData.AddData(rec);
                }
                // Staged rows are removed only after a non-empty restore, and only when
                // inDeleteData is true.
                if (inDeleteData)
                    dmUPPD.ExecCommand("DELETE FROM ms_datamanual");
            }
        }

       
        /// <summary>
        /// Clears the staging table, then writes positions 0 to inSize-1 of each fider. Every
        /// position up to inLastElement is written, and later positions only when DataPresent is
        /// set. For example, with inSize 48 and inLastElement 30, rows 0 to 30 are always written
        /// and rows 31 to 47 only where data exists. A dr that is not positive is stored as -1, and
        /// datapercentage is 100 or 0 per point. Each statement is also written to the console at
        /// level 3 before it runs.
        /// </summary>
        public void SaveManualData(List<fiders_GR_info> inGraphData, int inSize, int inLastElement)
        {
            dmUPPD.ExecCommand("DELETE FROM ms_datamanual");
            foreach (fiders_GR_info graphInfo in inGraphData)
            {
                for (int i = 0; i < inSize; i++)
                {
                    // && binds tighter than ||, so this reads as i <= inLastElement || (i >
                    // inLastElement && DataPresent).
                    if (i <= inLastElement || i > inLastElement && graphInfo.val[i].DataPresent)
                    {
                        WWErrors.ToConsole(3, 0, string.Format("INSERT INTO ms_datamanual (idfiders, dr, ind, value, rcode, codeinmaket, datapercentage) VALUES ({0}, {1}, {2}, {3}, {4}, '{5}', {6})",
                            graphInfo.IdFiders, graphInfo.dr > 0 ? graphInfo.dr : -1, i, graphInfo.val[i].val.ToString().Replace(',', '.'), graphInfo.val[i].rcode, graphInfo.CodeInMaket, graphInfo.val[i].DataPresent ? 100 : 0));
                        dmUPPD.ExecCommand("INSERT INTO ms_datamanual (idfiders, dr, ind, value, rcode, codeinmaket, datapercentage) VALUES ({0}, {1}, {2}, {3}, {4}, '{5}', {6})",
                            graphInfo.IdFiders, graphInfo.dr > 0 ? graphInfo.dr : -1, i, graphInfo.val[i].val.ToString().Replace(',', '.'), graphInfo.val[i].rcode, graphInfo.CodeInMaket, graphInfo.val[i].DataPresent ? 100 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the whole maket text as one row with placeholder keys. Single quotes are doubled
        /// to fit the SQL literal, so it's becomes it''s.
        /// </summary>
        public void SaveReadyMaket(string inFullMaket)
        {
            string strtmp = inFullMaket.Replace("'", "''");
            dmUPPD.ExecCommand("DELETE FROM ms_datamanual");
            dmUPPD.ExecCommand("INSERT INTO ms_datamanual (idfiders, dr, ind,codeinmaket, fullmaket) VALUES (0,0,0,'','{0}')", strtmp);
        }

        /// <summary>
        /// Works once: the staging table is emptied right after the read, whatever it held.
        /// </summary>
        public string RestoreReadyMaket()
        {
            string res = dmUPPD.GetString("SELECT fullmaket FROM ms_datamanual");
            dmUPPD.ExecCommand("DELETE FROM ms_datamanual");
            return res;
        }

        /// <summary>
        /// Restores and then deletes the staged rows.
        /// </summary>
        public void RestoreManualData(fiders_GR_info[] inOriginalGraphData, ref List<fiders_GR_info> inGraphData)
        {
            RestoreManualData(inOriginalGraphData, ref inGraphData, true);
        }

        /// <summary>
        /// Groups the staged rows by the pair (idfiders, dr), which the ORDER BY keeps contiguous.
        /// FiderTypeCalc and FiderType are copied from the first entry of inOriginalGraphData with
        /// the same id and dr. Unlike the UPPD version, the final delete runs even when no rows
        /// were found. inGraphData is cleared only when rows exist, and it must then be non-null.
        /// </summary>
        public void RestoreManualData(fiders_GR_info[] inOriginalGraphData, ref List<fiders_GR_info> inGraphData, bool inDeleteData)
        {
            dmUPPDExecQry(dbSet, "RestoreManualData", "select * from ms_datamanual order by idfiders, dr, ind");
            DataTable dt = dbSet.Tables["RestoreManualData"];
            DataRowCollection rows = dt.Rows;
            if (rows.Count > 0)
            {
                inGraphData.Clear();
                fiders_GR_info graphInfo = new fiders_GR_info(0);
                graphInfo.CodeInMaket = "";
                double dataPresent = 0;
                double val_summ = 0;
                int cnt = 0;
                int dataRecovered = 0;

                // A group is added only when its IdFiders is non-zero; groups opened in the loop
                // take IdFiders from the row.
                int val_id, val_dr, val_ind;
                foreach (DataRow row in rows)
                {
                    val_id = int.Parse(row["idfiders"].ToString());
                    val_dr = int.Parse(row["dr"].ToString());
                    if (val_id != graphInfo.IdFiders || val_dr != graphInfo.dr)
                    {
                        if (graphInfo.IdFiders != 0)
                        {
                            // cnt is at least 1 here, because every open group has taken its first
                            // row. For example, 48 rows with 36 present give DataPercentage 75.0.
                            graphInfo.DataIntegrity.DataPercentage = (dataRecovered * 100.0) / cnt;
                            graphInfo.DataIntegrity.ReturnCodeParse();
                            // -1 is what SaveManualData stores for a dr that is not positive. It
                            // is mapped back to 0 only when the group is closed, so the comparison
                            // against the next row's raw dr still matches while the group is open.
                            if (graphInfo.dr == -1)
                                graphInfo.dr = 0;
                            graphInfo.val_summ = val_summ;
                            inGraphData.Add(graphInfo);
                            val_summ = 0;
                            cnt = 0;
                            dataRecovered = 0;
                        }
                        graphInfo = new fiders_GR_info(0);
                        graphInfo.IdFiders = val_id;
                        graphInfo.dr = val_dr;
                        graphInfo.CodeInMaket = row["codeinmaket"].ToString();


                        // The match uses the dr value read from the row, before any -1 to 0
                        // mapping.
                        foreach (fiders_GR_info tfgi in inOriginalGraphData)
                        {
                            if (tfgi.IdFiders == graphInfo.IdFiders && tfgi.dr == graphInfo.dr)
                            {
                                graphInfo.FiderTypeCalc = tfgi.FiderTypeCalc;
                                graphInfo.FiderType = tfgi.FiderType;
                                break;
                            }
                        }

                    }
                    val_ind = int.Parse(row["ind"].ToString());
                    // real_val starts equal to the restored value, and val_summ adds up the
                    // restored values of the group.
                    graphInfo.val[val_ind].val = double.Parse(row["value"].ToString());
                    graphInfo.val[val_ind].real_val = graphInfo.val[val_ind].val;
                    val_summ += graphInfo.val[val_ind].val;
                    graphInfo.val[val_ind].rcode = int.Parse(row["rcode"].ToString());
                    dataPresent = double.Parse(row["datapercentage"].ToString());
                    // A point counts as present when its stored datapercentage is above 0,
                    // matching the 100 or 0 that SaveManualData writes.
                    graphInfo.val[val_ind].DataPresent = (dataPresent > 0);
                    dataRecovered += graphInfo.val[val_ind].DataPresent ? 1 : 0;
                    cnt++;
                }
                if (graphInfo.IdFiders != 0)
                {
                    graphInfo.DataIntegrity.DataPercentage = (dataRecovered * 100.0) / cnt;
                    graphInfo.DataIntegrity.ReturnCodeParse();
                    if (graphInfo.dr == -1)
                        graphInfo.dr = 0;
                    graphInfo.val_summ = val_summ;
                    inGraphData.Add(graphInfo);
                }
            }
            if (inDeleteData)
                dmUPPD.ExecCommand("DELETE FROM ms_datamanual");
        }
        #endregion

        #region Maket Body Template procedures
        /// <summary>
        /// Drs and Grouping create their collections on first access through the getter, so a
        /// default instance holds null until they are read.
        /// </summary>
        private struct FiderInfo
        {
            public int FiderId;
            public string FiderName;
            public MainVar.FiderAccTypes FiderType;
            public MainVar.FiderAccCalcTypes FiderTypeCalc;
            public string Serial;
            public string SerialBil;
            public string CodeInMaket;
            public int DonDr;
            public DirectionMask DrMask;
            public SQuadrant Quadrant;
            
            List<int> drs;
            public List<int> Drs
            {
                get
                {
                    if (drs == null)
                        drs = new List<int>();
                    return drs;
                }
            }

            Dictionary<string, int> grouping;
            public Dictionary<string, int> Grouping
            {
                get
                {
                    if (grouping == null)
                        grouping = new Dictionary<string, int>();
                    return grouping;
                }
            }
            
            public bool UseSufix;
            public int sortNum;
        }

        /// <summary>
        /// True when at least one ms_template row exists for the maket.
        /// </summary>
        public bool IsTemplatedMaket(int inIDMaket)
        {
            return dm.GetNumber("select count(*) from ms_template where idmaket = {0}", inIDMaket) == 0 ? false : true;
        }

        public string GetMaketTemplat(int inIDMaket)
        {
            return dm.GetStringNE("select templatemaket from ms_template where idmaket = {0}", inIDMaket);
        }

        /// <summary>
        /// An empty or missing name is shown as CommonResource.cNotDef followed by "!".
        /// </summary>
        public string GetMaketName(int inIDMaket)
        {
            string maketName = dm.GetStringNE("select maketname from ms_maket where idmaket = {0}", inIDMaket);
            if (maketName == "")
                maketName = CommonResource.cNotDef + "!";
            return maketName;
        }

        #region Проверка на автоматическое чтение
       
        /// <summary>
        /// Loads the d_gr30 rows for one fider and direction from inDate up to the next day,
        /// ordered by ind, and expects ind to count up from 1. Rows flagged h25 = 1 are not
        /// gap-checked and do not advance the counter. After a gap the counter stays where it was:
        /// inds 1, 2, 4, 5 report both 4 and 5. Integrity below 100 is logged separately. The
        /// return value does not use these counts; it is true unless inTaskSendFullDataOnly is set,
        /// in which case it depends on TmpResult's parsed ReturnCode being DataOk.
        /// </summary>
        public bool DataConsistencyCheckAutoread(ref SMaketProcessingResult TmpResult, bool inTaskSendFullDataOnly, DateTime inDate, int inFiderId,
            string inTestingFiderId, int inTestingFiderDr, int inSessionID, int inTransport)
        {
            int fiderErrorCnt = 0;
            string date1, date2;
            date1 = MainVar.StrToDateFormat(inDate.ToString(MainVar.cDT));
            DateTime tmpDate = inDate.AddDays(1);
            date2 = MainVar.StrToDateFormat(tmpDate.ToString(MainVar.cDT));
            string strTesingFiderdr;
            strTesingFiderdr = inTestingFiderDr.ToString();


            // A local DataSet is used here instead of the shared dbSet.
            DataSet dSet = new DataSet();
            string strSqlQuery;
            strSqlQuery = "select * from d_gr30 dgr where  dgr.dt >= " + date1 +
                    " and dgr.dt < " + date2 +
                    " and dgr.idfiders = " + inFiderId +
                    " and dgr.dr = " + strTesingFiderdr +
                    " order by ind";


            dmExecQry(dSet, "WrongFiderFinder", strSqlQuery);

            DataRowCollection rows = dSet.Tables["WrongFiderFinder"].Rows;
            int prev_ind = 1;
            foreach (DataRow row in rows)
            {
                int ind = int.Parse(row["Ind"].ToString());
                bool isFullHour = int.Parse(row["h25"].ToString()) == 1;
                if (prev_ind != ind && !isFullHour)
                {
                    int fiderdr = inTestingFiderDr;
                    // fiderdr only passes the tested direction to DirectionToStr; the fider name
                    // is looked up by inFiderId, while inTestingFiderId is passed through as the
                    // displayed id.
                    WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logDataNotFoundFider, inTestingFiderId, dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId), MainVar.DirectionToStr(fiderdr), inDate.ToString("d"), ind);
                    fiderErrorCnt++;
                }
                else
                    if (!isFullHour)
                        prev_ind++;
                int nIntegrity = int.Parse(row["Integrity"].ToString());
                if (nIntegrity < 100)
                {
                    int fiderdr = inTestingFiderDr;

                    WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logErrDataFider, nIntegrity, inTestingFiderId, dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId), MainVar.DirectionToStr(fiderdr), inDate.ToString("d"), ind);
                    fiderErrorCnt++;
                }
            }
            TmpResult.ReturnCodeParse();
            return (inTaskSendFullDataOnly ? TmpResult.ReturnCode == eMaketReturnCode.DataOk : true);
        }

        #endregion
        #endregion

        #region other

        /// <summary>
        /// inAddInfo is expected as "sRef|res|fiderId", for example "10|2|345"; fields past the
        /// third are ignored. Too few fields or any field that fails to parse is logged and returns
        /// false. Recipients, subject and body come from the first matching t_script_email row. The
        /// SMTP fields of outTransport are then set from t_sysparam, and parameters that are absent
        /// leave their fields unchanged.
        /// </summary>
        public bool getAlarmSettings(string inAddInfo, ref STransportInfo outTransport, ref MailTaskRecord outTask, ref string outBody)
        {
            string[] info = inAddInfo.Split(new char[]{'|'});
            if (info.Length < 3)
            {
                WWErrors.ToConsole(1, 0, CommonResource.logAlarm + inAddInfo);
                return false;
            }

            long sRef, res;
            int fiderId;
            if (!long.TryParse(info[0], out sRef) || !long.TryParse(info[1], out res) || !int.TryParse(info[2], out fiderId))
            {
                WWErrors.ToConsole(1, 0, CommonResource.logAlarm + inAddInfo);
                return false;
            }

            dmExecQry(dbSet, "GetRecAdress", "select * from t_script_email where s_ref = {0} and res = {1}", sRef, res);
            DataRowCollection rows = dbSet.Tables["GetRecAdress"].Rows;
            // Without a matching t_script_email row the result is false; only the first match is
            // used.
            if (rows.Count == 0)
                return false;
            outTask.email_addres_list = rows[0]["emails"].ToString();
            outTask.email_subject = rows[0]["subject"].ToString();
            // The body starts with the fider path, then a line built in SQL: {1} is the meter
            // label, and MainVar.DbPlus is placed between the pieces to join the label, type name,
            // " s/n " and serial into one text.
            outBody = dm.GetString("select fgetfiderpath(idfiders, 1) from t_fiders where idfiders = {0}", fiderId) 
                + "   " + dm.GetStringNE("select '{1} ' {0} t.nametype {0} ' s/n ' {0} s.serial as txt from t_schet s,sp_usertypeschet t where s.idschet=fgetidschet({2},null) and s.idsubtypeschet=t.idsubtype", 
                                   MainVar.DbPlus, CommonResource.cMeter, fiderId) 
                + "\n" + rows[0]["body"].ToString();

            dmExecQry(dbSet, "GetSMTPSettings", "select * from t_sysparam where paramname in ('FIRMA_MAIL_SERVER', 'FIRMA_MAIL_PORT', 'FIRMA_MAIL_SSL', 'FIRMA_MAIL_LOGIN', 'FIRMA_MAIL_PASSWORD', 'FIRMA_MAIL_AUTH', 'FIRMA_MAIL_FROM')");
            rows = dbSet.Tables["GetSMTPSettings"].Rows;
            foreach (DataRow row in rows)
            {
                switch (row["paramname"].ToString())
                {
                    case "FIRMA_MAIL_SERVER":
                        outTransport.email_smtp_addres = row["val"].ToString();
                        break;
                    case "FIRMA_MAIL_PORT":
                        // Port, SSL and auth values go through int.Parse, so a non-numeric stored
                        // value throws instead of returning false. SSL counts as on only for the
                        // value 1.
                        outTransport.email_smtp_port = int.Parse(row["val"].ToString());
                        break;
                    case "FIRMA_MAIL_SSL":
                        outTransport.email_smtp_ssl = int.Parse(row["val"].ToString()) == 1;
                        break;
                    case "FIRMA_MAIL_LOGIN":
                        outTransport.email_smtp_login = row["val"].ToString();
                        break;
                    case "FIRMA_MAIL_PASSWORD":
                        outTransport.email_smtp_passwd = row["val"].ToString();
                        break;
                    case "FIRMA_MAIL_AUTH":
                        outTransport.email_smtp_auth_type = int.Parse(row["val"].ToString());
                        break;
                    case "FIRMA_MAIL_FROM":
                        outTransport.email_sender = row["val"].ToString();
                        break;
                }
            }

            return true;
        }

        struct sCompensation
        {
            int fiderid;
            string codeinmaket;
            int Dr;
            double Val;
            bool Processed;
        }

        /// <summary>
        /// Returns the val text of the task's COMPLICATED_MAKET parameter; CntComplecatedMaket
        /// counts how many such parameter rows the task has.
        /// </summary>
        public string IsComplecatedMaket(int inTaskId)
        {
            return dm.GetStringNE ("select val from ms_tasksparam where paramname = 'COMPLICATED_MAKET' and idtask = {0}", inTaskId);
        }

        public int CntComplecatedMaket(int inTaskId)
        {
            return dm.GetNumberNE("select count(*) from ms_tasksparam where paramname = 'COMPLICATED_MAKET' and idtask = {0}", inTaskId);
        }

        #region Сохранение в архиве
        /// <summary>
        /// Single quotes in the body are doubled before being embedded in the SQL literal.
        /// </summary>
        public void UpdateArchive(int inIdArchive, string inBody)
        {
            string strtmp = inBody.Replace("'", "''");
            dm.ExecCommand("update ms_archive set maketbody = '{0}' where idarc = {1}", strtmp, inIdArchive);
        }
        #endregion

        /// <summary>
        /// Each member is a distinct bit, so flags combine with | and are tested with &amp;; for
        /// example, IsActive | useKoef = 1 + 8 = 9.
        /// </summary>
        enum TaskCombineMasks
        {
            IsActive                = 1,
            final_colon             = 1 << 1,
            final_cr                = 1 << 2,
            useKoef                 = 1 << 3,
            revertDr                = 1 << 4,
            useLoss                 = 1 << 5,
            sendFullDataOnly        = 1 << 6,
            wo4950HalfHour          = 1 << 7,
            LossOnly                = 1 << 8,
            RawIDasGroupID          = 1 << 9,
            autoCompensation        = 1 << 10
        }

        /// <summary>
        /// Distinct bits as well; for example, email_enable | email_smtp_ssl = 1 | 16 = 17.
        /// </summary>
        enum TransportCombineMasks
        {
            email_enable            = 1,
            uppd_enable             = 1 << 1,
            savefile_enable         = 1 << 2,
            email_pop3_smtp_same_password   = 1 << 3,
            email_smtp_ssl          = 1 << 4,
            email_proxy_enable      = 1 << 5,
            email_inbody            = 1 << 6,
            continuously            = 1 << 7,
            email_pop3_ssl          = 1 << 8,
            email_old_sending_type  = 1 << 9,
            email_UUEncode          = 1 << 10,
            send_permanently        = 1 << 11
        }

        #endregion

        #region IgnoreList
        /// <summary>
        /// Starts with inTaskId and appends ", " plus each task whose transport direction is 'I' or
        /// whose idmaket is 1, 7, 10 or 11, giving text like "5, 3, 9". Because of the left join, a
        /// task without a transport has a null direction and is included only through its maket id.
        /// inTaskId appears again if it also qualifies.
        /// </summary>
        public string GetIgnoreList(int inTaskId)
        {
            string list = inTaskId.ToString();
            dmExecQry(dbSet, "IgnorList", "select idtask from ms_tasks a left join ms_transport b on a.idtransport = b.idtransport where b.direction = 'I' or a.idmaket in (1, 7, 10, 11)");
            DataRowCollection rows = dbSet.Tables["IgnorList"].Rows;
            foreach (DataRow row in rows)
                list += ", " + row["idtask"].ToString();
            return list;
        }
        #endregion
    }
}
