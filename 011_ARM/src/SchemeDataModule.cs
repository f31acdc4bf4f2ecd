/*
 * Stores and reads schematic diagrams in the sh_groups, sh_schema, sh_elements and sh_datas
 * tables, moves scheme images between files and BLOB columns, and builds the text and alarm state
 * shown for each diagram element. Every method goes through the static localDM field, so SetDM or
 * ConnectToDB has to run before anything else. Read methods return a DataTable, or null when any
 * exception is caught. Write methods report failure as false or -1. GetElemData creates one nested
 * DataType per data row; its GetData queries the measurement tables and may change State through
 * the limit checks, and the caller reads State afterwards. SQL dialect branches follow
 * Config.Instance.DB_TYPE ("PG", "MS", "ORA") and MainVar helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Data;
using Npgsql;
using System.Data.OleDb;
using Oracle.DataAccess.Client;
using ARM.Properties;

namespace ARM
{
    public class SchemeDataModule
    {
        /// <summary>
        /// ConnectToDB passes this value to MainVar.CheckVersion together with the MIN_VERS_SCHEME
        /// parameter name. When that check returns false, the connection attempt is reported as
        /// failed even though the password check passed.
        /// </summary>
        private const string MIN_DB_VERSION = "3.4.3";

        /// <summary>
        /// Shared by every static method here and by the nested DataType class. It is replaced by
        /// SetDM or ConnectToDB, and every query in this file reads whatever instance is current at
        /// call time.
        /// </summary>
        public static DM localDM;

        /// <summary>
        /// Lets a caller hand in an instance it already holds, so ConnectToDB's password prompt and
        /// connect step are skipped. MainVar.localDM is not updated here, unlike in ConnectToDB.
        /// </summary>
        public static void SetDM(DM _dm)
        {
            localDM = _dm;
        }

        /// <summary>
        /// Three steps run in order: password check, then connect, then version check. A nonzero
        /// Pwd.CheckPwd result skips the connect step and returns false. An exception while
        /// connecting returns false at once. After a good connect, the schema version must pass
        /// CheckVersion. Only then is DB_VERS read and CriticalUpdate run, and the method returns
        /// true.
        /// </summary>
        public static bool ConnectToDB()
        {
            //проверка пароля!!!
            bool passok = true;
            if (Pwd.CheckPwd("", "", true, 5, true, null) != 0)
                passok = false;
            else
            {
                //подключение к базе
                try
                {
                    // The new instance is stored both here and in MainVar.localDM, so code outside
                    // this class sees the same connection.
                    localDM = new DM();
                    localDM.Connect();
                    MainVar.localDM = localDM;
                }
                catch
                {
                    return false;
                }
            }
            //проверяем версию базы
            if (passok)
            {
                if (!MainVar.CheckVersion("MIN_VERS_SCHEME", MIN_DB_VERSION))
                    passok = false;
                else
                {
                    // DB_VERS has to be assigned before CriticalUpdate, which parses it with new
                    // Version. Reordering these two lines would make CriticalUpdate parse the
                    // previous or empty value.
                    MainVar.DB_VERS = MainVar.GetParamStr("DB_VERSION");
                    CriticalUpdate();
                }
            }
            return passok;
        }

        /// <summary>
        /// Runs only when the stored DB_VERSION is below 2.9.3 as compared by System.Version, so
        /// 2.9.2 qualifies and 2.10.0 does not. It replaces system parameter 213 with a
        /// DATATYPE_FIDER row that takes its value and description from resource strings.
        /// </summary>
        private static void CriticalUpdate()
        {
            if (new Version(MainVar.DB_VERS) < new Version("2.9.3"))
            {
                // устанавливаем единицы измерения для фидеров
                try
                {
                    // The delete runs first so the insert cannot clash with an existing row 213.
                    // Any failure is swallowed, so connecting still succeeds when this update
                    // cannot be applied.
                    localDM.ExecCommand(
                    @"
                    delete from t_sysparam where idparam = 213;
                    insert into t_SysParam (idParam, ParamType, ParamName, Val, ParamDescr)
                      values (213,2,'DATATYPE_FIDER','" + CommonResource.cFreq1 + "','" + CommonResource.cDataTypeFider + "');");
                }
                catch { }
            }
        }

        //Группы схем
        public static DataTable GetGroups()
        {
            // Ordering by the parent id gr_gid and then by name gives rows grouped under their
            // parent, ready for building a tree. Any failure returns null, so callers must check
            // for it.
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "groups",
                    "select * from sh_groups order by gr_gid, gr_name");
                return myDs.Tables["groups"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns only the direct children of group gid, not deeper descendants. DeleteGroup uses
        /// the same parent column to refuse deleting a group that still has children.
        /// </summary>
        public static DataTable GetGroupGroups(int gid)
        {
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "groups",
                    "select * from sh_groups where gr_gid = {0} order by gr_gid, gr_name", gid);
                return myDs.Tables["groups"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Схемы в группе
        public static DataTable GetGroupSchemes(string group_id)
        {
            // The constant 0 column named devtype gives scheme rows the same column that
            // GetSchemeElements computes for elements. group_id is inserted into the SQL text
            // unquoted, so it must be a numeric string.
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "schemes",
                    "select s_id, s_gid, s_name, s_imgname, 0 devtype from sh_schema where s_gid = {0} order by s_name",
                    group_id);
                return myDs.Tables["schemes"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Элементы схемы
        public static DataTable GetSchemeElements(string scheme_id)
        {
            // devtype holds the idtypeschet of the t_schet row whose idschet equals el_realid, or
            // 0 when there is no such row, for example for switches or groups. Rows are ordered by
            // element type and then real id.
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "elms",
@"select * , coalesce ((select idtypeschet from t_schet where idschet = el_realid),0) devtype from sh_elements where el_sid = {0} order by el_type, el_realid",
                    scheme_id);
                return myDs.Tables["elms"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        //типы информации
        public static DataTable GetDatas(ElmType type)
        {
            // Returns the generic DATATYPE_METER and DATATYPE_FIDER parameter rows plus the row
            // whose name Funcs.Type2ParamName gives for this element type. If that name matches
            // nothing, only the two generic rows come back.
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "datas", @"SELECT * FROM t_sysparam WHERE paramname in ('DATATYPE_METER', 'DATATYPE_FIDER', '{0}') ORDER BY paramname",
                    Funcs.Type2ParamName(type));
                return myDs.Tables["datas"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        //информация в элементе схемы
        public static DataTable GetDatas(string eid)
        {
            // The LEFT JOIN keeps every data row of the element even when no t_sysparam row
            // matches d_type; d_txt is then null for that row.
            try
            {
                DataSet myDs = new DataSet();
                string cmd = @"
SELECT d.*, p.val as d_txt
FROM sh_datas d
LEFT JOIN (SELECT idparam, val FROM t_sysparam) p ON (p.idparam = d.d_type)
WHERE d.d_eid = {0}";
                localDM.ExecQry(myDs, "datas", cmd, eid);
                return myDs.Tables["datas"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        //данные схемы по коду схемы
        public static DataTable GetScheme(string s_id)
        {
            // The WHERE join with sh_groups adds gr_name but drops a scheme whose s_gid matches no
            // group, so such a scheme returns an empty table rather than null.
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "schemes",
                    "select s_id, s_gid, s_name, s_imgname, gr_name from sh_schema, sh_groups where sh_schema.s_gid = sh_groups.gr_id and s_id = {0} order by s_name",
                    s_id);
                return myDs.Tables["schemes"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        //данные элемента по коду элемента
        public static DataTable GetElem(string eid)
        {
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "elem",
                    "select * from sh_elements where el_id = {0}",
                    eid);
                return myDs.Tables["elem"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        //реальные данные
        public static DataTable GetRealElem(string realid, ElmType type, ref string name)
        {
            try
            {
                DataSet myDs = new DataSet();
                switch (type)
                {
                    case ElmType.etNone:
                        localDM.ExecQry(myDs, "result",
                                "select {0}", realid);
                        name = realid;
                        break;
                    case ElmType.etMeter:
                    case ElmType.etInvertor:
                    case ElmType.etMeasurer:
                        localDM.ExecQry(myDs, "result",
                            "select * from t_schet where idschet = {0}",
                            realid);
                        // If no row comes back, name keeps the value the caller passed in.
                        if (myDs.Tables["result"] != null && myDs.Tables["result"].Rows.Count > 0)
                            name = myDs.Tables["result"].Rows[0]["serial"].ToString();
                        //если явл. РП то возьм. имя фидера
                        if (name == "0")
                            name = localDM.GetStringNE("SELECT namefider FROM t_fiders WHERE idfiders = (select idfiders from t_schet where idschet = {0})", realid);
                        break;
                    case ElmType.etSwitch:
                        localDM.ExecQry(myDs, "result",
                           "select * from t_switch where sw_id = {0}",
                           realid);
                        if (myDs.Tables["result"] != null && myDs.Tables["result"].Rows.Count > 0)
                            name = myDs.Tables["result"].Rows[0]["sw_name"].ToString();
                        break;
                    case ElmType.etFider:
                        localDM.ExecQry(myDs, "result",
                           "select * from t_fiders where idfiders = {0}",
                           realid);
                        if (myDs.Tables["result"] != null && myDs.Tables["result"].Rows.Count > 0)
                            name = myDs.Tables["result"].Rows[0]["namefider"].ToString();
                        break;
                    case ElmType.etGroup:
                        localDM.ExecQry(myDs, "result",
                           "select * from gr_descr where idgr = {0}",
                           realid);
                        if (myDs.Tables["result"] != null && myDs.Tables["result"].Rows.Count > 0)
                            name = myDs.Tables["result"].Rows[0]["namegr"].ToString();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("type");
                }
                return myDs.Tables["result"];
            }
            catch (Exception)
            {
            }
            name = "";
            return null;
        }

        //добавление схемы
        public static bool InsertScheme(String name, String gid, String imgpath, ref String id)
        {
            try
            {
                // The value from GetMaxInt is used directly as the new s_id and is written back
                // through id before the insert. The caller therefore receives the id even if a
                // later step fails.
                id = localDM.GetMaxInt("s_id", "sh_schema").ToString();
                localDM.ExecCommand("insert into sh_schema (s_id, s_gid, s_name) values ({0},{1},'{2}')", id, gid, SqlText(name));
                // The image UPDATE keeps {0} and {1} as slots for Img2Blob. {0} becomes the
                // dialect's BLOB parameter marker and {1} the quoted file name; id is concatenated
                // now. A null imgpath makes Img2Blob throw, which ends in the error dialog and a
                // false result.
                Img2Blob(imgpath, "update sh_schema set s_image = {0}, s_imgname = '{1}' where s_id=" + id);
                return true;
            }
            catch (Exception ex)
            {
                new ErrForm(CommonResource.cAddScheme, CommonResource.cErrAddScheme, ex.ToString()).ShowDialog();
                return false;
            }
        }

        //обновление схемы
        public static bool UpdateScheme(string id, string name, string gid, string imgpath)
        {
            try
            {
                // Name and group are written first and the image second. If the image cannot be
                // read, the method returns false, but the new name and group are already stored.
                localDM.ExecCommand("update sh_schema set s_gid = {0}, s_name = '{1}' where s_id = {2}", gid, SqlText(name), id);
                Img2Blob(imgpath, "update sh_schema set s_image = {0}, s_imgname = '{1}' where s_id=" + id);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //удаление схемы по коду
        public static bool DeleteScheme(string id)
        {
            try
            {
                // Deletion goes from the bottom up: data items, then elements, then the scheme.
                // Each lower row is removed while the subquery that finds it can still reach its
                // parent. There is no transaction here, so a failure part way leaves the earlier
                // deletes in place.
                localDM.ExecCommand("delete from sh_datas where d_eid in (select el_id from sh_elements where el_sid = {0})", id);
                localDM.ExecCommand("delete from sh_elements where el_sid = {0}", id);
                localDM.ExecCommand("delete from sh_schema where s_id = {0}", id);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //удаление группы по коду
        public static bool DeleteGroup(string gid)
        {
            try
            {
                // A group with child groups is never deleted; false is returned before anything
                // changes, the same result as a database failure. Only schemes directly in this
                // group are removed below, which is enough because there are no child groups.
                if (localDM.GetNumber("select count(gr_id) from sh_groups where gr_gid = {0}", gid) > 0)
                    return false;
                // The same bottom-up order as DeleteScheme, one level deeper: data items,
                // elements, schemes, then the group row itself.
                localDM.ExecCommand("delete from sh_datas where d_eid in (select el_id from sh_elements where el_sid in (select s_id from sh_schema where s_gid ={0}))", gid);
                localDM.ExecCommand("delete from sh_elements where el_sid in (select s_id from sh_schema where s_gid ={0})", gid);
                localDM.ExecCommand("delete from sh_schema where s_gid ={0}", gid);
                localDM.ExecCommand("delete from sh_groups where gr_id = {0}", gid);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //экранирование строки для вставки в sql
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. For
            // example, O'Neil becomes O''Neil. Null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        //Добавление изображения в бд
        public static void Img2Blob(string path, string sql)
        {
            if (path == null) throw (new Exception("Invalid path"));
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] Buffer = new byte[fs.Length];
            fs.Read(Buffer, 0, Buffer.Length);
            fs.Close();
            // Execute the SQL command with the placeholders replaced
            if (Config.Instance.DB_TYPE == "PG")
            {
                // Npgsql binds by name here: the ":blob" text placed in the SQL matches the
                // parameter name, and its type is Bytea.
                NpgsqlCommand Command = new NpgsqlCommand(String.Format(sql, ":blob", SqlText(Path.GetFileName(path))), localDM.DBCon as NpgsqlConnection);
                NpgsqlParameter Param = new NpgsqlParameter(":blob", NpgsqlTypes.NpgsqlDbType.Bytea);
                Param.Value = Buffer;
                Command.Parameters.Add(Param);
                Command.ExecuteNonQuery();
            }
            if (Config.Instance.DB_TYPE == "MS")
            {
                // OLE DB binds by position, so the SQL gets a "?" placeholder and the parameter
                // name has no effect on matching. The bytes go as LongVarBinary with their full
                // length.
                OleDbCommand Command = new OleDbCommand(String.Format(sql, "?", SqlText(Path.GetFileName(path))), localDM.DBCon as OleDbConnection);
                OleDbParameter Param = new OleDbParameter("@BLOBData", OleDbType.LongVarBinary, Buffer.Length, ParameterDirection.Input,
                    false, 0, 0, null, DataRowVersion.Current, Buffer);
                Command.Parameters.Add(Param);
                Command.ExecuteNonQuery();
                return;
            }
            // This branch is chosen by MainVar.cDB_TYPE, while the two branches above use
            // Config.Instance.DB_TYPE.
            if (MainVar.cDB_TYPE == "ORA")
            {
                OracleCommand Command = new OracleCommand(String.Format(sql, ":blob", SqlText(Path.GetFileName(path))), (OracleConnection)localDM.DBCon);
                OracleParameter Param = new OracleParameter(":blob", OracleDbType.Blob);
                Param.Value = Buffer;
                Command.Parameters.Add(Param);
                Command.ExecuteNonQuery();
            }
        }

        //Достать изображение из бд
        public static int Blob2Image(string path, string sql, bool useCache)
        {
            if (path == null) { return -1; }
            if (!Directory.Exists(Path.GetDirectoryName(path))) { Directory.CreateDirectory(Path.GetDirectoryName(path)); }
            // With useCache, any existing file counts as current and the database is never
            // queried, so a changed image is only fetched when the file is missing.
            if (useCache && File.Exists(path)) { return 0; }
            byte[] Buffer = null;
            if (Config.Instance.DB_TYPE == "PG")
            {
                try
                {
                    // Open the connection, create the command and return the result
                    NpgsqlConnection Connection = localDM.DBCon as NpgsqlConnection;
                    // The query must return a single bytea value; ExecuteScalar takes the first
                    // column of the first row, and the cast throws when the value is not a byte
                    // array, which also yields code 2. The shared connection is closed after the
                    // read.
                    Buffer = (byte[])new NpgsqlCommand(sql, Connection).ExecuteScalar();
                    Connection.Close();
                }
                catch
                {
                    return 2;
                }
            }
            if (Config.Instance.DB_TYPE == "MS")
            {
                try
                {
                    Buffer = (byte[])localDM.GetObject(sql);
                }
                catch (Exception)
                {
                    return 3;
                }
            }
            if (Config.Instance.DB_TYPE == "ORA")
            {
                try
                {
                    Buffer = (byte[])new OracleCommand(sql, (OracleConnection)localDM.DBCon).ExecuteScalar();
                }
                catch
                {
                    return 4;
                }
            }
            // Write the returned byte array to a file
            try
            {
                // FileMode.Create overwrites an existing file. If no dialect branch matched,
                // Buffer is still null, Write throws, and code 1 is returned.
                FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                fs.Write(Buffer, 0, Buffer.Length);
                // Close the file
                fs.Close();
                return 0;
            }
            catch
            {
                return 1;
            }
        }

        //зн. элемента
        public static string GetElemName(int type, string realid)
        {
            string str;
            try
            {
                switch (type)
                {
                    case 1:
                        {
                            string meterSearch = "";
                            meterSearch = localDM.GetStringNE("select serial from t_schet where idschet = {0}", realid);
                            // As in GetRealElem, serial "0" means the meter is shown through its
                            // feeder. For example, feeder "F-12" gives the RP resource text
                            // followed by " - F-12" instead of a serial.
                            if (meterSearch == "0")
                            {
                                meterSearch = localDM.GetStringNE("select namefider from t_fiders where idfiders = (select idfiders from t_schet where idschet = {0})",
                                           realid);
                                //name = НП+namefider
                                str = CommonResource.sRP + " - " + meterSearch;
                            }
                            else
                            {
                                str = CommonResource.cMeter + " sn-" + meterSearch;
                            }
                        }
                        break;
                    case 6:
                        str = CommonResource.cMeasurer + " sn-" + localDM.GetStringNE(
                                "select serial from t_schet where idschet = {0}", realid);
                        break;
                    case 5:
                        // Unlike meter and measurer, the inverter serial is wrapped in single
                        // quotes, for example "sn-'123'" rather than "sn-123".
                        str = String.Format("{0} sn-'{1}'", CommonResource.cInvertor, localDM.GetStringNE(
                            "SELECT serial FROM t_schet WHERE idschet = {0}", realid));
                        break;
                    case 3:
                        str = CommonResource.cFider + " '" + localDM.GetStringNE(
                                "select namefider from t_fiders where idfiders = {0}", realid) + "'";
                        break;
                    case 2:
                        str = CommonResource.cSwitch + " '" + localDM.GetStringNE(
                                "select sw_name from t_switch where sw_id = {0}", realid) + "'";
                        break;
                    case 4:
                        str = CommonResource.cGroup + " '" + localDM.GetStringNE(
                                "select namegr from gr_descr where idgr = {0}", realid) + "'";
                        break;
                    default:
                        throw new Exception();
                }
            }
            catch (Exception)
            {
                str = CommonResource.cUnknowElem;
            }
            return str;
        }

        //инф. элемента в зависимости от типов
        //строки и значения
        public static ArrayList GetElemData(int elmId, int realid)
        {
            ArrayList res = new ArrayList(); // в 1 и 2 4 и 5 3 и 6 ...
            try
            {
                DataSet myDs = new DataSet();
                localDM.ExecQry(myDs, "datas", "select *, " +
                        "coalesce((select idtypeschet from t_schet where {1} = idschet),0 ) devtype " +
                        "from sh_datas where d_eid = {0}",
                    elmId, realid);
                // If an exception occurs part way, the triples already added stay and one error
                // triple is appended. The list length therefore stays a multiple of three, and
                // callers can always step by three.
                foreach (DataRow dr in myDs.Tables["datas"].Rows)
                {
                    int type = int.Parse(dr["d_type"].ToString());
                    int devtype = int.Parse(dr["devtype"].ToString());
                    DataType obj = new DataType(type, realid, devtype);
                    string capt = dr["d_caption"].ToString();
                    // For type -1, the caption is a format string for the raw value. A caption
                    // without "{0" is replaced with "{0}". For example, caption "T" becomes "{0}"
                    // and shows only the value, while "T={0}" with value 21 shows "T=21".
                    if (type == -1)
                    {
                        if (string.IsNullOrEmpty(capt) || !capt.Contains("{0"))
                            capt = "{0}";
                        capt = string.Format(capt, obj.GetData());
                    }
                    else
                    {
                        // For other types, a non-empty caption gets a colon and a line break, and
                        // then the value. Appending obj calls ToString, which runs GetData.
                        if (!String.IsNullOrEmpty(capt))
                            capt += ":\r\n";
                        capt += obj;
                    }
                    res.Add(capt);
                    res.Add(dr["d_hdirect"].ToString());
                    // State must be read after GetData has run in one of the two branches above,
                    // because GetData is where the limit and switch checks set it.
                    res.Add(obj.State);
                }
            }
            catch (Exception ex)
            {
                res.Add(ex.ToString());
                res.Add(0);
                res.Add(ElemState.Normal);
            }
            return res;
        }

        #region операции с элементами
        //добавляем элемент схемы
        public static int InsertElement(string sid, int realid, int type,
                                  int x1, int x2, int y1, int y2)
        {
            try
            {
                // An empty sid is turned into an exception, so the caller gets -1 instead of an
                // INSERT with an empty value. A null sid also fails here and likewise returns -1.
                if (sid.Length == 0)
                    throw new Exception();
                // The GetMaxInt result is used as the new el_id and returned on success. -1 is the
                // only failure value, so callers can test for it directly.
                int id = localDM.GetMaxInt("el_id", "sh_elements");
                localDM.ExecCommand(
                    "insert into sh_elements (el_id, el_sid, el_realid, el_type, el_x1, el_x2, el_y1, el_y2)  values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
                    id, sid, realid, type, x1, x2, y1, y2
                    );
                return id;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        //доб. группы
        public static int InsertGroup(string gid, string name)
        {
            try
            {
                // gid is written unquoted as gr_gid, the parent group id that GetGroupGroups and
                // DeleteGroup filter on.
                int id = localDM.GetMaxInt("gr_id", "sh_groups");
                localDM.ExecCommand(
                    "insert into sh_groups (gr_id, gr_name, gr_gid) values ({0}, '{1}', {2})",
                    id, SqlText(name), gid);
                return id;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Renames the group and moves it under parent gid in one statement, returning
        /// ExecCommand's own result. False also covers any exception.
        /// </summary>
        public static bool UpdateGroup(int id, string gid, string name)
        {
            try
            {
                return localDM.ExecCommand("update sh_groups set gr_name = '{0}', gr_gid={1} where gr_id={2}",
                                           SqlText(name), gid, id);
            }
            catch (Exception)
            {
                return false;
            }
        }

        //доб. инф.
        public static int InsertDatas(int eid, ArrayList hdirect, ArrayList captions, ArrayList types)
        {
            try
            {
                int i = 0;
                int id = localDM.GetMaxInt("d_id", "sh_datas");
                for (i = 0; i < types.Count; i++)
                {
                    localDM.ExecCommand(
                        "insert into sh_datas (d_id, d_eid, d_type, d_hdirect, d_caption) values ({0},{1},{2},{3},'{4}')",
                        id++, eid, types[i], hdirect[i], SqlText(Convert.ToString(captions[i])));
                }
                return i;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        //удаляем элем.
        public static bool DeleteElement(string id)
        {
            try
            {
                // Both the element and its data rows are removed. The second delete matches d_eid
                // against the same id, so its outcome does not depend on the first.
                localDM.ExecCommand("delete from sh_elements where el_id={0}", id);
                localDM.ExecCommand("delete from sh_datas where d_eid={0}", id);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Returns etype for the feeder. Elsewhere in this file, results from GetNumberNE are
        /// compared with int.MinValue to detect a missing row.
        /// </summary>
        public static int GetFiderEType(int id)
        {
            return localDM.GetNumberNE("SELECT etype FROM t_fiders WHERE idfiders = {0}", id);
        }

        /// <summary>
        /// Produces the display value of one data item, selected by the data type code, for one
        /// element. Each instance is built per call in GetElemData and holds no connection of its
        /// own; every query goes through the outer static localDM.
        /// </summary>
        public class DataType
        {
            /// <summary>
            /// Holds the element's real id as passed in; most cases treat it as a t_schet idschet,
            /// while the group cases 83, 84 and 117 treat it as a gr_sostav idgr and case 79 as a
            /// switch id.
            /// </summary>
            private readonly int id;
            /// <summary>
            /// Starts as Normal. Only cases -1 (with DevType 1000), 79, and the limit checks
            /// reached from 83, 112 to 115 and 117 change it.
            /// </summary>
            public ElemState State { get; private set; }
            public int DevType { get; private set; }

            /// <summary>
            /// The sh_datas d_type code that selects a branch of the switch in GetData.
            /// </summary>
            private readonly int type = -1;

            public DataType(int datatype, int realid, int devtype)
            {
                type = datatype;
                id = realid;
                State = ElemState.Normal;
                DevType = devtype;
            }

            /// <summary>
            /// Returns the GetData result as a string. Each call runs the queries again and may
            /// change State again.
            /// </summary>
            public override String ToString()
            {
                return GetData().ToString();
            }

            //для отображения данных в различных объектах
            public object GetData()
            {
                DataSet myDs = new DataSet();
                object retdata = "";
                string str;
                switch (type)
                {
                    case -1: // всплывающие подсказки
                        // Takes the first channel row for the meter's feeder and the newest
                        // d_quality value for that channel. MainVar.PrefixTop(1) and
                        // SuffixLimit(1) are spliced in before the selected column and after the
                        // ORDER BY, the two places where dialects put a row limit.
                        DataTable dt = localDM.ExecQryNE("select cname, (select {1} val from d_quality where dr = c.dr and idfiders = s.idfiders order by dt desc {2}) from t_schet s, channels_get( idfiders) c where idschet = {0}", id, MainVar.PrefixTop(1), MainVar.SuffixLimit(1));
                        // For DevType 1000, the reading sets State to Off when the value is "0"
                        // and Normal otherwise, and nothing is returned as text. For other
                        // devices, a non-null value is returned as is.
                        if(DevType == 1000)
                        {
                            State = dt != null && dt.Rows.Count > 0 && dt.Rows[0][1].ToString() == "0" ? ElemState.Off : ElemState.Normal;
                        }
                        else
                            if (dt != null && dt.Rows.Count > 0 && dt.Rows[0][1] != DBNull.Value)
                                retdata = dt.Rows[0][1];
                        break;
                    case 75: // общие автосчитывания
                        // The time of day is compared with midnight, so readings taken exactly at
                        // 00:00:00 are skipped. MS needs convert with style 108, and the other
                        // dialects use to_char.
                        string timeExpr = Config.Instance.DB_TYPE == "MS"
                                    ? "convert(varchar,a.dt,108)" : "to_char(a.dt,'hh24:mi:ss')";
                        if (localDM.ExecQry(myDs, "autoread",
                                "select a.* from d_autoread a, t_schet m where m.idfiders = a.idfiders and m.idschet = {0} and {1}!='00:00:00'and dt = (select max(dt) from d_autoread aa where aa.idfiders = m.idfiders)",
                                id, timeExpr))
                        {
                            // Only the newest reading time for the feeder is kept by the max(dt)
                            // subquery. The date is printed once from the first row, followed by
                            // one line per direction with its zn1 value.
                            if (myDs.Tables["autoread"].Rows.Count > 0)
                                retdata += CommonResource.cDate + " " + myDs.Tables["autoread"].Rows[0]["dt"] + "\r\n";
                            foreach (DataRow dr in myDs.Tables["autoread"].Rows)
                            {
                                retdata += String.Format("{0} {1} \r\n", Funcs.Dr2Str(dr["dr"].ToString()), dr["zn1"]);
                            }
                        }
                        break;
                    case 76: // расход
                        // Sums real_val per direction over today only, from midnight up to but not
                        // including tomorrow's midnight.
                        if (localDM.ExecQry(myDs, "potr", "select sum(real_val) as summ, dr from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0}) and dt >= {1} and dt < {2} group by dr order by dr",
                                            id, MainVar.DateToDateFormat(DateTime.Today), MainVar.DateToDateFormat(DateTime.Today.AddDays(1))))
                        {
                            retdata += CommonResource.cDate + " " + DateTime.Today.ToShortDateString() + "\r\n";
                            foreach (DataRow dr in myDs.Tables["potr"].Rows)
                            {
                                retdata += String.Format("{0} {1} \r\n", Funcs.Dr2Str(dr["dr"].ToString()), dr["summ"]);
                            }
                        }
                        break;
                    case 77: // суммарное активное мгновенное
                        //Проверяем фидер это или нет
                        int idFider = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (idFider == int.MinValue)
                            break;
                        // The list passed in is discarded here; only the formatted text is used.
                        retdata += GetActivePowerForFider(idFider, new List<object>());
                        break;
                    case 78: // тип амперметра фидера
                        retdata += "[" + localDM.GetStringNE(
                            "select etype from t_fiders where idfiders=(select idfiders from t_schet where idschet = {0})",
                            id) + "]";
                        break;
                    case 79: // состояние выключателя
                        str = localDM.GetStringNE(
                            "select sw_state from t_switch where sw_id={0}", id);
                        if (str == "0") State = ElemState.Off;
                        str = (str == "0") ? CommonResource.cOff1 : CommonResource.cOn1;
                        retdata += str + "\r\n";
                        break;
                    case 80: // суммарное реактивное мгновенное
                        //Проверяем фидер это или нет
                        int id80Fider = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (id80Fider == int.MinValue)
                            break;
                        retdata += GetReactivePowerForFider(id80Fider, new List<object>());
                        break;
                    case 81: //мгновенные величины
                        if (localDM.ExecQry(myDs, "potr", "select * from d_multim where idfiders = "
                                + "(select idfiders from t_schet where idschet = {0}) and dt = "
                                + "(select max(dt) from d_multim where d_multim.idfiders = "
                                + "(select idfiders from t_schet where idschet = {0}))", id)
                            && myDs.Tables["potr"].Rows.Count > 0)
                        {
                            DataRow dr = myDs.Tables["potr"].Rows[0];
                            // The phase angles are passed directly to Math.Cos, which expects
                            // radians. For example, a stored 0.5 gives CosA = 0.8776.
                            float p = float.Parse(dr["pfanga"].ToString());
                            float p2 = float.Parse(dr["pfangb"].ToString());
                            float p3 = float.Parse(dr["pfangc"].ToString());
                            double v = Math.Cos(p);
                            double v2 = Math.Cos(p2);
                            double v3 = Math.Cos(p3);
                            retdata += CommonResource.cDate + " " + dr["dt"] + ":\r\n";
                            retdata += "CosA = " + v.ToString("F04") + "\r\n";
                            retdata += "CosB = " + v2.ToString("F04") + "\r\n";
                            retdata += "CosC = " + v3.ToString("F04") + "\r\n";
                        }
                        break;
                    case 83: // суммарное 30 минутное
                        // Adds the three-phase power of every feeder in the group, using the
                        // latest reading of each. Directions 1 and 3 use active power, and the
                        // others use reactive power. A feeder with znak 1 is added; any other znak
                        // is subtracted.
                        List<Object> values = new List<object>();
                        double powerGroup = 0.0;
                        DateTime dtGroup = DateTime.MinValue;
                        DataTable idFiders = localDM.ExecQryNE("select * from gr_sostav where idgr = {0}", id);
                        if (idFiders != null)
                        {
                            foreach (DataRow row in idFiders.Rows)
                            {
                                int idGroupFider = Convert.ToInt32(row["idfiders"]);
                                int typeFider = Convert.ToInt32(row["dr"]);
                                int znak = Convert.ToInt32(row["znak"]);
                                values.Clear();
                                if (typeFider == 1 || typeFider == 3)
                                {
                                    GetActivePowerForFider(idGroupFider, values);
                                }
                                else
                                {
                                    GetReactivePowerForFider(idGroupFider, values);
                                }
                                // Fewer than four values means that feeder had no reading. The
                                // whole group result is then dropped, and the break leaves only
                                // the foreach loop, not the switch.
                                if (values.Count < 4)
                                {
                                    dtGroup = DateTime.MinValue;
                                    break;
                                }
                                double sumValues = (double) values[1] + (double) values[2] + (double) values[3];
                                DateTime dtRow = (DateTime)values[0];
                                powerGroup += znak == 1 ? sumValues : -sumValues;

                                // Each feeder's time must lie within five minutes of the latest
                                // time seen so far. For example, readings at 10:00 and 10:03 are
                                // kept (dtGroup becomes 10:03), but a third at 10:10 differs by 7
                                // minutes and drops the result.
                                if (dtGroup != DateTime.MinValue)
                                {
                                    if (Math.Abs(((dtGroup - dtRow)).TotalMinutes) > 5)
                                    {
                                        dtGroup = DateTime.MinValue;
                                        break;
                                    }
                                }
                                if (dtRow > dtGroup)
                                    dtGroup = dtRow;
                            }
                        }
                        // dtGroup is still DateTime.MinValue when the group has no members, when a
                        // member has no reading, or when the times spread too far. In all three
                        // cases nothing is shown and State is not checked.
                        if (dtGroup != DateTime.MinValue)
                        {
                            retdata += CommonResource.cDate + " " + dtGroup + "\r\n";
                            retdata += CommonResource.cValue + " " + powerGroup.ToString("F04") + "\r\n";
                            CheckLastPower30Value(powerGroup, id, dtGroup);
                        }
                        break;
                    case 84: // суммарный расход
                        myDs = new DataSet();

                        // Multiplies each half-hour value by the member's znak before summing over
                        // today. The aggregate returns one row even when nothing matches, with a
                        // null sum that prints as empty.
                        if (localDM.ExecQry(myDs, "potr",
                                            "select sum(d.real_val*gr.znak) as summ from d_gr30 d, gr_sostav gr where gr.dr = d.dr and gr.idfiders=d.idfiders and gr.idgr = {0} and d.dt >= {1} and d.dt < {2}",
                                            id, MainVar.DateToDateFormat(DateTime.Today), MainVar.DateToDateFormat(DateTime.Today.AddDays(1))))
                        {
                            retdata += CommonResource.cDate + " " + DateTime.Today.ToShortDateString() + "\r\n";
                            retdata += String.Format("{0} \r\n", myDs.Tables["potr"].Rows[0]["summ"]);
                        }
                        break;
                    case 112: // Расход активной энергии
                        // Takes the newest direction-1 half-hour value for the meter's feeder,
                        // shows it, and checks it against the power limit under the code "AP".
                        // Cases 113 to 115 repeat this for directions 2 to 4 with the codes AM, RP
                        // and RM.
                        DataTable dtApi = localDM.ExecQryNE("select real_val, dt from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0}) and dt =  (select max(dt) from d_gr30 where d_gr30.idfiders =  (select idfiders from t_schet where idschet = {0}) and dr = 1) and dr = 1", id);
                        if (dtApi != null && dtApi.Rows.Count > 0)
                        {
                            double mRtt = double.Parse(dtApi.Rows[0][0].ToString());
                            retdata += mRtt.ToString("F04") + "\r\n";
                            CheckLastGr30Value(mRtt, id, "AP", (DateTime)dtApi.Rows[0][1]);
                        }
                        break;
                    case 113: // Расход отраженной активной энергии
                        DataTable dtAmi = localDM.ExecQryNE("select real_val, dt from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0}) and dt =  (select max(dt) from d_gr30 where d_gr30.idfiders =  (select idfiders from t_schet where idschet = {0}) and dr = 2) and dr = 2", id);
                        if (dtAmi != null && dtAmi.Rows.Count > 0)
                        {
                            double mRt = double.Parse(dtAmi.Rows[0][0].ToString());
                            retdata += mRt.ToString("F04") + "\r\n";
                            CheckLastGr30Value(mRt, id, "AM", (DateTime)dtAmi.Rows[0][1]);
                        }
                        break;
                    case 114: // Расход реактивной энергии
                        DataTable dtRpi = localDM.ExecQryNE("select real_val, dt from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0}) and dt =  (select max(dt) from d_gr30 where d_gr30.idfiders =  (select idfiders from t_schet where idschet = {0}) and dr = 3) and dr = 3", id);
                        if (dtRpi != null && dtRpi.Rows.Count > 0)
                        {
                            double mRp = double.Parse(dtRpi.Rows[0][0].ToString());
                            retdata += mRp.ToString("F04") + "\r\n";
                            CheckLastGr30Value(mRp, id, "RP", (DateTime)dtRpi.Rows[0][1]);
                        }
                        break;
                    case 115: // Расход реактивной энергии
                        DataTable dtRmi = localDM.ExecQryNE("select real_val, dt from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0}) and dt =  (select max(dt) from d_gr30 where d_gr30.idfiders =  (select idfiders from t_schet where idschet = {0}) and dr = 4) and dr = 4", id);
                        if (dtRmi != null && dtRmi.Rows.Count > 0)
                        {
                            double mRm = double.Parse(dtRmi.Rows[0][0].ToString());
                            retdata += mRm.ToString("F04") + "\r\n";
                            CheckLastGr30Value(mRm, id, "RM", (DateTime)dtRmi.Rows[0][1]);
                        }
                        break;
                    case 116: // Время последней получасовки
                        DateTime lastDt = localDM.GetDateTime("select dt from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0}) and dt =  (select max(dt) from d_gr30 where d_gr30.idfiders =  (select idfiders from t_schet where idschet = {0}))", id);
                        // The stored dt is the start of the interval; adding 30 minutes displays
                        // its end. For example, 10:00 is shown as 10:30.
                        if (lastDt != DateTime.MinValue)
                            retdata += (lastDt.AddMinutes(30)).ToString("dd-MM-yyyy HH:mm") + "\r\n";
                        break;
                    case 117: // cуммарный расход за последнюю получасовку
                        DateTime lastDt30 = localDM.GetDateTime("select max(dt) from d_gr30 where idfiders in (select idfiders from gr_sostav where idgr = {0})", id);
                        // The latest half-hour is taken over all feeders of the group. Values are
                        // signed by znak and doubled, so a net half-hour total of 150 shows as
                        // 300, and that doubled sum is what CheckLastPower30Value compares against
                        // the limit.
                        if (lastDt30 != DateTime.MinValue && localDM.ExecQry(myDs, "potr", "select sum(d.real_val*gr.znak*2) as summ from d_gr30 d, gr_sostav gr where gr.dr = d.dr and gr.idfiders=d.idfiders and gr.idgr = {0} and d.dt = {1}",
                                            id, MainVar.DateToDateTimeFormat(lastDt30)))
                        {
                            retdata += CommonResource.cDate + " " + lastDt30.AddMinutes(30).ToString("dd-MM-yyyy HH:mm") + "\r\n";
                            retdata += String.Format("{0} \r\n", myDs.Tables["potr"].Rows[0]["summ"]);
                            CheckLastPower30Value((double)myDs.Tables["potr"].Rows[0]["summ"], id, lastDt30);
                        }
                        break;
                    case 186:
                        // GetDoubleNEv2 results are tested with IsNaN, so NaN stands for no value.
                        // The phase current is scaled by the feeder coefficient function at the
                        // reading's own time, and MainVar.FuncPrefix supplies the dialect's
                        // function prefix.
                        double currentA = localDM.GetDoubleNEv2("select ia * {1}fgetfiderkoefi(idfiders,dt) from d_multim where idfiders = (select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders = (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                        if (!Double.IsNaN(currentA))
                            retdata += currentA.ToString("F04") + "\r\n";
                        break;
                    case 187:
                        double currentB = localDM.GetDoubleNEv2("select ib * {1}fgetfiderkoefi(idfiders,dt) from d_multim where idfiders = (select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders = (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                        if (!Double.IsNaN(currentB))
                            retdata += currentB.ToString("F04") + "\r\n";
                        break;
                    case 188:
                        double currentC = localDM.GetDoubleNEv2("select ic  * {1}fgetfiderkoefi(idfiders,dt) from d_multim where idfiders = (select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders =  (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                        if (!Double.IsNaN(currentC))
                            retdata += currentC.ToString("F04") + "\r\n";
                        break;
                    case 189:
                        double voltageA = localDM.GetDoubleNEv2("select ua  * {1}fgetfiderkoefu(idfiders,dt) from d_multim where idfiders = (select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders =  (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                        // When d_multim has no voltage for phase A, the newest d_quality value
                        // with idParam 11 is used instead, scaled the same way. Phases B and C use
                        // 12 and 13.
                        if (Double.IsNaN(voltageA))
                            voltageA = localDM.GetDoubleNEv2("select val*{1}fgetfiderkoefu(idfiders,dt) from d_quality where idfiders=(select idfiders from t_schet where idschet = {0}) and idParam=11and dt=(select max(dt) from d_quality where idfiders=(select idfiders from t_schet where idschet = {0}) and idParam=11)", id, MainVar.FuncPrefix);
                        if (!Double.IsNaN(voltageA))
                            retdata += voltageA.ToString("F04") + "\r\n";
                        break;
                    case 190:
                        double voltageB = localDM.GetDoubleNEv2("select ub  * {1}fgetfiderkoefu(idfiders,dt) from d_multim where idfiders = (select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders = (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                        if (Double.IsNaN(voltageB))
                            voltageB = localDM.GetDoubleNEv2("select val*{1}fgetfiderkoefu(idfiders,dt) from d_quality where idfiders=(select idfiders from t_schet where idschet = {0}) and idParam=12and dt=(select max(dt) from d_quality where idfiders=(select idfiders from t_schet where idschet = {0}) and idParam=12)", id, MainVar.FuncPrefix);
                        if (!Double.IsNaN(voltageB))
                            retdata += voltageB.ToString("F04") + "\r\n";
                        break;
                    case 191:
                        double voltageC = localDM.GetDoubleNEv2("select uc * {1}fgetfiderkoefu(idfiders,dt) from d_multim where idfiders = (select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders = (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                        if (Double.IsNaN(voltageC))
                            voltageC = localDM.GetDoubleNEv2("select val*{1}fgetfiderkoefu(idfiders,dt) from d_quality where idfiders=(select idfiders from t_schet where idschet = {0}) and idParam=13and dt=(select max(dt) from d_quality where idfiders=(select idfiders from t_schet where idschet = {0}) and idParam=13)", id, MainVar.FuncPrefix);
                        if (!Double.IsNaN(voltageC))
                            retdata += voltageC.ToString("F04") + "\r\n";
                        break;
                    case 213:
                        double frequency = localDM.GetDoubleNEv2("select freq from d_multim where idfiders =(select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders = (select idfiders from t_schet where idschet = {0}))", id);
                        if (!Double.IsNaN(frequency))
                            retdata += frequency.ToString("F04") + "\r\n";
                        break;
                    case 203: //Сток в секундах
                        int idFiderFlow = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (idFiderFlow == int.MinValue)
                            break;
                        // Directions 1 to 4 are checked one by one; a direction with fewer than
                        // two autoread values adds no line.
                        for (int i = 1; i < 5; i++)
                        {
                            DataTable dt203 = localDM.ExecQryNE("select dt, zn1*{2}fGetFiderKoef(idfiders, dt) as val, fgetdirectionname(dr) as dname from d_autoread where zn1 is not null and idfiders = {0} and dr = {1} order by dt desc limit 2", idFiderFlow, i, MainVar.FuncPrefix);
                            if (dt203 != null && dt203.Rows.Count > 1)
                            {
                                double val0 = (double)dt203.Rows[0]["val"];
                                double val1 = (double)dt203.Rows[1]["val"];
                                DateTime date0 = (DateTime)dt203.Rows[0]["dt"];
                                DateTime date1 = (DateTime)dt203.Rows[1]["dt"];

                                // Converts the difference between the two latest readings into a
                                // change per hour. For example, 100 and 95 taken five minutes
                                // apart give (5 × 60) / 5 = 60. Two readings with the same dt
                                // divide by zero and give an infinite or NaN result.
                                var diff = ((val0 - val1)*60)/(date0 - date1).TotalMinutes;
                                retdata += dt203.Rows[0]["dname"] + ": " + diff.ToString("F04") + "\r\n";
                            }
                        }
                        break;
                    case 204: // Активная мощность для расходомера
                        int idFiderFlow204 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (idFiderFlow204 == int.MinValue)
                            break;
                        List<Object> valuesFlow = GetLastQuality(idFiderFlow204, 2001);
                        if(valuesFlow == null)
                            break;
                        // Index 3 is the fourth column of the d_quality row in the table's column
                        // order, as returned by GetLastQuality.
                        retdata += ((double)valuesFlow[3]).ToString("F04") + " м3/час";
                        break;
                    case 205: // Давление
                        int idFiderPress = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (idFiderPress == int.MinValue)
                            break;
                        var pressList = GetLastQuality(idFiderPress, 8001);
                        if (pressList == null)
                            break;
                        retdata += ((double)pressList[3]).ToString("F04") + " кг/см2";
                        break;
                    case 206: // Температура
                        int idFiderTemp = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (idFiderTemp == int.MinValue)
                            break;
                        var tempList = GetLastQuality(idFiderTemp, 7010);
                        if (tempList == null)
                            break;
                        retdata += ((double)tempList[3]).ToString("F04") + " МПа";
                        break;
                    case 269:
                    case 270:
                    case 271:
                    case 272:
                    case 273:
                    case 274:
                    case 275:
                    case 276:
                    case 277:
                    case 278:
                    case 279:
                    case 280:
                    case 281:
                    case 282:
                    case 283:
                    case 284:
                    case 285:
                    case 286:
                    case 287:
                    case 288:
                    case 289:
                    case 290:
                    case 291:
                    case 292:
                    case 293:
                    case 294:
                    case 295:
                    case 296:
                    case 297:
                    case 298:
                    case 299:
                    case 300:
                    case 301:
                    case 302:
                    case 303:
                    case 304:
                    case 305:
                        // The d_quality parameter id is the type code plus 76, so 269 reads
                        // parameter 345 and 305 reads parameter 381. The value is shown
                        // unformatted.
                        int idParamVal = type + 76;
                        int idFiderVal = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (idFiderVal == int.MinValue)
                            break;
                        var valList = GetLastQuality(idFiderVal, idParamVal);
                        if (valList == null)
                            break;
                        retdata += String.Format("{0}{1}", valList[3], Environment.NewLine);
                        break;

                    case 310:
                    case 311:
                    case 312:
                    case 313:
                    case 314:
                    case 315:
                    case 316:
                        // The offset here is 72, so 310 reads parameter 382 and 316 reads
                        // parameter 388.
                        int idParamVal2 = type + 72;
                        int idFiderVal2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
                        if (idFiderVal2 == int.MinValue)
                            break;
                        var valList2 = GetLastQuality(idFiderVal2, idParamVal2);
                        if (valList2 == null)
                            break;
                        retdata += String.Format("{0}{1}", valList2[3], Environment.NewLine);
                        break;
                    case 333: // Активная мощность по фидерам
                    case 334:
                    case 335:
                    case 336:
                        // Codes 333 to 336 map to directions 1 to 4. The newest d_gr value in that
                        // direction, excluding rcodes 110, 201 and 202, is scaled by the feeder
                        // coefficient.
                        int direction = 1; //по умолчанию
                        switch (type)
                        {
                            case 334:
                                direction = 2;
                                break;
                            case 335:
                                direction = 3;
                                break;
                            case 336:
                                direction = 4;
                                break;
                        }

                        DataTable dtQuery = localDM.ExecQryNE("select val*{2}fgetfiderkoef(idfiders, dt) from d_gr where idfiders = (select idfiders from t_schet where idschet = {0}) and dt =  (select max(dt) from d_gr where d_gr.idfiders =  (select idfiders from t_schet where idschet = {0}) and dr = {1} and rcode not in (110, 201, 202)) and dr = {1} and rcode not in (110, 201, 202)", id, direction, MainVar.FuncPrefix);

                        if (dtQuery != null && dtQuery.Rows.Count > 0)
                        {
                            double tmpPower = double.Parse(dtQuery.Rows[0][0].ToString());

                            retdata += tmpPower.ToString("F04") + "\r\n";
                        }
                        break;
                    case 337: //время последний похранка
                        // The grcom value is added in minutes to the latest stored d_gr time,
                        // again without rcodes 110, 201 and 202. For example, 12:00 plus 30 is
                        // shown as 12:30.
                        DateTime lastDtGr = localDM.GetDateTime("select max(dt) from d_gr where idfiders = (select idfiders from t_schet where idschet = {0}) and rcode not in (110, 201, 202)", id);
                        int grcomValue = localDM.GetNumberNE(
                            "select value from t_schet s join sp_grcom g on s.idgrcom=g.idgrcom where idschet={0}", id);

                        if (lastDtGr != DateTime.MinValue)
                            retdata += lastDtGr.AddMinutes(Int32.Parse(grcomValue.ToString())).ToString("dd-MM-yyyy HH:mm") + "\r\n";
                        break;
                }
                return retdata;
            }

            /// <summary>
            /// Shows per-phase and total active power from the feeder's newest d_multim row. Each
            /// phase value is scaled by the feeder coefficient for that row's time; MS needs the
            /// dbo. prefix on the function name. It appends exactly four entries to values: the dt,
            /// then phases A, B and C. Case 83 depends on that order and count.
            /// </summary>
            private string GetActivePowerForFider(int idFider, List<object> values)
            {
                string retdata = string.Empty;
                DataTable et30 = localDM.ExecQryNE("select * from d_multim where idfiders = {0} and dt = (select max(dt) from d_multim where d_multim.idfiders = {0})", idFider);
                if (et30 != null && et30.Rows.Count > 0)
                {
                    DataRow dr1 = et30.Rows[0];
                    string strfunc = "fGetFiderKoef";
                    if (MainVar.cDB_TYPE == "MS")
                        strfunc = "dbo.fGetFiderKoef";
                    float k = localDM.GetFloat("select {0}(idFiders, {1}) " +
                                                    "from t_fiders where idfiders = {2}",
                                                    strfunc, MainVar.StrToDateTimeFormatNoZone(dr1["dt"].ToString()), idFider);
                    double wa30 = k * float.Parse(dr1["wa"].ToString());
                    double wb30 = k * float.Parse(dr1["wb"].ToString());
                    double wc30 = k * float.Parse(dr1["wc"].ToString());
                    retdata += CommonResource.cDate + " " + dr1["dt"] + ":\r\n";
                    retdata += "PA = " + wa30.ToString("F04") + "\r\n";
                    retdata += "PB = " + wb30.ToString("F04") + "\r\n";
                    retdata += "PC = " + wc30.ToString("F04") + "\r\n";
                    retdata += "P = " + (wa30 + wb30 + wc30).ToString("F04");
                    values.Add(dr1["dt"]);
                    values.Add(wa30);
                    values.Add(wb30);
                    values.Add(wc30);
                }
                return retdata;
            }

            /// <summary>
            /// Computes reactive power per phase as the vaa, vab and vac columns times the sine of
            /// the matching angle in radians. For example, 100 with angle 0.5236 gives about 50.
            /// The four values are appended in the same order as in GetActivePowerForFider, with no
            /// coefficient applied.
            /// </summary>
            private string GetReactivePowerForFider(int idFider, List<object> values)
            {
                string retdata = string.Empty;
                DataTable et80 = localDM.ExecQryNE("select * from d_multim where idfiders = {0} and dt = (select max(dt) from d_multim where d_multim.idfiders = {0})", idFider);
                if (et80 != null && et80.Rows.Count > 0)
                {
                    DataRow dr2 = et80.Rows[0];
                    float aa = float.Parse(dr2["vaa"].ToString());
                    float ab = float.Parse(dr2["vab"].ToString());
                    float ac = float.Parse(dr2["vac"].ToString());
                    float paa = float.Parse(dr2["pfanga"].ToString());
                    float pab = float.Parse(dr2["pfangb"].ToString());
                    float pac = float.Parse(dr2["pfangc"].ToString());
                    double va = aa * Math.Sin(paa);
                    double vb = ab * Math.Sin(pab);
                    double vc = ac * Math.Sin(pac);
                    retdata += CommonResource.cDate + " " + dr2["dt"] + ":\r\n";
                    retdata += "QA = " + va.ToString("F04") + "\r\n";
                    retdata += "QB = " + vb.ToString("F04") + "\r\n";
                    retdata += "QC = " + vc.ToString("F04") + "\r\n";
                    retdata += "Q = " + (va + vb + vc).ToString("F04");
                    values.Add(dr2["dt"]);
                    values.Add(va);
                    values.Add(vb);
                    values.Add(vc);
                }
                return retdata;
            }

            /// <summary>
            /// Returns every column of the newest d_quality row for the feeder and parameter, in
            /// table column order, or null when there is no row.
            /// </summary>
            private List<Object> GetLastQuality(int idfider, int idparam)
            {
                DataTable dt = localDM.ExecQryNE("select * from d_quality where idfiders = {0} and idparam = {1} and dt = (select max(dt) from d_quality where idfiders = {0} and idparam = {1})", idfider, idparam);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    List<object> vals = new List<object>();
                    foreach (DataColumn col in dt.Columns)
                    {
                        vals.Add(dr[col]);
                    }
                    return vals;
                }
                return null;
            }

            /// <summary>
            /// Appends three entries: the dt, total active power, then total reactive power. The
            /// d_multim row is read for idFider, but the coefficient is found through this
            /// instance's id via t_schet.
            /// </summary>
            private string GetActiveReactivePowerForFider(int idFider, List<object> values)
            {
                string retdata = string.Empty;
                DataTable etAll = localDM.ExecQryNE("select * from d_multim where idfiders = {0} and dt = (select max(dt) from d_multim where d_multim.idfiders = {0})", idFider);
                if (etAll != null && etAll.Rows.Count > 0)
                {
                    DataRow dr1 = etAll.Rows[0];
                    string strfunc = "fGetFiderKoef";
                    if (MainVar.cDB_TYPE == "MS")
                        strfunc = "dbo.fGetFiderKoef";
                    float k = localDM.GetFloat("select {0}(idFiders, {1}) " +
                                                    "from t_fiders where idfiders = (select idfiders from t_schet where idschet = {2})",
                                                    strfunc, MainVar.StrToDateTimeFormatNoZone(dr1["dt"].ToString()), id);

                    DataRow dr2 = etAll.Rows[0];
                    float aa = float.Parse(dr2["vaa"].ToString());
                    float ab = float.Parse(dr2["vab"].ToString());
                    float ac = float.Parse(dr2["vac"].ToString());
                    float paa = float.Parse(dr2["pfanga"].ToString());
                    float pab = float.Parse(dr2["pfangb"].ToString());
                    float pac = float.Parse(dr2["pfangc"].ToString());
                    double va = aa * Math.Sin(paa);
                    double vb = ab * Math.Sin(pab);
                    double vc = ac * Math.Sin(pac);
                    double wa30 = k * float.Parse(dr1["wa"].ToString());
                    double wb30 = k * float.Parse(dr1["wb"].ToString());
                    double wc30 = k * float.Parse(dr1["wc"].ToString());
                    
                    retdata += "P=" + (wa30 + wb30 + wc30).ToString("F04");
                    retdata += " Q=" + (va + vb + vc).ToString("F04");
                    values.Add(dr1["dt"]);
                    values.Add(wa30 + wb30 + wc30);
                    values.Add(va + vb + vc);
                }
                return retdata;
            }

            /// <summary>
            /// val is doubled before comparison, for example 40 becomes 80. With a limit of 100, a
            /// _MAX of 90 and a _LIMIT of 70, the check 80 &gt; 90 fails but 80 &gt; 70 holds, so
            /// State becomes Limit1. A NaN limit returns early and leaves State unchanged. The
            /// check only runs when the feeder parameter POWER30 followed by the direct code equals
            /// "1".
            /// </summary>
            private void CheckLastGr30Value(double val, int dataid, string direct, DateTime last_dt)
            {
                val = val * 2;
                // Databases above 3.0.6 take the limit from fgetzonelimit by feeder id; older ones
                // query t_limits through a WHERE fragment.
                double limitVal = MainVar.CompareVersion(MainVar.DB_VERS, "3.0.6") > 0 ?
                                    GetPowerLimit(localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", dataid), last_dt):
                                    GetPowerLimit("idfiders= (select idfiders from t_schet where idschet = " + dataid.ToString() + ")", last_dt);
                if (Double.IsNaN(limitVal))
                    return;
                if (localDM.GetStringNE("select val from t_fidersparam where idfiders = (select idfiders from t_schet where idschet = {0}) and paramname = 'POWER30" + direct + "'",
                            dataid) == "1")
                {
                    double d1 = double.Parse(localDM.GetStringNE("select val from t_fidersparam where idfiders = (select idfiders from t_schet where idschet = {0}) and paramname = 'POWER30" + direct + "_LIMIT'",
                            dataid));
                    double d2 = double.Parse(localDM.GetStringNE("select val from t_fidersparam where idfiders = (select idfiders from t_schet where idschet = {0}) and paramname = 'POWER30" + direct + "_MAX'",
                            dataid));
                    if (val > limitVal * d2 / 100)
                        State = ElemState.Maximum;
                    else
                        if (val > limitVal * d1 / 100)
                            State = ElemState.Limit1;
                        else
                            State = ElemState.Normal;
                }
            }

            /// <summary>
            /// Only raises State to Maximum and never lowers it. The half-hour number picks a time
            /// zone row for the month's season. Zone 2001 is checked against MORNINGLIMIT_MAX and
            /// zone 2002 against EVENINGLIMIT_MAX. POWER30_MAX is used only when no zone row
            /// matches. For example, a limit of 200 with MAX 110 gives a threshold of 220, so 230
            /// sets Maximum.
            /// </summary>
            private void CheckLastPower30Value(double val, int dataid, DateTime last_date)
            {
                double limitVal = GetPowerLimit("idgr=" + dataid.ToString(), last_date);
                if (Double.IsNaN(limitVal))
                    return;
                bool morningLimit = localDM.GetDouble("select val from gr_groupparam where paramname = 'MORNINGLIMIT' and idgr = {0}", dataid) > 0;
                bool eveningLimit = localDM.GetDouble("select val from gr_groupparam where paramname = 'EVENINGLIMIT' and idgr = {0}", dataid) > 0;
                bool power30Limit = localDM.GetDouble("select val from gr_groupparam where paramname = 'POWER30' and idgr = {0}", dataid) > 0;
                // получаем id зоны времени
                int idseason = localDM.GetNumber("select idseason from t_seasonsmonth where idseason>1000 and idmonth={0} "
                  + " and idseason in (select idseason from t_seasons where idstree = {1})", last_date.Month, Config.Instance.zoneGroup);
                // Half-hour number counting from 1: 08:30 gives 510 / 30 + 1 = 18. Note the strict
                // comparisons with startw and endw in the next query, unlike the >= used in
                // GetPowerLimit.
                double npp = last_date.TimeOfDay.TotalMinutes / 30.0 + 1;
                DataTable dt = localDM.ExecQryNE("select * from t_zoneswork where idseason = {0} and {1} > startw and {1} < endw", idseason, npp);
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (morningLimit && Convert.ToInt32(dt.Rows[0]["idzone"]) == 2001)
                    {
                        double val2 = localDM.GetDouble("select val from gr_groupparam where paramname = 'MORNINGLIMIT_MAX' and idgr = {0}", dataid);
                        // The product test skips the check when the limit or the percentage is
                        // zero or negative, so an unset percentage never raises an alarm.
                        if (limitVal * val2 > 0 && val > limitVal * val2 / 100)
                            State = ElemState.Maximum;
                    }
                    else
                        if (eveningLimit && Convert.ToInt32(dt.Rows[0]["idzone"]) == 2002)
                        {
                            double val2 = localDM.GetDouble("select val from gr_groupparam where paramname = 'EVENINGLIMIT_MAX' and idgr = {0}", dataid);
                            if (limitVal * val2 > 0 && val > limitVal * val2 / 100)
                                State = ElemState.Maximum;
                        }
                }
                else
                {
                    if (power30Limit)
                    {
                        double val2 = localDM.GetDouble("select val from gr_groupparam where paramname = 'POWER30_MAX' and idgr = {0}", dataid);
                        if (limitVal * val2 > 0 && val > limitVal * val2 / 100)
                            State = ElemState.Maximum;
                    }
                }
            }

            /// <summary>
            /// whereStr is pasted into the SQL as a raw condition, such as "idgr=5". Day of month,
            /// month and half-hour number together select one limit row in the configured zone
            /// group. For example, 13:45 gives npp 825 / 30 + 1 = 28.5, which falls in a zone with
            /// startw 28 and endw 29.
            /// </summary>
            private double GetPowerLimit(string whereStr, DateTime lastDt)
            {
                int b = lastDt.Month;
                int d = lastDt.Day;
                double npp = lastDt.TimeOfDay.TotalMinutes / 30.0 + 1;
                return localDM.GetDoubleNEv2("select val from t_limits l, t_seasonsmonth sm, t_zoneswork z "
                    + " where l.idseason = sm.idseason and l.idseason = z.idseason and l.idzone = z.idzone " 
                    + " and {0} and idmonth = {1} and dayofmonth = {2} and {3} >= startw " 
                    + " and {3} < endw and z.idseason in (select idseason from t_seasons where idstree = {4})", whereStr, b, d, npp, Config.Instance.zoneGroup);
            }

            /// <summary>
            /// Finds the feeder's node in v_view_tree and asks fgetzonelimit for the limit at
            /// lastDt. MainVar.OraDual is appended after the call, and the date is passed in
            /// dd.MM.yyyy HH:mm:ss form for MainVar to convert.
            /// </summary>
            private double GetPowerLimit(int fiderId, DateTime lastDt)
            {
                return localDM.GetDoubleNEv2("SELECT {0}fgetzonelimit((SELECT idnode FROM v_view_tree WHERE objref = {1} AND typedenom = 'FIDER'), {2}, {3}, 1, {4}){5}",
                        MainVar.FuncPrefix, fiderId, Config.Instance.zoneGroup, 0, MainVar.StrToDateTimeFormatNoZone(lastDt.ToString("dd.MM.yyyy HH:mm:ss")), MainVar.OraDual);
            }
        }
    }
}
