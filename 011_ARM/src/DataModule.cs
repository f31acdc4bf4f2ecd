/*
 * Provides static database access for a scheme editor and viewer: groups of schemes, schemes with
 * an image, elements placed on a scheme, and the data rows shown for each element. ConnectToDB
 * must run first, because it creates the shared localDM that every other method uses. Readers
 * return a DataTable, or null when anything throws. Writers take new ids from GetMaxInt and build
 * SQL text, passing names through SqlText. The nested DataType class turns each sh_datas row into
 * display text and an ElemState, and GetElemData collects these as flat triples for the caller.
 */
using System;

namespace ARM
{
   internal class DataModule
   {
      /// <summary>
      /// Shared by every method here and by DataType. It stays null until ConnectToDB reaches its
      /// constructor call, so a method called earlier throws NullReferenceException. Most methods
      /// catch that and return null, false or -1; GetFiderEType and Img2Blob do not catch it.
      /// </summary>
      public static DM localDM;

      /// <summary>
      /// Runs three stages in order and stops at the first failure: the Pwd.CheckPwd result must be
      /// 0, then the connection is created and opened, then the schema version is checked. Only
      /// when all three pass does it store DB_VERSION and run CriticalUpdate. Returns true only in
      /// that case.
      /// </summary>
      public static bool ConnectToDB()
      {
         bool result = true;
         // Any nonzero result from CheckPwd skips connecting altogether, so localDM is left as it
         // was and the method returns false.
         if (Pwd.CheckPwd("", "", true, (byte)5, true) != 0){
            result = false;
         } else {
            try {
               // localDM is assigned before Connect is called, so a Connect that throws still
               // leaves localDM holding an unconnected instance.
               localDM = new DM();
               localDM.Connect();
            } catch (Exception) {
               // Returning here keeps the version check from running against a connection that
               // failed to open.
               return false;
            }
         }
         if(result) {
            // The schema is compared with MIN_DB_VERSION ("3.4.3") through MainVar.CheckVersion. A
            // rejected schema makes the method return false, but the connection stays open in
            // localDM.
            if(!MainVar.CheckVersion("MIN_VERS_SCHEME", MIN_DB_VERSION)) {
               result = false;
            } else {
               // DB_VERS has to be set before CriticalUpdate, which parses it.
               // DataType.CheckLastGr30Value also compares it later to pick a limit query.
               MainVar.DB_VERS = MainVar.GetParamStr("DB_VERSION", false);
               CriticalUpdate();
            }
         }
         return result;
      }

