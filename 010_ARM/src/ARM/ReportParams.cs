using System;
using System.Collections;

namespace ARM
{
    /// <summary>
    /// A report definition of rt_report as the report editor holds it (DataModule reads and writes it).
    /// </summary>
    public class ReportParams
    {
        public int reportId = -1;
        /// <summary>The report group (rs_vocab, voc_gid 0); null is the root of the tree.</summary>
        public int? groupId;
        public string groupName;
        public string reportName;
        public string templateFile;
        public string info;
        /// <summary>The sheet of the template the report is written on.</summary>
        public int pageNum = 1;
        /// <summary>0 a new file is made from the template, 1 the template file itself is filled.</summary>
        public int docMode;
        /// <summary>1 the points are chosen when the report runs.</summary>
        public int chooseFiders;
        /// <summary>The template stored in the database (rt_xls.x_id), -1 a template file.</summary>
        public int reportXls = -1;
        public int copyRow, copyCol;
        public string coordRow = "", coordCol = "";
        public int cntTypeRow, cntTypeCol;
        /// <summary>The stored template's extension and the SHA-1 of its bytes.</summary>
        public string ext, sha1;
    }

    /// <summary>rt_report in an exported report file (ReportInstance).</summary>
    public class rt_report
    {
        public int r_id;
        public string r_name;
        public int? r_gid;
        public string r_template;
        public string r_info;
        public int r_pagenum;
        public int r_docmode;
        public int r_xls;
        public int r_copyRow, r_copyCol;
        public string r_coordRow, r_coordColl;
        public int r_cntTypeRow, r_cntTypeCol;
    }

    /// <summary>rt_paramlist in an exported report file, with its objects when they were exported.</summary>
    public class rt_paramlist
    {
        public int pl_id, pl_rid, pl_pid;
        public int pl_x, pl_y, pl_insert;
        public int pl_step, pl_direct, pl_objdirect, pl_edirect, pl_zone;
        public int pl_gid, pl_folder;
        public ArrayList arr_rt_object = new ArrayList();
    }

    /// <summary>rt_object: a point (o_fid) or a group of points (o_gid) of a report parameter.</summary>
    public class rt_object
    {
        public int o_id, o_plid, o_fid, o_gid;
    }

    /// <summary>rt_xls: a template stored in the database; x_id -1 a template file, 0 none exported.</summary>
    public class rt_xls
    {
        public int x_id;
        public string x_name;
        public string x_ext;
        public byte[] x_bytes;
    }
}
