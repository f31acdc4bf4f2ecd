using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using Office;

namespace fensaVel
{
    /// <summary>
    /// A report of rep_report and its run: the template (a file, or the one stored in the database) is
    /// opened on the sheet PageNum, the marked rows and columns are copied (by the days of the period, the
    /// report's points or the groups), then each parameter (rep_paramlist, its query rep_sql) writes the
    /// values of its query for the points and the period [DateFrom, DateTo) into its cells (DbParam).
    /// A run into a grid fills the grid; a normal run saves the document into the reports folder (or the
    /// template file itself, DocMode 1) and shows it; a hidden run leaves CurrentDoc to its caller.
    /// </summary>
    public class DbReport
    {
        /// <summary>What the report is doing: being edited, starting a parameter's object, writing its values.</summary>
        public enum ExecState { EditReport, StartNewObject, ProceedNextObjectProgress }

        /// <summary>Normal: the document is saved and shown; Hidden: the caller saves CurrentDoc (the run from the command line).</summary>
        public enum ExecMode { Normal, Hidden }

        private readonly DM dm;

        public DbReport(DM dataModule)
        {
            dm = dataModule;
            Id = -1;
            GroupId = -1;
            PageNum = 1;
            ReportXls = -1;
            CoordRow = CoordCol = "";
            TemplateFile = "";
            DateFrom = DateTime.Today;
            DateTo = DateTime.Today.AddDays(1);
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public string TemplateFile { get; set; }
        /// <summary>The name of the template stored in the database.</summary>
        public string TemplateName { get; set; }
        public string Info { get; set; }
        public int PageNum { get; set; }
        public int DocMode { get; set; }
        public bool ArmTab { get; set; }
        public int UseSelect { get; set; }
        public int ReportXls { get; set; }
        public int CopyRow { get; set; }
        public string CoordRow { get; set; }
        /// <summary>0 the days of the period, 1 the points of the report, 2 the groups.</summary>
        public int CntTypeRow { get; set; }
        public int CopyCol { get; set; }
        public string CoordCol { get; set; }
        public int CntTypeCol { get; set; }
        public string Ext { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public ExecMode Mode { get; set; }
        /// <summary>The window the report runs for.</summary>
        public IntPtr WinHandle { get; set; }
        public ExecState ExecuteState { get; set; }
        public bool ExistsInBase { get; private set; }
        public Exception LastException { get; private set; }
        public ATableDocument CurrentDoc { get; private set; }
        /// <summary>The file a normal run saved the report into.</summary>
        public string OutFile { get; private set; }

        /// <summary>
        /// The tree of the report groups (rep_vocab, voc_gid 0, nested by voc_param; nodes GROUP_id) with their
        /// reports (REPORT_id), each node's id in its Tag, under the root (Tag -1). A group or report whose
        /// group does not exist stands at the root.
        /// </summary>
        public static void GetTree(DM dm, TreeView tree, ImageList il, ContextMenuStrip menu)
        {
            DataTable groups = dm.ExecQry("select voc_id, voc_txt, voc_param from rep_vocab where voc_gid = 0 order by voc_txt");
            DataTable reports = dm.ExecQry("select r_id, r_name, r_gid, r_info from rep_report order by r_name");
            int groupImage = il.Images.IndexOfKey("CDDIR"), reportImage = il.Images.IndexOfKey("ReportIco");
            tree.BeginUpdate();
            tree.Nodes.Clear();
            tree.ImageList = il;
            var root = new TreeNode(CommonResource.cReportRootNode, groupImage, groupImage) { Name = "GROUP_-1", Tag = -1, ContextMenuStrip = menu };
            tree.Nodes.Add(root);
            var nodes = new Dictionary<string, TreeNode>();
            foreach (DataRow g in groups.Rows)
                nodes[g["voc_id"].ToString()] = new TreeNode(g["voc_txt"].ToString(), groupImage, groupImage)
                    { Name = "GROUP_" + g["voc_id"], Tag = Convert.ToInt32(g["voc_id"]), ContextMenuStrip = menu };
            foreach (DataRow g in groups.Rows)
            {
                TreeNode parent;
                if (!nodes.TryGetValue(g["voc_param"].ToString(), out parent) || parent.Name == "GROUP_" + g["voc_id"])
                    parent = root;
                parent.Nodes.Add(nodes[g["voc_id"].ToString()]);
            }
            foreach (DataRow r in reports.Rows)
            {
                TreeNode parent;
                if (!nodes.TryGetValue(r["r_gid"].ToString(), out parent))
                    parent = root;
                parent.Nodes.Add(new TreeNode(r["r_name"].ToString(), reportImage, reportImage)
                    { Name = "REPORT_" + r["r_id"], Tag = Convert.ToInt32(r["r_id"]), ToolTipText = r["r_info"].ToString(), ContextMenuStrip = menu });
            }
            root.Expand();
            tree.EndUpdate();
        }

        /// <summary>Reads the report Id; false when it is not in the database.</summary>
        public bool InitFields()
        {
            ExistsInBase = Id != -1 && dm.GetNumberNE("select count(*) from rep_report where r_id = {0}", Id) > 0;
            if (!ExistsInBase)
                return false;
            ReportDataModule.GetReportParams(this);
            TemplateName = ReportXls != -1 ? dm.GetStringNE("select x_name from rep_xls where x_id = {0}", ReportXls) : Path.GetFileName(TemplateFile);
            return true;
        }

        private static string Esc(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private object[] Values()
        {
            return new object[] { Id, Esc(Name), GroupId, Esc((TemplateFile ?? "").Replace('\\', '|')), Esc(Info), PageNum, DocMode, ReportXls, UseSelect,
                ArmTab ? 1 : 0, CopyRow, Esc(CoordRow), CntTypeRow, CopyCol, Esc(CoordCol), CntTypeCol };
        }

        public bool CommitInsert()
        {
            try
            {
                Id = dm.GetMaxInt("r_id", "rep_report");
                dm.ExecCommand(false, "insert into rep_report (r_id, r_name, r_gid, r_template, r_info, r_pagenum, r_docmode, r_xls, r_choosefid, r_isvedom, " +
                    "r_copyrow, r_coordrow, r_cnttyperow, r_copycol, r_coordcol, r_cnttypecol) values ({0}, '{1}', {2}, '{3}', '{4}', {5}, {6}, {7}, {8}, {9}, {10}, '{11}', {12}, {13}, '{14}', {15})",
                    Values());
                ExistsInBase = true;
                return true;
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }
        }

        public bool CommitUpdate()
        {
            try
            {
                dm.ExecCommand(false, "update rep_report set r_name = '{1}', r_gid = {2}, r_template = '{3}', r_info = '{4}', r_pagenum = {5}, r_docmode = {6}, r_xls = {7}, " +
                    "r_choosefid = {8}, r_isvedom = {9}, r_copyrow = {10}, r_coordrow = '{11}', r_cnttyperow = {12}, r_copycol = {13}, r_coordcol = '{14}', r_cnttypecol = {15} where r_id = {0}",
                    Values());
                return true;
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }
        }

        /// <summary>How many times a copied range stands in the report: cntType 0 the days of the period, 1 the points, 2 the groups.</summary>
        public int CopyCount(int cntType, string objects)
        {
            switch (cntType)
            {
                case 1:
                    return objects != null ? objects.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Length : ReportDataModule.GetObjectCount(Id);
                case 2:
                    return dm.GetNumber("select count(*) from gr_descr");
                default:
                    return (int)Math.Ceiling((DateTo - DateFrom).TotalDays);
            }
        }

        /// <summary>The template to fill: the report's file, or the stored one written into the xls folder.</summary>
        private string GetTemplate()
        {
            if (ReportXls == -1)
                return TemplateFile;
            string file = Path.Combine(Path.Combine(Application.StartupPath, "xls"), ReportXls + "." + Ext);
            ReportDataModule.Blob2File(file, ReportXls, true);
            return file;
        }

        /// <summary>The name of a report's file for a period start: "name dd.MM.yyyy" without characters a file name cannot have.</summary>
        public string GetFileName(DateTime date)
        {
            return string.Join("_", (Name + " " + date.ToString(MainVar.cDT)).Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>Runs the report into the grid (grid given) or into its template; false (LastException) when it fails.</summary>
        public bool Execute(DataGridView grid)
        {
            LastException = null;
            string paramName = null;
            try
            {
                string objects = null;
                if (UseSelect != 0 && Mode == ExecMode.Normal)
                {
                    var dlg = new ObjectsVocab();
                    if (dlg.ShowDialog() != DialogResult.OK)
                        return false;
                    objects = dlg.fiders == "" ? "0" : dlg.fiders;
                }

                string template = null;
                if (grid != null)
                {
                    CurrentDoc = (ATableDocument)AOfficeDocument.GetInstance(grid);
                    CurrentDoc.Create(null, 1);
                }
                else
                {
                    template = GetTemplate();
                    if (string.IsNullOrEmpty(template) || !File.Exists(template))
                        throw new FileNotFoundException(CommonResource.mReportNotFound + template);
                    CurrentDoc = AOfficeDocument.GetInstance(template) as ATableDocument;
                    if (CurrentDoc == null)
                        throw new NotSupportedException(CommonResource.mReportNotFound + template);
                    if (!CurrentDoc.Create(template, PageNum))
                        throw CurrentDoc.LastException;
                    CurrentDoc.OpenSheet(Math.Max(PageNum, 1));
                }

                int count;
                if (CopyRow == 1 && (count = CopyCount(CntTypeRow, objects)) > 1)
                    CurrentDoc.CopyRange(CoordRow, count - 1, AOfficeDocument.InsertMode.Down);
                if (CopyCol == 1 && (count = CopyCount(CntTypeCol, objects)) > 1)
                    CurrentDoc.CopyRange(CoordCol, count - 1, AOfficeDocument.InsertMode.Right);

                DataTable parameters = dm.ExecQryNE("select pl.*, p.p_name, s.sql_txt, s.sql_mode from rep_paramlist pl join rep_param p on p.p_id = pl.paramref " +
                    "left join rep_sql s on s.sql_pid = p.p_id where pl.reportref = {0} order by pl.paramlistid", Id);
                if (parameters == null)
                    throw new DataException(CommonResource.dmNoExecSQL);
                foreach (DataRow row in parameters.Rows)
                {
                    paramName = row["p_name"].ToString();
                    var param = new DbParam(dm) { Report = this };
                    if (!param.InitFields(row))
                        throw new DataException(CommonResource.dmSQLNotFound + paramName, param.LastException);
                    if (objects != null)
                        param.objectsStr = objects;
                    if (!param.Execute())
                        throw param.LastException ?? new DataException(CommonResource.cSqlExecError);
                }
                paramName = null;

                if (grid == null && Mode == ExecMode.Normal)
                {
                    OutFile = DocMode == 1 && ReportXls == -1 ? template
                        : Path.Combine(Path.GetFullPath(Path.Combine(Application.StartupPath, (ARM.Config.Instance.repDir ?? "").Replace('\\', Path.DirectorySeparatorChar))),
                            GetFileName(DateFrom) + Path.GetExtension(template));
                    if (!CurrentDoc.Save(OutFile))
                        throw CurrentDoc.LastException ?? new IOException(OutFile);
                    MainVar.Logger?.ToLog(CommonResource.cSaveTempl + ": " + OutFile, MsgType.MSG);
                    CurrentDoc.Show();
                    MessageBox.Show(CommonResource.cSaveTempl + ": " + OutFile, Name);
                }
                return true;
            }
            catch (Exception ex)
            {
                LastException = paramName == null ? ex : new DataException(string.Format(CommonResource.logErrParam, paramName, Name), ex);
                MainVar.Logger?.ToLog(LastException.Message, ex);
                Err.ShowError(CommonResource.cSqlExecError, LastException.Message, ex.ToString());
                return false;
            }
        }
    }
}
