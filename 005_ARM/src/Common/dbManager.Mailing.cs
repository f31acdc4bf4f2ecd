/*
 * Reads mailing, quality-parameter and signing data by building SQL text with string.Format and
 * mapping the rows into lists, dictionaries or single values. Several queries read a dated node
 * parameter the same way: they take the row with the latest dateval not after the current time,
 * and fall back to the latest dateval overall when none is that early. GetCompaniesForMailing gets
 * its list from GetMailingCompanies, and GetIgnoreList reads from the static dbSet. When a query
 * yields no table, a method returns null, an empty collection or nothing, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ARM;

namespace Common
{
    partial class dbManager
    {
        /// <summary>
        /// The column check runs first, so when it is false the &amp;&amp; stops and the lookup
        /// query is not run; otherwise this is true only when an IBS_DOC_TYPE row with val 'R1' has
        /// a non-empty val_attach whose integer value equals inMaketId.
        /// </summary>
        public bool IsIbsWarningMaket(int inMaketId)
        {
            return IsFieldExists("sp_list", "val_attach") && dm.Exists("SELECT 1 FROM sp_list WHERE denom = 'IBS_DOC_TYPE' AND val = 'R1' AND val_attach is not null AND val_attach <> '' AND cast(val_attach as int) = {0}", inMaketId);
        }

        /// <summary>
        /// Counts the task's COMPLICATED_MAKET rows in ms_tasksparam.
        /// </summary>
        public int CntComplecatedMaket(int inTaskId)
        {
            return dm.GetNumberNE("select count(*) from ms_tasksparam where paramname = 'COMPLICATED_MAKET' and idtask = {0}", inTaskId);
        }

        /// <summary>
        /// Single quotes in the body are doubled so the text stays one SQL string literal; for
        /// example, O'Neil is written as O''Neil.
        /// </summary>
        public void UpdateArchive(int inIdArchive, string inBody)
        {
            dm.ExecCommand("update ms_archive set maketbody = '{0}' where idarc = {1}", inBody?.Replace("'", "''"), inIdArchive);
        }

        /// <summary>
        /// Selects unpaid bills to mail about: the bill's ALLPAY value is above zero, the node has
        /// a non-empty email, the payment date is set and is on or before today, and the node's
        /// IBS_SENDMES is '1'. Payments count when they are for the same node, their month_index
        /// equals the bill number, and their date falls between one month before and two months
        /// after b_d1. The outer filter keeps a bill with no payments, or with ALLPAY above their
        /// sum: ALLPAY 1000 with 600 paid is kept, while 1000 paid drops it. Rows are ordered by
        /// payment date.
        /// </summary>
        private List<CompanyMailingInfo> GetMailingCompanies()
        {
            var query = string.Format(
            @"
SELECT noderef, dbeg, dend, d_pay, id, b_d1, b_type, email
FROM
(
	SELECT bl.noderef, dbeg.dt as dbeg, dend.dt as dend, bl.d_pay, bl.id, bl.b_d1, bl.b_type, em.email, cast(bs.val as double precision) as val, SUM(p.suma) as suma
	FROM ibs_bill bl
	LEFT JOIN ibs_pay p ON p.noderef = bl.noderef AND p.month_index = bl.b_num AND p.dt BETWEEN bl.b_d1 - interval '1 month' AND bl.b_d1 + interval '2 month'
	LEFT JOIN ibs_bill_sub bs ON bs.id = bl.id AND bs.par = 'ALLPAY'
	LEFT JOIN (SELECT idnode, paramval as email FROM t_nodeparam np WHERE paramdenom = 'IBS_EMAIL' AND dateval = COALESCE(
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_EMAIL' AND nph.idnode = np.idnode AND nph.dateval <= {0}),
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_EMAIL' AND nph.idnode = np.idnode))) em ON em.idnode = bl.noderef
	LEFT JOIN (SELECT idnode, {1} as dt FROM t_nodeparam np WHERE paramdenom = 'IBS_DBEG_DOG' AND dateval = COALESCE(
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = np.idnode AND nph.dateval <= {0}),
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = np.idnode))) dbeg ON dbeg.idnode = bl.noderef
	LEFT JOIN (SELECT idnode, {1} as dt FROM t_nodeparam np WHERE paramdenom = 'IBS_DEND_DOG' AND dateval = COALESCE(
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DEND_DOG' AND nph.idnode = np.idnode AND nph.dateval <= {0}),
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DEND_DOG' AND nph.idnode = np.idnode))) dend ON dend.idnode = bl.noderef
	LEFT JOIN (SELECT idnode, paramval as enabled FROM t_nodeparam np WHERE paramdenom = 'IBS_SENDMES' AND dateval = COALESCE(
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_SENDMES' AND nph.idnode = np.idnode AND nph.dateval <= {0}),
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_SENDMES' AND nph.idnode = np.idnode))) en ON en.idnode = bl.noderef
	WHERE cast(bs.val as double precision) > 0 AND em.email <> '' AND em.email is not null AND bl.d_pay is not null AND {2} <= {3} AND en.enabled = '1'
	GROUP BY bl.noderef, dbeg.dt, dend.dt, bl.d_pay, bl.id, bl.b_d1, bl.b_type, em.email, bl.b_num, bs.val
) a
WHERE suma is null OR val > suma
ORDER BY d_pay", MainVar.SqlNow(), MainVar.FieldNameToDateFormat("paramval"), MainVar.cDB_TYPE == "MS" ? MainVar.FieldNameToDateFormat("CONVERT(varchar(10), bl.d_pay, 104)") : "date(bl.d_pay)", MainVar.DateToDateFormat(DateTime.Now.Date));

            // When no table comes back, the method returns null rather than an empty list.
            var dataTable = dm.ExecQryNE(query);
            if (dataTable != null)
            {
                // dbeg and dend come from LEFT JOINs and can be DBNull; a node without contract
                // dates is kept with no date (DateTime's default).
                return dataTable.Rows.Cast<DataRow>().Select(r => new CompanyMailingInfo
                {
                    Id = Convert.ToInt32(r["noderef"]),
                    DBeg = r["dbeg"] is DBNull ? default(DateTime) : Convert.ToDateTime(r["dbeg"]),
                    DEnd = r["dend"] is DBNull ? default(DateTime) : Convert.ToDateTime(r["dend"]),
                    PayTo = Convert.ToDateTime(r["d_pay"]),
                    BillId = Convert.ToInt32(r["id"]),
                    BillMonth = Convert.ToDateTime(r["b_d1"]),
                    BillType = r["b_type"].ToString(),
                    Email = r["email"].ToString()
            }).ToList();
            }

            return null;
        }

        /// <summary>
        /// Passes GetMailingCompanies' result through unchanged, so callers must handle null.
        /// </summary>
        public List<CompanyMailingInfo> GetCompaniesForMailing(bool isWarning)
        {
            var companies = GetMailingCompanies();
            return companies;
        }

        /// <summary>
        /// Builds a comma-separated id list that starts with inTaskId and then adds every task
        /// whose transport direction is 'I' or whose idmaket is 1, 7, 10 or 11. For inTaskId 5 and
        /// matching tasks 8 and 9, the result is "5, 8, 9"; with no matches it is just "5".
        /// </summary>
        public string GetIgnoreList(int inTaskId)
        {
            var TmpResult = inTaskId.ToString();
            // The loop below reads the table named IgnorList from the static dbSet, so this call
            // must fill a table under that exact name.
            dmExecQry(dbSet, "IgnorList", "select idtask from ms_tasks a left join ms_transport b on a.idtransport = b.idtransport where b.direction = 'I' or a.idmaket in (1, 7, 10, 11)");
            foreach (DataRow DR in dbSet.Tables["IgnorList"].Rows)
            {
                TmpResult = TmpResult + ", " + DR["idtask"].ToString();
            }
            return TmpResult;
        }

        /// <summary>
        /// Appends rows for the calendar day of dt to each fider's QualityParamsList: the range
        /// runs from midnight of dt up to, but not including, the next midnight. When useKoef is
        /// set, each value is multiplied by a factor chosen by sp_quality.usekoef, where 1, 2 and 3
        /// pick different fider functions and any other value uses 1. The early return on an empty
        /// list keeps an empty IN () out of the SQL.
        /// </summary>
        public void GetQualityParams(List<fiders_GR_info> fidersList, DateTime dt, List<short> idParams, bool useKoef)
        {
            if (fidersList.Count == 0 || idParams.Count == 0) return;
            string query = string.Format(@"
SELECT q.idfiders, q.idparam, q.dt, sp.txt, q.val{0} as val
FROM d_quality q
LEFT JOIN (SELECT idparam, txt, usekoef FROM sp_quality) sp ON sp.idparam = q.idparam
WHERE q.idfiders in ({1}) AND q.idparam in ({2}) AND q.dt >= {3} AND q.dt < {4}",
                useKoef ? string.Format(" * CASE sp.usekoef WHEN 1 THEN {0}fgetfiderkoefu(q.idfiders, q.dt) WHEN 2 THEN {0}fgetfiderkoefi(q.idfiders, q.dt) WHEN 3 THEN {0}fgetfiderkoef(q.idfiders, q.dt) ELSE 1 END", MainVar.FuncPrefix) : string.Empty,
                string.Join(",", fidersList.Select(f => f.IdFiders.ToString()).Distinct()),
                string.Join(",", idParams.Select(p => p.ToString())),
                MainVar.DateToDateFormat(dt.Date),
                MainVar.DateToDateFormat(dt.Date.AddDays(1)));
            var dataTable = dm.ExecQryNE(query);
            if (dataTable == null)
                return;

            // Lists are appended to rather than replaced, so calling again for the same day adds
            // the rows a second time, and a fider that appears twice in fidersList gets its rows
            // twice.
            foreach (fiders_GR_info fider in fidersList)
            {
                var drs = dataTable.Select(string.Format("idfiders = {0}", fider.IdFiders));
                fider.QualityParamsList.AddRange(drs.Select(r => new FiderQualityParam(Convert.ToDateTime(r["dt"]), Convert.ToInt16(r["idparam"]), r["txt"].ToString(), Convert.ToDouble(r["val"]))));
            }
        }

        public string GetESignKeyPath(int idSign)
        {
            return dm.GetStringNE("select keypath from sp_esign where idSign={0}", idSign);
        }

        /// <summary>
        /// A null or empty stored password yields an empty string without decrypting; otherwise the
        /// AES-decrypted text is returned with its trailing whitespace trimmed.
        /// </summary>
        public string GetESignKeyPwd(int idSign)
        {
            var pwd = dm.GetStringNE("select keypwd from sp_esign where idSign={0}", idSign);
            return string.IsNullOrEmpty(pwd) ? string.Empty : Cryptor_AES.Dec(pwd).TrimEnd();
        }

        /// <summary>
        /// Returns the node's fider ids whose tree entry is of type FIDER, CALCDATA or LINK,
        /// ordered by sortnum, or null when no table comes back.
        /// </summary>
        public List<int> GetFidersByNodeId(int nodeId)
        {
            var query = string.Format(
@"
SELECT objref FROM t_conftree
WHERE objref in (SELECT {0}fgetnodefidersid({1}){2}) AND typedenom in ('FIDER', 'CALCDATA', 'LINK')
ORDER BY sortnum", MainVar.FuncPrefix, nodeId, MainVar.OraDual);

            var dataTable = dm.ExecQryNE(query);
            if (dataTable == null)
                return null;
            // Values that do not parse become int.MinValue, and the > 0 filter removes them along
            // with zero and negative ids.
            return dataTable.Rows.Cast<DataRow>().Select(r => { int id; return int.TryParse(r["objref"].ToString(), out id) ? id : int.MinValue; }).Where(i => i > 0).ToList();
        }

        public Dictionary<int, string> GetNodeEmails(MailTaskRecord task)
        {
            // A blank or whitespace-only parameter name falls back to EMAIL.
            string paramDenom = string.IsNullOrEmpty(task.EmailParamDenom?.Trim()) ? "EMAIL" : task.EmailParamDenom.Trim();
            // Each node that the task lists in ms_mailfiders with subelement_type 'N' is mapped to
            // node ids through fgetnodenodesid using SendingNodeDenom; each id then gets its email
            // as of now. Emails that are null or blank after trimming are dropped, with the trim
            // function chosen by database type.
            var query = string.Format(
@"
SELECT em.idnode, em.email FROM
(
	SELECT {0}fgetnodenodesid(ct.idnode, '{1}') id
	FROM t_conftree ct
	WHERE ct.idnode in (SELECT mf.subelement_id FROM ms_mailfiders mf WHERE mf.idtask = {2} AND mf.subelement_type = 'N')
) n
LEFT JOIN (SELECT idnode, paramval as email FROM t_nodeparam np WHERE paramdenom = '{3}' AND dateval = COALESCE(
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{3}' AND nph.idnode = np.idnode AND nph.dateval <= {4}),
	(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{3}' AND nph.idnode = np.idnode))) em ON em.idnode = n.id
WHERE em.email is not null AND {5} <> ''",
                MainVar.FuncPrefix, task.SendingNodeDenom?.Replace("'", "''"), task.TaskId, paramDenom.Replace("'", "''"), MainVar.SqlNow(), MainVar.cDB_TYPE == "MS" ? "RTRIM(LTRIM(em.email))" : "trim(em.email)");

            // A repeated idnode keeps its first email, and a failed query yields an empty map.
            var dataTable = dm.ExecQryNE(query);
            if (dataTable == null)
                return new Dictionary<int, string>();
            return dataTable.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["idnode"])).ToDictionary(g => g.Key, g => g.First()["email"].ToString());
        }

        /* Коды возврата REST сервиса, при посылки которых повторная попытка отсылки письма НЕ отсылается
        202 - Accepted. Означает, что письмо было успешно отправлено
        */
        public static string NotAcceptableRcodeList = 202.ToString();

        /// <summary>
        /// Because this is a struct, a copy made before Drs or Grouping is first read creates its
        /// own collection, while copies made afterwards share the same list and dictionary.
        /// </summary>
        public struct FiderInfo
        { 
            public int FiderId;
            public string FiderName;
            public MainVar.FiderAccTypes FiderType;
            public MainVar.FiderAccCalcTypes FiderTypeCalc;
            public string Serial;
            public string SerialBil;
            public string EICcode;
            public string MeterTypeName;
            public int SchetIntegration;
            public string CodeInMaket;
            public int DonDr;
            public DirectionMask DrMask;
            public SQuadrant Quadrant;
            public bool UseSufix;
            public double Koef;
            public int sortNum;

            private List<int> drs;
            /// <summary>
            /// Created on first read, so Drs is never null.
            /// </summary>
            public List<int> Drs => drs ?? (drs = new List<int>());

            private Dictionary<string, int> grouping;
            public Dictionary<string, int> Grouping => grouping ?? (grouping = new Dictionary<string, int>());
        }

        /// <summary>
        /// Static, so it is shared by every dbManager instance and call, and each query that fills
        /// it writes into the same DataSet.
        /// </summary>
        private static DataSet dbSet = new DataSet();

        /// <summary>
        /// Returns name/value pairs: each distinct row of ibs_companyparam for idComp, then five
        /// ibs_company columns named after themselves, which appear only when a company row matches
        /// both idComp and typeComp. A final constant row pairs 'idcomp' with idComp as text, and
        /// it appears even with no company row; for idComp 42 it is ('idcomp', '42').
        /// </summary>
        internal static List<AddParam> GetCompanyAddParams(int idComp, int typeComp, string grouping)
        {
            var query = string.Format(@"
SELECT DISTINCT paramdenom, paramval FROM ibs_companyparam WHERE idcomp = {0}
UNION ALL
SELECT '{2}', namecomp FROM ibs_company WHERE typecomp = {1} AND idcomp = {0}
UNION ALL
SELECT '{3}', descr FROM ibs_company WHERE typecomp = {1} AND idcomp = {0}
UNION ALL
SELECT '{4}', xeic FROM ibs_company WHERE typecomp = {1} AND idcomp = {0}
UNION ALL
SELECT '{5}', codppko FROM ibs_company WHERE typecomp = {1} AND idcomp = {0}
UNION ALL
SELECT '{6}', email FROM ibs_company WHERE typecomp = {1} AND idcomp = {0}
UNION ALL
SELECT '{7}', '{0}'{8}", idComp, typeComp, "namecomp", "descr", "xeic", "codppko", "email", "idcomp", MainVar.OraDual);
            var dataTable = dm.ExecQryNE(query);

            // A missing table gives an empty list, and every pair is tagged with the same
            // grouping.
            return dataTable?.Rows.Cast<DataRow>().Select(r => new AddParam(grouping, r["paramdenom"].ToString(), r["paramval"].ToString())).ToList() ?? new List<AddParam>();
        }
    }
}