       private static void CriticalUpdate()
       {
           // The version is parsed outside the try, so a DB_VERSION that is not a dotted number
           // string throws out of ConnectToDB. Example: "2.9.2" is below 2.9.3 and gets the
           // rewrite; "3.4.3" does not.
           if(new Version(MainVar.DB_VERS) < new Version(2, 9, 3)){
               try{
                   // The delete and insert together leave exactly one t_sysparam row with idparam
                   // 213, whose text comes from the resources. Errors are swallowed, so connecting
                   // still succeeds if this fails. Code 213 is also handled as a case in
                   // DataType.GetData.
                   localDM.ExecCommand(@"
                    delete from t_sysparam where idparam = 213;
                    insert into t_SysParam (idParam, ParamType, ParamName, Val, ParamDescr)
                      values (213,2,'DATATYPE_FIDER','" + ARM.Properties.CommonResource.cFreq1 + @"','" + ARM.Properties.CommonResource.cDataTypeFider + @"');");
               } catch {}
           }
       }

      /// <summary>
      /// Doubles every single quote so that a value can sit inside '...' in the SQL built here. For
      /// example, it's becomes it''s. A null value comes back as null.
      /// </summary>
      private static string SqlText(string value)
      {
         return value == null ? null : value.Replace("'", "''");
      }
      
      /// <summary>
      /// Every group, sorted by parent id (gr_gid) and then by name, so children of the same parent
      /// come out together. Callers must handle null, which is returned on any error.
      /// </summary>
      public static System.Data.DataTable GetGroups()
      {
         try {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            localDM.ExecQry(dataSet, "groups", "select * from sh_groups order by gr_gid, gr_name");
            return dataSet.Tables["groups"];
         } catch (Exception) {
            return null;
         }
      }

      
      /// <summary>
      /// Only the groups whose parent id equals gid, i.e. the direct children of one group.
      /// </summary>
      public static System.Data.DataTable GetGroupGroups(int gid)
      {
         try {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            localDM.ExecQry(dataSet, "groups", "select * from sh_groups where gr_gid = {0} order by gr_gid, gr_name", new object[] { gid });
            return dataSet.Tables["groups"];
         } catch (Exception) {
            return null;
         }
      }

      
      public static System.Data.DataTable GetGroupSchemes(string group_id)
      {
         try {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            // The constant 0 devtype column gives scheme rows the same devtype column that
            // GetSchemeElements computes for element rows.
            localDM.ExecQry(dataSet, "schemes", "select s_id, s_gid, s_name, s_imgname, 0 devtype from sh_schema where s_gid = {0} order by s_name", group_id);
            return dataSet.Tables["schemes"];
         } catch (Exception) {
            return null;
         }
      }

      
      public static System.Data.DataTable GetSchemeElements(string scheme_id)
      {
         try {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            // devtype is the meter type from t_schet for the element's el_realid; coalesce turns
            // "no matching t_schet row" into 0. Rows are sorted by element type and then by real
            // id.
            localDM.ExecQry(dataSet, "elms", @"select *
            , coalesce ((select idtypeschet from t_schet where idschet = el_realid),0) devtype
            from sh_elements where el_sid = {0} order by el_type, el_realid", scheme_id);
            System.Data.DataTable dataTable = dataSet.Tables["elms"];
            return dataTable;
         } catch (Exception) {
            return null;
         }
      }

      public static System.Data.DataTable GetDatas(ElmType type)
      {
         try{
            System.Data.DataSet dataSet = new System.Data.DataSet();
            // Returns the DATATYPE_METER and DATATYPE_FIDER parameter rows. Sorting by paramname
            // puts DATATYPE_FIDER first.
            localDM.ExecQry(dataSet, "datas", "SELECT * FROM t_sysparam WHERE paramname in ('DATATYPE_METER', 'DATATYPE_FIDER') ORDER BY paramname");
            return dataSet.Tables["datas"];
         }catch(Exception){
            return null;
         }
      }

       public static System.Data.DataTable GetDatas(string eid)
      {
         try {
             System.Data.DataSet dataSet = new System.Data.DataSet();
             // The left join keeps data rows whose d_type has no matching t_sysparam idparam;
             // those rows get a null d_txt.
             const string SQL = @"
SELECT d.*, p.val as d_txt
FROM sh_datas d
LEFT JOIN (SELECT idparam, val FROM t_sysparam) p ON (p.idparam = d.d_type)
WHERE d.d_eid = {0}";
             localDM.ExecQry(dataSet, "datas", SQL, eid);
             System.Data.DataTable dataTable = dataSet.Tables["datas"];
             return dataTable;
         } catch (Exception) {
            return null;
         }
      }

      public static System.Data.DataTable GetScheme(string s_id)
      {
         try {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            // This is an inner join with sh_groups, so a scheme whose s_gid matches no group
            // yields an empty table rather than a row without gr_name.
            localDM.ExecQry(dataSet, "schemes", "select s_id, s_gid, s_name, s_imgname, gr_name from sh_schema, sh_groups where sh_schema.s_gid = sh_groups.gr_id and s_id = {0} order by s_name", new object[] { s_id });
            return dataSet.Tables["schemes"];
         } catch (Exception) {
            return null;
         }
      }

      /// <summary>
      /// A single sh_elements row chosen by el_id; the table is empty when the id does not exist.
      /// </summary>
      public static System.Data.DataTable GetElem(string eid)
      {
         try {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            localDM.ExecQry(dataSet, "elem", "select * from sh_elements where el_id = {0}", new object[] { eid });
            return dataSet.Tables["elem"];
         } catch (Exception) {
            return null;
         }
      }

       /// <summary>
       /// Chooses the source table by element type, returns the query result and sets name from one
       /// column of its first row. If no row matches, name keeps whatever the caller passed in. On
       /// any exception, including an unknown type, it returns null and sets name to "".
       /// </summary>
       public static System.Data.DataTable GetRealElem(string realid, ElmType type, ref string name)
      {
         System.Data.DataSet dataSet = new System.Data.DataSet();
         try {
            switch (type)
            {
            case ElmType.etNone:
               // For etNone the database just echoes the value back, and the display name is the
               // raw realid.
               localDM.ExecQry(dataSet, "result", "select {0}", realid);
               name = realid;
               break;
            case ElmType.etMeter:
            case ElmType.etInvertor:
            case ElmType.etMeasurer:
               localDM.ExecQry(dataSet, "result", "select * from t_schet where idschet = {0}", realid);
                  if (dataSet.Tables["result"] != null && dataSet.Tables["result"].Rows.Count > 0){
                  name = dataSet.Tables["result"].Rows[0]["serial"].ToString();
               }
                  // A meter whose serial is "0" is named after its fider instead. GetElemName case
                  // 1 applies the same rule.
                  if (name == "0")
                      name = localDM.GetStringNE("SELECT namefider FROM t_fiders WHERE idfiders = (select idfiders from t_schet where idschet = {0})", realid);
               break;
            case ElmType.etSwitch:
               localDM.ExecQry(dataSet, "result", "select * from t_switch where sw_id = {0}", realid);
                  if (dataSet.Tables["result"] != null && dataSet.Tables["result"].Rows.Count > 0){
                  name = dataSet.Tables["result"].Rows[0]["sw_name"].ToString();
               }
               break;
            case ElmType.etFider:
               localDM.ExecQry(dataSet, "result", "select * from t_fiders where idfiders = {0}", realid);
                  if (dataSet.Tables["result"] != null && dataSet.Tables["result"].Rows.Count > 0){
                  name = dataSet.Tables["result"].Rows[0]["namefider"].ToString();
               }
               break;
            case ElmType.etGroup:
               localDM.ExecQry(dataSet, "result", "select * from gr_descr where idgr = {0}", realid);
                  if (dataSet.Tables["result"] != null && dataSet.Tables["result"].Rows.Count > 0){
                  name = dataSet.Tables["result"].Rows[0]["namegr"].ToString();
               }
               break;
            default:
               // This throw is caught just below, so an unhandled type ends like any other
               // failure: null result and an empty name.
               throw new ArgumentOutOfRangeException("type");
            }
            return dataSet.Tables["result"];
         } catch (Exception) {
         }
         name = "";
         return null;
      }

       /// <summary>
       /// Creates the scheme row, then stores its image; the new id goes back through the ref
       /// parameter. On failure an error dialog is shown and false is returned. The id is assigned
       /// before the insert, so it stays set even when a later step throws.
       /// </summary>
       public static bool InsertScheme(string name, string gid, string imgpath, ref string id)
      {
         try{
            id = localDM.GetMaxInt("s_id", "sh_schema").ToString();
            localDM.ExecCommand("insert into sh_schema (s_id, s_gid, s_name) values ({0},{1},'{2}')", id, gid, SqlText(name));
            // Img2Blob fills {0} with the provider's parameter marker and {1} with the quoted file
            // name. A null imgpath makes Img2Blob throw after the row has been inserted, so the
            // scheme remains without an image and the method returns false.
            Img2Blob(imgpath, "update sh_schema set s_image = {0}, s_imgname = '{1}' where s_id=" + id);
            return true;
         } catch(Exception e) {
             ((System.Windows.Forms.Form)new ErrForm(ARM.Properties.CommonResource.cAddScheme, ARM.Properties.CommonResource.cErrAddScheme, e.ToString())).ShowDialog();
         }
         return false;
      }

      public static bool UpdateScheme(string id, string name, string gid, string imgpath)
      {
         try {
            localDM.ExecCommand("update sh_schema set s_gid = {0}, s_name = '{1}' where s_id = {2}", gid, SqlText(name), id);
            // The name and group update has already run when this line executes. A null imgpath
            // therefore changes the row and still returns false.
            Img2Blob(imgpath, "update sh_schema set s_image = {0}, s_imgname = '{1}' where s_id=" + id);
            return true;
         } catch(Exception) {
            return false;
         }
      }

      public static bool DeleteScheme(string id)
      {
         try {
            // The deletes run from the children up: data rows, then elements, then the scheme. The
            // first subquery needs the sh_elements rows to still exist. The statements run one by
            // one, and a throw stops the ones after it.
            localDM.ExecCommand("delete from sh_datas where d_eid in (select el_id from sh_elements where el_sid = {0})", id);
            localDM.ExecCommand("delete from sh_elements where el_sid = {0}", id);
            localDM.ExecCommand("delete from sh_schema where s_id = {0}", id);
            return true;
         } catch {
            return false;
         }
      }

      public static bool DeleteGroup(string gid)
      {
         try {
            // A group that still has child groups is refused with false, the same value returned
            // on an error, so callers cannot tell the two cases apart.
            if (localDM.GetNumber("select count(gr_id) from sh_groups where gr_gid = {0}", gid) > 0)
                return false;
            // As in DeleteScheme, the data rows go first, then elements and schemes of this group,
            // and the group row itself last. Each step depends on the tables deleted after it.
            localDM.ExecCommand("delete from sh_datas where d_eid in (select el_id from sh_elements where el_sid in (select s_id from sh_schema where s_gid ={0}))", gid);
            localDM.ExecCommand("delete from sh_elements where el_sid in (select s_id from sh_schema where s_gid ={0})", gid);
            localDM.ExecCommand("delete from sh_schema where s_gid ={0}", gid);
            localDM.ExecCommand("delete from sh_groups where gr_id = {0}", gid);
            return true;
         } catch {
            return false;
         }
      }

      /// <summary>
      /// Reads the whole file into memory and runs the update with the bytes bound as a parameter.
      /// The provider is chosen from the configured database type. The sql argument must contain
      /// {0}, which gets the parameter marker, and {1}, which gets the quoted file name without its
      /// directory.
      /// </summary>
      public static void Img2Blob(string path, string sql)
      {
         // InsertScheme and UpdateScheme rely on this throw: their catch turns a missing path into
         // false.
         if (path == null)
            throw new Exception("Invalid path");
         System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
         // The buffer is sized to the file's length when it is opened, so a file of N bytes
         // becomes a blob of N bytes.
         byte[] array = new byte[fileStream.Length];
         fileStream.Read(array, 0, array.Length);
         fileStream.Close();
         if (Config.Instance.DB_TYPE == "PG") {//TYPE_PG
            // The ":blob" text substituted into the SQL matches the parameter name, so the bytea
            // value binds by name.
            Npgsql.NpgsqlCommand npgsqlCommand = new Npgsql.NpgsqlCommand(string.Format(sql, ":blob", SqlText(System.IO.Path.GetFileName(path))), localDM.DBCon as Npgsql.NpgsqlConnection);
            Npgsql.NpgsqlParameter npgsqlParameter = new Npgsql.NpgsqlParameter(":blob", NpgsqlTypes.NpgsqlDbType.Bytea);
            npgsqlParameter.Value = array;
            npgsqlCommand.Parameters.Add(npgsqlParameter);
            npgsqlCommand.ExecuteNonQuery();
         } if (Config.Instance.DB_TYPE == "MS") {//TYPE_MS
            // OleDb binds "?" markers by position, so only the parameter's order matters here, not
            // its name.
            System.Data.OleDb.OleDbCommand oleDbCommand = new System.Data.OleDb.OleDbCommand(string.Format(sql, "?", SqlText(System.IO.Path.GetFileName(path))), localDM.DBCon as System.Data.OleDb.OleDbConnection);
            System.Data.OleDb.OleDbParameter oleDbParameter = new System.Data.OleDb.OleDbParameter("@BLOBData", System.Data.OleDb.OleDbType.LongVarBinary, array.Length, System.Data.ParameterDirection.Input, false, 0, 0, null, System.Data.DataRowVersion.Current, array);
            oleDbCommand.Parameters.Add(oleDbParameter);
            oleDbCommand.ExecuteNonQuery();
         } else if (MainVar.cDB_TYPE == "ORA") {//TYPE_ORA
            // Oracle binds the ":blob" marker to a Blob-typed parameter holding the same byte
            // array.
            Oracle.DataAccess.Client.OracleCommand oracleCommand = new Oracle.DataAccess.Client.OracleCommand(string.Format(sql, ":blob", SqlText(System.IO.Path.GetFileName(path))), (Oracle.DataAccess.Client.OracleConnection)localDM.DBCon);
            Oracle.DataAccess.Client.OracleParameter oracleParameter = new Oracle.DataAccess.Client.OracleParameter(":blob", Oracle.DataAccess.Client.OracleDbType.Blob);
            oracleParameter.Value = array;
            oracleCommand.Parameters.Add(oracleParameter);
            oracleCommand.ExecuteNonQuery();
         }
      }

       /// <summary>
       /// Writes a blob selected by sql to the file at path and returns a status code. The codes
       /// are: -1 for a null path, 0 for success or a cached file, 1 when writing the file fails,
       /// and 2, 3 or 4 when the PG, MS or ORA read fails. Example: with useCache true and the file
       /// already present, it returns 0 without querying.
       /// </summary>
       public static int Blob2Image(string path, string sql, bool useCache)
      {
         int result = 0;
         if (path == null) {
            return -1;
         }

         // The directory is created before the cache check, so it exists even when the method
         // returns early.
         if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path))) {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
         }

