/*
 * Builds bills and balances for a node from ibs_bill, ibs_bill_sub, ibs_pay, ibs_tarif,
 * t_nodeparam and d_gr30, composing every SQL statement as text for the dm argument. Two bill
 * groups are handled side by side: group one is '1'…'5', '1К'…'5К' and '1П', and group two is
 * '1Р'…'5Р' and '1РП'. GetBill and getBalans hand the whole job to GetBillAlternative or
 * getBalansAlternative when the TYPE_BAL system parameter is 1. Billing prices the volumes that
 * loadVolume fills, at tariffs that getTarif and getTarifBal store, and writes ibs_bill_sub rows
 * by par name that the balance methods read back. All methods share the static DataSet ds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using ARM;

namespace Common
{
    public static partial class GetDataClass
    {
        /// <summary>
        /// Static scratch DataSet shared by every method and every caller. ExecQry fills it under
        /// fixed names: tblParams in getTarif and loadVolume, tblData in getBalansRP, and tBill and
        /// tBillPay in GetFine. Each method reads its table right after filling it, so overlapping
        /// calls would share those tables.
        /// </summary>
        public static readonly DataSet ds = new DataSet();

        /// <summary>
        /// Doubles every single quote so the value can be written between quotes in the generated
        /// SQL, e.g. a'b becomes a''b. Null stays null, and String.Format renders a null argument
        /// as an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns text into a numeric SQL token. Text that long.TryParse accepts (optional sign,
        /// surrounding white space) is written back as a plain integer, e.g. " 007" gives 7.
        /// Anything else, including null and empty text, gives NULL, so an equality such as
        /// comp_ref = NULL matches no row.
        /// </summary>
        private static string NumberLiteral(string value)
        {
            long number;
            return long.TryParse(value, out number) ? number.ToString() : "NULL";
        }

        /// <summary>
        /// Newer balance calculation, reached from getBalans when TYPE_BAL is 1. Returns a
        /// List&lt;double&gt;: [0] is group-one payments minus group-one charges over the contract
        /// window, and [1] is the same for group two. [2] and [3] are those values adjusted by the
        /// BALCUR of bills whose d_pay is still ahead. The method also rewrites the node's IBS_DOLG
        /// and IBS_DOLG_REAL parameters. Positive values mean more was paid than charged.
        /// </summary>
        public static object getBalansAlternative(DM dm, int nodeid, DateTime sD1, DateTime sD2)
        {
            string qry = "";
            double ret = 0;
            double tmp = 0;
            double pay = 0; // оплата
            double vPay = 0; // оплата полная
            double payN = 0;
            double payN0 = 0;
            double pCur = 0;
            double pCur0 = 0;
            DateTime dat;
            string SAP = "";
            List<double> lip = new List<double>();

            // With no period chosen, the method returns a boxed double 0 rather than a list.
            // getBalans tests the same condition before delegating, so its List<double> cast never
            // meets this value.
            if (sD1.Date == DateTime.MinValue) {
                return ret;
            }

            DateTime dDogStart, dDogEnd;
            string nodeLic;

            string formatString = "dd.MM.yyyy";
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

            // Contract start is the IBS_DBEG_DOG value with the newest dateVal, read as dd.MM.yyyy
            // with the invariant culture. Empty or "0" falls back to sD1. Any other text that does
            // not match the pattern makes ParseExact throw a FormatException out of the method.
            string tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DBEG_DOG'    \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = {0})", nodeid));
            if (tmpS == "" || tmpS == "0") {
                dDogStart = sD1;
            } else {
                dDogStart = DateTime.ParseExact(tmpS, formatString, provider);
            }

            tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DEND_DOG'   \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DEND_DOG' AND nph.idnode = {0})", nodeid));
            // A missing contract end defaults to one month after sD2, so an open-ended contract
            // still gives an upper bound for the bill sums.
            if (tmpS == "" || tmpS == "0") {
                dDogEnd = sD2.AddMonths(1);
            } else {
                dDogEnd = DateTime.ParseExact(tmpS, formatString, provider);
            }

            // dtStartS lies one month before contract start and is the lower bound of most bill
            // and payment sums below, so a bill whose period begins in the month before the
            // contract still counts. dDogEndS bounds b_d1 from above.
            string dDogStartS = MainVar.DateToDateFormat(dDogStart);
            string dDogEndS = MainVar.DateToDateFormat(dDogEnd);
            string dtStartS = MainVar.DateToDateFormat(dDogStart.AddMonths(-1));
            string dtEndS = MainVar.DateToDateFormat(dDogEnd.AddMonths(1));

            // IBS_NLIC must equal the part of ibs_pay.month_index before '/', so only payments
            // whose index begins with this node's value are counted. Its quotes are doubled
            // because it is placed inside '{3}'.
            nodeLic = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_NLIC' and   \r\n" +
                   "dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_NLIC' AND nph.idnode = {0}) ", nodeid));
            nodeLic = EscapeLiteral(nodeLic);

            // Group-one baseline: the total SUMALL of '1П' bills with b_d1 from dtStartS through
            // contract end. Sums here and below are rounded to cents half away from zero through
            // decimal, e.g. 10.005 becomes 10.01. Rounding the double directly could land below
            // the midpoint because of its binary form.
            qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                "where noderef = {0} and b1.b_type = '1П' and b2.par = 'SUMALL' and b_d1 >= {1}  and b_d1<= {2} ", nodeid, dtStartS, dDogEndS);
            ret = dm.GetDoubleNE(qry);
            ret = (double)Math.Round((decimal)ret, 2, MidpointRounding.AwayFromZero);

            // Finds the '1П' bill with the latest b_d1 on or after contract start. If there is
            // one, only group-one bills issued after it are added on top of ret. If there is none,
            // ret is recomputed as one sum over all group-one types in the window, and tmp stays
            // 0.
            qry = String.Format("select id from ibs_bill\r\n" +
                "where noderef = {0}  and b_type in ('1П') and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1П') and b_d1 >= {1}) ", nodeid, dDogStartS);
            int tmpI = dm.GetNumberNE(qry);
            tmp = 0;
            if (tmpI > 0) {
                // SAP receives the found bill's issue moment and dat2 its period start. ret2 is
                // that period's month as two digits, e.g. month 3 gives "03".
                qry = String.Format(" select b_date from ibs_bill where id = {0}", tmpI);
                dat = dm.GetDateTimeNE(qry);
                SAP = MainVar.DateToDateTimeFormat(dat);
                qry = String.Format(" select b_d1 from ibs_bill where id = {0}", tmpI);
                dat = dm.GetDateTimeNE(qry);
                string ret2 = "";
                ret2 = dat.Month < 10 ? "0" + dat.Month.ToString() : dat.Month.ToString();
                string dat2 = MainVar.DateToDateFormat(dat);
                // Adds the SUMALL of the other group-one types with b_d1 up to contract end that
                // meet either of two conditions: issued after the '1П' bill, or issued after its
                // period start while the two characters after the first '/' in b_num differ from
                // ret2. b_num is thus read as carrying a two-digit month right after its first
                // '/'.
                qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                    "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                    "where noderef = {0} and b1.b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К') \r\n" +
                    "and b2.par = 'SUMALL'   and b_d1<= {2}  and (b_date > {1} or (b_date > {4}  and substring( (substring(b_num from (position('/' in b_num)) +1)) for 2) <> '{3}') )\r\n ",
                    nodeid, SAP, dDogEndS, ret2, dat2);
                tmp = dm.GetDoubleNE(qry);
                tmp = (double)Math.Round((decimal)tmp, 2, MidpointRounding.AwayFromZero);
            } else {
                qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                "where noderef = {0} and b1.b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К','1П') and b2.par = 'SUMALL' and b_d1 >= {1}  and b_d1<= {2}  ",
                nodeid, dtStartS, dDogEndS);
                ret = dm.GetDoubleNE(qry);
                ret = (double)Math.Round((decimal)ret, 2, MidpointRounding.AwayFromZero);
            }
            // tmp now holds the group-one charge. Subtracting it from payments sets the sign
            // convention of the result, e.g. payments 900 against charges 1000 give -100, a debt.
            tmp = ret + tmp;
            // Sums group-one payments from dtStartS on whose month_index is non-empty, starts with
            // IBS_NLIC before '/', and ends with a group-one type after its last '-'. This query
            // and the other payment queries read month_index as <licence>/<mm>-<type>.
            qry = String.Format(" select sum(suma) sp  from ibs_pay  \r\n" +
            "            where noderef= {0}  and dt>={1} and  month_index <> '' \r\n" +
            "            and substring(month_index for (position('/' in month_index )-1)) = '{3}' \r\n" +
            "and  reverse(substring(reverse(month_index) for (position('-' in reverse(month_index) )-1))) in ('1','2','3','4','5','1К','2К','3К','4К','5К','1П')", nodeid, dtStartS, dtEndS, nodeLic);
            pay = dm.GetDoubleNE(qry);
            pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
            tmp = pay - tmp;


            // Group two repeats the same steps: '1РП' takes the place of '1П', and the '1Р'…'5Р'
            // bills are measured by their ALLPAY row instead of SUMALL.
            qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                "where noderef = {0} and b1.b_type = '1РП' and b2.par = 'SUMALL' and b_d1 >= {1}  and b_d1<= {2} ", nodeid, dtStartS, dDogEndS);
            payN = dm.GetDoubleNE(qry);
            payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);

            // Finds the latest '1РП' bill on or after contract start. When one exists, the ALLPAY
            // of '1Р'…'5Р' bills issued after it is added to the '1РП' total. Bills issued after
            // its period start with a different month in b_num are added too.
            qry = String.Format(" select id from ibs_bill where noderef = {0}  and b_type in ('1РП') \r\n" +
                "                and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1РП') and b_d1 >= {1})   ", nodeid, dDogStartS);
            tmpI = dm.GetNumberNE(qry);
            payN0 = 0;
            if (tmpI > 0) {
                qry = String.Format(" select b_date from ibs_bill where id = {0}", tmpI);
                dat = dm.GetDateTimeNE(qry);
                SAP = MainVar.DateToDateFormat(dat);
                qry = String.Format(" select b_d1 from ibs_bill where id = {0}", tmpI);
                dat = dm.GetDateTimeNE(qry);
                string ret2 = "";
                ret2 = dat.Month < 10 ? "0" + dat.Month.ToString() : dat.Month.ToString();
                string dat2 = MainVar.DateToDateFormat(dat);
                qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                    "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                    "where noderef = {0} and b1.b_type in ('1Р','2Р','3Р','4Р','5Р') \r\n" +
                    "and b2.par = 'ALLPAY' and b_d1<= {2}  and (b_date > {1} or (b_date > {4}  and substring( (substring(b_num from (position('/' in b_num)) +1)) for 2) <> '{3}') )\r\n",
                    nodeid, SAP, dDogEndS, ret2, dat2);
                payN0 = dm.GetDoubleNE(qry);
                payN0 = (double)Math.Round((decimal)payN0, 2, MidpointRounding.AwayFromZero);
            } else {
                // Without a '1РП' bill, payN is replaced by the ALLPAY of all '1Р'…'5Р' bills in
                // the window. The '1РП' total read above is dropped and payN0 stays 0.
                qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                "where noderef = {0} and b1.b_type in ('1Р','2Р','3Р','4Р','5Р') and b2.par = 'ALLPAY' and b_d1 >= {1}  and b_d1<= {2}",
                nodeid, dtStartS, dDogEndS);
                payN = dm.GetDoubleNE(qry);
                payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);
            }
            // payN becomes group-two payments minus group-two charges, with the same sign meaning
            // as tmp.
            payN = payN + payN0;
            pay = 0;
            qry = String.Format(" select sum(suma) sp  from ibs_pay  \r\n" +
            "where noderef= {0} and dt>={1}  and  month_index <> '' \r\n" +
            "and  substring(month_index for (position('/' in month_index )-1)) = '{3}'    \r\n" +
            "and  reverse(substring(reverse(month_index) for (position('-' in reverse(month_index) )-1))) in ('1Р','2Р','3Р','4Р','5Р','1РП')", nodeid, dtStartS, dtEndS, nodeLic);
            pay = dm.GetDoubleNE(qry);
            pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
            payN = pay - payN;


            // Sums the negative BALCUR of group-one bills whose d_pay is still after the current
            // database time and whose b_num has no payment from dtStartS on. Subtracting this
            // negative sum from tmp adds that open debt back, e.g. tmp -100 and pCur -100 give
            // vPay 0.
            qry = String.Format(" select sum((cast (val as float))) \r\n" +
            "from ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id\r\n" +
            "where bs.par = 'BALCUR'  and cast(bs.val as float)< 0\r\n" +
            "and bs.id in (select id from ibs_bill where noderef = {0} and d_pay > CURRENT_TIMESTAMP and b_type in ('1', '2', '3', '4', '5', '1П','1К','2К','3К','4К','5К') )\r\n" +
            "and b_num not in (select month_index from ibs_pay where noderef = {0} and dt >= {1} and  month_index <> '' )", nodeid, dtStartS);
            pCur = dm.GetDoubleNE(qry);
            vPay = tmp - pCur;
            // For bills that do have a payment, the query yields BALCUR plus the paid amount for
            // each bill-payment pair. It has no aggregate, so several matching pairs give several
            // rows; the value read is subtracted from vPay.
            qry = String.Format(" select((cast(val as float)) + suma) as sumPay\r\n" +
            "from(ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id)\r\n" +
            "   inner join ibs_pay p on b.noderef = p.noderef and b.b_num = p.month_index\r\n" +
            "where b.noderef = {0} and dt >= {1}  and  p.month_index <> '' \r\n" +
            "and bs.par = 'BALCUR'  and cast(bs.val as float)< 0\r\n" +
            "and d_pay > CURRENT_TIMESTAMP and b_type in ('1', '2', '3', '4', '5', '1П','1К','2К','3К','4К','5К')", nodeid, dtStartS);
            pCur = dm.GetDoubleNE(qry);
            vPay -= pCur;


            // The same two adjustments for group two derive pCur0 from payN.
            qry = String.Format(" select sum((cast (val as float))) \r\n" +
            "from ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id\r\n" +
            "where bs.par = 'BALCUR'  and cast(bs.val as float)< 0\r\n" +
            "and bs.id in (select id from ibs_bill where noderef = {0} and d_pay > CURRENT_TIMESTAMP and b_type in ('1Р', '2Р', '3Р', '4Р', '5Р', '1РП') )\r\n" +
            "and b_num not in (select month_index from ibs_pay where noderef = {0} and dt >= {1} and  month_index <> '' )", nodeid, dtStartS);
            pCur = dm.GetDoubleNE(qry);
            pCur0 = payN - pCur;
            qry = String.Format(" select((cast(val as float)) + suma) as sumPay\r\n" +
            "from(ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id)\r\n" +
            "   inner join ibs_pay p on b.noderef = p.noderef and b.b_num = p.month_index\r\n" +
            "where b.noderef = {0} and dt >= {1} and bs.par = 'BALCUR'  and  p.month_index <> '' and cast(bs.val as float)< 0\r\n" +
            "and d_pay > CURRENT_TIMESTAMP and b_type in ('1Р', '2Р', '3Р', '4Р', '5Р', '1РП')", nodeid, dtStartS);
            pCur = dm.GetDoubleNE(qry);
            pCur0 -= pCur;

            // The list order is fixed for callers: [0] tmp, [1] payN, [2] vPay, [3] pCur0, each
            // rounded to cents. getBalans returns this list unchanged.
            tmp = (double)Math.Round((decimal)tmp, 2, MidpointRounding.AwayFromZero);
            lip.Add(tmp);
            payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);
            lip.Add(payN);
            vPay = (double)Math.Round((decimal)vPay, 2, MidpointRounding.AwayFromZero);
            pCur0 = (double)Math.Round((decimal)pCur0, 2, MidpointRounding.AwayFromZero);
            lip.Add(vPay); // полная сумма на начисляемый период с учетом счетов в разработке (зачтено)
            lip.Add(pCur0); // корректируемая часть
            // IBS_DOLG becomes the sum of only the negative entries among [0] and [1], so it is
            // never positive, e.g. -50 and 20 store -50.00. Deleting before inserting keeps one
            // row per node, dated now. Any exception abandons the rest of this block and is
            // swallowed, so the list is still returned.
            try {
                double tmp1 = 0;
                if (lip[0]<0) {
                    tmp1 += lip[0];
                }
                if (lip[1]<0) {
                    tmp1 += lip[1];
                }

                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DOLG' ", nodeid);
                dm.ExecCommandNE(qry);
                qry = String.Format("insert into t_nodeparam values ({0},'IBS_DOLG', {1}, {2}) ", nodeid, tmp1.ToString("F2"), MainVar.DateToDateTimeFormat(DateTime.Now));
                dm.ExecCommandNE(qry);

            } catch (Exception) {


            }
            // REAL DOLG

            try {
                // IBS_DOLG_REAL is built from [2] and [3] the same way, counting only negative
                // entries.
                double tmp1 = 0;
                if (lip[2] < 0) {
                    tmp1 += lip[2];
                }
                if (lip[3] < 0) {
                    tmp1 += lip[3];
                }

                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DOLG_REAL' ", nodeid);
                dm.ExecCommandNE(qry);
                qry = String.Format("insert into t_nodeparam values ({0},'IBS_DOLG_REAL', {1}, {2}) ", nodeid, tmp1.ToString("F2"), MainVar.DateToDateTimeFormat(DateTime.Now));
                dm.ExecCommandNE(qry);

            } catch (Exception) {


            }

            return lip;
        }

        /// <summary>
        /// Variant of getBalansAlternative that GetBillAlternative calls while building a '1П' or
        /// '1РП' bill, passing the new bill's id as idBillItog. Every bill query leaves that id
        /// out, and payments are limited to period months from contract start up to that bill's
        /// period. Returns [group-one balance, group-two balance, 0, 0] and writes nothing to
        /// t_nodeparam. A MinValue sD1 returns a boxed double 0.
        /// </summary>
        public static object getBalansAlternativeItog(DM dm, int nodeid, DateTime sD1, DateTime sD2, int idBillItog)
        { 

            string qry = "";
            double ret = 0;
            double tmp = 0;
            double pay = 0; // оплата
            double payN = 0;
            double payN0 = 0;
            double pCur = 0;
            double pCur0 = 0;
            DateTime dat;
            List<double> lip = new List<double>();

            if (sD1.Date == DateTime.MinValue) {
                return ret;
            }

            DateTime dDogStart, dDogEnd;
            string nodeLic;

            string formatString = "dd.MM.yyyy";
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

            string tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DBEG_DOG'    \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = {0})", nodeid));
            if (tmpS == "" || tmpS == "0")
            {
                dDogStart = sD1;
            } else
            {
                dDogStart = DateTime.ParseExact(tmpS, formatString, provider);
            }
            
            tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DEND_DOG'   \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DEND_DOG' AND nph.idnode = {0})", nodeid));
            if (tmpS == "" || tmpS == "0")
            {
                dDogEnd = sD2.AddMonths(1);
            } else
            {
                dDogEnd = DateTime.ParseExact(tmpS, formatString, provider);
            }
            
            string dDogStartS = MainVar.DateToDateFormat(dDogStart);
            string dDogEndS = MainVar.DateToDateFormat(dDogEnd);
            string dtStartS = MainVar.DateToDateFormat(dDogStart.AddMonths(-1));
            string dtEndS = MainVar.DateToDateFormat(dDogEnd.AddMonths(1));

            nodeLic = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_NLIC' and   \r\n" +
                   "dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_NLIC' AND nph.idnode = {0}) ", nodeid));
            nodeLic = EscapeLiteral(nodeLic);

            // сумма на начисл период (без итоговой выставл)
            qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                "where noderef = {0} and b1.b_type = '1П' and b2.par = 'SUMALL' and b_d1 >= {1}  and b_d1<= {2} and b1.id <> {3} ", nodeid, dtStartS, dDogEndS, idBillItog);
            // ret is the '1П' SUMALL in the window, excluding the bill being built. It is kept
            // only if another '1П' bill exists from contract start on; otherwise the else branch
            // zeroes it.
            ret = dm.GetDoubleNE(qry);
            ret = (double)Math.Round((decimal)ret, 2, MidpointRounding.AwayFromZero);

            // Any '1П' bill other than idBillItog with b_d1 on or after contract start decides
            // which path runs. Without one, ret, tmp and pay all end at 0, so [0] is 0.
            qry = String.Format("select id from ibs_bill\r\n" +
                "where noderef = {0}  and b_type in ('1П') \r\n" +
                "and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1П') and b_d1 >= {1} and id <> {2}) ", nodeid, dDogStartS, idBillItog);
            int tmpI = dm.GetNumberNE(qry);
            tmp = 0;
            if (tmpI > 0)
            {
                // dat is the period start of the bill being built (idBillItog), not of the bill
                // just found. It ends the month list and, through SAP1, bounds the bill_ref
                // filter.
                qry = String.Format(" select b_d1 from ibs_bill where id = {0}", idBillItog);
                dat = dm.GetDateTimeNE(qry);

                string SAP1 = MainVar.DateToDateTimeFormat(dat);

                tmp = 0;
                List<string> lstmonths = new List<string>();
                // список месяцев
                string tmp2 = "";
                string monthList;
                // Collects quoted two-digit months from contract start up to but excluding dat.
                // For example, a start on the 15th of month 1 and dat on the 1st of month 4 give
                // '01','02','03'. Only month numbers are kept, so a span longer than a year adds
                // no repeats.
                for (DateTime dt = dDogStart; dt < dat; dt = dt.AddMonths(1))
                {
                    tmp2 = dt.Month < 10 ? "'0" + dt.Month.ToString() + "'" : "'" + dt.Month.ToString() + "'";
                    if (!lstmonths.Contains(tmp2))
                    {
                        lstmonths.Add(tmp2);
                    }
                }
                monthList = String.Join(",", lstmonths);

                // Sums group-one payments dated before dtEndS whose month after '/' is in that
                // list. Each must also have bill_ref 0 or name a node bill with b_d1 between
                // dtStartS and the new bill's period start.
                qry = String.Format(" select sum(suma) sp  from ibs_pay  \r\n" +
                "            where noderef= {0}  and dt>={1} and  month_index <> '' \r\n" +
                "            and substring(month_index for (position('/' in month_index )-1)) = '{3}' \r\n" +
                "and  reverse(substring(reverse(month_index) for (position('-' in reverse(month_index) )-1))) in ('1','2','3','4','5','1К','2К','3К','4К','5К','1П')\r\n" +
                "and (dt < {2} and substring( (substring(month_index from (position('/' in month_index)) +1)) for 2) in ({4}) )\r\n" +
                "and (bill_ref = 0 or bill_ref in (select id from ibs_bill where noderef = {0}  and b_d1 >= {1}  and b_d1<= {5})\r\n" +
                ")\r\n", nodeid, dtStartS, dtEndS, nodeLic, monthList, SAP1);
                pay = dm.GetDoubleNE(qry);
                pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);

            } else
            {
                ret = 0;
                tmp = 0;
            }
            // tmp was reset to 0, so [0] is these payments minus the other '1П' totals, e.g. 500
            // paid against 650 gives -150.
            tmp = ret + tmp;
            tmp = pay - tmp;
            pay = 0;


            // сумма на начисл период (без итоговой выставл)
            qry = String.Format("select sum( (cast (val as float)) ) sb \r\n" +
                "from ibs_bill b1 inner join ibs_bill_sub b2 on b1.id = b2.id \r\n" +
                "where noderef = {0} and b1.b_type = '1РП' and b2.par = 'SUMALL' and b_d1 >= {1}  and b_d1<= {2}   and b1.id <> {3}", nodeid, dtStartS, dDogEndS, idBillItog);
            // payN is the '1РП' SUMALL excluding the bill being built. The else branch zeroes it
            // when no other '1РП' bill exists.
            payN = dm.GetDoubleNE(qry);
            payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);

            qry = String.Format(" select id from ibs_bill where noderef = {0}  and b_type in ('1РП') \r\n" +
                "                and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1РП') and b_d1 >= {1}  and id <> {2})   ", nodeid, dDogStartS, idBillItog);
            tmpI = dm.GetNumberNE(qry);
            payN0 = 0;
            if (tmpI > 0)
            {
                qry = String.Format(" select b_d1 from ibs_bill where id = {0}", idBillItog);
                dat = dm.GetDateTimeNE(qry);

                string SAP1 = MainVar.DateToDateTimeFormat(dat);

                payN0 = 0;
                List<string> lstmonths = new List<string>();
                // список месяцев
                string tmp2 = "";
                string monthList;
                // For group two, the month list includes dat's own month (<= instead of <). dat's
                // period start, not dtEndS, is the upper bound on payment date.
                for (DateTime dt = dDogStart; dt <= dat; dt = dt.AddMonths(1))
                {
                    tmp2 = dt.Month < 10 ? "'0" + dt.Month.ToString() + "'" : "'" + dt.Month.ToString() + "'";
                    if (!lstmonths.Contains(tmp2))
                    {
                        lstmonths.Add(tmp2);
                    }
                }
                monthList = String.Join(",", lstmonths);

                qry = String.Format(" select sum(suma) sp  from ibs_pay  \r\n" +
                "            where noderef= {0}  and dt>={1} and  month_index <> '' \r\n" +
                "            and substring(month_index for (position('/' in month_index )-1)) = '{3}' \r\n" +
                "and  reverse(substring(reverse(month_index) for (position('-' in reverse(month_index) )-1))) in ('1Р','2Р','3Р','4Р','5Р','1РП')\r\n" +
                "and (dt < {5} and substring( (substring(month_index from (position('/' in month_index)) +1)) for 2) in ({4}) )\r\n" +
                "and (bill_ref = 0 or bill_ref in (select id from ibs_bill where noderef = {0}  and b_d1 >= {1}  and b_d1<= {5})\r\n" +
                ")\r\n", nodeid, dtStartS, dtEndS, nodeLic, monthList, SAP1);
                pay = 0;
                pay = dm.GetDoubleNE(qry);
                pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
            } else
            {
                payN = 0;
                payN0 = 0;
            }
            // payN0 is 0 on both paths here, so payN ends as payments minus the '1РП' total.
            payN = payN + payN0;
            payN = pay - payN;

            tmp = (double)Math.Round((decimal)tmp, 2, MidpointRounding.AwayFromZero);
            lip.Add(tmp); // долг с учетом оплаты за период не вкл зачетны и зачетные
            payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);
            lip.Add(payN); // долг с рп
            pCur = 0;
            pCur0 = 0;
            // Entries [2] and [3] are fixed at 0 so the list has the same four-slot shape as
            // getBalansAlternative's.
            lip.Add(pCur);
            lip.Add(pCur0);

            return lip;
        }

        /// <summary>
        /// Newer bill builder, reached from GetBill when TYPE_BAL is 1. Creates a bill of type
        /// sTypeBill for the node and period and returns its id. Returns -1 when a '1'…'5' or
        /// '1Р'…'5Р' type has no positive IBS_VOLUME_Z volume for the month. Returns 0 when
        /// numbering, id lookup, deleting the old bill or inserting the header failed. The steps
        /// run in order: volume guard, number, id, delete the old bill, insert the header, then
        /// per-type line items keyed by the new id.
        /// </summary>
        public static int GetBillAlternative(DM dm, string nodeId, DateTime dtBegB, DateTime dtEndB, string sTypeBill, string sTypeNode)
        {
            byte success = 0;
            string s;
            string typeNode = sTypeBill;
            string prt = sTypeNode;
            string dBeg = MainVar.DateToDateFormat(dtBegB);
            string dEnd = MainVar.DateToDateFormat(dtEndB);
            string dEnd1 = MainVar.DateToDateFormat(dtEndB.AddDays(1));
            string dEndDT = MainVar.DateToDateTimeFormat(dtEndB.AddDays(1));
            string number = "0";
            double val = 0;
            double cost = 0;
            double sval = 0;
            double sNds = 0;
            double all = 0;
            double pay = 0;
            double pCur = 0; // оплата на текущую выставленную
            double pOverPay = 0;
            double pBal = 0;
            double pAll = 0;
            double pAllNds = 0;
            string w, x, y;
            double z = 0;

            // определение даты для запроса тарифов
            // dtBegB - начало периода начисления
            string cFD = "01." + (dtBegB.Month < 10 ? "0" + dtBegB.Month.ToString() : dtBegB.Month.ToString()) + "." + dtBegB.Year.ToString();
            // w is the first day of dtBegB's month. cFD builds it as dd.MM.yyyy text, e.g. month 7
            // gives "01.07.<year>", and Convert.ToDateTime parses that with the current culture. w
            // is the exact dateval key of every monthly volume parameter read below.
            w = MainVar.DateToDateTimeFormat(Convert.ToDateTime(cFD));
            string paramName, paramName2, s1;
            double vPrev = 0;

            // The four volumes IBS_VOLUME_Z1A, Z1B, Z2A and Z2B of month w are summed. A total of
            // zero or less ends with -1 before anything is written, which lets callers tell a node
            // without volume apart from a failure (0).
            if ((new string[] { "1", "2", "3", "4", "5", "1Р", "2Р", "3Р", "4Р", "5Р" }).Contains(sTypeBill))
            {

                paramName = "IBS_VOLUME_Z";
                for (int j = 1; j < 3; j++)
                {
                    for (int j2 = 1; j2 < 3; j2++)
                    {
                        paramName2 = j2 == 1 ? "A" : "B";
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName + j.ToString() + paramName2, w);
                        vPrev = vPrev + dm.GetDoubleNE(s);
                    }
                }
                if (vPrev <= 0)
                {
                    return -1;
                }
            }

            // определение номера счета
            try
            {
                // The bill number comes from the fgetnumbillstr database function, with
                // MainVar.FuncPrefix in front of its name. Failures here and in the next two steps
                // only set success. The header insert is still attempted, and the method returns 0
                // afterwards.
                number = dm.GetStringNE("select {4}fgetnumbillstr({0}, '{1}', '{2}', '{3}')", nodeId, typeNode, prt, dtBegB, MainVar.FuncPrefix);
            } catch (Exception)
            {
                success = 1;
            }
            int maxId = 0;
            try
            {
                // The new id is the highest existing id plus one, or 1 for an empty table through
                // coalesce. It is read before the header insert and becomes the key of every
                // ibs_bill_sub row written later.
                maxId = dm.GetNumber("select coalesce(max(id),0) +1 from ibs_bill ");
            } catch (Exception)
            {
                success = 1;
            }
            if (maxId==0) {
                maxId = 1;
            }
            // Removes an earlier bill of the same node, type and exact b_d1/b_d2 by id, so running
            // the builder again for a period replaces its bill. The statement targets ibs_bill
            // only.
            s = String.Format("select id from ibs_bill where noderef={0} and b_type='{1}' AND b_d1 = {2} AND b_d2 = {3}  ", nodeId, typeNode, dBeg, dEnd);
            int nDel = dm.GetNumberNE(s);
            s = String.Format("delete from ibs_bill where id = {0}", nDel);
            try
            {
                dm.ExecCommand(s);
            }
            catch (Exception)
            {
                success = 1;
            }
            // определение срока оплаты
            int billNumDays = 5;
            // The payment term in days comes from NUM_DAYS; a missing or non-numeric value keeps
            // 5. d_pay is that many days after today at 15:00, e.g. a bill issued on the 10th with
            // 5 days is due on the 15th at 15:00.
            try
            {
                s = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NUM_DAYS'");
                billNumDays = Convert.ToInt32(s);
            }
            catch (Exception)
            {

            }
            string sDat1 = MainVar.DateToDateTimeFormat(DateTime.Now);
            DateTime tmdt = DateTime.Now.Date.AddDays(billNumDays);
            string sDat2 = MainVar.DateToDateTimeFormat(tmdt.AddHours(15));
            // Header row: b_date and dateedit are both now, and b_user is the current user id. The
            // number is quote-escaped because it sits inside quotes.
            s = String.Format("insert into ibs_bill (id, noderef, b_d1, b_d2, b_type, b_num, b_date, b_user, d_pay, dateedit) \r\n" +
                        "                                           values({6}, {0},{1},{2},'{3}', '{4}', {7}, {5}, {8}, {7} )",
                  nodeId, dBeg, dEnd, typeNode, EscapeLiteral(number), MainVar.UserInfo.userId, maxId, sDat1, sDat2);
            try
            {
                dm.ExecCommand(s);
            } catch (Exception)
            {
                success = 1;
            }
            if (success==1)
            {
                return 0;
            }
            // NDS is read as an integer percent, e.g. 20 gives ndsP 0.2. This read is outside any
            // try, so empty or fractional text makes Convert.ToInt32 throw after the header is
            // already inserted.
            w = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NDS'");
            double ndsP = Convert.ToInt32(w) / 100.0;
            w = MainVar.DateToDateTimeFormat(Convert.ToDateTime(cFD));

            x = MainVar.DateToDateTimeFormat(DateTime.Now);
            // The operator id is the newest non-empty IBS_OPERATOR dated at or before now, or else
            // the newest one at any date. Its company name goes into OPERATORNAME with quotes
            // doubled. A non-numeric id becomes NULL in the lookup and matches no company.
            string op = dm.GetStringNE(String.Format("select paramval from t_nodeparam \r\n" +
         "where idnode = {0} and paramdenom = 'IBS_OPERATOR'  and dateVal = COALESCE(  \r\n" +
         "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_OPERATOR' AND nph.idnode = {0} AND paramval <> '' AND dateval <= {1}),  \r\n" +
         " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_OPERATOR'  AND paramval <> '' AND nph.idnode = {0}))  ", nodeId, x));
            op = dm.GetStringNE(String.Format("select namecomp from ibs_company where idcomp = {0} ", NumberLiteral(op)));
            if (op != null)
            {
                op = op.Replace("'", "''");
            }
            s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OPERATORNAME',{1},'{2}')", maxId, 0, op);
            try
            {
                dm.ExecCommand(s);
            } catch (Exception)
            {
            }

            // Types '1'…'5' and '1К'…'5К' produce one line. The price is IBS_TARIF_BILL plus an
            // area tariff, and the volume comes from the Z, 1K and 2K volume parameters of month
            // w.
            if ((new string[] { "1", "2", "3", "4", "5", "1К", "2К", "3К", "4К", "5К" }).Contains(sTypeBill))
            {
                paramName = "IBS_TARIF_BILL";
                // replace исправляет ошибку выставления счетов на суммы 0 (потом дата та же, но ориг нет и при контрол выставлениии F5 ошибка
                s = String.Format("update t_nodeparam set paramval = replace(paramval, ',', '.') where idnode={0} and paramdenom ='IBS_TARIF_BILL'", nodeId);
                // Decimal commas were rewritten as dots in every IBS_TARIF_BILL row of the node
                // because the next query casts paramval to float.
                dm.ExecCommand(false, s);
                // Takes the newest positive IBS_TARIF_BILL dated on or before the month preceding
                // dtBegB, falling back to the newest positive one at any date. Rows with a null
                // dateVal also satisfy the trailing OR.
                s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
            "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND cast(paramval as float) > 0  AND dateval <= {2}), \r\n" +
            "                (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND paramval<>'0.00' AND cast(paramval as float) > 0  AND nph.idnode = {0}))\r\n                OR dateVal is null ", nodeId, paramName, MainVar.DateToDateFormat(dtBegB.AddMonths(-1)));
                val = dm.GetDoubleNE(s);
                string area = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_AREA' \r\n" +
                     "and dateVal = COALESCE(  \r\n" +
                     "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_AREA' AND nph.idnode = {0} AND paramval <> '' AND dateval <= {1}),  \r\n" +
                     " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_AREA'  AND paramval <> '' AND nph.idnode = {0})) ", nodeId, dBeg));
                // Adds the ibs_tarif value dated dBeg, with typetarif 11 when the node's IBS_AREA
                // is "1" and 12 for any other area, including an empty one.
                s = String.Format("select val from ibs_tarif where comp_ref= 0 and class_ref= 0 and typetarif = {1} AND dt = {0} order by dt", dBeg, area == "1" ? 11 : 12);
                val = dm.GetDoubleNE(s) + val;

                // выделяем объем
                double vAllA1 = 0;
                double vAllva1 = 0;
                double vAllB1 = 0;
                string prefix = "B";

                // z sums the four IBS_VOLUME_Z volumes, vAllva1 the four IBS_VOLUME_1K ones and
                // vAllB1 the four IBS_VOLUME_2K ones, all for month w. Each total is clamped at 0.
                for (int j2 = 1; j2 < 3; j2++)
                {
                    for (int j = 1; j < 3; j++)
                    {
                        prefix = j == 1 ? "A" : "B";
                        paramName = "IBS_VOLUME_Z" + j2.ToString() + prefix;
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                        z = z + dm.GetDoubleNE(s);
                    }
                }

                if (z < 0)
                {
                    z = 0;
                }

                vAllA1 = z;
                for (int j2 = 1; j2 < 3; j2++)
                {
                    for (int j3 = 1; j3 < 3; j3++)
                    {
                        prefix = j3 == 1 ? "A" : "B";
                        paramName = "IBS_VOLUME_1K" + j2.ToString() + prefix;
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                        vAllva1 = vAllva1 + dm.GetDoubleNE(s);
                    }
                }
                if (vAllva1 < 0)
                {
                    vAllva1 = 0;
                }

                for (int j2 = 1; j2 < 3; j2++)
                {
                    for (int j3 = 1; j3 < 3; j3++)
                    {
                        prefix = j3 == 1 ? "A" : "B";
                        paramName = "IBS_VOLUME_2K" + j2.ToString() + prefix;
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                        vAllB1 = vAllB1 + dm.GetDoubleNE(s);
                    }
                }
                if (vAllB1 < 0)
                {
                    vAllB1 = 0;
                }

                // Billed volume depends on the type. For '1К' it is the excess of the 1K total
                // over the Z total; for '2К'…'5К' it is the excess of 1K over 2K; neither goes
                // below 0. For '1'…'5' it is the Z total times the IBS_AVANS<type> percent, e.g.
                // 1200 with IBS_AVANS1 = 40 gives 480.
                if (typeNode == "1К")
                {
                    z = vAllva1 - vAllA1;
                    if (z < 0)
                    {
                        z = 0;
                    }
                } else if (typeNode == "2К" || typeNode == "3К" || typeNode == "4К" || typeNode == "5К")
                {
                    z = vAllva1 - vAllB1;
                    if (z < 0)
                    {
                        z = 0;
                    }
                } else
                {
                    paramName = "IBS_AVANS" + typeNode.ToString();
                    s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
             "dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}) OR dateVal is null ", nodeId, paramName, w);
                    int koefV = dm.GetNumberNE(s);
                    z = z * koefV / 100.0;
                }
                // Price is rounded to 5 decimals and volume to whole units before multiplying. For
                // example, 1.234567 and 100.5 become 1.23457 and 101, giving cost 124.69157,
                // stored as 124.69.
                val = (double)Math.Round((decimal)val, 5, MidpointRounding.AwayFromZero);
                z = (double)Math.Round((decimal)z, 0, MidpointRounding.AwayFromZero);
                cost = val * z;
                cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                sval += cost;
                // NDS is taken on the running sval, and SUMALL is sval plus NDS, e.g. 124.69 at
                // 0.2 gives 24.94 and 149.63. VAL, COST and the totals are stored with priz 0.
                sNds = ndsP * sval;
                sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                all = sval + sNds;
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, 0, z.ToString());
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, 0, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }

                // pCur and pOverPay are not set in this branch, so OVERPAYMENT and PAYCUR are
                // stored as 0. BALCUR is -all, and ALLPAY is all when all is positive. ALLPAYNDS
                // is the NDS share inside ALLPAY, e.g. 120.00 at 0.2 gives 20.00.
                pBal = 0;
                pBal = pCur - all;
                pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);

                pAll = pBal >= 0 ? 0 : pBal * (-1);
                pAllNds = pAll * ndsP / (1 + ndsP);
                pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pCur.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
            }
            // Types '1Р'…'5Р' bill classes 1 and 2 separately at the operator's class tariff.
            // Volume is scaled by the IBS_RASPRED percent named after the type's first character,
            // e.g. '3Р' reads IBS_RASPRED3.
            if ((new string[] { "1Р", "2Р", "3Р", "4Р", "5Р" }).Contains(sTypeBill))
            {
                paramName = "IBS_RASPRED" + sTypeBill[0].ToString();
                s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND\r\n" +
            "    dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}) OR dateVal is null ", nodeId, paramName, w);
                int koefV = dm.GetNumberNE(s);
                // A negative percent from the newest row leads to a second lookup dated at or
                // before the day after the period end.
                if (koefV < 0)
                {
                    s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
            "    dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND dateval <= {2}), \r\n                    (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}))\r\n" +
            "                    OR dateVal is null ", nodeId, paramName, dEndDT);
                    koefV = dm.GetNumberNE(s);
                }
                string prefix;
                for (int c = 1; c < 3; c++)
                {
                    z = 0;
                    paramName = "IBS_OPERATOR";
                    x = MainVar.DateToDateTimeFormat(DateTime.Now);
                    // IBS_OPERATOR here comes from rows whose value is positive in the dated
                    // subquery. It becomes comp_ref of the ibs_tarif row for class c and month w,
                    // and that tariff is divided by 1000, e.g. 1234.5 gives 1.2345.
                    s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
            "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND dateval <= {2} AND cast(paramval as float) > 0), \r\n                    (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}))\r\n" +
            "                    OR dateVal is null ", nodeId, paramName, x);
                    string w1 = NumberLiteral(dm.GetStringNE(s));
                    s = String.Format("select val from ibs_tarif where comp_ref={0} and class_ref={1} and dt = {2}", w1, c, w);
                    val = dm.GetDoubleNE(s);
                    val = val / 1000.0;

                    // выделяем объем
                    for (int k = 1; k < 3; k++)
                    {
                        prefix = k == 1 ? "A" : "B";
                        paramName = "IBS_VOLUME_Z" + c.ToString() + prefix;
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                        z = z + dm.GetDoubleNE(s);
                    }
                    // Class volume is (Z<c>A + Z<c>B) times the percent over 100, clamped at 0 and
                    // rounded to whole units, e.g. 900 at 50 gives 450.
                    z = z * koefV / 100.0;
                    if (z < 0)
                    {
                        z = 0;
                    }
                    val = (double)Math.Round((decimal)val, 5, MidpointRounding.AwayFromZero);
                    z = (double)Math.Round((decimal)z, 0, MidpointRounding.AwayFromZero);
                    cost = val * z;
                    cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                    // sval, NDS and all are running totals across classes. The priz 0 SUM, SUMNDS
                    // and SUMALL written after the loop therefore cover both classes, while VAL,
                    // COST and SUM with priz c hold each class line.
                    sval = sval + cost;
                    sNds = ndsP * sval;
                    sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                    all = sval + sNds;
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, c, z.ToString());
                    try
                    {
                        dm.ExecCommand(s);
                    }
                    catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, c, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                    try
                    {
                        dm.ExecCommand(s);
                    }
                    catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',{1},{2})", maxId, c, cost.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    }
                    catch (Exception)
                    {
                    }
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }

                // As in the first branch, pCur is 0 here, so BALCUR is -all and ALLPAY is the
                // whole bill total.
                pBal = 0;
                pBal = pCur - all;
                pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);

                pAll = pBal > 0 ? 0 : pBal * (-1);
                pAllNds = pAll * ndsP / (1 + ndsP);
                pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pCur.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
            }
            // для 1РП без зачетных
            if ((new string[] { "1РП" }).Contains(sTypeBill))
            {
                // '1РП' prices both classes like '1Р', but from the IBS_VOLUME_F<c>A and B
                // volumes, with no percent and no rounding of volume to whole units.
                string prefix;
                for (int c = 1; c < 3; c++)
                {
                    z = 0;
                    paramName = "IBS_OPERATOR";
                    x = MainVar.DateToDateTimeFormat(DateTime.Now);
                    s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
            "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND dateval <= {2} AND cast(paramval as int) > 0), \r\n                    (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}))\r\n" +
            "                    OR dateVal is null ", nodeId, paramName, x);
                    string w1 = NumberLiteral(dm.GetStringNE(s));
                    s = String.Format("select val from ibs_tarif where comp_ref={0} and class_ref={1} and dt = {2}", w1, c, w);
                    val = dm.GetDoubleNE(s);
                    val = val / 1000.0;

                    s1 = "'IBS_VOLUME_F1A', 'IBS_VOLUME_F2A', 'IBS_VOLUME_F1B', 'IBS_VOLUME_F2B'";

                    s = String.Format(" select count (paramdenom)  from t_nodeparam  where paramdenom in ({0}) and idnode = {1} AND dateval = {2} ", s1, nodeId, w);
                    // If none of the four F volume names exists for this node and month, they were
                    // never loaded, so loadVolume fills them for this node and month before they
                    // are read.
                    if (dm.GetNumberNE(s) == 0)
                    {
                        List<string> lstnode = new List<string>();
                        lstnode.Add(nodeId.ToString());
                        loadVolume(dm, lstnode, dtBegB);
                    }
                        for (int c2 = 1; c2 < 3; c2++)
                        {
                            prefix = c2 == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_F" + c.ToString() + prefix;
                            s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                            z = z + dm.GetDoubleNE(s);
                            // The clamp runs after each addition, so a negative B volume can
                            // cancel a positive A volume but cannot take z below 0, e.g. 100 and
                            // -150 give 0.
                            if (z<0)
                            {
                                z = 0;
                            }
                        }
                        val = (double)Math.Round((decimal)val, 5, MidpointRounding.AwayFromZero);
                        cost = val * z;
                        cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                        sval = sval + cost;

                        // NDS
                        s = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NDS'");
                        // NDS is read again on each pass. sNds holds the rate first and then the
                        // tax on the running sval.
                        sNds = Convert.ToInt32(s) / 100.0;
                        sNds = sNds * sval;
                        sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                        all = sval + sNds;
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, c, z.ToString());
                        try
                        {
                            dm.ExecCommand(s);
                        }
                        catch (Exception)
                        {
                        }
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, c, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                        try
                        {
                            dm.ExecCommand(s);
                        }
                        catch (Exception)
                        {
                        }
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',{1},{2})", maxId, c, cost.ToString("F2"));
                        try
                        {
                            dm.ExecCommand(s);
                        }
                        catch (Exception)
                        {
                        }
                    }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }

                // y, one month before dtBegB, is the lower bound of the payment query below.
                y = MainVar.DateToDateFormat(dtBegB.AddMonths(-1));

                // переплата по итоговому расчету от начала договора до дня перед началом начисления
                string formatString = "dd.MM.yyyy";
                System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                DateTime dDogStart;
                string tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DBEG_DOG'    \r\n" +
                                                        "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = {0})", nodeId));
                if (tmpS == "" || tmpS == "0")
                {
                    dDogStart = dtBegB;
                } else
                {
                    dDogStart = DateTime.ParseExact(tmpS, formatString, provider);
                }
                // Carried overpayment comes from getBalansAlternativeItog, run from contract start
                // to the day before this period and leaving out the bill being built. Its
                // group-two entry [1] counts only when positive.
                List<double> obj = (List<double>)getBalansAlternativeItog(dm, Convert.ToInt32(nodeId), dDogStart, dtBegB.AddDays(-1), maxId);
                if (obj[1] > 0)
                {
                    pOverPay = obj[1];
                }

                string ret = "";
                // billList holds the current month with each '1Р'…'5Р' suffix, e.g. month 4 gives
                // '04-1Р' … '04-5Р'. It is compared with the part of month_index after '/'.
                ret = dtBegB.Month < 10 ? "0" + dtBegB.Month.ToString() : dtBegB.Month.ToString();
                string billList = "'" + ret + "-1Р', '" + ret + "-2Р', '" + ret + "-3Р', '" + ret + "-4Р', '" + ret + "-5Р'";

                // Payments run from y up to now when the period ended more than a day ago,
                // otherwise up to the day after the period end. x holds the now-text set in the
                // last class pass.
                s = String.Format(" select sum(suma) sp  from ibs_pay \r\n" +
                "where noderef= {0} and dt>={1}  and dt <={2} and substring(month_index from (position('/' in month_index)+1 ))  in ({3})  ", nodeId, y, DateTime.Now > dtEndB.AddDays(1) ? x : dEnd1, billList);
                pay = dm.GetDoubleNE(s);
                pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
                // The carried amount is reduced by this period's payments and never goes negative,
                // e.g. 300 against 120 leaves 180, and 100 against 120 leaves 0. BALCUR is then
                // payments plus what remains minus the bill total, e.g. 120 + 180 - 250 = 50,
                // which gives ALLPAY 0.
                pOverPay = pOverPay > pay ? pOverPay - pay : 0;
                pOverPay = (double)Math.Round((decimal)pOverPay, 2, MidpointRounding.AwayFromZero);

                pBal = pay + pOverPay - all;
                pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);
                pAll = pBal >= 0 ? 0 : pBal * (-1);
                pAllNds = pAll * ndsP / (1 + ndsP);
                pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);

                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pay.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
            }
            // '1П' prices the total of the four F volumes at the IBS_TARIF_BILL in force on or
            // before dtBegB itself, whereas '1'…'5' use the month before. No area tariff is added,
            // and loadVolume fills missing volumes first.
            if ((new string[] { "1П" }).Contains(sTypeBill))
            {
                z = 0;
                s1 = "'IBS_VOLUME_F1A', 'IBS_VOLUME_F2A', 'IBS_VOLUME_F1B', 'IBS_VOLUME_F2B'";
                s = String.Format(" select count (paramdenom)  from t_nodeparam  where paramdenom in ({0}) and idnode = {1} AND dateval = {2} ", s1, nodeId, w);
                if (dm.GetNumberNE(s) == 0)
                {
                    List<string> lstnode = new List<string>();
                    lstnode.Add(nodeId.ToString());
                    loadVolume(dm, lstnode, dtBegB);
                }
                string vstr;
                for (int c = 1; c < 3; c++)
                {
                    for (int c2 = 1; c2 < 3; c2++)
                    {
                        vstr = c2 == 1 ? "A" : "B";
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, "IBS_VOLUME_F" + c.ToString() + vstr, w);
                        z = z + dm.GetDoubleNE(s);
                    }
                }
                if (z < 0)
                {
                    z = 0;
                }
                paramName = "IBS_TARIF_BILL";
                s = String.Format("update t_nodeparam set paramval = replace(paramval, ',', '.') where idnode={0} and paramdenom ='IBS_TARIF_BILL'", nodeId);
                dm.ExecCommand(false, s);
                s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
            "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND cast(paramval as float) > 0  AND dateval <= {2}), \r\n" +
            "                (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND paramval<>'0.00' AND cast(paramval as float) > 0  AND nph.idnode = {0}))\r\n                OR dateVal is null ", nodeId, paramName, MainVar.DateToDateFormat(dtBegB));
                val = dm.GetDoubleNE(s);
                // cost is still 0 on this path, so += acts as an assignment. Neither price nor
                // volume is rounded before multiplying here.
                cost += val * z;
                cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                sval += cost;
                sNds = ndsP * sval;
                sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                all = sval + sNds;
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, 0, z.ToString());
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, 0, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }

                // переплата по итоговому расчету от начала договора
                string formatString = "dd.MM.yyyy";
                System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                DateTime dDogStart;
                string tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DBEG_DOG'    \r\n" +
                                                        "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = {0})", nodeId));
                if (tmpS == "" || tmpS == "0")
                {
                    dDogStart = dtBegB;
                } else
                {
                    dDogStart = DateTime.ParseExact(tmpS, formatString, provider);
                }
                // If the day before dtBegB is not after contract start, as for a first-period
                // bill, the carried balance is taken up to the period end instead.
                // getBalansAlternativeItog's group-one entry [0] counts only when positive.
                DateTime dEndItog = dtBegB.AddDays(-1);
                if (dEndItog <= dDogStart)
                {
                    dEndItog = dtEndB;
                }
                List<double> obj = (List<double>)getBalansAlternativeItog(dm, Convert.ToInt32(nodeId), dDogStart, dEndItog, maxId);
                if (obj[0] > 0)
                {
                    pOverPay = obj[0];
                }

                string ret = dtBegB.Month < 10 ? "0" + dtBegB.Month.ToString() : dtBegB.Month.ToString();
                string billList = "";
                // The current month is joined with each of the ten '1'…'5' and '1К'…'5К' suffixes,
                // e.g. '04-1' … '04-5К'.
                billList = "'" + ret + "-1', '" + ret + "-2', '" + ret + "-3', '" + ret + "-4', '" + ret + "-5', '" + ret + "-1К', '" + ret + "-2К', '" + ret + "-3К', '" + ret + "-4К', '" + ret + "-5К'";
                string y1 = MainVar.DateToDateFormat(dtBegB.AddMonths(-1));

                s = String.Format(" select sum(suma) sp  from ibs_pay \r\n" +
                "where noderef= {0} and dt>={1}  and dt <={2} and substring(month_index from (position('/' in month_index)+1 ))  in ({3})  ", nodeId, y1, DateTime.Now > dtEndB.AddDays(1) ? x : dEnd1, billList);
                pay = dm.GetDoubleNE(s);
                pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
                pOverPay = pOverPay > pay ? pOverPay - pay : 0;
                pOverPay = (double)Math.Round((decimal)pOverPay, 2, MidpointRounding.AwayFromZero);

                pBal = pay + pOverPay - all;
                pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);
                pAll = pBal >= 0 ? 0 : pBal * (-1);
                // Besides BALCUR, this path also rounds ALLPAY itself before deriving ALLPAYNDS.
                pAll = (double)Math.Round((decimal)pAll, 2, MidpointRounding.AwayFromZero);
                pAllNds = pAll * ndsP / (1 + ndsP);
                pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);

                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pay.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
                s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                try
                {
                    dm.ExecCommand(s);
                }
                catch (Exception)
                {
                }
            }
            // maxId is returned whatever the line-item inserts did, since each insert swallows its
            // own exception. A type matching none of the blocks returns a header holding only
            // OPERATORNAME.
            return maxId;
        }

        /// <summary>
        /// Returns six prices. [0] is the base price plus valMarg without NDS and [1] is [0] with
        /// NDS. [2] is the typetarif 2 tariff for osr and uclass divided by 1000, and [3] is [2]
        /// with NDS. [4] = [0] + [2] and [5] = [1] + [3]. Exactly one of the isWeb branches runs,
        /// so [0] and [1] exist before the later indexing.
        /// </summary>
        public static object getTarifCalc(DM dm, DateTime sD1, string osr, string grp, string uclass, string tp, double valMarg, double volCons, Dictionary<DateTime, double> graph24, bool isWeb)
        {
            List<double> rets = new List<double>();
            double ret = 0;
            double dsum = 0;
            double sum = 0;
            double cur = 0;
            double val;
            double valLast = 0;
            string DTSTART, DTSTOP;
            string qry = "";
            // NDS arrives as an integer percent, e.g. 20 gives 0.2, and is applied to each price
            // as a factor of (1 + nds).
            string ndsS = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NDS'");
            double nds = Convert.ToInt32(ndsS) / 100.0;

            string dateParam = MainVar.DateToDateFormat(sD1);

            if (!isWeb)
            {
                // grp "2" takes the typetarif 10 tariff of company tp on sD1's date and adds
                // valMarg. [0] is stored unrounded here, and [1] is rounded to PrecisionTAR.
                if (grp == "2")
                {
                    qry = String.Format("select val from ibs_tarif where comp_ref={0}  and dt = {1} and typetarif = 10", tp, dateParam);
                    ret = dm.GetDoubleNE(qry);
                    ret += valMarg;
                    rets.Add(ret);
                    ret = ret * (1 + nds);

                    ret = Math.Round(ret, Config.Instance.PrecisionTAR, MidpointRounding.AwayFromZero);
                    rets.Add(ret);
                } else
                {
                    // Otherwise the base price is a volume-weighted average of hourly prices. Each
                    // graph24 hour's volume is multiplied by the summed d_gr30 value of feeder tp
                    // in that hour. For example, volumes 10 and 30 at prices 2 and 4 give (20 +
                    // 120) / 40 = 3.5.
                    foreach (KeyValuePair<DateTime, double> k in graph24)
                    {
                        cur = k.Value;
                        dsum += cur;

                        DTSTART = MainVar.DateToDateTimeFormat(k.Key);
                        DTSTOP = MainVar.DateToDateTimeFormat(k.Key.AddHours(1));
                        qry = String.Format("select date_trunc('hour', dt) as dt,sum(val) sv from d_gr30 where  dt>= {0} and dt < {1} \r\n" +
                                "and idfiders = {2} \r\n" +
                                "group by date_trunc('hour', dt)     \r\n" +
                                "order by date_trunc('hour', dt)", DTSTART, DTSTOP, tp);
                        DataTable rdr = dm.ExecQryNE(qry);
                        if (rdr != null && rdr.Rows.Count != 0)
                        {
                            try
                            {
                                val = Convert.ToDouble(rdr.Rows[0]["sv"].ToString());
                            }
                            catch (Exception)
                            {
                                val = 0;
                            }
                        } else
                        {
                            val = 0;
                        }
                        // An hour without a price reuses the last non-zero price. Hours before the
                        // first price stay at 0; they add volume to dsum but nothing to sum.
                        if (val != 0)
                        {
                            valLast = val;
                        } else
                        {
                            val = valLast;
                        }

                        sum += cur * val;
                    }

                    // Zero total volume yields 0 rather than a division by zero.
                    if (dsum != 0)
                    {
                        ret = sum / dsum;
                    } else
                    {
                        ret = 0;
                    }

                    // The average is rounded to PrecisionTAR before the margin is added.
                    ret = Math.Round(ret, Config.Instance.PrecisionTAR, MidpointRounding.AwayFromZero);
                    ret = ret + valMarg;
                    rets.Add(ret);
                    ret = ret * (1 + nds);

                    ret = Math.Round(ret, Config.Instance.PrecisionTAR, MidpointRounding.AwayFromZero);
                    rets.Add(ret);
                }
            }

            if (isWeb)
            {
                // Web path: valMarg is replaced by the IBS_MARGIN entry whose name_param
                // "low-high" range holds volCons. The low end is inclusive and the high end
                // exclusive, e.g. "100-500" matches 100 but not 500. With no match the caller's
                // valMarg stays. A name_param without '-' makes Substring throw.
                foreach (DataRow row in dm.ExecQryNE("select val, name_param from sp_list where denom = 'IBS_MARGIN'").Rows)
                {
                    qry = row["name_param"].ToString();
                    int index = qry.IndexOf('-');
                    int valmg4 = Convert.ToInt32(qry.Substring(0, index));
                    int valmg5 = Convert.ToInt32(qry.Substring(index + 1).Trim());
                    if (volCons >= valmg4 && volCons < valmg5)
                    {
                        valMarg = Convert.ToDouble((row["val"].ToString()).ReplaceDecSeparator(""));
                    }
                }
                // Here the tariff is rounded before the margin is added, while the non-web grp "2"
                // path adds first and does not round [0].
                qry = String.Format("select val from ibs_tarif where comp_ref={0}  and dt = {1} and typetarif = 10", tp, dateParam);
                ret = dm.GetDoubleNE(qry);
                ret = Math.Round(ret, Config.Instance.PrecisionTAR, MidpointRounding.AwayFromZero);
                ret = ret + valMarg;
                rets.Add(ret);
                ret = ret * (1 + nds);

                ret = Math.Round(ret, Config.Instance.PrecisionTAR, MidpointRounding.AwayFromZero);
                rets.Add(ret);
            }

            ret = 0;
            // The typetarif 2 value for company osr and class uclass is divided by 1000 and
            // rounded to PrecisionTAR before NDS is applied.
            qry = String.Format("select val from ibs_tarif where comp_ref={0} and class_ref={1} and dt = {2} and typetarif = 2", osr, uclass, dateParam);
            ret = dm.GetDoubleNE(qry);
            ret /= 1000.0;

            ret = Math.Round(ret, Config.Instance.PrecisionTAR, MidpointRounding.AwayFromZero);
            rets.Add(ret);
            ret = ret * (1 + nds);

            ret = Math.Round(ret, Config.Instance.PrecisionTAR, MidpointRounding.AwayFromZero);
            rets.Add(ret);
            ret = rets[0] + rets[2];
            rets.Add(ret);
            ret = rets[1] + rets[3];
            rets.Add(ret);
            return rets;
        }

        /// <summary>
        /// Computes the node's volume-weighted price for sD1's month from hourly volumes and hourly
        /// prices. Returns [total volume, sum of volume × price, weighted price to 5 decimals], or
        /// three zeros when the contract start cannot be parsed. A positive price is stored as
        /// IBS_TARIF_WITHOUTBAL, and, plus any positive IBS_TARIF_BAL for the same date, as
        /// IBS_TARIF_BILL. getTarifBal does the mirror image, so either call leaves IBS_TARIF_BILL
        /// as the sum when both components are positive.
        /// </summary>
        public static object getTarif(DM dm, int nodeid, int uclass, DateTime sD1, DateTime sD2, string bType)
        {
            string TARIFF;
            string qry = "";
            DataTable dt, data;
            DateTime tmpDt;
            string dateParam;
            int osrFirst = 0, osrSecond = 0;
            double vGES = 0, sNds = 0, sum = 0;
            string dTBeg;
            string dTEnd;
            string formatString = "dd.MM.yyyy";
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

            string tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DBEG_DOG'    \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = {0})", nodeid));
            // Unlike the balance methods, this method does not replace an empty or "0" contract
            // start with sD1: ParseExact fails and three zeros are returned. Hours are counted
            // from tmpDt, the later of contract start and sD1.
            try
            {
                tmpDt = DateTime.ParseExact(tmpS, formatString, provider);
                tmpDt = tmpDt > sD1 ? tmpDt : sD1;
            }
            catch (Exception)
            {
                return new List<double> { 0, 0, 0 };
            }

            dateParam = MainVar.DateToDateFormat(sD1);

            // With a class, reads its "low-high" bounds from IBS_UCLASS and selects the node's
            // feeders whose fgetfiderkoefuh value at sD1 lies in [low, high). Without a class, all
            // node feeders qualify. This query runs only when the node has no usable IBS_GZ*
            // feeder parameter.
            if (uclass != 0)
            {
                string osrFirsts = dm.GetString("select val from sp_list where denom = 'IBS_UCLASS' and name_param = '{0}' ", uclass);
                int indexOf = osrFirsts.IndexOf('-');
                osrFirst = Convert.ToInt32(osrFirsts.Substring(0, indexOf));
                osrSecond = Convert.ToInt32(osrFirsts.Substring(indexOf + 1).Trim());

                qry = String.Format(" select idd from (select idd, {4}fgetfiderkoefuh(idd, {3}) UH from ( select {4}fgetnodefidersid({0}) idd)  p1 ) p2" +
            "  where UH >={1} and UH < {2} ", nodeid, osrFirst, osrSecond, dateParam, MainVar.FuncPrefix);

                TARIFF = "IBS_TARIF" + uclass.ToString();
            } else
            {
                qry = String.Format(" select idd from (select idd from ( select {1}fgetnodefidersid({0}) idd)  p1 ) p2  ", nodeid, MainVar.FuncPrefix);

                TARIFF = "IBS_TARIF";
            }

            List<int> fiders = new List<int>();
            bool isParam = false;
            string tmpNodeId = "";

            // проверка если прописан в узле графика (узел баланса) Если нет то график берется из прописанных счетчиков
            string qry2 = String.Format("select t.idnode, t.paramdenom, last_val.paramval\r\n" +
"from(\r\n" +
"select idnode, paramdenom, max(dateval) last_date\r\n" +
"from t_nodeparam\r\n" +
"group by idnode, paramdenom\r\n" +
") t\r\n" +
"left join t_nodeparam last_val on last_val.idnode = t.idnode and last_val.paramdenom = t.paramdenom  and last_val.dateval = last_date\r\n" +
"where t.paramdenom in ('IBS_GZA1', 'IBS_GZA2', 'IBS_GZB1', 'IBS_GZB2')\r\n" +
"and t.idnode in ({0})\r\n" +
"order by idnode, paramdenom ", nodeid);
            // Reads the latest IBS_GZA1, IBS_GZA2, IBS_GZB1 and IBS_GZB2 values of the node into
            // the shared tblParams table. Any value other than empty, "0" or "-1" makes the listed
            // feeders the volume source, and only such values enter fiders.
            dm.ExecQry(ds, "tblParams", qry2);
            foreach (DataRow r in ds.Tables["tblParams"].Rows)
            {
                tmpNodeId = r["paramval"].ToString();
                isParam = tmpNodeId != "" && tmpNodeId != "0" && tmpNodeId != "-1" || isParam;
            }

            string fStr = "";
            if (isParam)
            {
                foreach (DataRow r in ds.Tables["tblParams"].Rows)
                {
                    tmpNodeId = r["paramval"].ToString();
                    if (tmpNodeId != "" && tmpNodeId != "0" && tmpNodeId != "-1")
                    {
                        fiders.Add(Convert.ToInt32(tmpNodeId));
                    }
                }
                fStr = String.Join(",", fiders);
            } else
            {
                // Without such values, the class query runs through MainVar.localDM rather than
                // dm. fStr stays empty, which makes GetHourGraphForNode use the node's own feeders
                // with signed channels.
                fiders = ARM.MainVar.localDM.ExecQryNE(qry).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idd"])).ToList();
            }
            // No feeder means no volume: data stays null and vGES stays 0, so the price is 0 and
            // nothing is stored.
            if (fiders.Count > 0) // else we have no tarif
            {
                data = GetHourGraphForNode(dm, nodeid, tmpDt, sD2.AddSeconds(-1), fStr);
            } else
            {
                data = null;
            }

            double[] vol, mul, pr;
            dTBeg = MainVar.DateToDateTimeFormat(DateTime.Now);
            // The price source is the feeder id in IBS_TARIF or IBS_TARIF<class> in force now; an
            // empty value is replaced by -9991 before NumberLiteral. Hourly prices are summed
            // d_gr30 values between tmpDt and one second before sD2.
            qry = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {1} and paramdenom = '{0}' \r\n" +
               "and dateVal = COALESCE(  \r\n" +
               "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}' AND nph.idnode = {1} AND paramval <> '' AND dateval <= {2}),  \r\n" +
               " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}'  AND paramval <> '' AND nph.idnode = {1})) ", TARIFF, nodeid, dTBeg));
            if (qry == "")
            {
                qry = "-9991";
            }
            dTBeg = MainVar.DateToDateTimeFormat(tmpDt);
            dTEnd = MainVar.DateToDateTimeFormat(sD2.AddSeconds(-1));
            qry = String.Format("select date_trunc('hour', dt) as dt,sum(val) sv from d_gr30 where  dt>= {0} and dt < {1} \r\n" +
                 "and idfiders = {2} \r\n" +
                 "group by date_trunc('hour', dt)     \r\n" +
                 "order by date_trunc('hour', dt)", dTBeg, dTEnd, NumberLiteral(qry));
            dt = dm.ExecQryNE(qry);

            // There is one slot per hour of sD1's month, e.g. a 30-day month gives 720. Rows are
            // placed by whole hours since tmpDt, so when tmpDt is after the first of the month the
            // slots at the end stay 0.
            int days = 24 * DateTime.DaysInMonth(sD1.Date.Year, sD1.Date.Month);

            vol = new double[days];
            pr = new double[days];
            mul = new double[days];

            if (data != null)
            {
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    int hour = (int)(Convert.ToDateTime(data.Rows[i]["dt"]) - tmpDt).TotalHours;
                    try
                    {
                        // The graph's column is val while the price query's column is sv. An
                        // unparsable value counts as 0.
                        vol[hour] = Double.Parse(data.Rows[i]["val"].ToString());
                    } catch (Exception)
                    {
                        vol[hour] = 0;
                    }
                }
                vGES = vol.Sum();
            }

            if (vGES != 0 && dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int hour = (int)(Convert.ToDateTime(dt.Rows[i]["dt"]) - tmpDt).TotalHours;
                    try
                    {
                        pr[hour] = Double.Parse(dt.Rows[i]["sv"].ToString());
                    } catch (Exception)
                    {
                        pr[hour] = 0;
                    }
                    // sNds here holds the running total of prices and only serves as the non-zero
                    // test below. It is overwritten with the weighted price afterwards.
                    sNds = pr.Sum();
                }
            }

            // Multiplies volume and price hour by hour. With both totals non-zero, sum over vGES
            // is the weighted price, e.g. 10 and 30 units at 2 and 4 give 140 / 40 = 3.5.
            if (vGES != 0 && sNds != 0)
            {
                for (int i = 0; i < mul.Length; i++)
                {
                    try
                    {
                        mul[i] = vol[i] * pr[i];
                    } catch (Exception)
                    {
                        mul[i] = 0;
                    }
                }
                sum = mul.Sum();
            }

            List<double> whole = new List<double>();

            whole.Add(vGES);
            whole.Add(sum);
            if (vGES != 0)
            {
                sNds = sum / vGES;
            } else
            {
                sNds = 0;
            }
            // The weighted price is rounded to 5 decimals half away from zero, e.g. 3.499995
            // becomes 3.5.
            sNds = Math.Round(sNds, 5, MidpointRounding.AwayFromZero);
            whole.Add(sNds);
            // Only a positive price is stored. Each value is written by delete then insert at
            // dateval sD1, formatted with PrecisionTAR decimals, and failures of these writes are
            // swallowed.
            if (sNds > 0)
            {
                string fieldToWrite = "IBS_TARIF_WITHOUTBAL";
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' and dateval = {2} ", nodeid, fieldToWrite, MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }
                qry = String.Format("insert into t_nodeparam values ({0},'{1}', {2}, {3}) ", nodeid, fieldToWrite, sNds.ToString("F" + Config.Instance.PrecisionTAR.ToString()), MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }

                // balancing tarif
                fieldToWrite = "IBS_TARIF_BAL";
                // IBS_TARIF_BAL comes from getTarifBal for the same sD1. Only a positive value is
                // added, so IBS_TARIF_BILL here is the price alone when none exists.
                qry = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateVal = {2}  ", nodeid, fieldToWrite, MainVar.DateToDateTimeFormat(sD1));
                double valBal = dm.GetDoubleNE(qry);
                if (valBal > 0)
                {
                    sNds += valBal;
                }

                fieldToWrite = "IBS_TARIF_BILL";
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' and dateval = {2} ", nodeid, fieldToWrite, MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }
                qry = String.Format("insert into t_nodeparam values ({0},'{1}', {2}, {3}) ", nodeid, fieldToWrite, sNds.ToString("F" + Config.Instance.PrecisionTAR.ToString()), MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }
            }
            return whole;
        }

        /// <summary>
        /// Computes a balancing price for the period as cost / volume and returns [volume, price,
        /// cost]. A positive price is stored as IBS_TARIF_BAL, and, plus any positive
        /// IBS_TARIF_WITHOUTBAL for sD1, as IBS_TARIF_BILL. IBS_LIABILITY "2" uses this node's own
        /// volume and its IBS_COSTBAL feeder. Any other value pools the volume of all nodes in the
        /// same IBS_AREA whose IBS_LIABILITY is "1" and takes the cost from the COST_OES or COST_BO
        /// feeder.
        /// </summary>
        public static object getTarifBal(DM dm, int nodeid, DateTime sD1, DateTime sD2)
        {
            double volV = 0;
            double cost = 0;
            double ret;
            string paramName, qry;
            int ok = 0;
            int uClass = dm.GetNumberNE("select etype from t_conftree where idnode = {0}", nodeid);
            DateTime dtTmp;

            string formatString = "dd.MM.yyyy";
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

            string tmpS = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DBEG_DOG'    \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = {0})", nodeid));
            // Here an unparsable contract start falls back to sD1. Cost sums start at the later of
            // the two dates, while volume sums cover sD1 to sD2.
            try
            {
                dtTmp = DateTime.ParseExact(tmpS, formatString, provider);
            } catch (Exception)
            {
                dtTmp = sD1;
            }
            dtTmp = dtTmp > sD1 ? dtTmp : sD1;

            string dateStart = MainVar.DateToDateTimeFormat(dtTmp);
            string dateBegin = MainVar.DateToDateTimeFormat(sD1);
            string dateEnd = MainVar.DateToDateTimeFormat(sD2);

            paramName = "IBS_LIABILITY";  // бо or oes
            string DTSTART = MainVar.DateToDateTimeFormat(DateTime.Now);
            qry = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {1} and paramdenom = '{0}' \r\n" +
                "and dateVal = COALESCE(  \r\n" +
                "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}' AND nph.idnode = {1} AND paramval <> '' AND dateval <= {2}),  \r\n" +
                " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}'  AND paramval <> '' AND nph.idnode = {1})) ", paramName, nodeid, DTSTART));

            if (qry == "2") // OES
            {
                string strOs = "'IBS_VOLUME_F1A', 'IBS_VOLUME_F2A', 'IBS_VOLUME_F1B', 'IBS_VOLUME_F2B'";
                // Counts F volume rows dated in [sD1, sD2). If none is found, loadVolume fills the
                // month starting at sD1 before the sum is taken.
                qry = String.Format(" select count (paramdenom)  from t_nodeparam  where paramdenom in ({0}) and idnode = {1}  \r\n" +
                "AND dateval >= {2} AND dateval < {3} ", strOs, nodeid, dateBegin, dateEnd);

                int nCount = dm.GetNumberNE(qry);

                // load volume if it is absent
                qry = String.Format(" select sum(cast(paramval as float) ) \r\n" +
                "from t_nodeparam  where paramdenom in ({0}) and idnode = {1}  \r\n" +
                "AND dateval >= {2} AND dateval < {3} ", strOs, nodeid, dateBegin, dateEnd);
                if (nCount == 0) // did not find record
                {
                    List<string> ll = new List<string>();
                    ll.Add(nodeid.ToString());
                    loadVolume(dm, ll, sD1);
                    volV = dm.GetDoubleNE(qry);
                } else
                {
                    volV = dm.GetDoubleNE(qry);
                }

                qry = String.Format(" select idd from (select idd from ( select {1}fgetnodefidersid({0}) idd)  p1 ) p2  ", nodeid, MainVar.FuncPrefix);
                // The IBS_COSTBAL feeder's d_gr30 total is read only when the node has at least
                // one feeder through fgetnodefidersid. Otherwise cost stays 0, and so does the
                // price.
                if (ARM.MainVar.localDM.ExecQryNE(qry).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idd"])).ToList().Count > 0)
                {
                    paramName = "IBS_COSTBAL";  // for bo or oes
                    DTSTART = MainVar.DateToDateTimeFormat(DateTime.Now); // смотрим на дату выставления
                    qry = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {1} and paramdenom = '{0}' \r\n" +
                    "and dateVal = COALESCE(  \r\n" +
                    "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}' AND nph.idnode = {1} AND paramval <> '' AND dateval <= {2}),  \r\n" +
                    " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}'  AND paramval <> '' AND nph.idnode = {1})) ", paramName, nodeid, DTSTART));
                    if (qry == "")
                    {
                        qry = "-9991";
                    }
                    qry = String.Format("select sum(val) sv from d_gr30 where  dt>= {0} and dt < {1} and idfiders = {2} ", dateStart, dateEnd, NumberLiteral(qry));
                    cost = dm.GetDoubleNE(qry);
                }

                // Zero volume gives price 0 instead of a division by zero.
                ret = volV != 0 ? cost / volV : 0;
            } else
            {
                cost = 0;
                paramName = "IBS_AREA";
                DTSTART = MainVar.DateToDateTimeFormat(DateTime.Now); // смотрим на дату выставления
                qry = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {1} and paramdenom = '{0}' \r\n" +
                    "and dateVal = COALESCE(  \r\n" +
                    "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}' AND nph.idnode = {1} AND paramval <> '' AND dateval <= {2}),  \r\n" +
                    " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{0}'  AND paramval <> '' AND nph.idnode = {1})) ", paramName, nodeid, DTSTART));

                // Selects nodes whose latest IBS_AREA equals this node's area and whose latest
                // IBS_LIABILITY is "1". Their ids, joined by commas, form the set whose F volumes
                // are pooled.
                string strOs = String.Format("select t.idnode from(\r\n" +
"select idnode, paramdenom, max(dateval) last_date\r\n" +
"from t_nodeparam\r\n" +
"group by idnode, paramdenom ) t\r\n" +
"left join t_nodeparam last_val on last_val.idnode = t.idnode and last_val.paramdenom = t.paramdenom  and last_val.dateval = last_date  \r\n" +
"where t.paramdenom = 'IBS_AREA' and last_val.paramval = '{0}'\r\n" +
"and t.idnode in ( \r\n" +
"select t.idnode from(\r\n" +
"select idnode, paramdenom, max(dateval) last_date\r\n" +
"from t_nodeparam\r\n" +
"group by idnode, paramdenom ) t\r\n" +
"left join t_nodeparam last_val on last_val.idnode = t.idnode and last_val.paramdenom = t.paramdenom  and last_val.dateval = last_date  \r\n" +
"where t.paramdenom = 'IBS_LIABILITY' and last_val.paramval = '1' )", EscapeLiteral(qry));
                DataTable tmp = dm.ExecQryNE(strOs);
                string res = String.Join(",", tmp.Rows.Cast<DataRow>().Select(x => x["idnode"].ToString()).ToArray());

                // Area "1" reads the cost feeder id from COST_OES, other areas from COST_BO. A
                // value of 0 or less leaves cost at 0, so the price is 0 and nothing is stored.
                paramName = qry == "1" ? "COST_OES" : "COST_BO";  // for bo or oes
                ok = dm.GetNumberNE("select Val from t_SysParam where paramtype = 17 and ParamName = '{0}' ", paramName);
                if (ok > 0)
                {
                    qry = String.Format("select sum(val) sv from d_gr30 where  dt>= {0} and dt < {1} and idfiders = {2} ", dateStart, dateEnd, ok);
                    cost = dm.GetDoubleNE(qry);
                }
                strOs = "'IBS_VOLUME_F1A', 'IBS_VOLUME_F2A', 'IBS_VOLUME_F1B', 'IBS_VOLUME_F2B'";
                qry = String.Format(" select sum(cast(paramval as float) ) \r\n" +
                    "from t_nodeparam  where paramdenom in ({0}) and idnode in ({1})  \r\n" +
                    "AND dateval >= {2} AND dateval < {3} ", strOs, res, dateBegin, dateEnd);
                // Pooled F volumes of those nodes dated in [sD1, sD2); zero volume leaves the
                // price at 0.
                volV = dm.GetDoubleNE(qry);

                ret = 0;
                if (volV != 0)
                {
                    ret = cost / volV;
                }
            }
            List<double> mul = new List<double>();
            mul.Add(volV);
            mul.Add(ret);
            mul.Add(cost);
            // Stores IBS_TARIF_BAL, then adds a positive IBS_TARIF_WITHOUTBAL of the same date,
            // e.g. 0.12 and 1.85 give IBS_TARIF_BILL 1.97. The returned list keeps the price from
            // before that addition.
            if (ret > 0)
            {
                string fieldToWrite = "IBS_TARIF_BAL";
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' and dateval = {2} ", nodeid, fieldToWrite, MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }
                qry = String.Format("insert into t_nodeparam values ({0},'{1}', {2}, {3}) ", nodeid, fieldToWrite, ret.ToString("F" + Config.Instance.PrecisionTAR.ToString()), MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }
                fieldToWrite = "IBS_TARIF_WITHOUTBAL";
                qry = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateVal = {2}  ", nodeid, fieldToWrite, MainVar.DateToDateTimeFormat(sD1));
                double valBal = dm.GetDoubleNE(qry);
                if (valBal > 0)
                {
                    ret += valBal;
                }



                fieldToWrite = "IBS_TARIF_BILL";
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' and dateval = {2} ", nodeid, fieldToWrite, MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }
                qry = String.Format("insert into t_nodeparam values ({0},'{1}', {2}, {3}) ", nodeid, fieldToWrite, ret.ToString("F" + Config.Instance.PrecisionTAR.ToString()), MainVar.DateToDateTimeFormat(sD1));
                try
                {
                    dm.ExecCommand(qry);
                }
                catch (Exception)
                {
                }
            }


            return mul;
        }

        /// <summary>
        /// Older balance calculation. Returns [group-one balance, group-two balance, [0] adjusted
        /// for open debts, [1] adjusted likewise] and rewrites IBS_DOLG and IBS_DOLG_REAL from
        /// them. Each group starts from its latest bill and adds monthly results from getBalansRP.
        /// When TYPE_BAL is 1 the whole job goes to getBalansAlternative; a MinValue sD1 returns an
        /// empty list.
        /// </summary>
        public static object getBalans(DM dm, int nodeid, DateTime sD1, DateTime sD2)
        {
            double tmp;
            double pay = 0; // оплата (р или начисленный период)
            double regP = 0;
            double vPay = 0; // оплата за начисленный
            double payN = 0;
            double payNds = 0;
            string cPay = "";
            string cPay2 = "";
            string cPay3 = "";
            
            DateTime c;
            string tmpS;
            string qry = "";
            List<double> ret1 = new List<double>();
            if (sD1.Date == DateTime.MinValue)
            {
                return ret1;
            }
            if (dm.GetNumberNE("SELECT val FROM t_sysparam WHERE paramname = 'TYPE_BAL' and paramtype = 17") == 1) // новый расчет
            {
                ret1 = (List<double>)getBalansAlternative(dm, nodeid, sD1, sD2);
                return ret1;
            }

            cPay = MainVar.DateToDateFormat(sD2);
            cPay2 = MainVar.DateToDateFormat(sD2.AddMonths(6));

            // dStart, the lower bound for finding the latest bills, is January 1 of the current
            // year. If sD1 is less than twelve months before that, sD1 is used instead: for
            // example, sD1 three months earlier gives a difference of 3, and a later sD1 gives a
            // negative difference with the same result.
            DateTime dStart = new DateTime(DateTime.Now.Year, 1, 1);
            if ((dStart.Year - sD1.Year) * 12 + (dStart.Month - sD1.Month) < 12)
            {
                dStart = sD1;
            }
            tmpS = MainVar.DateToDateFormat(dStart);
            // cPay3, six months before now, and cPay2, six months after sD2, bound the
            // payment-date ranges below.
            cPay3 = MainVar.DateToDateFormat(DateTime.Now.AddMonths(-6));

            DateTime DDogStart;
            // проверка договорного периода
            string formatString = "dd.MM.yyyy";
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

            string tmpDt = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DBEG_DOG'    \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DBEG_DOG' AND nph.idnode = {0})", nodeid));
            if (tmpDt == "" || tmpDt == "0")
            {
                DDogStart = sD1;
            } else
            {
                DDogStart = DateTime.ParseExact(tmpDt, formatString, provider);
            }

            DateTime DDogEnd;

            // проверка договорного периода
            tmpDt = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DEND_DOG'    \r\n" +
                                                    "and dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_DEND_DOG' AND nph.idnode = {0})", nodeid));
            if (tmpDt == "" || tmpDt == "0")
            {
                DDogEnd = sD2.AddMonths(1);
            } else
            {
                DDogEnd = DateTime.ParseExact(tmpDt, formatString, provider);
            }

            // The latest group-one bill is the largest id among those with the newest b_d1 on or
            // after dStart. isZach records whether it is a '1П' bill.
            qry = String.Format(" select max(id) from ibs_bill where noderef = {0}  and b_type in ('1','2','3','4','5','1П','1К','2К','3К','4К','5К') \r\n" +
                "                and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1','2','3','4','5','1П','1К','2К','3К','4К','5К') \r\n" +
                "and b_d1 >= {1} )   ", nodeid, tmpS);
            int id1 = dm.GetNumberNE(qry);

            bool isZach = false;
            qry = String.Format(" select b_type from ibs_bill where id = {0}  ", id1);
            isZach = dm.GetStringNE(qry) == "1П";

            Dictionary<DateTime, List<double>> rezSum = new Dictionary<DateTime, List<double>>();
            // rezSum maps each month start, from the contract's first month to lDay, onto
            // getBalansRP's two results. While the contract runs, lDay is the last day of next
            // month, e.g. now in month 3 gives the end of month 4. Otherwise lDay is the contract
            // end.
            DateTime fDay = new DateTime(DDogStart.Year, DDogStart.Month, 1);
            DateTime lDay = new DateTime(DDogStart.Year, DDogStart.Month, 1);
            if (DDogEnd > DateTime.Now)
            {
                lDay = DateTime.Now.AddMonths(2);
                lDay = new DateTime(lDay.Year, lDay.Month, 1);
                lDay = lDay.AddDays(-1);
            } else
            {
                lDay = DDogEnd;
            }
            for (DateTime d1 = fDay; d1 < lDay.AddDays(1); d1 = d1.AddMonths(1))
            {
                List<double> obj1 = (List<double>)getBalansRP(dm, Convert.ToInt32(nodeid), d1, d1.AddMonths(1).AddDays(-1));
                rezSum.Add(d1, obj1);
            }

            DateTime per1, per1P;
            int tz;
            // The Int32.MinValue comparison decides whether a latest bill was found. The else path
            // contributes 0 for group one and leaves [2] at 0.
            if (id1 != Int32.MinValue)
            {
                qry = String.Format(" select b_d1 from ibs_bill where id = {0}", id1);
                per1 = dm.GetDateTimeNE(qry);
                qry = String.Format(" select b_d2 from ibs_bill where id = {0}", id1);
                DateTime per2 = dm.GetDateTimeNE(qry);

                per1P = per1;
                tz = 0;

                // When the latest bill is not '1П', per1 and per2 are capped at the current month,
                // and per1P becomes the period start of the node's newest '1П' bill. That bill's
                // BALCUR counts, floored at 0, only when its period is earlier than per1.
                if (!isZach)
                {
                    DateTime dt4 = DateTime.Now;
                    c = new DateTime(dt4.Year, dt4.Month, 1);
                    DateTime dt5 = DateTime.Now.AddMonths(1);
                    DateTime dt6 = new DateTime(dt5.Year, dt5.Month, 1);
                    DateTime dt7 = dt6.AddDays(-1);
                    per1 = per1 < c ? per1 : c;
                    per2 = per2 < dt7 ? per2 : dt7;

                    qry = String.Format("select id from ibs_bill\r\n" +
                    "where noderef = {0}  and b_type in ('1П') and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1П')) ", nodeid);
                    tz = dm.GetNumberNE(qry);

                    if (tz >= 0)
                    {
                        qry = String.Format(" select b_d1 from ibs_bill where id = {0}", tz);
                        per1P = dm.GetDateTimeNE(qry);
                    }
                }
                // For a '1П' bill, its own BALCUR, negative or positive, is the starting balance.
                if (isZach)
                {
                    qry = String.Format(" select (cast (val as float)) sb from ibs_bill_sub where id = {0} and priz=0 and par = 'BALCUR' ", id1);
                    pay = dm.GetDoubleNE(qry);
                    pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
                } else
                {
                    if (per1P < per1) // р у нас еще не созданы
                    {
                        qry = String.Format(" select (cast (val as float)) sb from ibs_bill_sub where id = {0} and priz=0 and par = 'BALCUR' ", tz);
                        pay = dm.GetDoubleNE(qry);
                        pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
                        if (pay < 0)
                        {
                            pay = 0;
                        }
                    }
                }
                double rVal = 0;
                // Adds the group-one results of every month after per1P up to the contract end.
                // Earlier months enter only through the negative-only sum below.
                rVal = rezSum.Where(b => b.Key >= per1P.AddMonths(1) && b.Key < DDogEnd.AddDays(1)).Sum(b => b.Value.First());
                pay += rVal;
                rVal = 0;
                List<double> tmp1;
                // The debt look-back is limited to six months. For example, per1 ten months after
                // the contract start gives test 10 and moves DDogStart forward four months.
                int test = (per1.Year - DDogStart.Year) * 12 + per1.Month - DDogStart.Month;
                if (test > 6)
                {
                    DDogStart = DDogStart.AddMonths(test - 6);
                }
                rVal = 0;
                DateTime per0 = new DateTime(DDogStart.Year, DDogStart.Month, 1);
                // For a contract starting mid-month, getBalansRP evaluates the partial first
                // month. per0 then moves to the next month start, so the monthly sum below begins
                // there.
                if (per0 != DDogStart)
                {
                    tmp1 = (List<double>)getBalansRP(dm, Convert.ToInt32(nodeid), DDogStart, per0.AddMonths(1).AddDays(-1));
                    if (tmp1[0] < 0)
                    {
                        rVal += tmp1[0];
                    }
                    per0 = per0.AddMonths(1);
                }

                // Negative monthly results from per0 to per1P are summed as debt. For a '1П' bill
                // its own month is left out because its BALCUR already covers it.
                if (isZach)
                {
                    rVal = rezSum.Where(b => b.Key >= per0 && b.Key < per1P && b.Value.First() < 0).Sum(b => b.Value.First());
                } else
                {
                    rVal = rezSum.Where(b => b.Key >= per0 && b.Key <= per1P && b.Value.First() < 0).Sum(b => b.Value.First());
                }

                if (rVal < 0)
                {
                    pay += rVal;
                }

                // for proper invoicing. Invoice isued after payment
                if (isZach)
                {
                    // For a '1П' bill, adds payments whose trimmed month_index equals its trimmed,
                    // quote-escaped b_num and that are dated from six months ago to six months
                    // after sD2.
                    qry = String.Format(" select b_num from ibs_bill where id = {0} ", id1);
                    string b_type = dm.GetStringNE(qry);
                    b_type = EscapeLiteral(b_type.Trim());
                    qry = String.Format(" select sum(suma) sp  from ibs_pay where noderef= {0} and dt>={1}  and dt <={2} \r\n" +
                            "and trim(month_index) = '{3}' ", nodeid, cPay3, cPay2, b_type);
                    regP = dm.GetDoubleNE(qry);

                    pay += regP;
                }

                // dolg prev
                qry = String.Format(" select sum((cast (val as float))) \r\n" +
                "from ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id\r\n" +
                "where bs.par = 'BALCUR'  and cast(bs.val as float)< 0 and  b_d1< {2} \r\n" +
                "and bs.id in (select id from ibs_bill where noderef = {0} and d_pay > CURRENT_TIMESTAMP and b_type in ('1', '2', '3', '4', '5', '1П','1К','2К','3К','4К','5К') )\r\n" +
                "and b_num not in (select month_index from ibs_pay where noderef = {0} and dt >= {1}  and dt <= {2} )", nodeid, cPay3, cPay);
                // Subtracts the negative BALCUR of group-one bills that meet three conditions:
                // b_d1 before sD2, d_pay still ahead, and no payment dated from six months ago to
                // sD2. This affects only [2].
                tmp = dm.GetDoubleNE(qry);
                vPay = pay - tmp;

                // dolg prev
                qry = String.Format(" select((cast(val as float)) + suma) as sumPay\r\n" +
                "from(ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id)\r\n" +
                "   inner join ibs_pay p on b.noderef = p.noderef and b.b_num = p.month_index\r\n" +
                "where b.noderef = {0} and dt >= {1}  and dt <= {2}  and  b_d1< {2} \r\n" +
                "and bs.par = 'BALCUR'  and cast(bs.val as float)< 0\r\n" +
                "and d_pay > CURRENT_TIMESTAMP and b_type in ('1', '2', '3', '4', '5', '1П','1К','2К','3К','4К','5К')", nodeid, cPay3, cPay);
                // Then subtracts BALCUR plus payment for such bills that were paid in that span.
                // vPay goes to [2] and pay to [0].
                tmp = dm.GetDoubleNE(qry);
                vPay -= tmp;

                pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
                ret1.Add(pay);
            } else
            {
                pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);
                ret1.Add(pay);
            }

            // Group two repeats these steps with '1Р'…'5Р' and '1РП', using entry [1] of each
            // monthly result.
            id1 = int.MinValue;
            payN = 0;
            qry = String.Format(" select max(id) from ibs_bill where noderef = {0}  and b_type in ('1Р','2Р','3Р','4Р','5Р','1РП') \r\n" +
                "                and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1Р','2Р','3Р','4Р','5Р','1РП') \r\n" +
                "and b_d1 >= {1}  )   ", nodeid, tmpS);
            id1 = dm.GetNumberNE(qry);

            isZach = false;
            qry = String.Format(" select b_type from ibs_bill where id = {0}  ", id1);
            isZach = dm.GetStringNE(qry) == "1РП";

            if (id1 != Int32.MinValue)
            {
                qry = String.Format(" select b_d1 from ibs_bill where id = {0}", id1);
                per1 = dm.GetDateTimeNE(qry);
                qry = String.Format(" select b_d2 from ibs_bill where id = {0}", id1);
                DateTime per2 = dm.GetDateTimeNE(qry);

                per1P = per1;
                tz = 0;
                if (!isZach)
                {
                    DateTime dt4 = DateTime.Now;
                    c = new DateTime(dt4.Year, dt4.Month, 1);
                    DateTime dt5 = DateTime.Now.AddMonths(1);
                    DateTime dt6 = new DateTime(dt5.Year, dt5.Month, 1);
                    DateTime dt7 = dt6.AddDays(-1);
                    per1 = per1 < c ? per1 : c;
                    per2 = per2 < dt7 ? per2 : dt7;

                    qry = String.Format("select id from ibs_bill\r\n" +
                "where noderef = {0}  and b_type in ('1РП') and b_d1 = (select max(b_d1) from ibs_bill where noderef = {0}  and b_type in ('1РП')) ", nodeid);
                    tz = dm.GetNumberNE(qry);

                    if (tz >= 0)
                    {
                        qry = String.Format(" select b_d1 from ibs_bill where id = {0}", tz);
                        per1P = dm.GetDateTimeNE(qry);
                    }
                }

                if (isZach)
                {
                    qry = String.Format(" select (cast (val as float)) sb from ibs_bill_sub where id = {0} and priz=0 and par = 'BALCUR' ", id1);
                    payN = dm.GetDoubleNE(qry);
                    payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);
                } else
                {
                    if (per1P < per1)
                    {
                        qry = String.Format(" select (cast (val as float)) sb from ibs_bill_sub where id = {0} and priz=0 and par = 'BALCUR' ", tz);
                        payN = dm.GetDoubleNE(qry);
                        payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);
                        if (payN < 0)
                        {
                            payN = 0;
                        }
                    }
                }
                // Group two sums months after per1 rather than per1P, and the negative-only range
                // below also ends at per1. The six-month shift of DDogStart made for group one
                // carries over.
                double rVal = rezSum.Where(b => b.Key >= per1.AddMonths(1) && b.Key < DDogEnd.AddDays(1)).Sum(b => b.Value[1]);
                payN += rVal;
                rVal = 0;
                List<double> tmp1;
                DateTime per0 = new DateTime(DDogStart.Year, DDogStart.Month, 1);
                if (per0 != DDogStart)
                {
                    tmp1 = (List<double>)getBalansRP(dm, Convert.ToInt32(nodeid), DDogStart, per0.AddMonths(1).AddDays(-1));
                    if (tmp1[1] < 0)
                    {
                        rVal += tmp1[1];
                    }
                    per0 = per0.AddMonths(1);
                }
                if (!isZach)
                {
                    rVal = rezSum.Where(b => b.Key >= per0 && b.Key <= per1 && b.Value[1] < 0).Sum(b => b.Value[1]);
                } else
                {
                    rVal = rezSum.Where(b => b.Key >= per0 && b.Key < per1 && b.Value[1] < 0).Sum(b => b.Value[1]);
                }

                if (rVal < 0)
                {
                    payN += rVal;
                }

                // for proper invoicing. Invoice isued after payment
                if (isZach)
                {
                    qry = String.Format(" select b_num from ibs_bill where id = {0} ", id1);
                    string b_type = dm.GetStringNE(qry);
                    b_type = EscapeLiteral(b_type.Trim());
                    qry = String.Format(" select sum(suma) sp  from ibs_pay where noderef= {0} and dt>={1}  and dt <={2} \r\n" +
                            "and trim(month_index) = '{3}' ", nodeid, cPay3, cPay2, b_type);
                    regP = dm.GetDoubleNE(qry);

                    payN += regP; // period payment
                }

                qry = String.Format(" select sum((cast (val as float))) \r\n" +
                "from ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id\r\n" +
                "where bs.par = 'BALCUR'  and cast(bs.val as float)< 0  and  b_d1< {2}\r\n" +
                "and bs.id in (select id from ibs_bill where noderef = {0} and d_pay > CURRENT_TIMESTAMP and b_type in ('1Р', '2Р', '3Р', '4Р', '5Р', '1РП') )\r\n" +
                "and b_num not in (select month_index from ibs_pay where noderef = {0} and dt >= {1}  and dt <= {2} )", nodeid, cPay3, cPay);
                tmp = dm.GetDoubleNE(qry);
                payNds = payN - tmp;

                qry = String.Format(" select((cast(val as float)) + suma) as sumPay\r\n" +
                "from(ibs_bill b inner join ibs_bill_sub bs  on b.id = bs.id)\r\n" +
                "   inner join ibs_pay p on b.noderef = p.noderef and b.b_num = p.month_index\r\n" +
                "where b.noderef = {0} and dt >= {1}  and dt <= {2}  and  b_d1< {2}\r\n" +
                "and bs.par = 'BALCUR'  and cast(bs.val as float)< 0\r\n" +
                "and d_pay > CURRENT_TIMESTAMP and b_type in ('1Р', '2Р', '3Р', '4Р', '5Р', '1РП')", nodeid, cPay3, cPay);
                tmp = dm.GetDoubleNE(qry);
                payNds -= tmp;

                payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);
                ret1.Add(payN);
            } else
            {
                payN = (double)Math.Round((decimal)payN, 2, MidpointRounding.AwayFromZero);
                ret1.Add(payN);
            }
            vPay = (double)Math.Round((decimal)vPay, 2, MidpointRounding.AwayFromZero);
            payNds = (double)Math.Round((decimal)payNds, 2, MidpointRounding.AwayFromZero);
            ret1.Add(vPay);
            ret1.Add(payNds);

            // IBS_DOLG sums only the negative entries of [0] and [1], so it is zero or negative,
            // e.g. -80 and 15 store -80.00. Delete then insert keeps one row dated now, and errors
            // are swallowed.
            try
            {
                double dolg = 0;
                if (ret1[0] < 0)
                {
                    dolg += ret1[0];
                }
                if (ret1[1] < 0)
                {
                    dolg += ret1[1];
                }

                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DOLG' ", nodeid);
                dm.ExecCommandNE(qry);
                qry = String.Format("insert into t_nodeparam values ({0},'IBS_DOLG', {1}, {2}) ", nodeid, dolg.ToString("F2"), MainVar.DateToDateTimeFormat(DateTime.Now));
                dm.ExecCommandNE(qry);
            } catch (Exception)
            {

            }


            // REAL DOLG

            try
            {
                // IBS_DOLG_REAL is built from [2] and [3] the same way.
                double dolg = 0;
                if (ret1[2] < 0)
                {
                    dolg += ret1[2];
                }
                if (ret1[3] < 0)
                {
                    dolg += ret1[3];
                }

                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = 'IBS_DOLG_REAL' ", nodeid);
                dm.ExecCommandNE(qry);
                qry = String.Format("insert into t_nodeparam values ({0},'IBS_DOLG_REAL', {1}, {2}) ", nodeid, dolg.ToString("F2"), MainVar.DateToDateTimeFormat(DateTime.Now));
                dm.ExecCommandNE(qry);
            } catch (Exception)
            {
            }

            return ret1;
        }

        /// <summary>
        /// Balance of one month for both groups, returned as [group one, group two]. When a '1П'
        /// bill exists for exactly sD1..sD2, group one is its BALCUR plus payments naming that
        /// month with type '1П'. Otherwise it is payments naming the month with types '1'…'5' or
        /// '1К'…'5К', minus the ALLPAY of those bills with b_d1 after one month before sD1 up to
        /// sD2. Group two does the same with '1РП' and '1Р'…'5Р'.
        /// </summary>
        public static object getBalansRP(DM dm, int nodeid, DateTime sD1, DateTime sD2)
        {
            string cFr = "";
            string cEnd1 = "";
            string f_ = "";
            string cPay1 = "";
            string cPay2 = "";
            double h = 0; // платежи за месяц
            double tmp = 0;
            double payA = 0; // payment current
            double bal = 0;
            double ret = 0;
            double all;
            bool billExist = false;
            bool isZach = false;
            string qry = "";
            List<double> ret1 = new List<double>();

            // m_f is sD1's month as two digits, e.g. month 9 gives "09". It is matched against the
            // mm column of the payment table.
            string m_f = sD1.Month < 10 ? "0" + sD1.Month.ToString() : sD1.Month.ToString();

            cEnd1 = MainVar.DateToDateFormat(sD1.AddMonths(-1));
            cFr = MainVar.DateToDateFormat(sD1);
            cPay1 = MainVar.DateToDateFormat(sD2);
            cPay2 = MainVar.DateToDateFormat(sD2.AddMonths(11));

            qry = String.Format("SELECT count(id) from ibs_bill where b_type = '1П'  and b_d1={1}  and b_d2={2}  and noderef= {0}", nodeid, cFr, cPay1);
            billExist = (dm.GetNumber(qry) == 0 ? false : true);

            // Loads every payment of the node dated after one month before sD1 and before eleven
            // months after sD2 into tblData. mm is taken as the two characters after '/', and tt
            // as the text after the last '-'. mm has no year, so this window bounds which payments
            // can match m_f.
            f_ = String.Format(" select suma,   substring( (substring(month_index from (position('/' in month_index)) +1)) for 2) as mm,\r\n" +
                "reverse(substring(reverse(month_index) for (position('-' in reverse(month_index) )-1))) as tt\r\n" +
                "from ibs_pay  \r\n" +
                "where noderef= {0} and month_index <> '' and dt>{1}  and dt <{2}    ", nodeid, cEnd1, cPay2);
            dm.ExecQry(ds, "tblData", f_);

            try
            {
                h = ds.Tables["tblData"].Rows.Cast<DataRow>().Where(r => r["mm"].ToString() == m_f
                    && (r["tt"].ToString() == "1" || r["tt"].ToString() == "2" || r["tt"].ToString() == "3" || r["tt"].ToString() == "4" || r["tt"].ToString() == "5"
                    || r["tt"].ToString() == "1К" || r["tt"].ToString() == "2К" || r["tt"].ToString() == "3К" || r["tt"].ToString() == "4К" || r["tt"].ToString() == "5К")).
                    Sum(r => Convert.ToDouble(r["suma"]));
                h = (double)Math.Round((decimal)h, 2, MidpointRounding.AwayFromZero);
            } catch (Exception)
            {
                h = 0;
            }



            try
            {
                tmp = ds.Tables["tblData"].Rows.Cast<DataRow>().Where(r => r["mm"].ToString() == m_f && r["tt"].ToString() == "1П").
                    Sum(r => Convert.ToDouble(r["suma"]));
                tmp = (double)Math.Round((decimal)tmp, 2, MidpointRounding.AwayFromZero);
            } catch (Exception)
            {
                tmp = 0;
            }

            // atual sum of bills
            qry = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                "where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'ALLPAY' and b_d1>{1}  and b_d1 <={2}  and b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К')", nodeid, cEnd1, cPay1);
            // ALLPAY of the '1'…'5' and '1К'…'5К' bills with b_d1 after one month before sD1 up to
            // sD2; it is used only when no '1П' bill exists for the period.
            ret = dm.GetDoubleNE(qry);
            ret = (double)Math.Round((decimal)ret, 2, MidpointRounding.AwayFromZero);

            // дебет текущего месяца 1
            qry = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                "where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'BALCUR' and b_d1={1}  and b_d2={2}  and b_type in ('1П')", nodeid, cFr, cPay1);
            // BALCUR of the '1П' bill for exactly sD1..sD2, used only when billExist is true.
            all = dm.GetDoubleNE(qry);
            all = (double)Math.Round((decimal)all, 2, MidpointRounding.AwayFromZero);
            // billExist picks the formula. An existing '1П' bill for the exact period gives its
            // BALCUR plus '1П' payments, e.g. -200 and 150 give -50. Otherwise the result is
            // payments minus ALLPAY, e.g. 300 - 250 = 50.
            if (billExist)
            {
                bal = all + tmp;
            }
            if (!billExist)
            {
                bal = h - ret;
            }

            bal = (double)Math.Round((decimal)bal, 2, MidpointRounding.AwayFromZero);
            ret1.Add(bal);

            qry = String.Format("SELECT count(id) from ibs_bill where b_type = '1РП'  and b_d1={1}  and b_d2={2}  and noderef= {0}", nodeid, cFr, cPay1);
            isZach = (dm.GetNumber(qry) == 0 ? false : true);

            // This group-two sum runs outside any try, so a non-numeric suma throws out of the
            // method; only the rounding is guarded.
            h = ds.Tables["tblData"].Rows.Cast<DataRow>().Where(r => r["mm"].ToString() == m_f
                    && (r["tt"].ToString() == "1Р" || r["tt"].ToString() == "2Р" || r["tt"].ToString() == "3Р" || r["tt"].ToString() == "4Р" || r["tt"].ToString() == "5Р")).
                Sum(r => Convert.ToDouble(r["suma"]));
            try
            {
                h = (double)Math.Round((decimal)h, 2, MidpointRounding.AwayFromZero);
            } catch (Exception)
            {
                h = 0;
            }

            try
            {
                payA = ds.Tables["tblData"].Rows.Cast<DataRow>().Where(r => r["mm"].ToString() == m_f && r["tt"].ToString() == "1РП").
                    Sum(r => Convert.ToDouble(r["suma"]));
            } catch (Exception)
            {
                payA = 0;
            }
            payA = (double)Math.Round((decimal)payA, 2, MidpointRounding.AwayFromZero);

            qry = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                "where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'ALLPAY' and b_d1>{1}  and b_d1 <={2}  and b_type in ('1Р','2Р','3Р','4Р','5Р')", nodeid, cEnd1, cPay1);
            ret = dm.GetDoubleNE(qry);
            ret = (double)Math.Round((decimal)ret, 2, MidpointRounding.AwayFromZero);

            // сумма р за текущий месяц
            qry = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                "where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'BALCUR' and b_d1={1}  and b_d2={2}  and b_type in ('1РП')", nodeid, cFr, cPay1);
            all = dm.GetDoubleNE(qry);
            all = (double)Math.Round((decimal)all, 2, MidpointRounding.AwayFromZero);

            // расчет суммы по второму дебету
            if (isZach)
            {
                // For an existing '1РП' bill the result is its BALCUR plus '1РП' payments;
                // otherwise it is '1Р'…'5Р' payments minus their ALLPAY.
                bal = all + payA;
            }
            if (!isZach)
            {
                bal = h - ret;
            }

            bal = (double)Math.Round((decimal)bal, 2, MidpointRounding.AwayFromZero);
            ret1.Add(bal);

            return ret1;
        }

        /// <summary>
        /// Returns hourly totals of real_val, each reading rounded to 5 decimals, over [startDt,
        /// endDt), with columns dt and val. With an empty fiders list, the node's feeders come from
        /// fgetnodefidersid and only their non-zero CALC_DR_IN and CALC_DR_OUT channels count.
        /// Those readings are signed -1 for feeder type 30 or CALC_DR_OUT and +1 otherwise. With a
        /// list, those feeders are summed unsigned over every channel.
        /// </summary>
        public static DataTable GetHourGraphForNode(DM dm, int nodeId, DateTime startDt, DateTime endDt, string fiders)
        {
            string sql = "";

            if (fiders == "")
            {
                sql = String.Format("\r\n" +
            "           select date_trunc('hour', dt) as dt, sum(round(real_val,5)*znak) as val\r\n" +
            "            from d_gr30 g join\r\n" +
            "                 (select f.idfiders, val::integer as dr, case when idtypefider=30 then -1 when paramname='CALC_DR_OUT' then -1 else +1 end as znak\r\n" +
            "                   from t_fiders f join t_fidersparam fp on f.idfiders = fp.idfiders\r\n" +
            "                    where f.idfiders in (select {0}fgetnodefidersid({3})) and (paramname='CALC_DR_IN' or paramname='CALC_DR_OUT')\r\n" +
            "                          and idtypefider in (10,30) and val <> '0') ff\r\n" +
            "                 on g.idfiders=ff.idfiders and g.dr=ff.dr\r\n" +
            "             where g.idfiders in (select {0}fgetnodefidersid({3})) and g.dt>={1}::timestamp without time zone and g.dt<{2}::timestamp without time zone\r\n" +
            "              group by date_trunc('hour', dt)\r\n" +
            "               order by date_trunc('hour', dt)", MainVar.FuncPrefix, MainVar.DateToDateTimeFormat(startDt), MainVar.DateToDateTimeFormat(endDt), nodeId);
            } else
            {
                sql = String.Format("\r\n" +
           "           select date_trunc('hour', dt) as dt, sum(round(real_val,5)) as val\r\n" +
           "            from d_gr30 g \r\n" +
            "             where g.idfiders in ({0}) and g.dt>={1}::timestamp without time zone and g.dt<{2}::timestamp without time zone\r\n" +
           "              group by date_trunc('hour', dt)\r\n" +
           "               order by date_trunc('hour', dt)", fiders, MainVar.DateToDateTimeFormat(startDt), MainVar.DateToDateTimeFormat(endDt));
            }
            return dm.ExecQryNE(sql);
        }

        // for balnce, we calc balance only for active period
        public static double getBalansCurrent(DM dm, int nodeid, DateTime sD1, DateTime sD2, bool isR)
        {
            // Returns payments over (sD1, sD2] minus the charge priced here month by month: group
            // one when isR is false, group two when true. A positive result means more was paid
            // than charged. Each month's charge uses the volumes stored at that month's first day.
            double volV = 0;
            double tmp = 0;
            double tmp1;
            double nds = 1;
            double ret = 0;
            double cost;

            // NDS arrives as an integer percent, e.g. 20 gives 0.2. Empty or fractional text makes
            // Convert.ToInt32 throw.
            string ndsS = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NDS'");
            nds = Convert.ToInt32(ndsS) / 100.0;

            string paramName, DTSTART, qry;

            string dateParamFrom;
            string dateParamTo;

            if (!isR) // R and RP have different periods of current payments
            {
                // Months are stepped from sD1 while not after sD2, so sD1 on the 1st and sD2 two
                // months later give three months. Each month's volume is the four F volumes,
                // clamped at 0.
                for (DateTime dt = sD1; dt <= sD2; dt = dt.AddMonths(1))
                {
                    dateParamFrom = MainVar.DateToDateFormat(Convert.ToDateTime("01." + (dt.Month < 10 ? "0" + dt.Month.ToString() : dt.Month.ToString()) + "." + dt.Year.ToString()));

                    volV = 0;
                    //loop to sum volumes
                    for (int j = 1; j < 3; j++)
                    {
                        for (int j2 = 1; j2 < 3; j2++)
                        {
                            string prefix = j2 == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_F" + j.ToString() + prefix;

                            qry = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeid, paramName, dateParamFrom);
                            volV += dm.GetDoubleNE(qry);
                        }
                    }
                    if (volV<0)
                    {
                        volV = 0;
                    }

                    paramName = "IBS_TARIF_BILL";
                    qry = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
"dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND cast(paramval as float) > 0  AND dateval <= {2}), \r\n" +
"                (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND paramval<>'0.00' AND cast(paramval as float) > 0  AND nph.idnode = {0}))\r\n" +
                "                OR dateVal is null ", nodeid, paramName, dateParamFrom);
                    // The charge is volume times the IBS_TARIF_BILL in force at the month start,
                    // rounded to cents. NDS is taken on the running total, so after the last month
                    // ret is the whole charge with tax, e.g. two months of 100 at 0.2 give 240.
                    cost = dm.GetDoubleNE(qry) * volV;
                    cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                    tmp += cost;
                    tmp1 = nds * tmp;
                    tmp1 = (double)Math.Round((decimal)tmp1, 2, MidpointRounding.AwayFromZero);
                    ret = tmp + tmp1;
                }

                dateParamFrom = MainVar.DateToDateFormat(sD1);
                dateParamTo = MainVar.DateToDateFormat(sD2);

                // Sums group-one payments, '1П' included, dated after sD1 and up to sD2. tmp now
                // holds payments, not charges.
                qry = String.Format(" select sum(suma) sp  from ibs_pay where noderef= {0} and dt>{1}  and dt <={2}\r\n" +
                                    "and  reverse(substring(reverse(month_index) for (position('-' in reverse(month_index) )-1))) in ('1','2','3','4','5','1К','2К','3К','4К','5К', '1П')",
                                    nodeid, dateParamFrom, dateParamTo);
                tmp = dm.GetDoubleNE(qry);
            } else // rp
            {
                for (DateTime dt = sD1; dt <= sD2; dt = dt.AddMonths(1))
                {
                    dateParamFrom = MainVar.DateToDateFormat(Convert.ToDateTime("01." + (dt.Month < 10 ? "0" + dt.Month.ToString() : dt.Month.ToString()) + "." + dt.Year.ToString()));

                    // loop to sum the volumes of each class and price them at the operator's tariff of the class
                    for (int j = 1; j < 3; j++)
                    {
                        // Group two prices each class separately: its A and B volumes, clamped at
                        // 0, times the operator's class tariff divided by 1000.
                        volV = 0;
                        for (int j2 = 1; j2 < 3; j2++)
                        {
                            string prefix = j2 == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_F" + j.ToString() + prefix;

                            qry = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeid, paramName, dateParamFrom);
                            volV += dm.GetDoubleNE(qry);
                        }
                        if (volV<0)
                        {
                            volV=0;
                        }
                        paramName = "IBS_OPERATOR";
                        DTSTART = MainVar.DateToDateTimeFormat(DateTime.Now);
                        qry = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
            "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND dateval <= {2} AND cast(paramval as int) > 0), \r\n                    (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}))\r\n" +
            "                    OR dateVal is null ", nodeid, paramName, DTSTART);
                        qry = String.Format("select val from ibs_tarif where comp_ref={0} and class_ref={1} and dt = {2}", NumberLiteral(dm.GetStringNE(qry)), j, dateParamFrom);
                        cost = dm.GetDoubleNE(qry) / 1000.0 * volV;
                        cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                        tmp += cost;
                    }
                    tmp1 = nds * tmp;
                    tmp1 = (double)Math.Round((decimal)tmp1, 2, MidpointRounding.AwayFromZero);
                    ret = tmp + tmp1;
                }


                dateParamFrom = MainVar.DateToDateFormat(sD1);
                dateParamTo = MainVar.DateToDateFormat(sD2);

                // Group-two payments over the same date range.
                qry = String.Format(" select sum(suma) sp  from ibs_pay where noderef= {0} and dt>{1}  and dt <={2}\r\n" +
                                   "and  reverse(substring(reverse(month_index) for (position('-' in reverse(month_index) )-1))) in ('1Р','2Р','3Р','4Р','5Р','1РП')",
                                   nodeid, dateParamFrom, dateParamTo);
                tmp = dm.GetDoubleNE(qry);
            }

            // For example, payments 200 against a charge of 240 return -40.
            tmp = (double)Math.Round((decimal)tmp, 2, MidpointRounding.AwayFromZero);

            return tmp - ret;
        }

        /// <summary>
        /// Older bill builder with the same volume guard, header steps, return codes and line items
        /// as GetBillAlternative. It differs in how OVERPAYMENT, PAYCUR and BALCUR are derived,
        /// taking the carried balance from the group's previous bills. When TYPE_BAL is 1 the whole
        /// job goes to GetBillAlternative.
        /// </summary>
        public static int GetBill(DM dm,string nodeId, DateTime dtBegB, DateTime dtEndB, string sTypeBill, string sTypeNode)
        {
            if (dm.GetNumberNE("SELECT val FROM t_sysparam WHERE paramname = 'TYPE_BAL' and paramtype = 17") == 1) // новый расчет
            {
                return GetBillAlternative(dm, nodeId, dtBegB, dtEndB, sTypeBill, sTypeNode);
            }

            byte success = 0;
            string s;
            string typeNode = sTypeBill;
            string prt = sTypeNode;
            string dBeg = MainVar.DateToDateFormat(dtBegB);
            string dEnd = MainVar.DateToDateFormat(dtEndB);
            string dEnd1 = MainVar.DateToDateFormat(dtEndB.AddDays(1));
            string dEndDT = MainVar.DateToDateTimeFormat(dtEndB.AddDays(1));
            string number = "0";
            double val = 0;
            double cost = 0;
            double sval = 0;
            double sNds = 0;
            double all = 0;
            double pay = 0;
            double pCur = 0; // оплата на текущую выставленную
            double pOverPay = 0;
            double pBal = 0;
            double pAll = 0;
            double pAllNds = 0;
            string w, x, y;
            double z = 0;

            // определение даты для запроса тарифов
            // dtBegB - начало периода начисления
            string cFD = "01." + (dtBegB.Month < 10 ? "0" + dtBegB.Month.ToString() : dtBegB.Month.ToString()) + "." + dtBegB.Year.ToString();
            w = MainVar.DateToDateTimeFormat(Convert.ToDateTime(cFD));
            string paramName, paramName2, s1;
            double vPrev = 0;

            // Same guard as GetBillAlternative: '1'…'5' and '1Р'…'5Р' need a positive Z volume for
            // month w, otherwise -1 is returned before any write.
            if ((new string[] { "1", "2", "3", "4", "5", "1Р", "2Р", "3Р", "4Р", "5Р" }).Contains(sTypeBill))
            {

                paramName = "IBS_VOLUME_Z";
                for (int j = 1; j < 3; j++)
                {
                    for (int j2 = 1; j2 < 3; j2++)
                    {
                        paramName2 = j2 == 1 ? "A" : "B";
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName + j.ToString() + paramName2, w);
                        vPrev = vPrev + dm.GetDoubleNE(s);
                    }
                }
                if (vPrev<=0)
                {
                    return -1;
                }
            }

            // определение номера счета
            try
            {
                // As in GetBillAlternative, failures of numbering, id lookup and the old-bill
                // delete only set success. 0 is returned after the header insert has been
                // attempted.
                number = dm.GetStringNE("select {4}fgetnumbillstr({0}, '{1}', '{2}', '{3}')", nodeId, typeNode, prt, dtBegB, MainVar.FuncPrefix);
            } catch (Exception)
            {
                success = 1;
            }
            int maxId = 0;
            try
            {
                maxId = dm.GetNumber("select coalesce(max(id),0) +1 from ibs_bill ");
            } catch (Exception)
            {
                success = 1;
            }
            if (maxId == 0)
            {
                maxId = 1;
            }
            s = String.Format("select id from ibs_bill where noderef={0} and b_type='{1}' AND b_d1 = {2} AND b_d2 = {3}  ", nodeId, typeNode, dBeg, dEnd);
            int nDel = dm.GetNumberNE(s);
            s = String.Format("delete from ibs_bill where id = {0}", nDel);
            try
            {
                dm.ExecCommand(s);
            } catch (Exception)
            {
                success = 1;
            }
            // определение срока оплаты
            int billNumDays = 5;
            try
            {
                s = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NUM_DAYS'");
                billNumDays = Convert.ToInt32(s);
            } catch (Exception)
            {

            }
            string sDat1 = MainVar.DateToDateTimeFormat(DateTime.Now);
            DateTime tmdt = DateTime.Now.Date.AddDays(billNumDays);
            string sDat2 = MainVar.DateToDateTimeFormat(tmdt.AddHours(15));
            s = String.Format("insert into ibs_bill (id, noderef, b_d1, b_d2, b_type, b_num, b_date, b_user, d_pay, dateedit) \r\n" +
           "                                           values({6}, {0},{1},{2},'{3}', '{4}', {7}, {5}, {8}, {7} )",
                 nodeId, dBeg, dEnd, typeNode, EscapeLiteral(number), MainVar.UserInfo.userId, maxId, sDat1, sDat2);
            try
            {
                dm.ExecCommand(s);
            } catch (Exception)
            {
                success = 1;
            }
            if (success==1)
            {
                return 0;
            }

            // NDS is read outside any try and after the header insert, so bad text throws with the
            // header already written.
            string ndsS = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NDS'");
            double ndsP = Convert.ToInt32(ndsS) / 100.0;

            x = MainVar.DateToDateTimeFormat(DateTime.Now);
            string op = dm.GetStringNE(String.Format("select paramval from t_nodeparam \r\n" +
         "where idnode = {0} and paramdenom = 'IBS_OPERATOR'  and dateVal = COALESCE(  \r\n" +
         "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_OPERATOR' AND nph.idnode = {0} AND paramval <> '' AND dateval <= {1}),  \r\n" +
         " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_OPERATOR'  AND paramval <> '' AND nph.idnode = {0}))  ", nodeId, x));
            op = dm.GetStringNE(String.Format("select namecomp from ibs_company where idcomp = {0} ", NumberLiteral(op)));
            if (op != null)
            {
                op = op.Replace("'", "''");
            }
            s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OPERATORNAME',{1},'{2}')", maxId, 0, op);
            try
            {
                dm.ExecCommand(s);
            } catch (Exception)
            {
            }

            string prefix;
            // The switch picks line items by bill type. A type matching no case leaves the header
            // with only OPERATORNAME and still returns its id.
            switch (sTypeBill)
            {
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "1К":
                case "2К":
                case "3К":
                case "4К":
                case "5К":
                    // Same price and volume rules as GetBillAlternative: the IBS_TARIF_BILL of the
                    // month before dtBegB plus the area tariff, with volumes from the Z, 1K and 2K
                    // parameters.
                    paramName = "IBS_TARIF_BILL";
                    // replace исправляет ошибку выставления счетов на суммы 0 (потом дата та же, но ориг нет и при контрол выставлениии F5 ошибка
                    s = String.Format("update t_nodeparam set paramval = replace(paramval, ',', '.') where idnode={0} and paramdenom ='IBS_TARIF_BILL'", nodeId);
                    dm.ExecCommand(false, s);
                    s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
                "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND cast(paramval as float) > 0  AND dateval <= {2}), \r\n" +
                "                (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND paramval<>'0.00' AND cast(paramval as float) > 0  AND nph.idnode = {0}))\r\n                OR dateVal is null ", nodeId, paramName, MainVar.DateToDateFormat(dtBegB.AddMonths(-1)));
                    val = dm.GetDoubleNE(s);

                    // area of node
                    string area = dm.GetStringNE(String.Format("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'IBS_AREA' \r\n" +
                         "and dateVal = COALESCE(  \r\n" +
                         "(SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_AREA' AND nph.idnode = {0} AND paramval <> '' AND dateval <= {1}),  \r\n" +
                         " (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = 'IBS_AREA'  AND paramval <> '' AND nph.idnode = {0})) ", nodeId, dBeg));
                    s = String.Format("select val from ibs_tarif where comp_ref= 0 and class_ref= 0 and typetarif = {1} AND dt = {0} order by dt", dBeg, area == "1" ? 11 : 12);
                    val = dm.GetDoubleNE(s) + val;

                    double vAllA1 = 0;
                    double vAllva1 = 0;
                    double vAllB1 = 0;

                    for (int j2 = 1; j2 < 3; j2++)
                    {
                        for (int j = 1; j < 3; j++)
                        {
                            prefix = j == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_Z" + j2.ToString() + prefix;
                            s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                            z = z + dm.GetDoubleNE(s);
                        }
                    }
                    if (z < 0)
                    {
                        z = 0;
                    }

                    vAllA1 = z;
                    for (int j2 = 1; j2 < 3; j2++)
                    {
                        for (int j3 = 1; j3 < 3; j3++)
                        {
                            prefix = j3 == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_1K" + j2.ToString() + prefix;
                            s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                            vAllva1 = vAllva1 + dm.GetDoubleNE(s);
                        }
                    }
                    if (vAllva1 < 0)
                    {
                        vAllva1 = 0;
                    }

                    for (int j2 = 1; j2 < 3; j2++)
                    {
                        for (int j3 = 1; j3 < 3; j3++)
                        {
                            prefix = j3 == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_2K" + j2.ToString() + prefix;
                            s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                            vAllB1 = vAllB1 + dm.GetDoubleNE(s);
                        }
                    }
                    if (vAllB1 < 0)
                    {
                        vAllB1 = 0;
                    }

                    if (typeNode == "1К")
                    {
                        z = vAllva1 - vAllA1;
                        if (z < 0)
                        {
                            z = 0;
                        }
                    } else if (typeNode == "2К" || typeNode == "3К" || typeNode == "4К" || typeNode == "5К")
                    {
                        z = vAllva1 - vAllB1;
                        if (z < 0)
                        {
                            z = 0;
                        }
                    } else
                    {
                        paramName = "IBS_AVANS" + typeNode.ToString();
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
                 "dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}) OR dateVal is null ", nodeId, paramName, w);
                        int koefV = dm.GetNumberNE(s);
                        z = z * koefV / 100.0;
                    }

                    val = (double)Math.Round((decimal)val, 5, MidpointRounding.AwayFromZero);
                    z = (double)Math.Round((decimal)z, 0, MidpointRounding.AwayFromZero);
                    cost = val * z;
                    cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                    sval += cost;
                    sNds = ndsP * sval;
                    sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                    all = sval + sNds;
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, 0, z.ToString());
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, 0, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    // для 1,2,3,4,5,1К,2К,3К,4К,5К только последняя выставленная без учета оплаты
                    s = String.Format("select val from ibs_bill_sub where par = 'BALCUR' and id = (\r\n  select id from ibs_bill where noderef = {0} and b_date = (select max(b_date) from ibs_bill where noderef = {0} and id <> {1} \r\n" +
                    "and b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К','1П') ) )", nodeId, maxId);
                    // The carried credit is the BALCUR of the bill with the latest b_date among
                    // other group-one bills, and only a positive value becomes pCur. For example,
                    // a 300 credit against a 250 bill leaves BALCUR 50 and ALLPAY 0, while 100
                    // against 250 leaves BALCUR -150 and ALLPAY 150.
                    double dolg = dm.GetDoubleNE(s);

                    pBal = 0;

                    if (dolg > 0)
                    {
                        pCur = dolg;
                    }
                    pCur = (double)Math.Round((decimal)pCur, 2, MidpointRounding.AwayFromZero);
                    pBal = pCur - all;
                    pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);

                    pAll = pBal >= 0 ? 0 : pBal * (-1);
                    pAllNds = pAll * ndsP / (1 + ndsP);
                    pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);
                    // OVERPAYMENT records the carried credit used; PAYCUR stays 0 in this case.
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pCur.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    break;
                case "1Р":
                case "2Р":
                case "3Р":
                case "4Р":
                case "5Р":
                    // The percent name comes from the type's first character, e.g. '2Р' reads
                    // IBS_RASPRED2. A negative newest value leads to a second lookup dated up to
                    // the day after the period end.
                    paramName = "IBS_RASPRED" + typeNode[0].ToString();
                    s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND\r\n" +
                "    dateVal = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}) OR dateVal is null ", nodeId, paramName, w);
                    int koefR = dm.GetNumberNE(s);
                    if (koefR < 0)
                    {
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
                "    dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND dateval <= {2}), \r\n                    (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}))\r\n" +
                "                    OR dateVal is null ", nodeId, paramName, dEndDT);
                        koefR = dm.GetNumberNE(s);
                    }
                    for (int c = 1; c < 3; c++)
                    {
                        z = 0;
                        paramName = "IBS_OPERATOR";
                        x = MainVar.DateToDateTimeFormat(DateTime.Now);
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
                "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND dateval <= {2} AND cast(paramval as float) > 0), \r\n                    (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}))\r\n" +
                "                    OR dateVal is null ", nodeId, paramName, x);
                        // Operator id for the class tariff, taken from rows with a positive value
                        // when dated. NumberLiteral turns a non-numeric id into NULL, so no tariff
                        // row matches.
                        string w1 = NumberLiteral(dm.GetStringNE(s));

                        s = String.Format("select val from ibs_tarif where comp_ref={0} and class_ref={1} and dt = {2}", w1, c, w);
                        val = dm.GetDoubleNE(s);
                        val = val / 1000.0;

                        // объем
                        for (int k = 1; k < 3; k++)
                        {
                            prefix = k == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_Z" + c.ToString() + prefix;
                            s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                            z = z + dm.GetDoubleNE(s);
                        }
                        z = z * koefR / 100.0;
                        if (z < 0)
                        {
                            z = 0;
                        }
                        val = (double)Math.Round((decimal)val, 5, MidpointRounding.AwayFromZero);
                        z = (double)Math.Round((decimal)z, 0, MidpointRounding.AwayFromZero);
                        cost = val * z;
                        cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                        sval = sval + cost;
                        sNds = ndsP * sval;
                        sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                        all = sval + sNds;
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, c, z.ToString());
                        try
                        {
                            dm.ExecCommand(s);
                        } catch (Exception)
                        {
                        }
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, c, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                        try
                        {
                            dm.ExecCommand(s);
                        } catch (Exception)
                        {
                        }
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',{1},{2})", maxId, c, cost.ToString("F2"));
                        try
                        {
                            dm.ExecCommand(s);
                        } catch (Exception)
                        {
                        }
                    }

                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }


                    s = String.Format("select val from ibs_bill_sub where par = 'BALCUR' and id = (\r\n  select id from ibs_bill where noderef = {0} and b_date = (select max(b_date) from ibs_bill where noderef = {0} and id <> {1} \r\n" +
                    "and b_type in ('1Р','2Р','3Р','4Р','5Р','1РП') ) )", nodeId, maxId);
                    // dolg was declared in the first case section. A switch block is one scope, so
                    // later sections reuse it, but each must assign it before reading it. Here it
                    // is the rounded BALCUR of the latest other group-two bill, used as a credit
                    // only when positive.
                    dolg = dm.GetDoubleNE(s);
                    dolg = (double)Math.Round((decimal)dolg, 2, MidpointRounding.AwayFromZero);

                    pBal = 0;

                    if (dolg>0)
                    {
                        pCur = dolg;
                    }
                    pCur = (double)Math.Round((decimal)pCur, 2, MidpointRounding.AwayFromZero);
                    pBal = pCur - all;
                    pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);

                    pAll = pBal > 0 ? 0 : pBal * (-1);
                    pAllNds = pAll * ndsP / (1 + ndsP);
                    pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pCur.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    break;
                case "1РП":
                    // для 1РП без зачетных
                    for (int c = 1; c < 3; c++)
                    {
                        z = 0;
                        paramName = "IBS_OPERATOR";
                        x = MainVar.DateToDateTimeFormat(DateTime.Now);
                        s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
                "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND dateval <= {2} AND cast(paramval as int) > 0), \r\n                    (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0}))\r\n" +
                "                    OR dateVal is null ", nodeId, paramName, x);
                        string w1 = NumberLiteral(dm.GetStringNE(s));

                        s = String.Format("select val from ibs_tarif where comp_ref={0} and class_ref={1} and dt = {2}", w1, c, w);
                        val = dm.GetDoubleNE(s);
                        val = val / 1000.0;

                        s1 = "'IBS_VOLUME_F1A', 'IBS_VOLUME_F2A', 'IBS_VOLUME_F1B', 'IBS_VOLUME_F2B'";

                        s = String.Format(" select count (paramdenom)  from t_nodeparam  where paramdenom in ({0}) and idnode = {1} AND dateval = {2} ", s1, nodeId, w);
                        if (dm.GetNumberNE(s)==0)
                        {
                            List<string> lstnode = new List<string>();
                            lstnode.Add(nodeId.ToString());
                            loadVolume(dm, lstnode, dtBegB);
                        }
                        for (int c2 = 1; c2 < 3; c2++)
                        {
                            prefix = c2 == 1 ? "A" : "B";
                            paramName = "IBS_VOLUME_F" + c.ToString() + prefix;
                            s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, paramName, w);
                            z = z + dm.GetDoubleNE(s);
                            if (z<0)
                            {
                                z = 0;
                            }
                        }
                        val = (double)Math.Round((decimal)val, 5, MidpointRounding.AwayFromZero);
                        cost = val * z;
                        cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                        sval = sval + cost;

                        // NDS
                        s = dm.GetString("select val from t_sysparam where paramtype = 17 and paramname = 'NDS'");
                        sNds = Convert.ToInt32(s) / 100.0;
                        sNds = sNds * sval;
                        sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                        all = sval + sNds;
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, c, z.ToString());
                        try
                        {
                            dm.ExecCommand(s);
                        } catch (Exception)
                        {
                        }
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, c, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                        try
                        {
                            dm.ExecCommand(s);
                        } catch (Exception)
                        {
                        }
                        s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',{1},{2})", maxId, c, cost.ToString("F2"));
                        try
                        {
                            dm.ExecCommand(s);
                        } catch (Exception)
                        {
                        }
                    }

                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }

                    // y, one month before dtBegB, is the lower payment-date bound below.
                    y = MainVar.DateToDateFormat(dtBegB.AddMonths(-1));

                    // долг последнего выставленного счета Р
                    s = String.Format("select val from ibs_bill_sub where par = 'BALCUR' and id = (\r\n  select id from ibs_bill where noderef = {0} and b_date = (select max(b_date) from ibs_bill where noderef = {0} and id <> {1} \r\n" +
                    "and b_type in ('1Р','2Р','3Р','4Р','5Р','1РП') ) )", nodeId, maxId);
                    // Inputs for the carried amount: dolg is the BALCUR of the latest other
                    // group-two bill, and sumAll and sumPay are the SUMALL and ALLPAY of this
                    // period's '1Р'…'5Р' bills. balPrev is the previous month's '1РП' BALCUR.
                    // overCur is the OVERPAYMENT of '1Р'…'5Р' bills in this month and the next.
                    dolg = dm.GetDoubleNE(s);
                    s = String.Format("select sum(cast (val AS numeric)) from ibs_bill_sub where par = 'SUMALL' and id in (\r\n  select id from ibs_bill where noderef = {0} and b_d1={1}  and b_d2={2} and b_type in ('1Р','2Р','3Р','4Р','5Р') )", nodeId, dBeg, dEnd);
                    double sumAll = dm.GetDoubleNE(s);
                    s = String.Format("select sum(cast (val AS numeric)) from ibs_bill_sub where par = 'ALLPAY' and id in (\r\n  select id from ibs_bill where noderef = {0} and b_d1={1}  and b_d2={2} and b_type in ('1Р','2Р','3Р','4Р','5Р') )", nodeId, dBeg, dEnd);
                    double sumPay = dm.GetDoubleNE(s);
                    string ip1, ip2, ip3, ip4;
                    ip1 = MainVar.DateToDateFormat(dtBegB.AddMonths(-1));
                    ip2 = MainVar.DateToDateFormat(dtEndB.AddMonths(-1));
                    ip3 = MainVar.DateToDateFormat(dtBegB.AddMonths(1));
                    ip4 = MainVar.DateToDateFormat(dtEndB.AddMonths(1));
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'BALCUR' and b_d1>={1}  and b_d1 <={2}  and b1.b_type = '1РП' ", nodeId, ip1, ip2);
                    double balPrev = dm.GetDoubleNE(s);
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'OVERPAYMENT' and b_d1>={1}  and b_d1 <={2}  \r\n" +
                    "                    and b1.b_type in ('1Р','2Р','3Р','4Р','5Р')", nodeId, dBeg, dEnd);
                    double overCur = dm.GetDoubleNE(s);
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'OVERPAYMENT' and b_d1>={1}  and b_d1 <={2}  \r\n" +
                    "                    and b1.b_type in ('1Р','2Р','3Р','4Р','5Р')", nodeId, ip3, ip4);
                    double overNext = dm.GetDoubleNE(s);
                    overCur += overNext;
                    // With credit on the last bill, the carry is that credit plus sumAll minus
                    // sumPay, e.g. 50 + 400 - 300 = 150. With no OVERPAYMENT yet and a positive
                    // previous '1РП' balance, the carry is that balance. Otherwise it is sumAll
                    // minus sumPay.
                    if (dolg > 0)
                    {
                        pOverPay = dolg + sumAll - sumPay;
                    } else if (overCur == 0 && balPrev > 0)
                    {
                        pOverPay = balPrev;
                    } else
                    {
                        pOverPay = sumAll - sumPay;
                    }
                    pOverPay = (double)Math.Round((decimal)pOverPay, 2, MidpointRounding.AwayFromZero);

                    string ret = "";
                    ret = dtBegB.Month < 10 ? "0" + dtBegB.Month.ToString() : dtBegB.Month.ToString();
                    string billList = "'" + ret + "-1Р', '" + ret + "-2Р', '" + ret + "-3Р', '" + ret + "-4Р', '" + ret + "-5Р'";

                    // Sums payments naming this month with a '1Р'…'5Р' suffix. They run from y up
                    // to now once the period ended more than a day ago, otherwise up to the day
                    // after its end.
                    s = String.Format(" select sum(suma) sp  from ibs_pay \r\n" +
                    "where noderef= {0} and dt>={1}  and dt <={2} and substring(month_index from (position('/' in month_index)+1 ))  in ({3})  ", nodeId, y, DateTime.Now > dtEndB.AddDays(1) ? x : dEnd1, billList);
                    pay = dm.GetDoubleNE(s);
                    pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);

                    // BALCUR is payments plus carry minus the bill total, e.g. 200 + 150 - 400 =
                    // -50. That gives ALLPAY 50 and, at 0.2, ALLPAYNDS 8.33.
                    pBal = pay + pOverPay - all;
                    pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);
                    pAll = pBal >= 0 ? 0 : pBal * (-1);
                    pAllNds = pAll * ndsP / (1 + ndsP);
                    pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);

                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pay.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    break;
                case "1П":
                    // '1П' prices the four F volumes of month w, loaded first if none exists, at
                    // the IBS_TARIF_BILL in force on or before dtBegB. Neither price nor volume is
                    // rounded before multiplying.
                    z = 0;
                    s1 = "'IBS_VOLUME_F1A', 'IBS_VOLUME_F2A', 'IBS_VOLUME_F1B', 'IBS_VOLUME_F2B'";
                    s = String.Format(" select count (paramdenom)  from t_nodeparam  where paramdenom in ({0}) and idnode = {1} AND dateval = {2} ", s1, nodeId, w);
                    if (dm.GetNumberNE(s) == 0)
                    {
                        List<string> lstnode = new List<string>();
                        lstnode.Add(nodeId.ToString());
                        loadVolume(dm, lstnode, dtBegB);
                    }
                    for (int c = 1; c < 3; c++)
                    {
                        for (int c2 = 1; c2 < 3; c2++)
                        {
                            prefix = c2 == 1 ? "A" : "B";
                            s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND dateval = {2}", nodeId, "IBS_VOLUME_F" + c.ToString() + prefix, w);
                            z = z + dm.GetDoubleNE(s);
                        }
                    }
                    if (z < 0)
                    {
                        z = 0;
                    }
                    paramName = "IBS_TARIF_BILL";
                    s = String.Format("update t_nodeparam set paramval = replace(paramval, ',', '.') where idnode={0} and paramdenom ='IBS_TARIF_BILL'", nodeId);
                    dm.ExecCommand(false, s);
                    s = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{1}' AND \r\n" +
                "dateVal = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND nph.idnode = {0} AND cast(paramval as float) > 0  AND dateval <= {2}), \r\n" +
                "                (SELECT MAX(dateval) FROM t_nodeparam nph WHERE nph.paramdenom = '{1}' AND paramval<>'0.00' AND cast(paramval as float) > 0  AND nph.idnode = {0}))\r\n                OR dateVal is null ", nodeId, paramName, MainVar.DateToDateFormat(dtBegB));
                    val = dm.GetDoubleNE(s);
                    cost = val * z;
                    cost = (double)Math.Round((decimal)cost, 2, MidpointRounding.AwayFromZero);
                    sval = sval + cost;
                    sNds = ndsP * sval;
                    sNds = (double)Math.Round((decimal)sNds, 2, MidpointRounding.AwayFromZero);
                    all = sval + sNds;
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'VAL',{1},{2})", maxId, 0, z.ToString());
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'COST',{1},{2})", maxId, 0, val.ToString("F" + Config.Instance.PrecisionTAR.ToString()));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUM',0,{1})", maxId, sval.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMNDS',0,{1})", maxId, sNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'SUMALL',0,{1})", maxId, all.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    // долг на конец дня действия счета учитыв р счет
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'BALCUR' \r\n" +
                    "and b_date = (select max(b_date) from ibs_bill where noderef = {0} and id <> {1} and b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К','1П'))  \r\n" +
                    "and b1.b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К','1П') ", nodeId, maxId);

                    // dolg is the sum of BALCUR over the group-one bills sharing the latest b_date
                    // other than the new one. balPrev is last month's '1П' BALCUR, and sumAll,
                    // overCur and sumPay cover '1'…'5' and '1К'…'5К' bills as in the '1РП' case.
                    // These variables were declared in earlier case sections of the same switch
                    // scope.
                    dolg = dm.GetDoubleNE(s);
                    ip1 = MainVar.DateToDateFormat(dtBegB.AddMonths(-1));
                    ip2 = MainVar.DateToDateFormat(dtEndB.AddMonths(-1));
                    ip3 = MainVar.DateToDateFormat(dtBegB.AddMonths(1));
                    ip4 = MainVar.DateToDateFormat(dtEndB.AddMonths(1));
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'BALCUR' and b_d1>={1}  and b_d1 <={2}  and b1.b_type = '1П' ", nodeId, ip1, ip2);
                    balPrev = dm.GetDoubleNE(s);
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'SUMALL' and b_d1>={1}  and b_d1 <={2}  \r\n" +
                    "                    and b1.b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К')", nodeId, dBeg, dEnd);
                    sumAll = dm.GetDoubleNE(s);
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'OVERPAYMENT' and b_d1>={1}  and b_d1 <={2}  \r\n" +
                    "                    and b1.b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К')", nodeId, dBeg, dEnd);
                    overCur = dm.GetDoubleNE(s);
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'OVERPAYMENT' and b_d1>={1}  and b_d1 <={2}  \r\n" +
                    "                    and b1.b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К')", nodeId, ip3, ip4);
                    overNext = dm.GetDoubleNE(s);
                    overCur += overNext;
                    s = String.Format(" select sum(cast (b2.val as float)) sb from ibs_bill b1, ibs_bill_sub b2 \r\n" +
                    "                    where b1.id = b2.id and b1.noderef= {0} and priz=0 and par = 'ALLPAY' and b_d1>={1}  and b_d1 <={2}  \r\n" +
                    "                    and b1.b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К')", nodeId, dBeg, dEnd);
                    sumPay = dm.GetDoubleNE(s);
                    pOverPay = 0;
                    // Same three-way choice of carried amount as for '1РП'.
                    if (dolg > 0)
                    {
                        pOverPay = dolg + sumAll - sumPay;
                    } else if (overCur == 0 && balPrev > 0)
                    {
                        pOverPay = balPrev;
                    } else
                    {
                        pOverPay = sumAll - sumPay;
                    }
                    pOverPay = (double)Math.Round((decimal)pOverPay, 2, MidpointRounding.AwayFromZero);

                    s = String.Format("select b_date from ibs_bill where noderef = {0} and b_date = (select max(b_date) from ibs_bill where noderef = {0} and id <> {1} \r\n" +
                        "and b_type in ('1','2','3','4','5','1К','2К','3К','4К','5К','1П') )", nodeId, maxId);
                    // cFd1 is the date of the latest other group-one bill. Payments naming the
                    // previous month that are dated after it and before now trigger the next step.
                    string cFd1 = MainVar.DateToDateFormat(dm.GetDateTimeNE(s));
                    string dt1 = sDat1;

                    // cmon is the previous month as two digits, e.g. dtBegB in month 1 gives "12".
                    string cmon = "";
                    if (dtBegB.AddMonths(-1).Month >= 10)
                    {
                        cmon = dtBegB.AddMonths(-1).Month.ToString();
                    } else
                    {
                        cmon = "0" + dtBegB.AddMonths(-1).Month.ToString();
                    }

                    s = String.Format("select count(*)  from ibs_pay where noderef= {0} and dt>{1}  and dt < {3} \r\n" +
                                        "and substring( (substring(month_index from (position('/' in month_index)) +1)) for 2)  = '{2}'  ", nodeId, cFd1, cmon, dt1);
                    if (dm.GetNumberNE(s) > 0)
                    {
                        // When such payments exist, the previous month's group-one result from
                        // getBalansRP is added to the carry if positive.
                        List<double> obj = (List<double>)getBalansRP(dm, Convert.ToInt32(nodeId), dtBegB.AddMonths(-1), dtBegB.AddDays(-1));
                        if (obj[0] > 0)
                        {
                            pOverPay += obj[0];
                        }
                    }
                    pOverPay = (double)Math.Round((decimal)pOverPay, 2, MidpointRounding.AwayFromZero);

                    // ret and billList were declared in the '1РП' section of the same switch scope
                    // and are reassigned here.
                    ret = dtBegB.Month < 10 ? "0" + dtBegB.Month.ToString() : dtBegB.Month.ToString();
                    billList = "";
                    billList = "'" + ret + "-1', '" + ret + "-2', '" + ret + "-3', '" + ret + "-4', '" + ret + "-5', '" + ret + "-1К', '" + ret + "-2К', '" + ret + "-3К', '" + ret + "-4К', '" + ret + "-5К'";
                    y = MainVar.DateToDateFormat(dtBegB.AddMonths(-1));
                    // Sums group-one payments naming this month with any of the ten suffixes. As
                    // for '1РП', they run from the month before dtBegB up to now, or up to the day
                    // after the period end.
                    s = String.Format(" select sum(suma) sp  from ibs_pay \r\n" +
                    "where noderef= {0} and dt>={1}  and dt <={2} and substring(month_index from (position('/' in month_index)+1 ))  in ({3})  ", nodeId, y, DateTime.Now > dtEndB.AddDays(1) ? x : dEnd1, billList);
                    pay = dm.GetDoubleNE(s);
                    pay = (double)Math.Round((decimal)pay, 2, MidpointRounding.AwayFromZero);

                    // BALCUR is payments plus carry minus the bill total. ALLPAY is its negative
                    // part, rounded to cents, and ALLPAYNDS is the NDS share within it.
                    pBal = pay + pOverPay - all;
                    pBal = (double)Math.Round((decimal)pBal, 2, MidpointRounding.AwayFromZero);
                    pAll = pBal >= 0 ? 0 : pBal * (-1);
                    pAll = (double)Math.Round((decimal)pAll, 2, MidpointRounding.AwayFromZero);
                    pAllNds = pAll * ndsP / (1 + ndsP);
                    pAllNds = (double)Math.Round((decimal)pAllNds, 2, MidpointRounding.AwayFromZero);

                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'PAYCUR',{1},{2})", maxId, 0, pay.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'BALCUR',{1},{2})", maxId, 0, pBal.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAY',{1},{2})", maxId, 0, pAll.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'ALLPAYNDS',{1},{2})", maxId, 0, pAllNds.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    s = String.Format("insert into ibs_bill_sub (id, par, priz, val) values({0},'OVERPAYMENT',{1},{2})", maxId, 0, pOverPay.ToString("F2"));
                    try
                    {
                        dm.ExecCommand(s);
                    } catch (Exception)
                    {
                    }
                    break;
                default:
                    break;
            }
            return maxId;
        }

        /// <summary>
        /// Fills the monthly IBS_VOLUME_F&lt;class&gt;&lt;A|B&gt; parameters at dateval dtLoad for
        /// each listed node. Values come from d_gr30 readings with dr = 1 over [dtLoad, dtLoad plus
        /// one month), written only where the stored value is missing or not positive. A node
        /// either lists its feeders in IBS_GZ* parameters or has them chosen by class range and
        /// meter group. Node id "-1" is skipped.
        /// </summary>
        public static void loadVolume(DM dm, List<string> lstNode, DateTime dtLoad)
        {
            string qry, qry1;
            string dt0 = MainVar.DateToDateTimeFormat(dtLoad);
            string dt1 = MainVar.DateToDateTimeFormat(dtLoad.AddMonths(1));
            string dt2 = MainVar.DateToDateFormat(dtLoad);
            double dVal = 0;
            foreach (string nodeId in lstNode)
            {
                if (nodeId == "-1")
                {
                    continue;
                }

                qry = String.Format("select t.idnode, t.paramdenom, last_val.paramval\r\n" +
"from(\r\n" +
"select idnode, paramdenom, max(dateval) last_date\r\n" +
"from t_nodeparam\r\n" +
"group by idnode, paramdenom\r\n" +
") t\r\n" +
"left join t_nodeparam last_val on last_val.idnode = t.idnode and last_val.paramdenom = t.paramdenom  and last_val.dateval = last_date\r\n" +
"where t.paramdenom in ('IBS_GZA1', 'IBS_GZA2', 'IBS_GZB1', 'IBS_GZB2')\r\n" +
"and t.idnode in ({0})\r\n" +
"order by idnode, paramdenom ", nodeId);
                // The latest IBS_GZ* values of this node go into tblParams of the shared DataSet,
                // the same table getTarif fills.
                dm.ExecQry(ds, "tblParams", qry);
                string lastnode;
                string param;
                string paramdenom;
                string paramName;
                double res;
                bool isParam = false;
                // Sum template: {0} is the column, passed as real_val below, and {1} is the feeder
                // list. Only dr = 1 readings within the month are summed.
                string writeS = "select sum({0}) from d_gr30 where dr = 1 and idfiders in ({1}) and dt >= {2} and dt < {3}";
                foreach (DataRow r in ds.Tables["tblParams"].Rows)
                {
                    param = r["paramval"].ToString();
                    isParam = param != "" && param != "0" && param != "-1" || isParam;
                }

                // Listed-feeder path: each IBS_GZ row writes one volume. isParam is true when any
                // of the four has a usable value.
                if (isParam)
                {
                    foreach (DataRow r in ds.Tables["tblParams"].Rows)
                    {
                        lastnode = r["idnode"].ToString();
                        param = r["paramval"].ToString();
                        paramdenom = r["paramdenom"].ToString();

                        // Maps GZA1 to F1A, GZA2 to F2A, GZB1 to F1B and GZB2 to F2B, with F1A as
                        // the default. The parameter's value is the feeder id; NumberLiteral turns
                        // it into NULL when it is not numeric.
                        paramName = "IBS_VOLUME_F1A";
                        if (paramdenom == "IBS_GZA1")
                        {
                            paramName = "IBS_VOLUME_F1A";
                        } else if (paramdenom == "IBS_GZA2")
                        {
                            paramName = "IBS_VOLUME_F2A";
                        } else if (paramdenom == "IBS_GZB2")
                        {
                            paramName = "IBS_VOLUME_F2B";
                        } else if (paramdenom == "IBS_GZB1")
                        {
                            paramName = "IBS_VOLUME_F1B";
                        }
                        dVal = -1;
                        qry1 = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{2}' AND dateval = {1} ", lastnode, dt0, paramName);
                        try
                        {
                            dVal = dm.GetDoubleNE(qry1);
                        } catch (Exception)
                        {
                            dVal = -1;
                        }
                        // A stored positive volume is kept. Otherwise the month total is rounded
                        // to whole units, clamped at 0 and written by delete then insert, e.g.
                        // 1234.6 gives 1235.
                        if (dVal <= 0)
                        {
                            try
                            {
                                res = dm.GetDoubleNE(writeS, "real_val", NumberLiteral(param), dt0, dt1);
                            } catch (Exception)
                            {
                                res = 0;
                            }
                            res = Math.Round(res, 0, MidpointRounding.AwayFromZero);
                            res = res < 0 ? 0 : res;
                            if (res >= 0)
                            {
                                qry1 = String.Format("delete from t_nodeparam where idnode={0} and paramdenom ='{2}' AND dateval = {1} ", lastnode, dt0, paramName);
                                try
                                {
                                    dm.ExecCommand(qry1);
                                } catch (Exception)
                                {
                                }
                                qry1 = String.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) \r\n" +
"                                           values({0},'{1}','{2}',{3})", lastnode, paramName, res, dt0);
                                try
                                {
                                    dm.ExecCommand(qry1);
                                } catch (Exception)
                                {

                                }
                            }
                        }
                    }
                } else
                {
                    int q1, q2;

                    int q3;

                    double vol;

                    // q4 and q5 start with a 0 so that index c lines up with class number 1 or 2.
                    // Each IBS_UCLASS entry is "low-high" text, e.g. "0-100" gives 0 and 100; text
                    // without '-' makes Substring throw.
                    List<int> q4 = new List<int>();
                    List<int> q5 = new List<int>();
                    q4.Add(0);
                    q5.Add(0);

                    for (int tt = 1; tt < 3; tt++)
                    {
                        string qs1 = dm.GetString("select val from sp_list where denom = 'IBS_UCLASS' and name_param = '{0}' ", tt);
                        q1 = qs1.IndexOf('-');
                        q2 = Convert.ToInt32(qs1.Substring(0, q1));
                        q3 = Convert.ToInt32(qs1.Substring(q1 + 1).Trim());
                        q4.Add(q2);
                        q5.Add(q3);
                    }
                    string param1 = "IBS_VOLUME_F";
                    string paramZ = "";
                    dVal = 0;
                    // h picks group A (1) or B (2) and c the class. Each missing or non-positive
                    // volume is recomputed from the node's feeders of type 10 or 30 whose
                    // METER_GROUP at dtLoad equals h. Those feeders' fgetfiderkoefuh value must
                    // also lie in [low, high) of class c.
                    for (int h = 1; h < 3; h++)
                    {
                        for (int c = 1; c < 3; c++)
                        {
                            paramZ = param1 + c.ToString() + (h == 1 ? "A" : "B");
                            qry1 = String.Format("select paramval from t_nodeparam where idnode={0} and paramdenom ='{2}' AND dateval = {1} ", nodeId, dt0, paramZ);
                            try
                            {
                                dVal = dm.GetDoubleNE(qry1);
                            } catch (Exception)
                            {
                                dVal = 0;
                            }
                            if (dVal <= 0)
                            {
                                string qry2 = String.Format("\r\n" +
"select t.idfiders from t_conftree c join (select id as idfiders from {6}fgetnodefidersid({0})) t on c.objref=t.idfiders\r\n" +
"join t_fiders f on f.idfiders = c.objref\r\n" +
"where {6}nodeparam(c.idnode,'METER_GROUP', {4}) = '{5}'\r\n" +
"and t.idfiders in (select idd from" +
"(select idd, {6}fgetfiderkoefuh(idd, {4}) UH   \r\n" +
"from" +
"(select {6}fgetnodefidersid({0}) idd)  p1 ) p2" +
" where UH >= {1} and UH < {2} AND f.idtypefider in (10,30) ) ", nodeId, q4[c], q5[c], dt0, dt2, h, MainVar.FuncPrefix);

                                // Feeder ids are fetched through MainVar.localDM rather than dm,
                                // then joined by commas for the sum template.
                                List<int> q = ARM.MainVar.localDM.ExecQryNE(qry2).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idfiders"])).ToList();

                                string fiders = String.Join(",", q);

                                try
                                {
                                    vol = dm.GetDoubleNE(writeS, "real_val", fiders, dt0, dt1);
                                } catch (Exception)
                                {
                                    vol = 0;
                                }
                                // Negative totals become 0 and the others are rounded to whole
                                // units before the delete and insert.
                                vol = vol < 0 ? 0 : Math.Round(vol, 0, MidpointRounding.AwayFromZero);
                                qry1 = String.Format("delete from t_nodeparam where idnode={0} and paramdenom ='{2}' AND dateval = {1} ", nodeId, dt0, paramZ);
                                try
                                {
                                    dm.ExecCommand(qry1);
                                } catch (Exception)
                                {
                                }
                                qry1 = String.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) \r\n" +
        "                                   values({0},'{3}','{1}',{2})", nodeId, vol, dt0, paramZ);
                                try
                                {
                                    dm.ExecCommand(qry1);
                                } catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a penalty table for bills of the node with b_d1 strictly between dtBegB and
        /// dtEndB that have at least one late payment. It appends one row per late payment still
        /// owing something, plus a total row, to a copy of dataT. That copy must have the columns
        /// colNR, colSR, colDP, colSP, colDF, colDay, colSD, colRate and colFine. The total, its
        /// words and the three dates are stored as IBS_FINE_* parameters dated dtEndB. With no such
        /// bill, the untouched copy is returned.
        /// </summary>
        public static DataTable GetFine(DM dm, string nodeId, DateTime dtBegB, DateTime dtEndB, DateTime dtFine, DataTable dataT)
        {

            DataTable ret = dataT.Copy();
            double fine;
            string beg = MainVar.DateToDateFormat(dtBegB.Date);
            string end = MainVar.DateToDateFormat(dtEndB.Date);
            // счета, оплаченные после срока оплаты
            string qry = String.Format("\r\n" +
          "select b1.id\r\n" +
          "from(ibs_bill b1 inner join ibs_bill_sub b2 on  b1.id = b2.id)\r\n" +
          "left join\r\n" +
          "(select noderef, dt, suma, month_index\r\n" +
         "  from ibs_pay " +
        "  where noderef= {0} and dt >= {1} and dt < {2} \r\n" +
       ") as p on b1.noderef = p.noderef and b_num = p.month_index\r\n" +
       "where b1.noderef = {0}  and par = 'ALLPAY'   and b_type in ('1','2','3','4','5','1П','1Р','2Р','3Р','4Р','5Р','1РП')  and b_d1 > {1}  and b_d1 < {2} and p.dt > d_pay\r\nand(cast(val as float)) > 0 \r\norder by b_date, dt", nodeId, beg, end);
            List<int> lstBills = new List<int>();
            // The first query only needs the ids of bills with a payment after d_pay dated in
            // [dtBegB, dtEndB). An empty result ends the method before anything is stored.
            if (dm.ExecQry(ds, "tBill", qry) && ds.Tables["tBill"].Rows.Count > 0)
            {
                lstBills = dm.ExecQryNE(qry).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).ToList();
            } else
            {
                return ret;
            }
            string v = String.Join(",", lstBills);

            // The second query lists every payment in the window for those bills, on-time ones
            // included, ordered by bill issue date and then payment date.
            qry = String.Format("\r\n" +
                "select b_num, val, cast (val as float) as vval, d_pay, p.dt, p.suma\r\n" +
                "from(ibs_bill b1 inner join ibs_bill_sub b2 on  b1.id = b2.id)\r\n" +
                "left join\r\n" +
                "(select noderef, dt, suma, month_index\r\n" +
                "  from ibs_pay " +
                "  where noderef= {0} and dt >= {1} and dt < {2} \r\n" +
                ") as p on b1.noderef = p.noderef and b_num = p.month_index\r\n" +
                "where b1.noderef = {0}  and par = 'ALLPAY'   and b_type in ('1','2','3','4','5','1П','1Р','2Р','3Р','4Р','5Р','1РП')  and b_d1 > {1}  and b_d1 < {2} \r\n" +
                "and(cast(val as float)) > 0   and b1.id in ({3})\r\n" +
                "order by b_date, dt", nodeId, beg, end, v);
            // KOEF_NBU is read as an integer and multiplies every fine.
            int loanRate = dm.GetNumberNE("select val from t_sysparam where paramname = 'KOEF_NBU' and paramtype = 17 ");
            if (dm.ExecQry(ds, "tBillPay", qry) && ds.Tables["tBillPay"].Rows.Count > 0)
            {
                int iCountDays = 0;
                double dbSumDay = 0;
                double dbSumFine = 0;
                double dbSumPay = 0;
                double dbSumFineAll = 0;
                double dbSumAllAll = 0;
                string sNum = "";
                string sNum1 = "";
                DateTime tmp1 = DateTime.Now;
                DateTime tmp2 = DateTime.Now;
                foreach (DataRow r in ds.Tables["tBillPay"].Rows)
                {
                    DataRow dr = ret.NewRow();
                    sNum = r["b_num"].ToString();
                    // Rows of one b_num are consecutive. dbSumPay, the amount already paid on the
                    // bill, therefore resets on a new number, and the bill columns are filled only
                    // on its first row.
                    dbSumPay = (sNum != sNum1) ? 0 : dbSumPay;
                    tmp1 = Convert.ToDateTime(r["d_pay"]);
                    tmp2 = Convert.ToDateTime(r["dt"]);
                    dr["colNR"] = sNum != sNum1 ? r["b_num"].ToString() : "";
                    dr["colSR"] = sNum != sNum1 ? Convert.ToDouble(r["vval"]).ToString("F2") : "";
                    dr["colDP"] = sNum != sNum1 ? Convert.ToDateTime(r["d_pay"]).ToString("dd.MM.yyyy") : "";
                    dr["colSP"] = Convert.ToDouble(r["suma"]).ToString("F2");
                    dr["colDF"] = Convert.ToDateTime(r["dt"]).ToString("dd.MM.yyyy");
                    iCountDays = (tmp2.Date - tmp1.Date).Days;
                    dr["colDay"] = iCountDays > 0 ? iCountDays.ToString() : "0";
                    if (iCountDays <= 0)
                    {
                        dbSumDay = 0;
                    } else
                    {
                        // The amount overdue at this payment is the full ALLPAY on the bill's
                        // first row, and later ALLPAY minus payments already seen. For example,
                        // 1000 paid as 600 then 400 gives 1000 then 400. On-time payments give 0
                        // but still count as paid.
                        dbSumDay = (sNum != sNum1) ? Convert.ToDouble(r["vval"].ToString()) : Convert.ToDouble(r["vval"].ToString()) - dbSumPay;
                    }
                    dbSumPay = dbSumPay + Convert.ToDouble(r["suma"].ToString());
                    dr["colSD"] = dbSumDay > 0 ? dbSumDay.ToString("F2") : "0.00";
                    string tmpStr1 = MainVar.DateToDateTimeFormat(tmp2);
                    // The rate is the ibs_tarif value with comp_ref -1 and class_ref 0 dated at or
                    // before the payment date.
                    string qry1 = String.Format("\r\n" +
                    "select val from ibs_tarif where comp_ref=-1 and class_ref=0 \r\n" +
                    "and dt = (select max(dt) from ibs_tarif where comp_ref=-1 and class_ref=0 and dt <= {0})", tmpStr1);

                    dbSumFine = dm.GetDoubleNE(qry1);
                    dr["colRate"] = dbSumFine.ToString();
                    // Fine = amount × rate / 100 × loanRate / 365 × days late, rounded to cents.
                    // For example, 1000 at rate 10 with loanRate 2 and 73 days gives 40.00.
                    fine = dbSumDay > 0 ? dbSumDay * dbSumFine / 100 * loanRate / 365 * iCountDays : 0;
                    fine = (double)Math.Round((decimal)fine, 2, MidpointRounding.AwayFromZero);
                    dr["colFine"] = fine.ToString("F2");
                    dbSumFineAll += fine;
                    dbSumAllAll += dbSumDay;

                    sNum1 = sNum;
                    // Only rows with a positive overdue amount are shown, but the totals and the
                    // running paid amount are updated for every row.
                    if (dbSumDay > 0)
                    {
                        ret.Rows.Add(dr);
                    }

                }

                // add all stroke
                DataRow r1 = ret.NewRow();
                // The total row takes its label from CommonResource.cSumAll and holds the summed
                // overdue amounts and fines.
                r1["colNR"] = ARM.Properties.CommonResource.cSumAll;
                r1["colSD"] = dbSumAllAll.ToString("F2");
                r1["colFine"] = dbSumFineAll.ToString("F2");
                ret.Rows.Add(r1);
                // The word form of the total comes from NumByWords.UkrPhrase. Every IBS_FINE_*
                // value is replaced by delete then insert, and errors are swallowed.
                string moneyFromNum = ARM.NumByWords.UkrPhrase(Convert.ToDecimal(dbSumFineAll));
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_VAL");
                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                qry = String.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) \r\n" +
                    "                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_VAL", dbSumFineAll.ToString("F2"), end);

                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_VAL_WORDS");
                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                // Quotes are doubled because the words go inside '{2}'.
                moneyFromNum = moneyFromNum.Replace("'", "''");
                qry = String.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) \r\n" +
                    "                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_VAL_WORDS", moneyFromNum, end);

                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_DTBEG");
                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                // The three dates are stored as ToShortDateString text, whose format follows the
                // current culture.
                qry = String.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) \r\n" +
                    "                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_DTBEG", dtBegB.ToShortDateString(), end);

                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_DTEND");
                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                qry = String.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) \r\n" +
                   "                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_DTEND", dtEndB.ToShortDateString(), end);

                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                qry = String.Format("delete from t_nodeparam where idnode = {0} and paramdenom = '{1}' ", nodeId, "IBS_FINE_DTFINE");
                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
                qry = String.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) \r\n" +
                   "                                   values({0}, '{1}','{2}',{3})", nodeId, "IBS_FINE_DTFINE", dtFine.ToShortDateString(), end);

                try
                {
                    dm.ExecCommand(qry);
                } catch (Exception)
                {
                }
            }
            return ret;
        }
    }
}
