/*
 * Moves a report definition between the local database and a .rep file the user picks.
 * ExportReport reads the report row and its parameter rows, adds their bound objects if the user
 * asks, packs them with an optional template into a ReportInstance and saves it. ImportReport
 * reverses this inside one database transaction. It loads a ReportInstance, checks its version,
 * stores the template in the database or writes it to disk, then inserts the report, its
 * parameters and their objects. Any failing step rolls everything back, and objects that are
 * skipped are reported through the ref logStr.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ARM.Properties;
using Common;

namespace ARM
{
    /// <summary>
    /// Загрузка и выгрузка отчетов по предсписанию
    /// </summary>
    public static class IEReport
    {
        /// <summary>
        /// Скачивание отчета на жесткий диск
        /// </summary>
        public static bool ExportReport(int reportID)
        {
            // One DataSet is reused for the report, param and xls queries, each filling its own
            // named table, so the report row stays readable until the end of the method.
            DataSet ds = new DataSet();
            DataModule.localDM.ExecQry(ds, "report", "select * from rt_report where r_id={0}", reportID);
            // An unknown id returns false before any dialog is shown.
            if (ds.Tables["report"].Rows.Count == 0) return false;

            string reportName = ds.Tables["report"].Rows[0]["r_name"].ToString();
            // An r_xls of -1 means the report has no template row in rt_xls. Any other value is
            // used below as the rt_xls key.
            bool useTemplate = int.Parse(ds.Tables["report"].Rows[0]["r_xls"].ToString()) != -1;
            bool schemefound = false;
            if (!useTemplate)
            {
                // For reports without a stored template, a non-empty r_template path tells the
                // options dialog that a file-based template exists and can be offered for export.
                schemefound = ds.Tables["report"].Rows[0]["r_template"].ToString() != "";
            }

            ExportReportOptions frm = new ExportReportOptions(reportName, schemefound);
            // Cancelling the dialog ends the export with false and nothing written.
            if (frm.ShowDialog() != DialogResult.OK) return false;

            string fileName = frm.FileName;
            bool exportParams = frm.useObj;
            // A template kept in rt_xls is exported whether or not the user ticked the template
            // option. A file template is exported only when ticked.
            bool exportTemplate = frm.useTemplate || useTemplate;

            // Integer columns go through ToString and int.Parse. Only r_gid is checked for DBNull,
            // which maps to a null r_gid.
            rt_report report = new rt_report();
            report.r_cntTypeCol = int.Parse(ds.Tables["report"].Rows[0]["r_cntTypeCol"].ToString());
            report.r_cntTypeRow = int.Parse(ds.Tables["report"].Rows[0]["r_cntTypeRow"].ToString());
            report.r_coordColl = ds.Tables["report"].Rows[0]["r_coordCol"].ToString();
            report.r_coordRow = ds.Tables["report"].Rows[0]["r_coordRow"].ToString();
            report.r_copyCol = int.Parse(ds.Tables["report"].Rows[0]["r_copyCol"].ToString());
            report.r_copyRow = int.Parse(ds.Tables["report"].Rows[0]["r_copyRow"].ToString());
            report.r_docmode = int.Parse(ds.Tables["report"].Rows[0]["r_docmode"].ToString());
            if (ds.Tables["report"].Rows[0]["r_gid"] != DBNull.Value)
                report.r_gid = Convert.ToInt32(ds.Tables["report"].Rows[0]["r_gid"]);
            else
                report.r_gid = null;
            report.r_id = int.Parse(ds.Tables["report"].Rows[0]["r_id"].ToString());
            report.r_info = ds.Tables["report"].Rows[0]["r_info"].ToString();
            report.r_name = ds.Tables["report"].Rows[0]["r_name"].ToString();
            report.r_pagenum = int.Parse(ds.Tables["report"].Rows[0]["r_pagenum"].ToString());
            report.r_template = ds.Tables["report"].Rows[0]["r_template"].ToString();
            report.r_xls = int.Parse(ds.Tables["report"].Rows[0]["r_xls"].ToString());

            // Holds one rt_paramlist per rt_paramlist row of this report, in query order.
            ArrayList arr_rt_reports = new ArrayList();
            DataModule.localDM.ExecQry(ds, "param", "select * from rt_paramlist where pl_rid={0}", reportID);
            foreach (DataRow dr in ds.Tables["param"].Rows)
            {
                rt_paramlist param = new rt_paramlist();

                param.pl_direct = int.Parse(dr["pl_direct"].ToString());
                param.pl_edirect = int.Parse(dr["pl_edirect"].ToString());
                param.pl_folder = int.Parse(dr["pl_folder"].ToString());
                param.pl_gid = int.Parse(dr["pl_gid"].ToString());
                param.pl_id = int.Parse(dr["pl_id"].ToString());
                param.pl_insert = int.Parse(dr["pl_insert"].ToString());
                param.pl_objdirect = int.Parse(dr["pl_objdirect"].ToString());
                param.pl_pid = int.Parse(dr["pl_pid"].ToString());
                param.pl_rid = int.Parse(dr["pl_rid"].ToString());
                param.pl_step = int.Parse(dr["pl_step"].ToString());
                param.pl_x = int.Parse(dr["pl_x"].ToString());
                param.pl_y = int.Parse(dr["pl_y"].ToString());
                param.pl_zone = int.Parse(dr["pl_zone"].ToString());

                // Objects are loaded only when the user chose to export them; otherwise
                // arr_rt_object is not set here.
                if (exportParams)
                {
                    param.arr_rt_object = new ArrayList();

                    DataSet ds_tmp = new DataSet();
                    // Each parameter gets its own DataSet, so its obj table does not disturb the
                    // outer param table being iterated.
                    DataModule.localDM.ExecQry(ds_tmp, "obj", "select * from rt_object where o_plid={0}", param.pl_id);
                    foreach (DataRow dr_tmp in ds_tmp.Tables["obj"].Rows)
                    {
                        rt_object obj = new rt_object();

                        obj.o_fid = int.Parse(dr_tmp["o_fid"].ToString());
                        obj.o_gid = int.Parse(dr_tmp["o_gid"].ToString());
                        obj.o_id = int.Parse(dr_tmp["o_id"].ToString());
                        obj.o_plid = int.Parse(dr_tmp["o_plid"].ToString());

                        param.arr_rt_object.Add(obj);
                    }
                }
                arr_rt_reports.Add(param);
            }

            ReportInstance inst = new ReportInstance();
            // This version string travels with the file and is compared on import against
            // MainVar.DB_VERS.
            inst.DBVers = "5.0.0";
            inst.report = report;
            inst.arr_rt_paramlist = arr_rt_reports;

            // When no template is exported, inst.template is not assigned here.
            if (exportTemplate)
            {
                rt_xls tmpl = new rt_xls();
                if (useTemplate)
                {
                    // The rt_xls row is fetched by the report's r_xls key. x_bytes is held as a
                    // hex string and converted back to raw bytes.
                    DataModule.localDM.ExecQry(ds, "xls", "select * from rt_xls where x_id = {0}", ds.Tables["report"].Rows[0]["r_xls"]);
                    tmpl.x_id = int.Parse(ds.Tables["xls"].Rows[0]["x_id"].ToString());
                    tmpl.x_name = MainVar.FormatValue(ds.Tables["xls"].Rows[0]["x_name"]);
                    tmpl.x_ext = MainVar.FormatValue(ds.Tables["xls"].Rows[0]["x_ext"]);
                    tmpl.x_bytes = DataModule.HexToBytes(ds.Tables["xls"].Rows[0]["x_bytes"].ToString());
                }
                else
                {
                    // An x_id of -1 marks the template as file-based, so ImportReport writes it to
                    // disk instead of inserting it into rt_xls.
                    tmpl.x_id = -1;

                    // Quotes are stripped from r_template and '|' becomes '\'. For example,
                    // 'C:|Rep|a.xls' becomes C:\Rep\a.xls, giving x_name a.xls and x_ext xls.
                    tmpl.x_name = Path.GetFileName(report.r_template.Replace("'", "").Replace('|', '\\'));
                    tmpl.x_ext = Path.GetExtension(report.r_template.Replace("'", "").Replace('|', '\\')).Replace(".", "");

                    // The whole template file is read in one call into a buffer sized to its
                    // length.
                    FileStream fs = new FileStream(report.r_template.Replace("'", "").Replace('|', '\\'), FileMode.Open, FileAccess.Read, FileShare.Read);
                    tmpl.x_bytes = new byte[fs.Length];
                    fs.Read(tmpl.x_bytes, 0, (int)fs.Length);
                    fs.Close();
                }

                inst.template = tmpl;
            }

            // The file layout is whatever ReportInstance.Save produces for this instance.
            ReportInstance.Save(inst, fileName);

            return true;
        }

        /// <summary>
        /// Загрузка отчета на сервер
        /// </summary>
        public static bool ImportReport(int? groupID, ref string logStr)
        {
            // Every failure path throws a bare Exception, so the single catch below rolls back.
            // Any reason for the failure is left in logStr.
            try
            {
                // The transaction starts before the dialog, so cancelling also goes through
                // rollback and returns false.
                DataModule.localDM.StartTransaction();

                OpenFileDialog fd = new OpenFileDialog();
                // The import folder under the application directory is created if it is missing,
                // so the dialog can open there.
                fd.InitialDirectory = Application.StartupPath + "\\Reports\\Import\\";
                if (!Directory.Exists(fd.InitialDirectory))
                {
                    Directory.CreateDirectory(fd.InitialDirectory);
                }
                fd.Filter = "fensaVel files|*.rep";
                fd.DefaultExt = "rep";
                fd.Title = CommonResource.cImportRep;
                // Cancelling throws with logStr unchanged.
                if (fd.ShowDialog() != DialogResult.OK) throw new Exception();

                ReportInstance inst = ReportInstance.Load(fd.FileName);
                if (inst == null)
                {
                    logStr = CommonResource.cErrLoadRep;
                    throw new Exception();
                }
                // A negative comparison between the local MainVar.DB_VERS and the file's DBVers
                // stops the import, and the file's version is appended to the message.
                if (MainVar.CompareVersion(MainVar.DB_VERS, inst.DBVers) < 0)
                {
                    logStr = CommonResource.cMinVersBDRep + inst.DBVers;
                    throw new Exception();
                }

                // An x_id of 0 skips template handling entirely. ExportReport sets -1 for file
                // templates, and any other value came from an rt_xls row.
                if (inst.template.x_id != 0)
                {
                    // шаблон найден в файле
                    if (inst.template.x_id != -1)
                    {
                        // шаблон находится в таблице БД

                        inst.report.r_xls = DataModule.localDM.GetMaxInt("x_id", "rt_xls");
                        // The key from GetMaxInt becomes both the new rt_xls row id and the
                        // report's r_xls, so the report inserted later points at this copy. The
                        // bytes are converted back to hex for storage.
                        if (!DataModule.ExecWithText("insert into rt_xls (x_id, x_name, x_ext, x_bytes) values (" + inst.report.r_xls + ", @name, @ext, @bytes)",
                            inst.template.x_name, inst.template.x_ext, DataModule.Bytes2Hex(inst.template.x_bytes)))
                        {
                            logStr = CommonResource.cErrLoadRepDB;
                            throw new Exception();
                        }
                    }
                    else
                    {
                        // шаблон находится в локальном xls-файле

                        string xlsFileName = Application.StartupPath + "\\Reports\\" + Path.GetFileName(inst.template.x_name);
                        // Only the file name part of x_name is kept, placing the template in the
                        // Reports folder. If a file of that name already exists, the user is
                        // prompted for another name.
                        if (File.Exists(xlsFileName))
                        {
                            // в каталоге Reports отчетов уже есть файл с загружаемым именем:
                            // предлагаем выбрать ему имя вручную

                            SaveFileDialog sd = new SaveFileDialog();
                            sd.InitialDirectory = Application.StartupPath + "\\Reports\\";
                            // An extension of exactly xls selects the first filter; any other
                            // extension falls to the .ots filter.
                            if (inst.template.x_ext == "xls")
                            {
                                sd.Filter = "Excel files|*.xls";
                                sd.DefaultExt = "xls";
                            }
                            else
                            {
                                sd.Filter = "OpenOffice files|*.ots";
                                sd.DefaultExt = "ots";
                            }
                            sd.Title = CommonResource.cSaveTempl;
                            // Cancelling the save prompt aborts the whole import.
                            if (sd.ShowDialog() != DialogResult.OK) throw new Exception();

                            xlsFileName = sd.FileName;
                        }

                        // The report now points at the locally written file rather than the
                        // exporter's path.
                        inst.report.r_template = xlsFileName;
                        // FileMode.Create overwrites the chosen file, including one the user
                        // confirmed in the save dialog.
                        FileStream fs = new FileStream(xlsFileName, FileMode.Create, FileAccess.Write, FileShare.Write);
                        fs.Write(inst.template.x_bytes, 0, inst.template.x_bytes.Length);
                        fs.Close();
                    }
                }

                // For a database template, reportXls carries the new rt_xls key. For a file
                // template, templateFile carries the local path.
                ReportParams rp = new ReportParams();
                rp.groupId = groupID;
                rp.cntTypeCol = inst.report.r_cntTypeCol;
                rp.cntTypeRow = inst.report.r_cntTypeRow;
                rp.coordCol = inst.report.r_coordColl;
                rp.coordRow = inst.report.r_coordRow;
                rp.copyCol = inst.report.r_copyCol;
                rp.copyRow = inst.report.r_copyRow;
                rp.docMode = inst.report.r_docmode;
                rp.templateFile = inst.report.r_template;
                rp.info = inst.report.r_info;
                rp.pageNum = inst.report.r_pagenum;
                rp.reportName = inst.report.r_name;
                rp.reportXls = inst.report.r_xls;
                // InsertReport fills rp.reportId, which replaces the exported r_id so the
                // parameters attach to the new report.
                if (!DataModule.InsertReport(rp))
                {
                    logStr = CommonResource.cErrAddRepDB;
                    throw new Exception();
                }
                inst.report.r_id = rp.reportId;

                foreach (rt_paramlist param in inst.arr_rt_paramlist)
                {
                    int paramId = 0;
                    // paramId is passed by ref and receives the new parameter's id, which is used
                    // for its objects. The exported pl_id and pl_rid are not reused.
                    if (!DataModule.InsertParam(ref paramId, inst.report.r_id, param.pl_x, param.pl_y,
                        param.pl_insert, param.pl_step, param.pl_direct, param.pl_objdirect, param.pl_edirect,
                        param.pl_zone, param.pl_pid, param.pl_gid, -1, ""))
                    {
                        logStr = CommonResource.cErrAddRepPar;
                        throw new Exception();
                    }

                    foreach (rt_object obj in param.arr_rt_object)
                    {
                        string objKey = "";
                        string fKey = "";
                        int objType;

                        // An o_fid of 0 makes the object a group, with type 2 and key o_gid.
                        // Otherwise it refers to a t_fiders row, with type 1, key o_fid and fKey
                        // "0".
                        if (obj.o_fid == 0)
                        {
                            // A group missing locally is skipped with a message appended to
                            // logStr. It is not treated as an error, so the import can still
                            // commit.
                            if (DataModule.localDM.GetNumber("select count (*) from gr_descr where idgr={0}", obj.o_gid) == 0)
                            {
                                logStr += string.Format(CommonResource.cNotFoundGr, obj.o_gid);
                                continue;
                            }

                            objKey += obj.o_gid;
                            objType = 2;
                        }
                        else
                        {
                            // The same skip-and-log rule applies to an o_fid with no matching
                            // t_fiders row.
                            if (DataModule.localDM.GetNumber("select count (*) from t_fiders where idFiders={0}", obj.o_fid) == 0)
                            {
                                logStr += string.Format(CommonResource.cNotFoundPP, obj.o_fid);
                                continue;
                            }

                            objKey += obj.o_fid;
                            fKey = "0";
                            objType = 1;
                        }

                        // A failed link replaces logStr, dropping earlier skip messages, and
                        // aborts the import.
                        if (!DataModule.InsertObjects(paramId, objKey, objType, fKey))
                        {
                            logStr = CommonResource.cErrConnectObj;
                            throw new Exception();
                        }
                    }
                }

                DataModule.localDM.CommitTransaction();
                // "OK" is reported only when nothing was logged. Otherwise the skip messages stay
                // in logStr alongside a true result.
                if (string.IsNullOrEmpty(logStr)) logStr = "OK";
                return true;
            }
            catch
            {
                // The rollback undoes every database insert made by this call, including the
                // rt_xls template row.
                DataModule.localDM.RollbackTransaction();
                return false;
            }
        }
    }
}