         if (useCache && System.IO.File.Exists(path))
             return result;

         byte[] array = null;

            if (Config.Instance.DB_TYPE == "PG") {//TYPE_PG
            try {
                  Npgsql.NpgsqlConnection npgsqlConnection = localDM.DBCon as Npgsql.NpgsqlConnection;
               Npgsql.NpgsqlCommand npgsqlCommand = new Npgsql.NpgsqlCommand(sql, npgsqlConnection);
               // ExecuteScalar returns the first column of the first row. No row gives null, which
               // fails at the file write and returns 1. A DBNull value fails the byte[] cast and
               // returns 2.
               array = (byte[])npgsqlCommand.ExecuteScalar();
               npgsqlConnection.Close();
            } catch {
               return 2;
            }
         }
         if (Config.Instance.DB_TYPE == "MS") {
            try {
                  array = (byte[])localDM.GetObject(sql);
            } catch(Exception) {
               return 3;
            }
         } else if (Config.Instance.DB_TYPE == "ORA") {
            try {
                  array = (byte[])new Oracle.DataAccess.Client.OracleCommand(sql, (Oracle.DataAccess.Client.OracleConnection)localDM.DBCon).ExecuteScalar();
            } catch {
               return 4;
            }
         }
         // FileMode.Create overwrites any existing file. A null or failed array makes Write throw,
         // which gives 1.
         try {
            System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            fileStream.Write(array, 0, array.Length);
            fileStream.Close();
         } catch {
            return 1;
         }
         return result;
      }

      /// <summary>
      /// Builds a display label from a numeric element type and the element's real id. Types 1 and
      /// 6 use a meter serial, 5 quotes the serial, 3 a fider name, 2 a switch name and 4 a group
      /// name. Example: type 2 with sw_name Q1 gives the cSwitch text followed by 'Q1'. Any other
      /// type, or any query error, gives cUnknowElem.
      /// </summary>
      public static string GetElemName(int type, string realid)
      {
         try {
             string value = "";
            switch (type){
            case 1:
             value = localDM.GetStringNE("select serial from t_schet where idschet = {0}", realid);
                // A serial of "0" switches case 1 to the fider name with the sRP prefix, the same
                // rule GetRealElem uses for meters.
                if (value == "0")
                {
                    value = localDM.GetStringNE("select namefider from t_fiders where idfiders = (select idfiders from t_schet where idschet = {0})", realid);
                    return ARM.Properties.CommonResource.sRP + " - " + value;
                }
                else
                {
                    return ARM.Properties.CommonResource.cMeter + " sn-" + value;
                }
               
            case 6:
               return ARM.Properties.CommonResource.cMeasurer + " sn-" + localDM.GetStringNE("select serial from t_schet where idschet = {0}", realid);
            case 5:
                return string.Format("{0} sn-'{1}'", ARM.Properties.CommonResource.cInvertor, localDM.GetStringNE("SELECT serial FROM t_schet WHERE idschet = {0}", realid));
            case 3:
               return ARM.Properties.CommonResource.cFider + " '" + localDM.GetStringNE("select namefider from t_fiders where idfiders = {0}", realid) + "'";
            case 2:
               return ARM.Properties.CommonResource.cSwitch + " '" + localDM.GetStringNE("select sw_name from t_switch where sw_id = {0}", realid) + "'";
            case 4:
                return ARM.Properties.CommonResource.cGroup + " '" + localDM.GetStringNE("select namegr from gr_descr where idgr = {0}", realid) + "'";
            }
            // Only reached by a type with no case; the catch turns it into the unknown label.
            throw new Exception();
         } catch(Exception) {
            return ARM.Properties.CommonResource.cUnknowElem;
         }
      }

      /// <summary>
      /// Returns a flat list with three entries per data row of the element: display text, the
      /// d_hdirect value as a string, and the ElemState. Callers must read it in steps of three. On
      /// an error, the rows already added stay, followed by one triple of exception text, int 0 and
      /// ElemState.Normal.
      /// </summary>
      public static System.Collections.ArrayList GetElemData(int elmId, int realid)
      {
         System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
         try{
            System.Data.DataSet dataSet = new System.Data.DataSet();
            // {1} is the meter id compared with idschet, so devtype is that meter's type, or 0
            // when realid is not a meter.
            localDM.ExecQry(dataSet, "datas", "select *, coalesce((select idtypeschet from t_schet where {1} = idschet),0 ) devtype from sh_datas where d_eid = {0}", elmId, realid);
            foreach (System.Data.DataRow dataRow in dataSet.Tables["datas"].Rows) {
               // A null d_type or devtype converts to an empty string, which int.Parse rejects;
               // processing then jumps to the catch and appends the error triple.
               int num = int.Parse(dataRow["d_type"].ToString());
                int devtype = int.Parse(dataRow["devtype"].ToString());
                DataType dataType = new DataType(num, realid, devtype);
               string text = dataRow["d_caption"].ToString();
               // For data type -1 the caption is used as a format template, with the value from
               // GetData substituted into it. A caption with no "{0" is replaced by "{0}", giving
               // the bare value. Example: caption "T={0}" and value 12 give "T=12"; caption
               // "Level" gives "12".
               if (num == -1) {
                  if (string.IsNullOrEmpty(text) || !text.Contains("{0"))
                     text = "{0}";
                  text = string.Format(text, dataType.GetData());
               } else {
                  // Other types put the caption on its own line, for example "Load:\r\n" followed
                  // by the data text. An empty caption gives the data text alone.
                  if (!string.IsNullOrEmpty(text))
                     text += ":\r\n";
                  text = text + dataType;
               }
               arrayList.Add(text);
               arrayList.Add(dataRow["d_hdirect"].ToString());
               // State is read after the text has been built, because GetData, reached directly or
               // through ToString, is what sets it.
               arrayList.Add(dataType.State);
            }
         } catch(Exception e) {
             arrayList.Add(e.ToString());
             arrayList.Add(0);
             arrayList.Add(ElemState.Normal);
         }
         return arrayList;
      }

      public static int InsertElement(string sid, int realid, int type, int x1, int x2, int y1, int y2)
      {
         try{
            // An empty sid returns -1 without touching the database. A null sid throws on .Length
            // and also returns -1.
            if (sid.Length == 0)
                throw new Exception();
            // The id from GetMaxInt is both inserted and returned, so the caller gets the new
            // element's el_id, or -1 on failure.
            int maxInt = localDM.GetMaxInt("el_id", "sh_elements");
            localDM.ExecCommand("insert into sh_elements (el_id, el_sid, el_realid, el_type, el_x1, el_x2, el_y1, el_y2) " +
               " values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})", maxInt, sid, realid, type, x1, x2, y1, y2);
            return maxInt;
         } catch(Exception) {
            return -1;
         }
      }

      public static int InsertGroup(string gid, string name)
      {
         try {
            int maxInt = localDM.GetMaxInt("gr_id", "sh_groups");
            // gid is placed unquoted into the statement, so it must be numeric text. Only the name
            // goes through SqlText.
            localDM.ExecCommand("insert into sh_groups (gr_id, gr_name, gr_gid) values ({0}, '{1}', {2})", maxInt, SqlText(name), gid);
            return maxInt;
         } catch(Exception) {
            return -1;
         }
      }

      /// <summary>
      /// Returns ExecCommand's own result, and false only when it throws.
      /// </summary>
      public static bool UpdateGroup(int id, string gid, string name)
      {
         try {
            return localDM.ExecCommand("update sh_groups set gr_name = '{0}', gr_gid={1} where gr_id={2}", SqlText(name), gid, id);
         } catch(Exception) {
            return false;
         }
      }

      /// <summary>
      /// Inserts one sh_datas row per entry of types. hdirect and captions are read at the same
      /// index, so they need at least as many entries; a shorter list throws partway and returns
      /// -1, with the earlier rows already inserted. Returns the number of rows inserted; an empty
      /// types list inserts nothing and returns 0.
      /// </summary>
      public static int InsertDatas(int eid, System.Collections.ArrayList hdirect, System.Collections.ArrayList captions, System.Collections.ArrayList types)
      {
         try{
            int maxInt = localDM.GetMaxInt("d_id", "sh_datas");
            int i;
            for(i = 0; i < types.Count; i++) {
               // The ids run consecutively from GetMaxInt. Example: a start of 40 with three types
               // writes d_id 40, 41 and 42 and returns 3.
               localDM.ExecCommand("insert into sh_datas (d_id, d_eid, d_type, d_hdirect, d_caption) values ({0},{1},{2},{3},'{4}')",
                  maxInt++, eid, types[i], hdirect[i], SqlText(Convert.ToString(captions[i])));
            }
            return i;
         } catch(Exception) {
            return -1;
         }
      }

      /// <summary>
      /// Both deletes match on the same element id (el_id and d_eid), so neither depends on the
      /// other having run first.
      /// </summary>
      public static bool DeleteElement(string id)
      {
         try {
            localDM.ExecCommand("delete from sh_elements where el_id={0}", id);
            localDM.ExecCommand("delete from sh_datas where d_eid={0}", id);
            return true;
         } catch(Exception) {
            return false;
         } 
      }

      /// <summary>
      /// Not wrapped in a try, so errors reach the caller. Elsewhere in this class, int.MinValue
      /// from GetNumberNE is treated as "no row".
      /// </summary>
      public static int GetFiderEType(int id)
      {
         return localDM.GetNumberNE("SELECT etype FROM t_fiders WHERE idfiders = {0}", id);
      }
       /// <summary>
       /// The lowest schema version ConnectToDB accepts, checked through MainVar.CheckVersion.
       /// </summary>
       private const string MIN_DB_VERSION = "3.4.3";
      
      /// <summary>
      /// Represents one sh_datas row of an element. type is the row's d_type and picks a case in
      /// GetData; id is the element's real id. GetData runs the queries for that case, returns text
      /// or a raw value, and may raise State. State starts as Normal, and DevType only matters for
      /// type -1.
      /// </summary>
      private class DataType
      {
         /// <summary>
         /// The -1 initializer is always overwritten by the constructor.
         /// </summary>
         private readonly int type = -1;
         /// <summary>
         /// Its meaning depends on the case in GetData: a t_schet idschet for the meter cases,
         /// sw_id for case 79, and idgr for the group cases 83, 84 and 117.
         /// </summary>
         private readonly int id;

         /// <summary>
         /// Set only inside GetData and the Check methods it calls, so it is meaningful only after
         /// GetData or ToString has run.
         /// </summary>
         public ElemState State { get; private set; }

         public int DevType { get; private set; }

         public DataType(int datatype, int realid, int devtype)
         {
            type = datatype;
            id = realid;
            State = ElemState.Normal;
            DevType = devtype;
         }

         /// <summary>
         /// Each call runs GetData again, so each call requeries the database and may change State.
         /// </summary>
         public override string ToString()
         {
            return GetData().ToString();
         }

         /// <summary>
         /// Starts from an empty string and appends lines for the matched case. An unknown code, or
         /// a case that finds no data, returns "". Case -1 can instead return the raw database
         /// value, not a string.
         /// </summary>
         public object GetData()
         {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            object obj = "";
            switch (type) {
            case -1: {
               // The value read is column 1 of the first row: the newest d_quality val for the
               // channel, over the fider of meter id.
               System.Data.DataTable ft = localDM.ExecQryNE("select cname, (select val from d_quality where dr = c.dr and idfiders = s.idfiders order by dt desc limit 1) " +
                  "from t_schet s, channels_get( idfiders) c where idschet = {0}", id);
               // With DevType 1000 only the state is set: a value of "0" gives Off, otherwise
               // Normal. obj stays "", and the break leaves the switch.
               if (DevType == 1000) {
                  State = (ft != null && ft.Rows.Count > 0 && ft.Rows[0][1].ToString() == "0") ? ElemState.Off : ElemState.Normal;
                  break;
               }
               // The raw value is returned unformatted, so the caption template in GetElemData can
               // apply its own numeric format. DBNull leaves "".
               if (ft != null && ft.Rows.Count > 0 && ft.Rows[0][1] != DBNull.Value)
                  obj = ft.Rows[0][1];
            }
               break;
            case 75: {//MeterTime
               // Builds a time-of-day expression for the current dialect. The query uses it to
               // drop autoread rows whose time is 00:00:00, then keeps the newest dt for the
               // meter's fider.
               string text = (Config.Instance.DB_TYPE == "MS") ? "convert(varchar,a.dt,108)" : "to_char(a.dt,'hh24:mi:ss')";
               if (localDM.ExecQry(dataSet, "autoread", "select a.* from d_autoread a, t_schet m " +
                  "where m.idfiders = a.idfiders and m.idschet = {0} and {1}!='00:00:00'and dt = (select max(dt) from d_autoread aa where aa.idfiders = m.idfiders)", id, text)) {
                  // The date line comes from the first row only. Then every row adds one line with
                  // its direction text from Funcs.Dr2Str and its zn1 value.
                  if (dataSet.Tables["autoread"].Rows.Count > 0){
                     obj += ARM.Properties.CommonResource.cDate + " " + dataSet.Tables["autoread"].Rows[0]["dt"] + "\r\n";
                  }
                  foreach (System.Data.DataRow dataRow in dataSet.Tables["autoread"].Rows) {
                     obj = obj + string.Format("{0} {1} \r\n", Funcs.Dr2Str(dataRow["dr"].ToString()), dataRow["zn1"]);
                  }
               }
            }
               break;
            case 76: //MeterPmonth
               // Sums d_gr30 real_val per direction over today, from midnight up to but not
               // including tomorrow's midnight, giving one line per direction under today's date.
               if (localDM.ExecQry(dataSet, "potr", "select sum(real_val) as summ, dr from d_gr30 where idfiders = (select idfiders from t_schet where idschet = {0}) and dt >= {1} and dt < {2} group by dr order by dr", id,
                  MainVar.DateToDateFormat(DateTime.Today), MainVar.DateToDateFormat(DateTime.Today.AddDays(1.0))))
               {
                  obj = obj + ARM.Properties.CommonResource.cDate + " " + DateTime.Today.ToShortDateString() + "\r\n";
                  foreach (System.Data.DataRow dataRow in dataSet.Tables["potr"].Rows) {
                     obj = obj + string.Format("{0} {1} \r\n", Funcs.Dr2Str(dataRow["dr"].ToString()),
                        dataRow["summ"]);
                  }
               }
               break;
            case 77: { //MeterPower
               // int.MinValue means the meter has no fider row, so obj stays "".
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               // Only the text is kept here; the values list is a throwaway, because only
               // GroupPower needs the numbers.
               obj += GetActivePowerForFider(num2, new System.Collections.Generic.List<object>());
            }
               break;
            case 78: {//MeterDeviceType
                  obj += "[" + localDM.GetStringNE("select etype from t_fiders where idfiders=(select idfiders from t_schet where idschet = {0})", id) + "]";
            }
               break;
            case 79: { //SwitchState
               // A state of "0" sets Off and shows cOff1. Any other value, including an empty
               // string when no row exists, shows cOn1 and leaves State as it was.
               string s = localDM.GetStringNE("select sw_state from t_switch where sw_id={0}", id);
               if (s == "0")
                  State = ElemState.Off;
               s = ((s == "0") ? ARM.Properties.CommonResource.cOff1 : ARM.Properties.CommonResource.cOn1);
               obj += s + "\r\n";
            }
               break;
            case 80: { //MeterRepower
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               obj += GetReactivePowerForFider(num2, new System.Collections.Generic.List<object>());
            }
               break;
            case 81: {
               // Uses the newest d_multim row of the meter's fider. The pfang values are passed to
               // Math.Cos, which takes radians. Example: pfanga 0.5236 gives "CosA = 0.8660".
               if (localDM.ExecQry(dataSet, "potr", "select * from d_multim where idfiders = (select idfiders from t_schet where idschet = {0}) and dt = (select max(dt) from d_multim where d_multim.idfiders = (select idfiders from t_schet where idschet = {0}))", id)) {
                  if (dataSet.Tables["potr"].Rows.Count > 0) {
                     System.Data.DataRow dataRow = dataSet.Tables["potr"].Rows[0];
                     float num2 = float.Parse(dataRow["pfanga"].ToString());
                     float num3 = float.Parse(dataRow["pfangb"].ToString());
                     float num4 = float.Parse(dataRow["pfangc"].ToString());
                     double num5 = Math.Cos(num2);
                     double num6 = Math.Cos(num3);
                     double num7 = Math.Cos(num4);
                     obj = obj + ARM.Properties.CommonResource.cDate + " " + dataRow["dt"] + ":\r\n";
                     obj = obj + "CosA = " + num5.ToString("F04") + "\r\n";
                     obj = obj + "CosB = " + num6.ToString("F04") + "\r\n";
                     obj = obj + "CosC = " + num7.ToString("F04") + "\r\n";
                  }
               }
            }
               break;
            case 83: { //GroupPower
               // Adds up the group's members: for each, the three phase values of active power
               // when dr is 1 or 3, and of reactive power otherwise. A znak of 1 adds the member's
               // total; any other znak subtracts it. The result shows only if every member has
               // data and all member timestamps lie within 5 minutes of the latest one seen so
               // far. Example: +120 at 10:00 and −20 at 10:03 give 100.0000 dated 10:03.
               System.Collections.Generic.List<object> objList = new System.Collections.Generic.List<object>();
               double num2 = 0.0;
               DateTime dateTime = DateTime.MinValue;

               System.Data.DataTable ft = localDM.ExecQryNE(
                                                   "select * from gr_sostav where idgr = {0}", id);
               if(ft != null) {
                  foreach(System.Data.DataRow dr in ft.Rows) {
                     int num4 = Convert.ToInt32(dr["idfiders"]);
                     int num5 = Convert.ToInt32(dr["dr"]);
                     int num6 = Convert.ToInt32(dr["znak"]);
                     objList.Clear();

                     if(num5 == 1 || num5 == 3)
                        GetActivePowerForFider(num4, objList);
                     else
                        GetReactivePowerForFider(num4, objList);

                     // A member whose fider has no d_multim row adds nothing to objList. Resetting
                     // the date and breaking then suppresses the whole group value.
                     if (objList.Count < 4) {
                        dateTime = DateTime.MinValue;
                        break;
                     }

                     double num7 = Convert.ToDouble(objList[1]) + 
                        Convert.ToDouble(objList[2]) + 
                        Convert.ToDouble(objList[3]);

                     DateTime dateTime2 = Convert.ToDateTime(objList[0]);
                     // The sum is updated before the time check; if the check fails the total is
                     // discarded, because nothing is shown.
                     num2 += ((num6 == 1) ? num7 : (0.0 - num7));

                     // Skipped for the first member, whose date is still MinValue. Later members
                     // are compared with the latest date kept so far, and a gap of more than 5
                     // minutes either way cancels the output.
                     if (dateTime != DateTime.MinValue) {
                        System.TimeSpan value = dateTime - dateTime2;
                        if (Math.Abs(value.TotalMinutes) > 5)
                        {
                            dateTime = DateTime.MinValue;
                            break;
                        }
                     }
                     
                     if (dateTime2 > dateTime)
                        dateTime = dateTime2;
                  }
               }
               // An empty group also leaves dateTime at MinValue, so it shows nothing. Otherwise
               // the group's limit check may raise State.
               if (dateTime != DateTime.MinValue) {  
                  obj = obj + ARM.Properties.CommonResource.cDate + " " + dateTime.ToString() + "\r\n";
                  obj = obj + ARM.Properties.CommonResource.cValue + " " + num2.ToString("F04") + "\r\n";
                  CheckLastPower30Value(num2, id, dateTime);
                  break;
               }
            }
               break;
            case 84: { //GroupPmonth
               // Today's signed sum over the group, each d_gr30 value multiplied by its member's
               // znak. An aggregate without GROUP BY always returns one row, so Rows[0] exists;
               // with no data, summ is null and prints as empty.
               if (localDM.ExecQry(dataSet, "potr", "select sum(d.real_val*gr.znak) as summ " +
                  "from d_gr30 d, gr_sostav gr " +
                  "where gr.dr = d.dr and gr.idfiders=d.idfiders and gr.idgr = {0} " +
                  "and d.dt >= {1} and d.dt < {2}", id, MainVar.DateToDateFormat(DateTime.Today), MainVar.DateToDateFormat(DateTime.Today.AddDays(1.0))))
               {
                  obj = obj + ARM.Properties.CommonResource.cDate + " " + DateTime.Today.ToShortDateString() + "\r\n";
                  obj = obj + string.Format("{0} \r\n",
                     dataSet.Tables["potr"].Rows[0]["summ"]);
               }
            }
               break;
            case 112: { //MeterAP
                  // Cases 112 to 115 share this pattern, each for one direction (dr 1 to 4): the
                  // newest d_gr30 value of the meter's fider in that direction, shown with four
                  // decimals.
                  System.Data.DataTable ft = localDM.ExecQryNE("select real_val, dt from d_gr30 where " +
               "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
               "dt = " +
               "(select max(dt) from d_gr30 where d_gr30.idfiders = " +
               " (select idfiders from t_schet where idschet = {0}) and dr = 1) and dr = 1", id);
            if (ft != null && ft.Rows.Count > 0) {
                    double ap = double.Parse(ft.Rows[0][0].ToString());
               obj += ap.ToString("F04") + "\r\n";
                  // The direction label ("AP", "AM", "RP" or "RM") becomes part of the
                  // t_fidersparam names POWER30AP, POWER30AP_LIMIT and so on that the check reads.
                  CheckLastGr30Value(ap, id, "AP", (DateTime)ft.Rows[0][1]);
            }
            }
               break;
            case 113: { //MeterAM
                  System.Data.DataTable ft = localDM.ExecQryNE("select real_val, dt from d_gr30 where " +
               "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
               "dt = " +
               "(select max(dt) from d_gr30 where d_gr30.idfiders = " +
               " (select idfiders from t_schet where idschet = {0}) and dr = 2) and dr = 2", id);
            if (ft != null && ft.Rows.Count > 0) {
                    double am = double.Parse(ft.Rows[0][0].ToString());
               obj += am.ToString("F04") + "\r\n";
                  CheckLastGr30Value(am, id, "AM", (DateTime)ft.Rows[0][1]);
            }
            }
               break;
            case 114: { //MeterRP
                  System.Data.DataTable ft = localDM.ExecQryNE("select real_val, dt from d_gr30 where " +
               "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
               "dt = " +
               "(select max(dt) from d_gr30 where d_gr30.idfiders = " +
               " (select idfiders from t_schet where idschet = {0}) and dr = 3) and dr = 3", id);
            if (ft != null && ft.Rows.Count > 0) {
                 double rp = double.Parse(ft.Rows[0][0].ToString());
               obj += rp.ToString("F04") + "\r\n";
                    CheckLastGr30Value(rp, id, "RP", (DateTime)ft.Rows[0][1]);
            }
            }
               break;
            case 115: { //MeterRM
                  System.Data.DataTable ft = localDM.ExecQryNE("select real_val, dt from d_gr30 where " +
               "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
               "dt = " +
               "(select max(dt) from d_gr30 where d_gr30.idfiders = " +
               " (select idfiders from t_schet where idschet = {0}) and dr = 4) and dr = 4", id);
            if (ft != null && ft.Rows.Count > 0) {
                    double rm = double.Parse(ft.Rows[0][0].ToString());
               obj += rm.ToString("F04") + "\r\n";
                    CheckLastGr30Value(rm, id, "RM", (DateTime)ft.Rows[0][1]);
            }
               }
               break;
            case 116: { //MeterLastDate
                  DateTime dateTime2 = localDM.GetDateTime("select dt from d_gr30 where " +
               "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
               "dt = " +
               "(select max(dt) from d_gr30 where d_gr30.idfiders = " +
               " (select idfiders from t_schet where idschet = {0}))", id);
            if (dateTime2 != DateTime.MinValue) {
               // Shows the newest d_gr30 time of the fider plus 30 minutes. Example: a latest dt
               // of 10:00 shows as 10:30.
               obj += dateTime2.AddMinutes(30).ToString("dd-MM-yyyy HH:mm") + "\r\n";
            }
            }
               break;
            case 117: { //GroupLastDate
                  // Takes the newest d_gr30 time across all of the group's member fiders, then
                  // sums each member's value at that exact time, multiplied by its znak and by 2.
                  DateTime dateTime2 = localDM.GetDateTime("select max(dt) from d_gr30 where idfiders " +
               "in (select idfiders from gr_sostav where idgr = {0})", id);
            // The sum query runs only when a date was found, because && stops evaluating at the
            // first false operand.
            if (dateTime2 != DateTime.MinValue && localDM.ExecQry(dataSet, "potr", "select sum(d.real_val*gr.znak*2) as summ " +
               "from d_gr30 d, gr_sostav gr " +
               "where gr.dr = d.dr and gr.idfiders=d.idfiders and gr.idgr = {0} " +
                    "and d.dt = " + MainVar.DateToDateTimeFormat(dateTime2), id)) {
               obj = obj + ARM.Properties.CommonResource.cDate + " " + dateTime2.AddMinutes(30).ToString("dd-MM-yyyy HH:mm") + "\r\n";
               obj = obj + string.Format("{0} \r\n", dataSet.Tables["potr"].Rows[0]["summ"]);
                    CheckLastPower30Value((double)dataSet.Tables["potr"].Rows[0]["summ"], id, dateTime2);
            }
            }
               break;
            case 213:
                {
                    // The newest frequency of the meter's fider; GetDoubleNEv2 returns NaN when
                    // there is none, and then nothing is shown.
                    double Freq = localDM.GetDoubleNEv2("select freq from d_multim where idfiders =" +
                    "(select idfiders from t_schet where idschet = {0}) and " +
                    "dt = (select max(dt) from d_multim where d_multim.idfiders = " +
                    "(select idfiders from t_schet where idschet = {0}))", id);

                    if (!double.IsNaN(Freq))
                    {
                        obj += Freq.ToString("F04") + "\r\n";

                    }
                }
                    break;
            case 186: // ia
                    {
                            // Cases 186 to 188 read phase currents from the newest d_multim row.
                            // {1} puts MainVar.FuncPrefix in front of the scaling function name,
                            // and the product is shown with four decimals.
                            double PLoss = localDM.GetDoubleNEv2("select ia * {1}fgetfiderkoefi(idfiders,dt) from d_multim where " +
                                "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
                                "dt = (select max(dt) from d_multim where d_multim.idfiders = " +
                                "(select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                							
						    if (!double.IsNaN(PLoss))
                            {
							    obj += PLoss.ToString("F04") + "\r\n";
						    }
                    }
        			break;
            case 187: // ib
                    {
                            double PLoss = localDM.GetDoubleNEv2("select ib * {1}fgetfiderkoefi(idfiders,dt) from d_multim where " +
                                "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
                                "dt = (select max(dt) from d_multim where d_multim.idfiders = " +
                                "(select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                							
						    if (!double.IsNaN(PLoss))
                            {
							    obj += PLoss.ToString("F04") + "\r\n";
						    }
                    }
        			break;
            case 188: // ic
                    {
                            double PLoss = localDM.GetDoubleNEv2("select ic  * {1}fgetfiderkoefi(idfiders,dt) from d_multim where " +
                                "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
                                "dt = (select max(dt) from d_multim where d_multim.idfiders = " +
                                " (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
							if (!double.IsNaN(PLoss))
							{
							    obj += PLoss.ToString("F04") + "\r\n";
							}
                    }
        			break;
            case 189: // ua
                    {
                            // Cases 189 to 191 read phase voltages the same way, scaled by
                            // fgetfiderkoefu. When d_multim yields NaN, they fall back to the
                            // newest d_quality row with idParam 11, 12 or 13 for the same fider.
                            double PLoss = localDM.GetDoubleNEv2("select ua  * {1}fgetfiderkoefu(idfiders,dt) from d_multim where " +
                                "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
                                "dt = (select max(dt) from d_multim where d_multim.idfiders = " +
                                " (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
                							
						    if (!double.IsNaN(PLoss))
						    {
							    obj += PLoss.ToString("F04") + "\r\n";
                            }
                            else
						    {
                                    double uamul = localDM.GetDoubleNEv2("select val*{1}fgetfiderkoefu(idfiders,dt) from d_quality where " +
                                        "idfiders=(select idfiders from t_schet where idschet = {0}) and " +
                                        "idParam=11and dt=(select max(dt) from d_quality where " +
                                        "idfiders=(select idfiders from t_schet where idschet = {0}) and " +
                                        "idParam=11)",id,MainVar.FuncPrefix);
                               if (!double.IsNaN(uamul))
                                {
                                    obj += uamul.ToString("F04") + "\r\n";
						    }
						    }
                    }
        			break;
             case 190: // ub
                    {
                            double PLoss = localDM.GetDoubleNEv2("select ub  * {1}fgetfiderkoefu(idfiders,dt) from d_multim where " +
                                "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
                                "dt = (select max(dt) from d_multim where d_multim.idfiders = " +
                                " (select idfiders from t_schet where idschet = {0}))", id, MainVar.FuncPrefix);
							if (!double.IsNaN(PLoss))
							{
							    obj += PLoss.ToString("F04") + "\r\n";
							}
						    else
						    {
                                    double ubmul = localDM.GetDoubleNEv2("select val*{1}fgetfiderkoefu(idfiders,dt) from d_quality where " +
                                        "idfiders=(select idfiders from t_schet where idschet = {0}) and " +
                                        "idParam=12and dt=(select max(dt) from d_quality where " +
                                        "idfiders=(select idfiders from t_schet where idschet = {0}) and " +
                                        "idParam=12)",id,MainVar.FuncPrefix);
							if (!double.IsNaN(ubmul))
							{
							    obj += ubmul.ToString("F04") + "\r\n";
						    }
						    }
					}
        			break;
             case 191: // uc
                    {
					double PLoss = localDM.GetDoubleNEv2("select uc * {1}fgetfiderkoefu(idfiders,dt) from d_multim where " +
                        "idfiders = (select idfiders from t_schet where idschet = {0}) and " +
                        "dt = (select max(dt) from d_multim where d_multim.idfiders = " +
                        " (select idfiders from t_schet where idschet = {0}))",id, MainVar.FuncPrefix);
							if (!double.IsNaN(PLoss))
							{
							    obj += PLoss.ToString("F04") + "\r\n";
							}
                						
						else
						{
													double ucmul = localDM.GetDoubleNEv2("select val*{1}fgetfiderkoefu(idfiders,dt) from d_quality where " +
                        "idfiders=(select idfiders from t_schet where idschet = {0}) and " +
                        "idParam=13and dt=(select max(dt) from d_quality where " +
                        "idfiders=(select idfiders from t_schet where idschet = {0}) and " +
                        "idParam=13)",id,MainVar.FuncPrefix);
							if (!double.IsNaN(ucmul))
							{
							    obj += ucmul.ToString("F04") + "\r\n";
						}
						}
					}
        			break;
            case 203: {//DirectPower
               // For each direction 1 to 4, the two newest non-null zn1 readings give a rate: (p1
               // − p2) × 60 divided by the minutes between them. Example: 1005.5 and 1000.0 taken
               // 30 minutes apart give 5.5 × 60 / 30 = 11.0000. Directions with fewer than two
               // readings are skipped.
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               for (int i = 1; i < 5; i++) {
                  System.Data.DataTable table = localDM.ExecQryNE("select dt, zn1*{2}fGetFiderKoef(idfiders, dt) as val, fgetdirectionname(dr) as dname from d_autoread " +
                     "where zn1 is not null and idfiders = {0} and dr = {1} order by dt desc limit 2", num2, i, MainVar.FuncPrefix);
                  if (table != null && table.Rows.Count > 1) {
                     double p1 = (double)table.Rows[0]["val"];
                     double p2 = (double)table.Rows[1]["val"];
                     DateTime dt1 = (DateTime)table.Rows[0]["dt"];
                     DateTime dt2 = (DateTime)table.Rows[1]["dt"];

                     double dW = (p1 - p2) * 60;
                     TimeSpan dTs = dt1 - dt2;
                     // If both readings share a timestamp, TotalMinutes is 0 and the double
                     // division gives infinity or NaN instead of throwing.
                     double p = dW / dTs.TotalMinutes;

                     obj += table.Rows[0]["dname"] + ": " + p.ToString("F04") + "\r\n";
                  }
               }
            }
               break;
            case 204: {//WaterFlow
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               // Cases 204 to 206 take a fixed idparam and read element 3, the fourth column of
               // the select * row from d_quality, so they depend on that table's column order. A
               // unit suffix is added, with no line break.
               System.Collections.Generic.List<object> lastQuality = GetLastQuality(num2, 2001);
               if (lastQuality == null)
                  break;
               object obj2 = obj;
               double result = (double)lastQuality[3];
               obj = obj2 + result.ToString("F04") + " м3/час";
            }
               break;
            case 205: {//Pressure
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               System.Collections.Generic.List<object> lastQuality = GetLastQuality(num2, 8001);
               if (lastQuality == null)
                  break;
               object obj3 = obj;
               double result = (double)lastQuality[3];
               obj = obj3 + result.ToString("F04") + " кг/см2";
            }
               break;
            case 206: {//Temperature
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               System.Collections.Generic.List<object> lastQuality = GetLastQuality(num2, 7010);
               if (lastQuality == null)
                  break;
               object obj4 = obj;
               double result = (double)lastQuality[3];
               obj = obj4 + result.ToString("F04") + " МПа";
            }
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
            case 305: {//Details
               // The display code maps onto a d_quality idparam by adding 76. Example: 269 becomes
               // 345 and 305 becomes 381.
               int idparam = type + 76;
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               System.Collections.Generic.List<object> lastQuality = GetLastQuality(num2, idparam);
               if (lastQuality == null)
                  break;
               obj += string.Format("{0}{1}", lastQuality[3], Environment.NewLine);
            }
               break;
            case 310:
            case 311:
            case 312:
            case 313:
            case 314:
            case 315:
            case 316: {//GroupDetails
               // Adding 72 here continues the run from the Details cases: 310 becomes 382 and 316
               // becomes 388, so together they cover idparam 345 to 388.
               int idparam = type + 72;
               int num2 = localDM.GetNumberNE("select idfiders from t_schet where idschet = {0}", id);
               if (num2 == int.MinValue)
                  break;
               System.Collections.Generic.List<object> lastQuality = GetLastQuality(num2, idparam);
               if (lastQuality == null)
                  break;
               obj += string.Format("{0}{1}", lastQuality[3], Environment.NewLine);
            }
               break;
            case 333:
            case 334:
            case 335:
            case 336: {//GroupValue
               // The direction is the code minus 332: 333 gives 1, 334 gives 2, 335 gives 3 and
               // 336 gives 4.
               int direct = 1;
               switch (type) {
                  case 334: direct = 2; break;
                  case 335: direct = 3; break;
                  case 336: direct = 4; break;
               }
               // Takes the newest d_gr value in that direction, leaving out rows whose rcode is
               // 110, 201 or 202 both when choosing the latest dt and when reading the value. The
               // value is scaled by the prefixed fgetfiderkoef.
               System.Data.DataTable ft = localDM.ExecQryNE("select val*{2}fgetfiderkoef(idfiders, dt) from d_gr where idfiders = " +
                  "(select idfiders from t_schet where idschet = {0}) and " +
                  "dt = " +
                  "(select max(dt) from d_gr where d_gr.idfiders = " +
                  " (select idfiders from t_schet where idschet = {0}) and dr = {1} and rcode not in (110, 201, 202)) " +
                  "and dr = {1} and rcode not in (110, 201, 202)", id, direct, MainVar.FuncPrefix);
               if (ft != null && ft.Rows.Count > 0) {
                  double val = double.Parse(ft.Rows[0][0].ToString());
                  obj += val.ToString("F04") + "\r\n";
               }
            }
               break;
            case 337: {//GroupLastDate
               DateTime t = localDM.GetDateTime("select max(dt) from d_gr where " +
                  "idfiders = (select idfiders from t_schet where idschet = {0}) and rcode not in (110, 201, 202)", id);
               int ss = localDM.GetNumberNE("select value from t_schet s join sp_grcom g on s.idgrcom=g.idgrcom " +
                  "where idschet={0}", id);
               if(t != DateTime.MinValue) {
                  // Adds the minute offset found through the meter's idgrcom to the latest d_gr
                  // time. Example: 10:00 with a value of 30 shows as 10:30.
                  obj += t.AddMinutes(int.Parse(ss.ToString())).ToString("dd-MM-yyyy HH:mm") + "\r\n";
               }
            }
               break;
            }
            // For most cases this is the built string; for case -1 it may be the raw database
            // value.
            return obj;
         }

           /// <summary>
           /// Reads the newest d_multim row of the fider, scales the wa, wb and wc readings by the
           /// fider coefficient at that row's time, and returns PA, PB, PC and their sum as text.
           /// It also appends [dt, PA, PB, PC] to values; GroupPower reads exactly that layout.
           /// With no row it returns "" and leaves values unchanged.
           /// </summary>
           private string GetActivePowerForFider(int idFider, System.Collections.Generic.List<object> values)
         {
            string str = string.Empty;

            System.Data.DataTable ft = localDM.ExecQryNE("select * from d_multim where idfiders = {0} and " +
               "dt = (select max(dt) from d_multim where d_multim.idfiders = {0})", idFider);

            if(ft != null && ft.Rows.Count > 0) {
               System.Data.DataRow dr = ft.Rows[0];
               // SQL Server only resolves scalar user functions called with a schema name, so MS
               // gets the dbo. prefix.
               string funcname = MainVar.cDB_TYPE == "MS" ? "dbo.fGetFiderKoef" : "fGetFiderKoef";
               float koef = localDM.GetFloat("select {0}(idFiders, {1}) from t_fiders where idfiders = {2}",
                  funcname, MainVar.StrToDateTimeFormatNoZone(dr["dt"].ToString()), idFider);

               // Example: a coefficient of 10 and wa of 1.5 give PA = 15.0000.
               double num5 = koef * float.Parse(dr["wa"].ToString());
               double num6 = koef * float.Parse(dr["wb"].ToString());
               double num7 = koef * float.Parse(dr["wc"].ToString());

               str += ARM.Properties.CommonResource.cDate + " " + dr["dt"] + ":\r\n";
               str = str + "PA = " + num5.ToString("F04") + "\r\n";
               str = str + "PB = " + num6.ToString("F04") + "\r\n";
               str = str + "PC = " + num7.ToString("F04") + "\r\n";
               str = str + "P = " + (num5 + num6 + num7).ToString("F04");
               values.Add(dr["dt"]);
               values.Add(num5);
               values.Add(num6);
               values.Add(num7);
            }
            return str;
         }

         /// <summary>
         /// Same row and the same values layout as the active version, but each phase is the
         /// apparent power times the sine of its angle in radians, with no coefficient. Example:
         /// vaa 100 and pfanga 0.5236 give QA = 50.0000.
         /// </summary>
         private string GetReactivePowerForFider(int idFider, System.Collections.Generic.List<object> values)
         {
            string str = string.Empty;

            System.Data.DataTable ft = localDM.ExecQryNE("select * from d_multim where idfiders = {0} and " +
               "dt = (select max(dt) from d_multim where d_multim.idfiders = {0})", idFider);

            if(ft != null && ft.Rows.Count > 0) {
               System.Data.DataRow dr = ft.Rows[0];

               float vaa = float.Parse(dr["vaa"].ToString());
               float vab = float.Parse(dr["vab"].ToString());
               float vac = float.Parse(dr["vac"].ToString());
               float pfanga = float.Parse(dr["pfanga"].ToString());
               float pfangb = float.Parse(dr["pfangb"].ToString());
               float pfangc = float.Parse(dr["pfangc"].ToString());

               double num4 = vaa * Math.Sin(pfanga);
               double num5 = vab * Math.Sin(pfangb);
               double num6 = vac * Math.Sin(pfangc);

               str += ARM.Properties.CommonResource.cDate + " " + dr["dt"] + ":\r\n";
               str = str + "QA = " + num4.ToString("F04") + "\r\n";
               str = str + "QB = " + num5.ToString("F04") + "\r\n";
               str = str + "QC = " + num6.ToString("F04") + "\r\n";
               str = str + "Q = " + (num4 + num5 + num6).ToString("F04");
               values.Add(dr["dt"]);
               values.Add(num4);
               values.Add(num5);
               values.Add(num6);
            }
            return str;
         }

         /// <summary>
         /// Returns the newest d_quality row for the fider and parameter as a list in column order,
         /// or null when there is none. Callers read index 3 from it.
         /// </summary>
         private System.Collections.Generic.List<object> GetLastQuality(int idfider, int idparam)
         {
            System.Data.DataTable ft = localDM.ExecQryNE("select * from d_quality where idfiders = {0} " +
               "and idparam = {1} and dt = " +
               "(select max(dt) from d_quality where idfiders = {0} and idparam = {1})", idfider, idparam);

            if (ft != null && ft.Rows.Count > 0)
            {
               System.Data.DataRow dr = ft.Rows[0];
                    System.Collections.Generic.List<object> list = new System.Collections.Generic.List<object>();
                    // Copies every column, so the list's positions follow the table's column
                    // order.
                    foreach (System.Data.DataColumn column in ft.Columns)
                    {
                        list.Add(dr[column]);
                    }
                    return list;
            }
            return null;
         }

         /// <summary>
         /// Gives both totals as "P=… Q=…" and appends [dt, P, Q] to values. P uses the coefficient
         /// scaling of the active version; Q uses the sine formula of the reactive version.
         /// </summary>
         private string GetActiveReactivePowerForFider(int idFider, System.Collections.Generic.List<object> values)
         {
            string str = string.Empty;

            System.Data.DataTable ft = localDM.ExecQryNE("select * from d_multim where idfiders = {0} and " +
               "dt = (select max(dt) from d_multim where d_multim.idfiders = {0})", idFider);

            if (ft != null && ft.Rows.Count > 0)
            {
               System.Data.DataRow dr = ft.Rows[0];

               string funcname = MainVar.cDB_TYPE == "MS" ? "dbo.fGetFiderKoef" : "fGetFiderKoef";
               // The coefficient is looked up through the fider of this instance's id read from
               // t_schet, while the readings come from the idFider passed in.
               float koef = localDM.GetFloat("select {0}(idFiders, {1}) from t_fiders where idfiders = (select idfiders from t_schet where idschet = {2})", 
                  funcname, MainVar.StrToDateTimeFormatNoZone(dr["dt"].ToString()), id);

               float vaa = float.Parse(dr["vaa"].ToString());
               float vab = float.Parse(dr["vab"].ToString());
               float vac = float.Parse(dr["vac"].ToString());
               float pfanga = float.Parse(dr["pfanga"].ToString());
               float pfangb = float.Parse(dr["pfangb"].ToString());
               float pfangc = float.Parse(dr["pfangc"].ToString());
               
               double num4 = vaa * Math.Sin(pfanga);
               double num5 = vab * Math.Sin(pfangb);
               double num6 = vac * Math.Sin(pfangc);
               double num7 = koef * float.Parse(dr["wa"].ToString());
               double num8 = koef * float.Parse(dr["wb"].ToString());
               double num9 = koef * float.Parse(dr["wc"].ToString());

               str += "P=" + (num7 + num8 + num9).ToString("F04");
               str += " Q=" + (num4 + num5 + num6).ToString("F04");
               values.Add(dr["dt"]);
               values.Add(num7 + num8 + num9);
               values.Add(num4 + num5 + num6);
            }
            return str;
         }
         
         /// <summary>
         /// Sets State from a fider's half-hour value against its zone limit. The limit comes from
         /// the function-based lookup when DB_VERS is newer than 3.0.6, and from the t_limits query
         /// otherwise. Nothing changes when there is no limit (NaN), or when the fider's
         /// POWER30&lt;direct&gt; parameter is not "1".
         /// </summary>
         private void CheckLastGr30Value(double val, int dataid, string direct, DateTime last_dt)
         {
            double num;
            num = MainVar.CompareVersion(MainVar.DB_VERS, "3.0.6") > 0
                      ? GetPowerLimit(dataid, last_dt)
                      : GetPowerLimit("idfiders= (select idfiders from t_schet where idschet = " + dataid + ")", last_dt);

            if (double.IsNaN(num))
               return;
            // The value is doubled before it is compared with the limit.
            val *= 2.0;            
            if (localDM.GetStringNE("select val from t_fidersparam where idfiders = (select idfiders from t_schet where idschet = {0}) and paramname = 'POWER30" + direct + "'", dataid) == "1") {                
               double num2 = double.Parse(localDM.GetStringNE("select val from t_fidersparam where idfiders = (select idfiders from t_schet where idschet = {0}) and paramname = 'POWER30" + direct + "_LIMIT'", dataid));
               double num3 = double.Parse(localDM.GetStringNE("select val from t_fidersparam where idfiders = (select idfiders from t_schet where idschet = {0}) and paramname = 'POWER30" + direct + "_MAX'", dataid));
               // _MAX and _LIMIT are percentages of the limit, and the higher level is checked
               // first. Example: limit 100, value 48 doubled to 96, MAX 110 and LIMIT 90: 96 is
               // not above 110 but is above 90, so State becomes Limit1.
               if (val > num * num3 / 100.0)
                  State = ElemState.Maximum;
               else if (val > num * num2 / 100.0)
                  State = ElemState.Limit1;
               else
                  State = ElemState.Normal;
            }
         }

         /// <summary>
         /// Checks a group's value against its limit in the current tariff zone. It can only raise
         /// State to Maximum; it never lowers it. The season comes from the month; the zone comes
         /// from the half-hour slot of last_date.
         /// </summary>
         private void CheckLastPower30Value(double val, int dataid, DateTime last_date)
         {
            double num = GetPowerLimit("idgr=" + dataid, last_date);
            
            if (double.IsNaN(num))
               return;
            // Each flag is on when its gr_groupparam value is positive, which enables the matching
            // _MAX check below.
            bool flag = localDM.GetDouble("select val from gr_groupparam where paramname = 'MORNINGLIMIT' and idgr = {0}", dataid) > 0.0;
            bool flag2 = localDM.GetDouble("select val from gr_groupparam where paramname = 'EVENINGLIMIT' and idgr = {0}", dataid) > 0.0;
            bool flag3 = localDM.GetDouble("select val from gr_groupparam where paramname = 'POWER30' and idgr = {0}", dataid) > 0.0;
            
            // Picks the season whose id is above 1000, that covers the month, and that belongs to
            // the configured zone group's tree.
            int num2 = localDM.GetNumber("select idseason from t_seasonsmonth where idseason>1000 and idmonth={0} " +
               " and idseason in (select idseason from t_seasons where idstree = {1})", last_date.Month, Config.Instance.zoneGroup);
            // The slot number is fractional. Example: 07:45 is 465 minutes, so 465 / 30 + 1 =
            // 16.5, which falls strictly inside a zone with startw 16 and endw 17.
            double num3 = (double)last_date.TimeOfDay.TotalMinutes/30.0 + 1.0;
            System.Data.DataTable table = localDM.ExecQryNE("select * from t_zoneswork where idseason = {0} and {1} > startw and {1} < endw", num2, num3);
            
            if (table != null && table.Rows.Count > 0) {
               if (flag && Convert.ToInt32(table.Rows[0]["idzone"]) == 2001) {
                  double num4 = localDM.GetDouble("select val from gr_groupparam where paramname = 'MORNINGLIMIT_MAX' and idgr = {0}", dataid);
                  // The product test skips the check when the limit or the percentage is zero or
                  // negative. Otherwise the value must exceed that percentage of the limit.
                  if (num * num4 > 0.0 && val > num * num4 / 100.0) {
                     State = ElemState.Maximum;
                     return;
                  }                  
               } else if (flag2 && Convert.ToInt32(table.Rows[0]["idzone"]) == 2002) {
                  double num5 = localDM.GetDouble("select val from gr_groupparam where paramname = 'EVENINGLIMIT_MAX' and idgr = {0}", dataid);
                  if (num * num5 > 0.0 && val > num * num5 / 100.0) {
                     State = ElemState.Maximum;
                     return;
                  }  
               }
            } else if (flag3) {
               // POWER30 is consulted only when no zone row matched. A matched zone other than
               // 2001 or 2002, or one whose flag is off, sets nothing.
               double num6 = localDM.GetDouble("select val from gr_groupparam where paramname = 'POWER30_MAX' and idgr = {0}", dataid);
               if (num * num6 > 0.0 && val > num * num6 / 100.0) {
                  State = ElemState.Maximum;
               } 
            }
         }

         /// <summary>
         /// Looks up the limit in t_limits for a month, day of month and half-hour slot. whereStr
         /// is added as an extra raw condition, selecting the fider or group. NaN from
         /// GetDoubleNEv2 means no limit, which both callers check.
         /// </summary>
         private double GetPowerLimit(string whereStr, DateTime lastDt)
         {
            int num = lastDt.Month;
            int num2 = lastDt.Day;
            // Example: 10:15 is 615 minutes, giving slot 21.5. Start is inclusive and end is
            // exclusive, so a zone from 21 to 22 matches.
            double num3 = (double)lastDt.TimeOfDay.TotalMinutes/30.0 + 1.0;
            return localDM.GetDoubleNEv2("select val from t_limits l, t_seasonsmonth sm, t_zoneswork z " +
               " where l.idseason = sm.idseason and l.idseason = z.idseason and l.idzone = z.idzone " +
               " and {0} and idmonth = {1} and dayofmonth = {2} and {3} >= startw " +
               " and {3} < endw and z.idseason in (select idseason from t_seasons where idstree = {4})",
               whereStr, num, num2, num3, Config.Instance.zoneGroup);
         }

         private double GetPowerLimit(int fiderId, DateTime lastDt)
         {
             // Asks the prefixed fgetzonelimit function for the limit of the fider's tree node, in
             // the configured zone group at lastDt. MainVar.OraDual is appended to finish the
             // statement.
             return localDM.GetDoubleNEv2(@"SELECT {0}fgetzonelimit((SELECT idnode FROM v_view_tree WHERE objref = {1} AND typedenom = 'FIDER'), {2}, {3}, 1, {4}){5}",
                                                  MainVar.FuncPrefix, fiderId, Config.Instance.zoneGroup, MainVar.StrToDateTimeFormatNoZone(lastDt.ToString("dd.MM.yyyy HH:mm:ss")), MainVar.OraDual);
         }
      }
   }
}
