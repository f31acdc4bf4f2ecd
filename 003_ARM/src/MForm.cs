/*
 * Creates or upgrades a database on PostgreSQL, MS SQL or Oracle by running SQL script files, and
 * logs progress in the form's text box. The constructor reads an "auto" or "create" argument.
 * MForm_Load restores saved settings and, in auto mode after a good test connection, starts
 * timAuto, whose tick calls btUpdate_Click. Interactively, btCheck_Click tests the server and the
 * database and sets needCreateDB. btUpdate_Click runs createDB over the Install_Base scripts when
 * needed, lets checkUpdateFiles move rdStream to the first applicable [VERSION] marker of the
 * update file, and runs the rest of that file in one transaction per section, sharing sqlConn,
 * tran, dbType and exCode throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using Npgsql;
using Oracle.DataAccess.Client;
using System.Threading.Tasks;

namespace ARM
{
    /// <summary>
    /// exCode becomes the process exit code: -5 once an update starts, -6 when the database version
    /// cannot be read, -4 when the update file is missing or a version marker fails to parse, -3
    /// when a statement fails during the update, 0 after a finished update or when none is needed,
    /// and 1 after create-only mode.
    /// </summary>
    public class MForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        #region constants
        /// <summary>
        /// Serves as the fallback for SUBD_Vers when the version query fails on PostgreSQL. Because
        /// CheckPGVersion lowercases and tests the prefix "postgresql 8", a failed query also
        /// triggers the old-version warning. createDB compares against it to decide whether to
        /// strip the ENCODING clause.
        /// </summary>
        const string PG8 = "PostgreSQL 8";
        /// <summary>
        /// The Oracle user name used after the first install script; createDB's reconnect passes it
        /// as both user and password. btCheck_Click and cbTypeDB_SelectedIndexChanged also compare
        /// the boxes against it.
        /// </summary>
        private const string oraEC = "ec";
        #endregion
        /// <summary>
        /// Static flags set only from the first command-line argument in the constructor. Only one
        /// argument is read, so the two are never both true.
        /// </summary>
        public static bool isAutoMode;
        public static bool isOnlyCreateMode;
        /// <summary>
        /// Holds the server version string read by TestConnectToDB. Each successful test overwrites
        /// it, so after btCheck_Click it reflects the last connection tested.
        /// </summary>
        string SUBD_Vers = PG8;
        string vers_without_fix;
        /// <summary>
        /// The last statement sent to the server. The error handler in btUpdate_Click prints it, so
        /// every execution path sets it before running SQL.
        /// </summary>
        string lastSQL = "";
        /// <summary>
        /// Number of the Install_Base script being run, from 1 to 5. It is only ever incremented.
        /// ExecCreateDB and ExecCommand also read it: Oracle trimming is skipped when it is 3.
        /// </summary>
        int n_Script = 1;
        /// <summary>
        /// When false, MForm_FormClosed leaves the configuration untouched. MForm_Load sets it
        /// false only in auto mode after a good test connection, because the password box is empty
        /// there.
        /// </summary>
        bool isAutoSave = true;
        /// <summary>
        /// Index of the selected item in cbTypeDB: 0 PostgreSQL, 1 MS SQL, 2 Oracle. It is set only
        /// in cbTypeDB_SelectedIndexChanged and picks the SQL dialect handling in every script
        /// reader.
        /// </summary>
        private int dbType = 0;
        /// <summary>
        /// The connection and transaction shared by createDB, checkUpdateFiles, ExecCommand and
        /// btUpdate_Click. A null tran means statements run without an explicit transaction, which
        /// is how the first install script runs.
        /// </summary>
        private IDbConnection sqlConn;
        private IDbTransaction tran;
        #region constants
        /// <summary>
        /// The version marker searched for in the update file. It is nine characters long, which is
        /// why the parsers start the version number at posv + 9.
        /// </summary>
        private const string cVERS = "[VERSION ";
        #endregion
        /// <summary>
        /// Глобальный код выхода
        /// </summary>
        int exCode = -5;
        string fileName = "";
        /// <summary>
        /// The DB_VERSION value read by checkUpdateFiles. Each marker in the update file is
        /// compared against it or against vers_without_fix.
        /// </summary>
        string vers = "1.0";
        /// <summary>
        /// Left open by checkUpdateFiles just after the first applicable marker line.
        /// btUpdate_Click goes on reading from that point, so the two must run in that order on the
        /// same reader.
        /// </summary>
        StreamReader rdStream;
        /// <summary>
        /// isFunc is true while createDB is collecting a multi-line function, procedure, view or
        /// ALTER body, which is then not cut at each ';'. isFuncNext marks that a new such header
        /// arrived while one body was still open.
        /// </summary>
        bool isFunc = false;
        bool isFuncNext = false;
        /// <summary>
        /// Selects which version the marker comparison uses. checkUpdateFiles sets it true, then
        /// false for its second pass, and btUpdate_Click keeps using whichever value was left.
        /// </summary>
        private bool useFullVers = true;
        /// <summary>
        /// Makes ExecCreateDB report true on Oracle only once; any Oracle call clears it.
        /// </summary>
        private bool oraNeedCreate = true;
        /// <summary>
        /// True while btUpdate_Click is running. It makes btClose_Click ask before closing and
        /// keeps btCheck disabled in edServer_TextChanged.
        /// </summary>
        bool btUpdatePressed = false;
        /// <summary>
        /// Set by btCheck_Click when the server answers but the named database does not.
        /// btUpdate_Click then runs createDB before the update.
        /// </summary>
        private bool needCreateDB = false;

        private System.ComponentModel.IContainer components;
        private KryptonPanel pnLeft;
        private KryptonButton btUpdate;
        private KryptonButton btClose;
        private System.Windows.Forms.Timer timAuto;
        private KryptonPanel conPanel;
        private KryptonPanel kryptonPanel2;
        private KryptonLabel kryptonLabel4;
        private KryptonTextBox edServer;
        private KryptonLabel kryptonLabel3;
        private GroupBox groupBox5;
        private KryptonManager krMan;
        private KryptonTextBox edSysPwd;
        private KryptonLabel lEc;
        private KryptonTextBox edSysUser;
        private KryptonLabel lSys;
        private KryptonTextBox edNameDB;
        private KryptonTextBox edInfo;
        private KryptonButton btCheck;
        private KryptonComboBox cbTypeDB;
        private KryptonLabel kryptonLabel5;

        /// <summary>
        /// Only the first argument is inspected, case-insensitively. Anything other than "auto" or
        /// "create" leaves both modes off and the form runs interactively.
        /// </summary>
        public MForm()
        {
            InitializeComponent();
            SetLang();
            string[] cArg = Environment.GetCommandLineArgs();
            if (cArg.Length > 1)
            {
                if (cArg[1].ToLower() == "auto")
                    isAutoMode = true;
                if (cArg[1].ToLower() == "create")
                    isOnlyCreateMode = true;
            }
        }
        /// <summary>
        /// Replaces the designer captions with resource strings for the active language. The group
        /// box caption is padded with a space on each side.
        /// </summary>
        private void SetLang()
        {
            Text = CommonResource.cCreateUP;
            kryptonLabel5.Text = CommonResource.cTypeDB;
            kryptonLabel4.Text = CommonResource.cServDB;
            kryptonLabel3.Text = CommonResource.cDBName1;
            lSys.Text = CommonResource.cSysUser;
            lEc.Text = CommonResource.cPassw;
            btCheck.Text = CommonResource.cCheckConnect;
            btUpdate.Text = CommonResource.btRefresh;
            btClose.Text = CommonResource.btCancel;
            groupBox5.Text = @" " + CommonResource.cInformation + @" ";
            
        }
        /// <summary>
        /// Appends one formatted line to the log box and sets firstSql, so the next statement
        /// starts a fresh "sql ..." line instead of a dot. If string.Format throws, for example on
        /// SQL text containing braces, the raw text is appended without the trailing line break.
        /// </summary>
        private void AddInfo(string s, params object[] par)
        {
            string tmpS;
            firstSql = true;
            try
            {
                tmpS=  string.Format(s,par) + "\r\n";
            }
            catch
            {
                tmpS= s;
            }
            // btUpdate_Click calls this from a Task.Run worker, so the append is marshalled to the
            // UI thread with Invoke. Exceptions from Invoke, such as one raised while the form is
            // closing, are swallowed.
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        if (!edInfo.IsDisposed) edInfo.AppendText(tmpS);
                    }
                ));
                }
                catch
                {
                }
            }
            else
            {
                edInfo.AppendText(tmpS);
            }
        }
        private bool firstSql = true;
        /// <summary>
        /// Appends text without a line break and stores the given firstSql value. ExecCommand uses
        /// it for the "sql ..." header, and AddInfoDot uses it for one dot per statement.
        /// </summary>
        private void AddInfoNoCrLf(string s, bool _firstsql = true)
        {
            firstSql = _firstsql;

            if (InvokeRequired)
            {
                try
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        if (!edInfo.IsDisposed) edInfo.AppendText(s);
                    }
                ));
                }
                catch
                {
                }
            }
            else
            {
                edInfo.AppendText(s);
            }
        }
        private void AddInfoDot()
        {
            AddInfoNoCrLf(".", false);
        }
        /// <summary>
        ///  Сохраняет лог обновлений
        /// </summary>
        private void SaveLog()
        {
            // Appends the whole log box, preceded by a line holding one space, to BaseMaker.log in
            // the working directory using code page 1251. Any I/O error is ignored, so closing the
            // form never fails because of the log.
            try
            {
                StreamWriter sw1 = new StreamWriter(@".\BaseMaker.log", true, Encoding.GetEncoding(1251));
                sw1.WriteLine(" ");

                sw1.Write(edInfo.Text);

                sw1.Flush();
                sw1.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Opens a throw-away connection to report whether the credentials work, and records the
        /// server version in SUBD_Vers. It returns false with the exception message in err when
        /// Open fails. The connection class follows MainVar.cDB_TYPE while the version query
        /// follows dbType; cbTypeDB_SelectedIndexChanged sets both together.
        /// </summary>
        private bool TestConnectToDB(string un, string pwd, string srv,string dbn, out string err)
        {
            try
            {
                // A "host:port" value is split, and the port goes into the shared MainVar.DbPort
                // that later connection strings use. "db1:5433" gives server "db1" and port 5433.
                // A non-numeric port makes TryParse store 0, and a value with no colon leaves the
                // old port.
                string[] split1 = srv.Split(':');
                if (split1.Length == 2)
                {
                    srv = split1[0];
                    int.TryParse(split1[1], out MainVar.DbPort);
                }
                string tmpConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), un, pwd, srv, dbn, MainVar.DbPort);
                DbConnection conn;
                if (MainVar.cDB_TYPE == "PG")
                {
                    conn = new NpgsqlConnection(tmpConStr);
                }
                else if (MainVar.cDB_TYPE == "ORA")
                {
                    conn = new OracleConnection(tmpConStr);
                }
                else
                {
                    conn = new OleDbConnection(tmpConStr);
                }
                conn.Open();
                try
                {
                    DbCommand cmd = conn.CreateCommand();
                    if (dbType == 0)
                        cmd.CommandText = "select version()";
                    else if (dbType == 1)
                        cmd.CommandText = "select @@version";
                    else if (dbType == 2)
                        cmd.CommandText = "select * from v$version where rownum=1";

                    // A failing version query does not fail the test: SUBD_Vers becomes PG8 on
                    // PostgreSQL and "-" otherwise. With a dbType outside 0 to 2 no query text is
                    // set, so the catch branch is taken.
                    SUBD_Vers = cmd.ExecuteScalar().ToString();
                }
                catch
                {
                    SUBD_Vers = dbType == 0 ? PG8 : "-";
                }
                conn.Close();
                conn.Dispose();
                err = "";
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        private void MForm_Load(object sender, EventArgs e)
        {
            // Falls back to English when the saved language code is not in Languages.List.
            Config.Reload();
            var lang = Languages.List.Find(element => element.ISOCode == Config.Instance.activeLanguage);
            if (lang == null)
            {
                Config.Instance.activeLanguage = "en";
                lang = Languages.List.Find(element => element.ISOCode == "en");
            }
            MainVar.SetLanguage(lang);
            // Each saved value replaces the designer default only when it is non-empty, so an
            // empty entry keeps "localhost", the default database name or "postgres".
            if (!string.IsNullOrEmpty(Config.Instance.Server))
            {
                edServer.Text = Config.Instance.Server;
            }
            if (!string.IsNullOrEmpty(Config.Instance.DataBase))
            {
                edNameDB.Text = Config.Instance.DataBase;
            }
            if (!string.IsNullOrEmpty(Config.Instance.UserName))
            {
                edSysUser.Text = Config.Instance.UserName;
            }
            // An empty stored password is replaced with an encrypted default before the Dec calls
            // below read it.
            if (string.IsNullOrEmpty(Config.Instance.Password))
            {
                Config.Instance.Password = Cryptor_AES.Enc("test");
            }
            // The password box always starts empty; the saved password is used only through Config
            // in auto mode.
            edSysPwd.Text = "";
            // Setting SelectedIndex fires cbTypeDB_SelectedIndexChanged, which sets dbType and
            // MainVar.cDB_TYPE. For Oracle it also overwrites the user restored above with oraEC.
            // An unknown DB_TYPE leaves the combo unselected.
            if (Config.Instance.DB_TYPE == "PG")
            {
                cbTypeDB.SelectedIndex = 0;
            }
            else if (Config.Instance.DB_TYPE == "MS")
            {
                cbTypeDB.SelectedIndex = 1;
            }
            else if (Config.Instance.DB_TYPE == "ORA")
            {
                cbTypeDB.SelectedIndex = 2;
            }
            // формируем строку подключения
            string _srv = edServer.Text;
            string[] split1 = _srv.Split(':');
            if (split1.Length == 2)
            {
                _srv = split1[0];
                int.TryParse(split1[1], out MainVar.DbPort);
            }

            // The arguments follow the order used by every connection string in this form:
            // provider, user, password, server, database, port. The stored password is trimmed
            // because MForm_FormClosed pads it to 15 characters before encrypting.
            MainVar.ConStr = string.Format(MainVar.ConStr, MainVar.GetProviderName(), edSysUser.Text,
                Cryptor_AES.Dec(Config.Instance.Password).Trim(),_srv, edNameDB.Text, MainVar.DbPort);

            string err;
            // Interactive mode always stops here and waits for btCheck. In auto mode a failed test
            // also stops here, leaving the form open for manual use with isAutoSave still true.
            if (!isAutoMode || (isAutoMode && !TestConnectToDB(edSysUser.Text, Cryptor_AES.Dec(Config.Instance.Password).Trim(), edServer.Text, edNameDB.Text, out err)))
            {
                isAutoSave = true;
                return;
            }
            // From here on only auto mode with a working connection continues. Saving is switched
            // off because the empty password box would otherwise replace the stored password when
            // the form closes.
            isAutoSave = false;
            MainVar.cDB_TYPE = Config.Instance.DB_TYPE;

            // формируем строку подключения
            _srv = edServer.Text;
            // Only PostgreSQL gets the port split here. Other types pass edServer.Text unchanged
            // as the server.
            if (MainVar.cDB_TYPE == "PG")
            {
                string[] _split1 = _srv.Split(':');
                if (_split1.Length == 2)
                {
                    _srv = _split1[0];
                    int.TryParse(_split1[1], out MainVar.DbPort);
                }
            }

            MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), edSysUser.Text,
                Cryptor_AES.Dec(Config.Instance.Password).Trim(), _srv, edNameDB.Text, MainVar.DbPort);

            MainVar.cBaseDTime = MainVar.GetBaseDTime();

            // Hides the connection fields and arms the 500 ms timer. Its tick calls btUpdate_Click
            // once; needCreateDB is still false, so auto mode only updates and never creates.
            conPanel.Visible = false;
            btUpdate.Enabled = true;
            timAuto.Enabled = true;
        }
        /// <summary>
        /// Проверка и получение необходимых файлов обновления
        /// </summary>
        /// <returns>true - необходимо обновление</returns>
        private bool checkUpdateFiles()
        {
            // Returns true when the update file holds a section to apply, and leaves rdStream just
            // after the first [VERSION x] line whose x compares at or above the database version.
            // It returns false, after logging, when the version is unreadable, the file is
            // missing, or no marker qualifies. In that last case it also applies the language
            // script and sets exCode to 0.
            string tmpS = "";

            try
            {
                // An already open sqlConn, for example one left by createDB, is reused. Otherwise
                // ConStr is rebuilt: auto mode takes the password from the configuration because
                // the box is empty, interactive mode takes it from the box.
                if (sqlConn == null || sqlConn.State != ConnectionState.Open)
                {
                    string srvName = edServer.Text;
                    string[] split = srvName.Split(':');
                    if (split.Length == 2)
                    {
                        srvName = split[0];
                        int.TryParse(split[1], out MainVar.DbPort);
                    }
                    if (isAutoMode)
                        MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), edSysUser.Text,
                            Cryptor_AES.Dec(Config.Instance.Password).Trim(), srvName, edNameDB.Text, MainVar.DbPort);
                    else
                        MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), edSysUser.Text,
                            edSysPwd.Text, srvName, edNameDB.Text, MainVar.DbPort);
                    if (sqlConn == null)
                    {
                        sqlConn = DM.getNewDbConnection(MainVar.ConStr);
                    }
                    if (sqlConn.State != ConnectionState.Open)
                    {
                        DBToolKit.OpenConnection(sqlConn);
                    }
                }

                // получаем версию базы данных
                try
                {
                    // An empty DB_VERSION is treated as "not a product database". Exit code -6 is
                    // set, and in auto mode the application quits.
                    // MainVar.GetParamStr reads through localDM: a new one connects with ConStr.
                    MainVar.localDM?.Disconnect();
                    MainVar.localDM = new DM();
                    vers = MainVar.GetParamStr("DB_VERSION");
                    if (string.IsNullOrEmpty(vers))
                    {
                        AddInfo(CommonResource.cErrReadVersDB);
                        AddInfo(CommonResource.cErrSetupDB);

                        exCode = -6;
                        Environment.ExitCode = exCode;
                        if (isAutoMode)
                            Application.Exit();
                        return false;
                    }
                    // Starts equal to the full version; it is shortened below only for four-part
                    // versions.
                    vers_without_fix = vers;
                }
                catch
                {
                    // Unlike the empty-version branch, any exception while reading the version
                    // sets -6 and calls Application.Exit in both modes.
                    exCode = -6;
                    Environment.ExitCode = exCode;
                    Application.Exit();
                }

                // формируем статус строку
                tmpS = string.Format(CommonResource.lblStatusStr,
                    edSysUser.Text,
                    edServer.Text,
                    edNameDB.Text,
                    Config.Instance.DB_TYPE,
                    vers);

                AddInfo("\r\n" + DateTime.Now.ToString(MainVar.cDTime));
                AddInfo(tmpS);

                var vv = vers.Split('.');
                if (vv.Length == 4)
                {
                    vers_without_fix = vv[0] + "." + vv[1] + "." + vv[2];
                }
            }
            catch
            {
            }

            fileName = ".\\update_" + Config.Instance.DB_TYPE + ".sql";
            var fileInfo = new FileInfo(fileName);
            if (!fileInfo.Exists)
            {
                exCode = -4;

                tmpS = string.Format(CommonResource.cFileUpNotFound, fileName);
                AddInfo(tmpS);

                return false;
            }
            useFullVers = true;
            tmpS = string.Format(CommonResource.cFileUpDB, fileName);
            AddInfo(tmpS);

            // Read in code page 1251, like every script in this form.
            rdStream = new StreamReader(fileName, Encoding.GetEncoding(1251));

            while (!rdStream.EndOfStream)
            {
                tmpS = rdStream.ReadLine();

                int posv = tmpS.IndexOf(cVERS, StringComparison.OrdinalIgnoreCase);

                if (posv >= 0)
                {
                    try
                    {
                        // Example: for the line "-- [VERSION 3.1.2]", posv is 3, the text starts
                        // at 12, and the last ']' is at 17, so the length is 17 - 3 - 9 = 5 and
                        // stVers is "3.1.2". A line without a closing bracket gives a negative
                        // length: the exception sets -4, disables btUpdate and the scan continues.
                        string stVers = tmpS.Substring(9 + posv, tmpS.LastIndexOf(']') - posv - 9);
                        if (MainVar.CompareVersion(stVers,useFullVers? vers: vers_without_fix) >= 0)
                        {
                            tmpS = string.Format(CommonResource.cStartVersForUp, stVers);
                            AddInfo(tmpS);
                            btUpdate.Enabled = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        exCode = -4;

                        btUpdate.Enabled = false;
                        AddInfo(CommonResource.cError + " " + ex.Message);
                    }
                }
            }

            if (rdStream.EndOfStream)
            {
                if (useFullVers)
                {
                    useFullVers = false;
                    rdStream.BaseStream.Position = 0;
                    while (!rdStream.EndOfStream)
                    {
                        tmpS = rdStream.ReadLine();

                        int posv = tmpS.IndexOf(cVERS, StringComparison.OrdinalIgnoreCase);

                        if (posv >= 0)
                        {
                            try
                            {
                                string stVers = tmpS.Substring(9 + posv, tmpS.LastIndexOf(']') - posv - 9);
                                if (MainVar.CompareVersion(stVers,vers_without_fix) >= 0)
                                {
                                    tmpS = string.Format(CommonResource.cStartVersForUp, stVers);
                                    AddInfo(tmpS);
                                    btUpdate.Enabled = true;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                exCode = -4;

                                btUpdate.Enabled = false;
                                AddInfo(CommonResource.cError + " " + ex.Message);
                            }
                        }
                    }
                }

                // Still at the end after both passes means nothing to apply. The language script
                // still runs, the close button becomes Exit, and auto mode closes with exit code
                // 0.
                if (rdStream.EndOfStream)
                {

                    AddInfo(CommonResource.cDontNeedUp);
                    AddInfo(DateTime.Now.ToString(MainVar.cDTime));

                    SetDataBaseLanguage();

                    btClose.Text = CommonResource.cExit;
                    exCode = 0;

                    if (isAutoMode)
                    {
                        Environment.ExitCode = exCode;
                        Close();
                    }

                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Сохранение схемы
        /// </summary>
        /// <param name="SchemaPath">Путь к схеме</param>
        /// <param name="dsSchemas">Содержимое схемы</param>
        private void SaveSchema(string SchemaPath, DataSet dsSchemas)
        {
            // Keys each saved connection as "database - server (type)", e.g. "RalroLor - localhost
            // (PostgreSQL)". Older rows with the same key are removed before one new row is added,
            // with an encrypted password and StorePassw true, so a key appears once. SchemaPath is
            // concatenated directly and so must end with a path separator.
            string FindStr = edNameDB.Text + " - " + edServer.Text + " (" + cbTypeDB.Text + ")";
            DataRow[] FindRows = dsSchemas.Tables["Schemas"].Select("BS='" + FindStr + "'");

            // удаляем старые записи с такими настройками
            if (FindRows.Length != 0)
            {
                for (int i = 0; i <= FindRows.GetUpperBound(0); i++)
                {
                    dsSchemas.Tables["Schemas"].Rows.Remove(FindRows[i]);
                }
            }

            string stPasw = Cryptor_AES.Enc(edSysPwd.Text);

            // добавляем настройки подключения в схемы
            dsSchemas.Tables["Schemas"].Rows.Add(new object[] { edNameDB.Text + " - " + edServer.Text + " (" + cbTypeDB.Text + ")", edServer.Text, edNameDB.Text, cbTypeDB.Text, edSysUser.Text, stPasw, true });

            string strPath = SchemaPath + "Schemas.xml";
            // Only the table data goes to Schemas.xml; its structure lives separately in
            // Schemas_.xml, written by UpdateSchemeXML.
            dsSchemas.Tables["Schemas"].WriteXml(strPath);
        }
        /// <summary>
        /// Проверка схемы
        /// </summary>
        /// <param name="SchemaPath">Путь к схеме</param>
        private void UpdateSchemeXML(string SchemaPath)
        {
            // Keeps two files under SchemaPath: Schemas_.xml with the seven-column table structure
            // and Schemas.xml with the rows. If either is missing, the structure is built and
            // written again. Otherwise both are read, and each one is rebuilt if reading it fails.
            DataSet dsSchemas = new DataSet();
            string strPath = SchemaPath + "Schemas.xml";
            string strPathOLD = SchemaPath + "Schemas_.xml";

            #region Схемы подключения

            if (!File.Exists(strPathOLD) || !File.Exists(strPath))
            {
                dsSchemas.Tables.Add("Schemas");
                dsSchemas.Tables["Schemas"].Columns.Add("BS", Type.GetType("System.String"));
                dsSchemas.Tables["Schemas"].Columns.Add("Server", Type.GetType("System.String"));
                dsSchemas.Tables["Schemas"].Columns.Add("BaseName", Type.GetType("System.String"));
                dsSchemas.Tables["Schemas"].Columns.Add("BaseType", Type.GetType("System.String"));
                dsSchemas.Tables["Schemas"].Columns.Add("UserName", Type.GetType("System.String"));
                dsSchemas.Tables["Schemas"].Columns.Add("Passw", Type.GetType("System.String"));
                dsSchemas.Tables["Schemas"].Columns.Add("StorePassw", Type.GetType("System.String"));
                dsSchemas.Tables["Schemas"].WriteXmlSchema(strPathOLD);
            }
            else
            {
                try
                {
                    dsSchemas.ReadXmlSchema(strPathOLD);
                }
                catch
                {
                    dsSchemas.Tables.Add("Schemas");
                    dsSchemas.Tables["Schemas"].Columns.Add("BS", Type.GetType("System.String"));
                    dsSchemas.Tables["Schemas"].Columns.Add("Server", Type.GetType("System.String"));
                    dsSchemas.Tables["Schemas"].Columns.Add("BaseName", Type.GetType("System.String"));
                    dsSchemas.Tables["Schemas"].Columns.Add("BaseType", Type.GetType("System.String"));
                    dsSchemas.Tables["Schemas"].Columns.Add("UserName", Type.GetType("System.String"));
                    dsSchemas.Tables["Schemas"].Columns.Add("Passw", Type.GetType("System.String"));
                    dsSchemas.Tables["Schemas"].Columns.Add("StorePassw", Type.GetType("System.String"));
                    dsSchemas.Tables["Schemas"].WriteXmlSchema(strPathOLD);
                }

                try
                {
                    dsSchemas.ReadXml(strPath);
                }
                catch
                {
                    // A data file that cannot be read is overwritten with the table as loaded so
                    // far, so a damaged Schemas.xml is replaced.
                    dsSchemas.Tables["Schemas"].WriteXml(strPath);
                }
            }

            // The current connection is added only when Schemas.xml does not exist yet; an
            // existing list is left as it is.
            if (!File.Exists(strPath))
                SaveSchema(SchemaPath, dsSchemas);

            #endregion
        }
        /// <summary>
        /// Обработчик нажатия на кнопку закрыть
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Параметры</param>
        private void btClose_Click(object sender, EventArgs e)
        {
            // Closes without asking when no update is running and the caption is still Cancel, or
            // when the caption is Exit after a finished run. While an update runs it asks first,
            // defaulting to No. The process exit code is set from exCode before closing.
            if ((!btUpdatePressed && btClose.Text == CommonResource.btCancel) || btClose.Text == CommonResource.cExit ||
             (btUpdatePressed && (MessageBox.Show(this, MainVar.ToLang(Config.Instance.activeLanguage, @"Чи Ви дійсно хочете перервати процес оновлення БД?", @"Do you really want to abort the database update process?", @"Действительно ли Вы хотите прервать процесс обновления БД?"),
                       btClose.Text, MessageBoxButtons.YesNo,
                       MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)))
            {
                if (btUpdatePressed && btClose.Text == CommonResource.btCancel)
                {
                    AddInfo(MainVar.ToLang(Config.Instance.activeLanguage, "Увага! Процес було перервано користувачем...", "Attention! The process was interrupted by the user...", "Внимание! Процесс был прерван пользователем...")); 
                }
                Environment.ExitCode = exCode;
                Close();
            }
        }
        /// <summary>
        /// Поиск подстроки в строке
        /// </summary>
        private static int Pos(string s, string NextStr)
        {
            // Mimics a 1-based Pos: a match at index 0 returns 1, and no match returns -1 rather
            // than 0. Callers test "> 0" for contains and "== 1" for starts with. The search is
            // case-sensitive, e.g. Pos("--", "-- note") is 1.
            int res = NextStr.IndexOf(s);
            if (res >= 0)
            {
                res++;
            }
            return res;
        }
        private static int Pos1(string s, string NextStr)
        {
            // Case-insensitive form of Pos that also accepts null text and returns -1 for it.
            // Example: Pos1("go", "GO;") is 1.
            if (NextStr == null)
                return -1;
            int res = NextStr.ToUpper().IndexOf(s.ToUpper());
            if (res >= 0)
            {
                res++;
            }
            return res;
        }
        /// <summary>
        /// Замена подстроки
        /// </summary>
        private static string ReplaceStr(string NextCommand, string s2, string s3)
        {
            // Replaces every occurrence anywhere in the text, not only a leading one.
            return NextCommand.Replace(s2, s3);
        }
        /// <summary>
        /// Копирование подстроки
        /// </summary>
        private static string Copy(string NextCommand, int idx1, int idx2)
        {
            // Takes a 1-based start idx1 and an exclusive end idx2, matching Pos results:
            // Copy("abcdef", 2, 4) is "bc".
            return NextCommand.Substring(idx1 - 1, idx2 - idx1);
        }
        /// <summary>
        /// Выполнение команды
        /// </summary>
        /// <param name="NextCommand">Выполняемая команда</param>
        private void ExecCommand(string NextCommand)
        {
            // Logs a header or a progress dot, adapts the text to the dialect and runs it on
            // sqlConn inside tran. On MS SQL a command starting with "GO" has every "GO" removed.
            // On Oracle carriage returns are removed, and a function body (except in script 3) is
            // cut at its last ';'.
            lastSQL = NextCommand;
            if (firstSql)
            {
                AddInfoNoCrLf(CommonResource.cExec2 + " sql ...", true);
                firstSql = false;
            }
            else
                AddInfoDot();
            string _lastSQL;

            if (dbType == 1)
            {
                _lastSQL = NextCommand.StartsWith("GO") ? ReplaceStr(NextCommand, "GO", "") : NextCommand;
            }
            else if (dbType == 2)
            {
                _lastSQL = NextCommand.Replace("\r", "");
                if (isFunc && n_Script != 3)
                {
                    int i = _lastSQL.LastIndexOf(';');
                    if (i > 0)
                        _lastSQL = _lastSQL.Substring(0, i);
                }
            }
            else
            {
                _lastSQL = NextCommand;
            }
            // Hands the function state forward. When createDB flushes an old body because a new
            // header arrived (isFuncNext true), the new body starts with isFunc true. After an
            // ordinary statement both flags end up false.
            isFunc = isFuncNext;
            isFuncNext = false;
            SQLQuery.ExecNonQuery(_lastSQL, sqlConn, tran);
        }
        /// <summary>
        /// Определяет необходимость создания баз данных
        /// </summary>
        /// <param name="s">Анализируемая строка</param>
        /// <param name="n_script">Номер скрипта</param>
        /// <returns>true - необходимо создавать</returns>
        private bool ExecCreateDB(string s, int n_script)
        {
            // On Oracle the first call of the first script reports true whatever the text is, and
            // any Oracle call clears the flag. createDB calls this up to three times per
            // statement, so reordering those calls changes which statement counts as creation. The
            // other types report true when the text contains "CREATE DATABASE", matched
            // case-sensitively.
            switch (dbType)
            {
                case 2:

                    bool rc = oraNeedCreate && n_script == 1;
                    oraNeedCreate = false;
                    return rc;

                case 0:
                case 1:
                case 3:
                    return Pos("CREATE DATABASE", s) > 0;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Создание базы данных
        /// </summary>
        /// <returns>Статус возврата</returns>
        private bool createDB()
        {
            // Connects to a maintenance target with the box credentials: database "postgres" on
            // PostgreSQL, "master" on MS SQL, and on Oracle the named service with SYSDBA
            // privilege appended to the database slot. It then runs ..\<type>\Install_Base_1.sql
            // through _5.sql, turning lines into statements. It returns false when a script file
            // is missing or a statement fails.
            string _srv = edServer.Text;
            if (dbType == 0)
            {
                string[] split = _srv.Split(':');
                if (split.Length == 2)
                {
                    _srv = split[0];
                    int.TryParse(split[1], out MainVar.DbPort);
                }
                MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), edSysUser.Text,
                    edSysPwd.Text.Trim(),_srv, "postgres", MainVar.DbPort);
            }
            else if (dbType == 2)
            {
                MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), edSysUser.Text,
                    edSysPwd.Text.Trim(), _srv, edNameDB.Text + ";DBA Privilege=SYSDBA" ,MainVar.DbPort);
            }
            else
            {
                MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), edSysUser.Text,
                 edSysPwd.Text.Trim(), _srv, "master", MainVar.DbPort);
                }
            // tran starts null, so statements before the reconnect after CREATE DATABASE, and all
            // of Oracle's first script, run without an explicit transaction.
            sqlConn = DM.getNewDbConnection(MainVar.ConStr);
            tran = null;
            DBToolKit.OpenConnection(sqlConn);
            /*0 - PostgreSQL
             1 - MSSQL
             2 - Oracle*/
            var baseName = "PostgreSQL";
            if (dbType == 1) baseName = "MSSQL";
            if (dbType == 2) baseName = "Oracle";
            AddInfo(CommonResource.cStartSqlDB, edNameDB.Text);

            // Example: the first PostgreSQL script is "..\PostgreSQL\Install_Base_1.sql", relative
            // to the working directory. n_Script is not reset here, so numbering continues from
            // the field's current value.
            string fileName1 = string.Format("..\\{1}\\Install_Base_{0}.sql", n_Script, baseName);
            if (!new FileInfo(fileName1).Exists)
            {
                AddInfo(CommonResource.cFileSqlNotFound, fileName1);
                return false;
            }

            btUpdate.Enabled = false;
            btUpdate.Refresh();

            StreamReader rdStream1 = new StreamReader(fileName1, Encoding.GetEncoding(1251));
            //тело запроса
            string insSQL = "";
            //текущая строка
            string s = "";
            bool usp = false;
            // Each pass reads one line and appends it to insSQL. When the line contains ';' and no
            // function body is open, the collected statement runs. End of file moves on to the
            // next script, and the loop leaves only through the break after script 5.
            while (true)
            {
                // A new function header arrived while a body was open. The old body is run first,
                // then the header line, kept in s, starts the new insSQL. The continue skips
                // reading so that line is not lost, and the handoff in ExecCommand clears
                // isFuncNext so this branch does not repeat.
                if (isFunc && isFuncNext)
                {
                    if (Pos1("IMPORT REPORT ", insSQL) > 0)
                        ImportReport(insSQL, sqlConn, tran);
                    else
                        ExecCommand(insSQL);
                    insSQL = s;
                    continue;
                }

                s = rdStream1.ReadLine();

                // Reading past the end gives null, which is handled as an empty line.
                if (s == null)
                    s = "";

                // A "--[USPD]" line starts a skipped section. Lines with no statement keyword are
                // dropped, the first keyword line is dropped too, and the second ends the skip and
                // is processed. Example: "--[USPD]", "INSERT a;", "INSERT b;" runs only b. Any
                // pending insSQL is discarded.
                if (Pos1("--[USPD]", s) == 1)
                {
                    usp = true;
                    do
                    {
                        s = rdStream1.ReadLine();
                        insSQL = "";
                        if (rdStream1.EndOfStream)
                            break;
                        if (Pos1("INSERT ", s) <= 0 && Pos1("UPDATE ", s) <= 0 && Pos1("DELETE ", s) <= 0
                            && Pos1("DROP ", s) <= 0 && Pos1("CREATE ", s) <= 0 && Pos1("COMMENT ", s) <= 0
                            && Pos1("IF EXISTS", s) <= 0
                            && Pos1("IF NOT EXISTS", s) <= 0
                            && Pos1("IF OBJECT_ID", s) <= 0
                            && Pos1("ALTER ", s) <= 0 && Pos1("GRANT ", s) <= 0 && Pos1("IMPORT REPORT ", s) <= 0
                            && Pos1("--[SERVER]", s) <= 0
                            )
                            continue;
                        if (!usp)
                            break;
                        usp = false;
                    } while (true);
                }
                // Comment lines are dropped only when "--" is at the very start; the test is
                // case-sensitive and positional.
                if (Pos("--", s) == 1) continue;
                if (s != "")
                {
                    string p = s.ToUpper();

                    // A line opens a body when it starts with CREATE and contains FUNCTION,
                    // PROCEDURE or VIEW, or when it starts with ALTER. PostgreSQL lines starting
                    // "CREATE VIEW" or "CREATE OR REPLACE VIEW" are excluded and end at their
                    // first ';', as is Oracle's "ALTER USER". Example: "CREATE OR REPLACE FUNCTION
                    // f()" sets isFunc on PostgreSQL.
                    if ((dbType != 0 || Pos1("CREATE OR REPLACE VIEW ", p) != 1 && Pos1("CREATE VIEW ", p) != 1) &&
                     (dbType != 2 || Pos1("ALTER USER ", p) != 1) &&
                     (Pos1("CREATE ", p) == 1 && (Pos1("FUNCTION ", p) > 0 || Pos1("PROCEDURE ", p) > 0 || Pos1("VIEW ", p) > 0) || Pos("ALTER ", p) == 1))
                    {
                        // A second header while one body is open is not appended. It is flagged,
                        // and the next pass flushes the old body and starts the new one from this
                        // line.
                        if (isFunc)
                        {
                            isFuncNext = true;
                            continue;
                        }
                        isFunc = true;
                    }
                    // добавлем строку к запросу
                    if (insSQL == "")
                        insSQL = s;
                    else
                    {
                        if (dbType == 0)
                        {
                            // A PostgreSQL body closes only at a line containing "VOLATILE;" or
                            // "IMMUTABLE;". Without one, the body stays open until the next header
                            // or the end of the script.
                            if (Pos1("VOLATILE;", s) > 0 || Pos1("IMMUTABLE;", s) > 0)
                                isFunc = false;
                            insSQL = insSQL + "\r\n" + s;
                        }
                        else if (dbType == 1)
                        {
                            // On MS SQL a line starting with GO closes the body. Rewriting it as
                            // "GO;" makes the ';' test below run the batch.
                            if (Pos1("GO", s) == 1)
                            {
                                s = ReplaceStr(s, "GO", "GO;");
                                isFunc = false;
                            }
                            insSQL = insSQL + "\r\n" + s;
                        }
                        else
                            insSQL = insSQL + "\r\n" + s;
                    }
                    // замена GO; на пустую строку
                    if (dbType == 1 && Pos1("GO", insSQL) == 1)
                        insSQL = ReplaceStr(insSQL, "GO", ";");
                    // Runs the statement once the current line contains a ';' anywhere. On Oracle
                    // an ordinary statement is cut at its last ';', and every '$' becomes ';'. On
                    // MS SQL the "GO;" and any leading GO are removed before execution.
                    if (Pos(";", s) > 0 && insSQL != "")
                    {
                        if (dbType == 2 && !isFunc)
                        {
                            int i = insSQL.LastIndexOf(';');
                            if (i > 0)
                                insSQL = insSQL.Substring(0, i);
                        }
                        if (dbType == 2)
                        {
                            insSQL = ReplaceStr(insSQL, "$", ";");
                        }
                        else if (dbType == 1)
                        {
                            insSQL = ReplaceStr(insSQL, "GO;", "");
                            if (Pos1("GO", insSQL) == 1)
                                insSQL = ReplaceStr(insSQL, "GO", "");
                        }
                        // An open body keeps collecting; insSQL is not cleared until its closing
                        // line arrives.
                        if (isFunc)
                            continue;
                        // Explicit COMMIT statements are dropped because the code commits around
                        // each statement itself.
                        if (insSQL.ToUpper().StartsWith("COMMIT;"))
                        {
                            insSQL = "";
                            continue;
                        }

                        if (Pos1("IMPORT REPORT ", insSQL) > 0)
                            ImportReport(insSQL, sqlConn, tran);
                        else
                        {
                            // The creation statement gets its database name replaced. The text
                            // inside the first pair of double quotes, or brackets on MS SQL, is
                            // replaced everywhere by the box value. Example: CREATE DATABASE
                            // "RalroLor" with box "Plant2" gives CREATE DATABASE "Plant2". A quote
                            // at position 0 is not used.
                            if (n_Script == 1 && ExecCreateDB(insSQL, n_Script))
                            {
                                AddInfo("");
                                AddInfo(CommonResource.cVersServ + " " + SUBD_Vers);
                                AddInfo("");
                                AddInfo(CommonResource.cCreateDB, edNameDB.Text.Trim());
                                char ch = '"';
                                char ch2 = '"';
                                if (dbType == 1)
                                {
                                    ch = '[';
                                    ch2 = ']';
                                }
                                int index = insSQL.IndexOf(ch);
                                int lIndex = insSQL.IndexOf(ch2, index + 1);
                                if (index > 0 && lIndex > index)
                                {
                                    string name = insSQL.Substring(index + 1, lIndex - index - 1);
                                    insSQL = insSQL.Replace(name, edNameDB.Text.Trim());
                                }
                                // On PostgreSQL servers whose version string does not start with
                                // "PostgreSQL 8", the ENCODING = 'WIN' clause is removed from the
                                // creation statement.
                                if (dbType == 0 && SUBD_Vers.StartsWith(PG8)==false)
                                {
                                    insSQL = insSQL.Replace("ENCODING = 'WIN'", "");
                                }
                            }
                            else if (dbType == 1 && n_Script == 1 && edNameDB.Text.Trim() != @"RalroLor")
                            {
                                // For other MS SQL statements in the first script, the default
                                // database name is replaced by the box value, unless the two are
                                // equal.
                                insSQL = insSQL.Replace("RalroLor", edNameDB.Text.Trim());
                            }
                            // CREATE DATABASE cannot run inside a transaction. Every other
                            // statement commits the open transaction, runs, and then opens a new
                            // one, except on Oracle or before there is one; a failing statement
                            // ends the creation.
                            if (ExecCreateDB(insSQL, n_Script))
                            {
                                ExecCommand(insSQL);
                            }
                            else
                            {
                                try
                                {
                                    if (dbType != 2 && tran != null)
                                        tran.Commit();
                                    ExecCommand(insSQL);
                                    if (dbType != 2 && tran != null)
                                        tran = sqlConn.BeginTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // The full exception, not only its message, is logged. The
                                    // reader is closed, and btUpdate_Click then reports the
                                    // creation failure.
                                    AddInfo(@"Error " + ex);
                                    rdStream1.Close();
                                    return false;
                                }
                            }
                        }
                        // After CREATE DATABASE on PostgreSQL or MS SQL, the code reconnects to
                        // the new database with the box credentials and opens a transaction. Later
                        // statements use this connection.
                        if (n_Script == 1 && dbType != 2 && ExecCreateDB(insSQL, n_Script))
                        {
                            sqlConn.Close();
                            _srv = edServer.Text;
                            string[] split = _srv.Split(':');
                            if (split.Length == 2)
                            {
                                _srv = split[0];
                                int.TryParse(split[1], out MainVar.DbPort);
                            }
                            MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), edSysUser.Text,
                                edSysPwd.Text.Trim(), _srv, edNameDB.Text, MainVar.DbPort);
                            sqlConn = DM.getNewDbConnection(MainVar.ConStr);
                            tran = null;
                            DBToolKit.OpenConnection(sqlConn);
                            tran = sqlConn.BeginTransaction();
                            AddInfo(CommonResource.cConnectNewDB, edNameDB.Text);
                            // PostgreSQL aborts a transaction after any error, so each optional
                            // setup statement that fails, for example because the language or cast
                            // already exists, is rolled back and a fresh transaction begun.
                            if (dbType == 0)
                            {
                                try
                                {
                                    lastSQL = @"CREATE LANGUAGE plpgsql;";
                                    SQLQuery.ExecNonQuery(lastSQL, sqlConn, tran);
                                }
                                catch
                                {
                                    tran.Rollback();
                                    tran = sqlConn.BeginTransaction();
                                }
                            }
                            if (dbType == 0)
                            {
                                try
                                {
                                    lastSQL = @"CREATE CAST (varchar AS integer) WITH INOUT AS IMPLICIT;";
                                    SQLQuery.ExecNonQuery(lastSQL, sqlConn, tran);
                                }
                                catch
                                {
                                    tran.Rollback();
                                    tran = sqlConn.BeginTransaction();
                                }
                            }
                        }
                        // The statement has been used, so collection restarts with an empty
                        // buffer.
                        insSQL = "";
                    }
                }

                if (rdStream1.EndOfStream)
                {
                    // At end of file, leftover text runs even without a ';' if it contains a
                    // statement keyword, e.g. a last line "GRANT ALL ON t TO u". The function
                    // flags are then reset.
                    if (Pos1("INSERT ", insSQL) > 0 || Pos1("UPDATE ", insSQL) > 0 || Pos1("DELETE ", insSQL) > 0
                     || Pos1("DROP ", insSQL) > 0 || Pos1("COMMENT ", insSQL) > 0
                     || Pos1("CREATE ", insSQL) > 0
                     || Pos1("IF EXISTS", insSQL) > 0
                     || Pos1("IF NOT EXISTS", insSQL) > 0
                     || Pos1("IF OBJECT_ID", insSQL) > 0
                     || Pos1("IMPORT REPORT", insSQL) > 0
                     || Pos1("GRANT ", insSQL) > 0 || Pos1("ALTER ", insSQL) > 0)
                    {
                        if (Pos1("IMPORT REPORT ", insSQL) > 0)
                            ImportReport(insSQL, sqlConn, tran);
                        else
                            ExecCommand(insSQL);
                        isFunc = false;
                        isFuncNext = false;
                    }
                    AddInfo("\r\n" + DateTime.Now.ToString(MainVar.cDTime));
                    AddInfo(CommonResource.cEndScript, fileName1);
                    AddInfo("****************************************************");
                    // After the fifth script the loop ends here, before the reader is closed; that
                    // reader is closed after the loop.
                    if (n_Script >= 5)
                        break;
                    rdStream1.Close();
                    n_Script++;
                    fileName1 = string.Format("..\\{1}\\Install_Base_{0}.sql", n_Script, baseName);
                    insSQL = "";
                    // A missing next script fails the whole creation, so scripts 2 to 5 must all
                    // exist.
                    if (!File.Exists(fileName1))
                    {
                        AddInfo(CommonResource.cFileSqlNotFound, fileName1);
                        return false;
                    }
                    else
                    {
                        AddInfo("****************************************************");
                        AddInfo("\r\n" + DateTime.Now.ToString(MainVar.cDTime));
                        AddInfo(CommonResource.cOpenScript + " " + fileName1);
                        AddInfo("****************************************************");
                    }
                    rdStream1 = new StreamReader(fileName1, Encoding.GetEncoding(1251));
                    isFunc = false;
                    isFuncNext = false;
                    // On Oracle, once the first script ends, the code reconnects to the named
                    // service with oraEC as both user and password and opens a transaction.
                    // Scripts 2 to 5 run under that account.
                    if (n_Script == 2 && dbType == 2)
                    {
                        sqlConn.Close();
                        _srv = edServer.Text;
                        string[] split = _srv.Split(':');
                        if (split.Length == 2)
                        {
                            _srv = split[0];
                            int.TryParse(split[1], out MainVar.DbPort);
                        }
                        MainVar.ConStr = string.Format(MainVar.GetConStr(), MainVar.GetProviderName(), oraEC,
                            oraEC, _srv, edNameDB.Text, MainVar.DbPort);
                        sqlConn = DM.getNewDbConnection(MainVar.ConStr);
                        tran = null;
                        DBToolKit.OpenConnection(sqlConn);
                        tran = sqlConn.BeginTransaction();
                        AddInfo(CommonResource.cConnectNewDB, edNameDB.Text);
                    }
                    insSQL = "";
                }
            }
            if (n_Script == 5)
                rdStream1.Close();
            AddInfo("****************************************************");
            AddInfo("****************************************************");
            AddInfo(CommonResource.cDBCreateOK);
            AddInfo("****************************************************");
            AddInfo("****************************************************");
            return true;
        }
        /// <summary>
        /// Обработчик нажатия на кнопку обновить
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Параметры</param>
        private async void btUpdate_Click(object sender, EventArgs e)
        {
            // Runs optional creation, then the update. The update file's remaining lines are
            // executed on a worker task, with a commit at each qualifying version marker. Any
            // exception rolls back the open transaction and sets exit code -3. It is also called
            // with null arguments from timAuto_Tick.
            btUpdatePressed = true;
            btUpdate.Enabled = false;
            btUpdate.Refresh();
            exCode = -5;
            string sql = "";

            try
            {
                // needCreateDB is set only by btCheck_Click, so auto mode never creates.
                if (needCreateDB)
                {
                    if (createDB())
                    {
                        // Create-only mode commits what the scripts left open and closes with exit
                        // code 1. On Oracle the boxes are first set to oraEC, so MForm_FormClosed
                        // saves that account as user and password.
                        if (isOnlyCreateMode)
                        {
                            // What the scripts left in the open transaction is kept.
                            tran?.Commit();
                            exCode = 1;
                            Environment.ExitCode = exCode;
                            if (MainVar.cDB_TYPE == "ORA")
                            {
                                edSysUser.Text = oraEC;
                                edSysPwd.Text = edSysUser.Text;
                            }
                            Close();
                            return;
                        }
                    }
                    else
                    {
                        AddInfo(CommonResource.cErrCreateDB);
                        btUpdatePressed = false;
                        return;
                    }
                }
                // Create-only mode with an existing database closes with exit code 1 without
                // updating.
                if (isOnlyCreateMode)
                {
                    btUpdatePressed = false;
                    exCode = 1;
                    Environment.ExitCode = exCode;
                    Close();
                    return;
                }

                // Commits what createDB left in its transaction; errors are ignored. tran is null
                // when nothing was created.
                if (tran != null)
                {
                    try
                    {
                        tran.Commit();
                    }
                    catch
                    {
                    }
                }
                UpdateSchemeXML(Config.Instance.SchemaPath);

                // проверяем необходимость обновлять базу данных
                if (!checkUpdateFiles()) { btUpdatePressed = false; return; } // не нужно делать обновление

                #region Выполняем обновления

                // Past this point checkUpdateFiles has returned true and rdStream sits just after
                // the first qualifying marker.
                btUpdate.Enabled = false;
                btUpdate.Refresh();

                AddInfo("");
                AddInfo("\r\n" + DateTime.Now.ToString(MainVar.cDTime));
                AddInfo(CommonResource.cStartUpDB);

                // A new connection is opened with the ConStr last built by checkUpdateFiles or
                // createDB, and one transaction covers the first section.
                sqlConn = DM.getNewDbConnection(MainVar.ConStr);
                tran = null;
                if (tran == null)
                {
                    DBToolKit.OpenConnection(sqlConn);
                    tran = sqlConn.BeginTransaction();
                }

                string tmpS;
                // sql collects the lines of the current statement. It is declared outside the
                // lambda because the code after the await runs its last statement.
                bool ignoreSQL = false;
                try
                {
                    Cursor = Cursors.WaitCursor;
                    // The read loop runs on the thread pool so the window stays responsive.
                    // AddInfo marshals its output through Invoke, and exceptions thrown inside
                    // surface at the await and reach the outer catch.
                    await Task.Run(() =>
                    {
                            MainVar.SetLanguage(Config.Instance.activeLanguage);
                            while (!rdStream.EndOfStream)
                            {
                                tmpS = rdStream.ReadLine();

                                //пропускаем проверку на серверные и пользовательские скрипты
                                if (tmpS.IndexOf(@"--[SERVER]") == 0)
                                    ignoreSQL = true;
                                else if (tmpS.IndexOf(@"--[USPD]") == 0)
                                    ignoreSQL = true;

                                //если встречаем на обрезание - ищем дальнейшие комманды обрезания
                                if (ignoreSQL)
                                {
                                    // After a "--[SERVER]" or "--[USPD]" line, lines are read and
                                    // dropped up to the second statement-start line. Example:
                                    // "--[SERVER]", "INSERT a;", "INSERT b;" drops a and processes
                                    // b. A version marker or another section tag also counts as a
                                    // start line.
                                    bool isStart = true;
                                    while (!rdStream.EndOfStream)
                                    {
                                        tmpS = rdStream.ReadLine();
                                        if (tmpS.IndexOf(@"INSERT ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"UPDATE ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"DELETE ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"DROP ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"CREATE ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"ALTER ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"GRANT ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"COMMENT ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"COMMIT", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"COMMENT", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IF EXISTS", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IF NOT EXISTS", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IF OBJECT_ID", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IMPORT REPORT", StringComparison.OrdinalIgnoreCase) == 0
                                            || (dbType == 2 && tmpS.IndexOf(@"BEGIN ", StringComparison.OrdinalIgnoreCase) == 0 && tmpS.LastIndexOf(@" END;", StringComparison.OrdinalIgnoreCase) > 6)
                                            || tmpS.IndexOf(cVERS, StringComparison.OrdinalIgnoreCase) >= 0
                                            || tmpS.IndexOf(@"--[SERVER]", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"--[USPD]", StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            if (isStart)
                                            {
                                                isStart = false;
                                                continue;
                                            }
                                            ignoreSQL = false;
                                            break;
                                        }
                                    }
                                }
                                // A "--[MES]" line shows the text after its seven-character tag as
                                // a message. For example "--[MES] Updating tables" logs "Updating
                                // tables", and firstSql is reset so the next statement starts a
                                // new log line.
                                if (tmpS.IndexOf(@"--[MES]", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    string ss1 = tmpS.Substring(7).Trim();
                                    if (ss1 != "")
                                    {
                                        AddInfo(" \r\n");
                                        AddInfo(ss1);
                                        firstSql = true;
                                    }
                                }
                                else
                                {
                                    // Only marker lines and non-empty lines not starting with "--"
                                    // are handled; other comments and blank lines are dropped.
                                    if (tmpS.IndexOf(cVERS, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                        (tmpS.IndexOf(@"--") != 0 && tmpS != ""))
                                    {
                                        // Statements are split by start keywords, not by ';'. A
                                        // line beginning with one of these words, an Oracle
                                        // one-line "BEGIN ... END;" block or a version marker
                                        // first runs the lines collected so far. A multi-line
                                        // statement therefore ends where the next start line
                                        // begins.
                                        if (tmpS.IndexOf(@"INSERT ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"UPDATE ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"DELETE ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"DROP ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"CREATE ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"ALTER ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"GRANT ", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"COMMIT", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"COMMENT", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IF EXISTS", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IF NOT EXISTS", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IF OBJECT_ID", StringComparison.OrdinalIgnoreCase) == 0
                                            || tmpS.IndexOf(@"IMPORT REPORT", StringComparison.OrdinalIgnoreCase) == 0
                                            || (dbType == 2 && tmpS.IndexOf(@"BEGIN ", StringComparison.OrdinalIgnoreCase) == 0 && tmpS.LastIndexOf(@" END;", StringComparison.OrdinalIgnoreCase) > 6)
                                            || tmpS.IndexOf(cVERS, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            if (sql != "")
                                            {
                                                if (MainVar.cDB_TYPE == "MS")
                                                {
                                                    // MS SQL batches lose everything from the last "GO"
                                                    // line onward; g > 0 requires the GO to sit on a
                                                    // later line.
                                                    int g = sql.LastIndexOf("\r\nGO", StringComparison.OrdinalIgnoreCase);
                                                    if (g > 0)
                                                        sql = sql.Remove(g);
                                                }

                                                if (firstSql)
                                                {
                                                    AddInfo("");
                                                    AddInfoNoCrLf(CommonResource.cExec2 + " sql ...", true);
                                                    firstSql = false;
                                                }
                                                else
                                                    AddInfoDot();

                                                if (sql.IndexOf(@"IMPORT REPORT", StringComparison.OrdinalIgnoreCase) >=
                                                    0)
                                                {
                                                    lastSQL = sql;
                                                    ImportReport(sql, sqlConn, tran);
                                                }
                                                else
                                                {
                                                    lastSQL = sql;
                                                    // Oracle statements lose carriage returns and are
                                                    // cut at their last ';', except one-line BEGIN ...
                                                    // END; blocks and CREATE statements containing
                                                    // FUNCTION or PROCEDURE. Example: "INSERT INTO t
                                                    // VALUES (1);" runs as "INSERT INTO t VALUES (1)".
                                                    if (dbType == 2)
                                                    {
                                                        sql = sql.Replace("\r", "");
                                                        bool isDel = !sql.StartsWith("BEGIN ", StringComparison.OrdinalIgnoreCase) || !(sql.LastIndexOf(" END;") > 6);
                                                        if (isDel && sql.StartsWith("CREATE ", StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            isDel = !sql.ToUpper().Contains(" FUNCTION ") && !sql.ToUpper().Contains(" PROCEDURE ");
                                                        }
                                                        if (isDel)
                                                        {
                                                            int i = sql.LastIndexOf(';');
                                                            if (i > 0)
                                                                sql = sql.Substring(0, i);
                                                        }
                                                    }
                                                    SQLQuery.ExecNonQuery(sql, sqlConn, tran);
                                                }
                                                sql = "";
                                            }

                                            // A marker that compares at or above the chosen
                                            // version commits the finished section, logs
                                            // DB_VERSION as read after the commit, and begins a
                                            // new transaction. A failure then rolls back only the
                                            // current section. The continue keeps the marker out
                                            // of sql; a marker below the version is appended like
                                            // any other line.
                                            int posv = tmpS.IndexOf(cVERS, StringComparison.OrdinalIgnoreCase);

                                            if (posv >= 0)
                                            {
                                                string stVers = tmpS.Substring(9 + posv,
                                                    tmpS.LastIndexOf(']') - posv - 9);
                                                if (MainVar.CompareVersion(stVers, useFullVers ? vers : vers_without_fix) >= 0)
                                                {
                                                    if (tran != null)
                                                    {
                                                        AddInfo("\r\n" + CommonResource.cFixChange + " ");
                                                        try
                                                        {
                                                            tran.Commit();
                                                        }
                                                        catch (Exception xx)
                                                        {
                                                            // Commit errors whose message contains
                                                            // "XACT_E_NOTSUPPORTED" or "completed", and any
                                                            // commit error on PostgreSQL, are tolerated; the
                                                            // transaction is disposed and replaced. Other errors
                                                            // propagate to the outer catch.
                                                            if (xx.Message.IndexOf("XACT_E_NOTSUPPORTED") >= 0
                                                                ||
                                                                xx.Message.IndexOf("completed") >= 0 ||
                                                                MainVar.cDB_TYPE == "PG")
                                                                tran.Dispose();
                                                            else
                                                                throw;
                                                        }
                                                        AddInfo(CommonResource.cCurVers + " " +
                                                                MainVar.GetParamStr("DB_VERSION"));
                                                        tran = sqlConn.BeginTransaction();
                                                    }

                                                    AddInfo("");
                                                    AddInfo(CommonResource.cStartUpDB2 + " " + stVers);
                                                    continue;
                                                }
                                            }
                                        }
                                        if (sql == "")
                                            sql = tmpS;
                                        else
                                            sql = sql + "\r\n" + tmpS;
                                    }
                                }
                            }
                    });
                    }
                    finally
                    {
                        // The cursor is restored even when the worker task throws.
                        Cursor = Cursors.Default;
                    }

                // The last collected statement has no following start line to trigger it, so it
                // runs here with the same Oracle trimming. The language script and the final
                // commit follow, with the same tolerated commit errors.
                if (tran != null)
                {
                        if (sql != "")
                        {
                            if (firstSql)
                            {
                                AddInfo("");
                                AddInfoNoCrLf(CommonResource.cExec2 + " sql ...", true);
                                firstSql = false;
                            }
                            else
                                AddInfoDot();

                            if (sql.IndexOf(@"IMPORT REPORT", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                lastSQL = sql;
                                ImportReport(sql, sqlConn, tran);
                            }
                            else
                            {
                                lastSQL = sql;
                                if (dbType == 2)
                                {
                                    sql = sql.Replace("\r", "");
                                    bool isDel = !sql.StartsWith("BEGIN ", StringComparison.OrdinalIgnoreCase) || !(sql.LastIndexOf(" END;") > 6);
                                    if (isDel && sql.StartsWith("CREATE ", StringComparison.OrdinalIgnoreCase))
                                    {
                                        isDel = !sql.ToUpper().Contains(" FUNCTION ") && !sql.ToUpper().Contains(" PROCEDURE ");
                                    }
                                    if (isDel)
                                    {
                                        int i = sql.LastIndexOf(';');
                                        if (i > 0)
                                            sql = sql.Substring(0, i);
                                    }
                                }
                                SQLQuery.ExecNonQuery(sql, sqlConn, tran);
                            }
                        }

                        SetDataBaseLanguage();

                    AddInfo("\r\n" + CommonResource.cFixChange + " ");
                    try
                    {
                        tran.Commit();
                    }
                    catch (Exception xx)
                    {
                            if (xx.Message.IndexOf(@"XACT_E_NOTSUPPORTED") >= 0 || xx.Message.IndexOf(@"completed") >= 0 || MainVar.cDB_TYPE == "PG")
                            {
                            }
                            else
                                throw;
                        }
                        AddInfo(CommonResource.cCurVers + " " + MainVar.GetParamStr("DB_VERSION"));
                    }
                AddInfo(CommonResource.cUpDBOK);
                AddInfo(DateTime.Now.ToString(MainVar.cDTime));

                btUpdate.Enabled = false;

                btClose.Text = CommonResource.cExit;
                exCode = 0;
                btUpdatePressed = false;
                if (isAutoMode)
                    Close();
                #endregion
            }
            catch (Exception ex)
            {
                // On failure the last statement sent and the error are logged, and the open
                // transaction is rolled back with errors ignored. btUpdate stays disabled, so a
                // retry needs a new connection check.
                exCode = -3;
                btUpdatePressed = false;
                btUpdate.Enabled = false;

                AddInfo("");
                AddInfo(DateTime.Now.ToString(MainVar.cDTime));
                AddInfo(CommonResource.cErrExecSQL + " SQL:");
                AddInfo(lastSQL);
                AddInfo("");
                AddInfo(CommonResource.cErrUpDB + " " + ex.Message);

                if (tran != null)
                {
                    AddInfo(CommonResource.cReturn + " ");
                    try
                    {
                        tran.Rollback();
                    }
                    catch
                    {
                    }
                }
            }
            btUpdatePressed = false;
        }
        private void SetDataBaseLanguage()
        {
            // Setting "no" disables the step, and a missing dblang_<lang>.sql file in the working
            // directory skips it silently. It runs through ExecCommand, so it uses the current
            // tran and the dialect handling there.
            if (Program.setDbLang == "no")
                return;

            string csql = "dblang_" + Program.setDbLang + ".sql";

            if (!File.Exists(csql))
                return;

            AddInfo("");
            AddInfo(CommonResource.txtSetDbLang, Program.setDbLang);

            // PostgreSQL receives the whole file as one command.
            if (MainVar.cDB_TYPE == "PG")
            {
                string script = File.ReadAllText(csql, Encoding.GetEncoding(1251));
                ExecCommand(script);
            }
            else
            {
                // For other types, lines are trimmed, comments and blank lines are dropped, and
                // the rest are joined with no separator until a line ends with ';'. For example
                // "SET a=1" and "WHERE b=2;" become "SET a=1WHERE b=2;". Oracle statements lose
                // the trailing ';' and spaces.
                string script = "";
                StreamReader rdscr = new StreamReader(csql, Encoding.GetEncoding(1251));

                while (!rdscr.EndOfStream)
                {
                    string s1 = rdscr.ReadLine();

                    if (s1 == null)
                        break;
                    if (s1 == null || s1.Trim().Length <= 0)
                        continue;

                    s1 = s1.Trim();
                    if (s1.StartsWith(@"--"))
                        continue;

                    bool isExec = s1[s1.Length - 1] == ';';

                    script += s1;

                    if (isExec)
                    {
                        if (MainVar.cDB_TYPE == "ORA")
                            script = script.TrimEnd(';', ' ');
                        ExecCommand(script);
                        script = "";
                    }

                    // Keeps the window painting between statements, since this method runs on the
                    // UI thread.
                    Application.DoEvents();
                }
            }

            AddInfo("");
            AddInfo(CommonResource.txtSuccessSetDbLang, Program.setDbLang);
        }

        private void ImportReport(string sql, IDbConnection sqlConn, IDbTransaction tran)
        {
            // Handles text like "IMPORT REPORT(12, 'act.xls')". The part between the first '(' and
            // the last ')' is split on commas; "12" is inserted as written into the where clause,
            // and the file name is trimmed of spaces and single quotes. The file is looked up
            // under ..\..\Reports relative to the executable, and a missing file is logged and
            // skipped without an exception.
            string vars = sql.Substring(sql.IndexOf("(") + 1, sql.LastIndexOf(")") - sql.IndexOf("(") - 1);
            string xid = vars.Split(',')[0];
            string path = vars.Split(',')[1].Trim(new char[] { ' ' }).Trim(new char[] { '\'' });
            path = Application.StartupPath + "\\..\\..\\Reports\\" + path;

            if (!File.Exists(path))
            {
                AddInfo(CommonResource.cFileImpNotFound + path);
                return;
            }

            byte[] byts;
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byts = new byte[fs.Length];
            fs.Read(byts, 0, (int)fs.Length);
            fs.Close();
            if (dbType == 2)
            {
                // BitConverter.ToString writes each byte as two uppercase hex digits joined by
                // dashes, e.g. {0x01, 0xAB} becomes "01-AB", and that text is stored in x_bytes.
                string bytstr = BitConverter.ToString(byts);
                string stCLOB = "''";
                // Oracle gets the text as to_clob pieces of at most 3000 characters joined with
                // ||, starting from ''. Example: 7000 characters gives i = 0, 1, 2 with pieces of
                // 3000, 3000 and 1000; 6000 characters adds a final empty piece.
                for (int j = 3000, i = 0; i <= bytstr.Length / j; i++)
                {
                    int l = bytstr.Length - j * i;
                    if (l > j)
                        l = j;
                    else
                        l = l + 1 - 1;
                    if (stCLOB == "")
                        stCLOB = "to_clob('" + bytstr.Substring(i * j, l) + "')";
                    else
                        stCLOB = stCLOB + " || to_clob('" + bytstr.Substring(i * j, l) + "')";
                }
                lastSQL = "update rt_xls set x_bytes=" + stCLOB + " where x_id=" + xid;
            }
            else
                lastSQL = "update rt_xls set x_bytes='" + BitConverter.ToString(byts) + "' where x_id=" + xid;

            SQLQuery.ExecNonQuery(lastSQL, sqlConn, tran);
        }
        /// <summary>
        /// Обработчик закрытия формы
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Параметры</param>
        private void MForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The log is appended on every close. Settings are saved except in auto mode after
            // MForm_Load turned saving off. The password is padded with spaces to 15 characters
            // before encryption, e.g. "abc" plus 12 spaces, which is why readers trim it after
            // decrypting. With no combo selection the stored type is left unchanged.
            SaveLog();

            if (!isAutoMode || isAutoSave)
            {
                // Установка параметров
                Config.Instance.UserName = edSysUser.Text.Trim();
                Config.Instance.Server = edServer.Text.Trim();
                Config.Instance.DataBase = edNameDB.Text.Trim();
                Config.Instance.Password = Cryptor_AES.Enc(edSysPwd.Text.Trim().PadRight(15, ' '));
                if (cbTypeDB.SelectedIndex == 0)
                {
                    Config.Instance.DB_TYPE = "PG";
                }
                else if (cbTypeDB.SelectedIndex == 1)
                {
                    Config.Instance.DB_TYPE = "MS";
                }
                else if (cbTypeDB.SelectedIndex == 2)
                {
                    Config.Instance.DB_TYPE = "ORA";
                }

                Config.Instance.Save();
            }
        }

        private void timAuto_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so its 500 ms interval cannot start a second update while
            // btUpdate_Click awaits.
            timAuto.Enabled = false;
            btUpdate_Click(null, null);
        }

        /// <summary>
        /// Проверка установленных соединений
        /// </summary>
        /// <param name="sender">Объект, вызвавший событие</param>
        /// <param name="e">Параметры</param>
        private void btCheck_Click(object sender, EventArgs e)
        {
            // First tests the server through "postgres", "master" or, on Oracle, the named
            // service, adding SYSDBA unless the password box holds oraEC. It then tests the named
            // database. Both succeeding prepares an update; only the first prepares creation
            // through needCreateDB. The Oracle user oraEC skips the second test and counts as an
            // existing database.
            btUpdatePressed = false;
            string str = btCheck.Text;
            try
            {
                btCheck.Text = CommonResource.cIsVerif;
                btCheck.Enabled = false;
                btCheck.Refresh();

                string err;
                string _baseName = "postgres";
                if (dbType == 1)
                    _baseName = "master";
                else if (dbType == 2)
                    _baseName = edNameDB.Text + (edSysPwd.Text.Trim().ToLower() == oraEC ? "" : ";DBA Privilege=SYSDBA");
                if (TestConnectToDB(edSysUser.Text.Trim(), edSysPwd.Text.Trim(), edServer.Text.Trim(), _baseName, out err)) //проверка соединения с сервером
                {
                    AddInfo("\r\n" + CommonResource.cServVerifOK, edServer.Text);
                    if ((dbType == 2 && edSysUser.Text.Trim().ToLower() == oraEC) ||
                     TestConnectToDB(edSysUser.Text.Trim(), edSysPwd.Text.Trim(), edServer.Text.Trim(), edNameDB.Text.Trim(),out err)) //проверка соединения с базой данных
                    {
                        AddInfo("");
                        AddInfo(CommonResource.cVersServ + " " + SUBD_Vers);
                        AddInfo("\r\n" + CommonResource.cFindOnlyUp, edNameDB.Text);
                        if (Config.Instance.activeLanguage == "en")
                            btUpdate.Text = @"Update";
                        else
                            btUpdate.Text = CommonResource.btRefresh;
                        needCreateDB = false;

                        // Warns about old PostgreSQL versions; answering Yes, the default button,
                        // cancels and leaves btUpdate disabled.
                        if (!CheckPGVersion())
                        {
                            if (MessageBox.Show(this, String.Format(MainVar.ToLang(Config.Instance.activeLanguage,
                                    "Версія СУБД занадто стара - {0},\r\nє ймовірність, що оновлення не буде встановлено.\r\n\r\nСкасувати оновлення?",
                                    "The DBMS version is too old - {0},\r\nthere is a possibility that the update will not be installed.\r\n\r\nUndo the update?",
                                    "Версия СУБД слишком старая - {0},\r\nесть вероятность, что обновление не будет установлено.\r\n\r\nОтменить обновление?"), SUBD_Vers),
                                    CommonResource.cWarning + @"!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                btUpdate.Enabled = false;
                                btCheck.Text = str;
                                btCheck.Enabled = true;
                                return;
                            }
                        }
                        MessageBox.Show(this, CommonResource.cDoCopy, CommonResource.cReminder + @"!",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                    }
                    else
                    {
                        AddInfo("");
                        AddInfo(CommonResource.cVersServ + " " + SUBD_Vers);

                        AddInfo("\r\n" + CommonResource.cDBNotExist, edNameDB.Text);
                        btUpdate.Text = CommonResource.mnCreate;
                        needCreateDB = true;
                        if (!CheckPGVersion())
                        {
                            if (MessageBox.Show(this, String.Format(
                                MainVar.ToLang(Config.Instance.activeLanguage,
                                    "Версія СУБД занадто стара - {0},\r\nє ймовірність, що базу даних не буде встановлено.\r\n\r\nСкасувати встановлення БД?",
                                    "The DBMS version is too old - {0},\r\nthere is a possibility that the database will not be installed.\r\n\r\nCancel database installation?",
                                    "Версия СУБД слишком старая - {0},\r\nесть вероятность, что база данных не будет установлена.\r\n\r\nОтменить установку БД?"),
                                SUBD_Vers),
                                CommonResource.cWarning + @"!", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                btUpdate.Enabled = false;
                                btCheck.Text = str;
                                btCheck.Enabled = true;
                                return;
                            }
                        }
                    }
                    // After either branch that was not cancelled, the update button is enabled.
                    // btCheck itself stays disabled until a connection field is edited.
                    btUpdate.Enabled = true;
                }
                else
                {
                    // On Oracle, a failed server test with the oraEC user switches the form to the
                    // sys user and asks for its password. Clearing the password box also disables
                    // btCheck through edServer_TextChanged.
                    if (dbType == 2 && edSysUser.Text.Trim().ToLower() == oraEC)
                    {
                        edSysUser.Text = @"sys";
                        lSys.Text = CommonResource.cSysUser;
                        edSysPwd.Text = "";
                        AddInfo("\r\n" + CommonResource.cEnterPWSysUser, edNameDB.Text);
                        btUpdate.Enabled = false;
                        btCheck.Text = CommonResource.cCheckConnect;
                        edSysPwd.Focus();
                        return;
                    }
                    AddInfo(CommonResource.cError + @"! " + err);
                    btUpdate.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                AddInfo(CommonResource.cError + @"! " + ex.Message);
            }
            btCheck.Text = str;
        }

        private bool CheckPGVersion()
        {
            // Only PostgreSQL is checked. Version strings starting "postgresql 8", "postgresql 9."
            // or "postgresql 10." return false, comparing in lowercase. "PostgreSQL 10.5" fails,
            // "PostgreSQL 11.2" passes, and the fallback PG8 value fails too.
            if (dbType != 0) return true;

            string s = SUBD_Vers.ToLower();

            if (s.StartsWith(@"postgresql 8"))
                return false;
            if (s.StartsWith(@"postgresql 9."))
                return false;
            if (s.StartsWith(@"postgresql 10."))
                return false;

            return true;
        }

        private void edServer_TextChanged(object sender, EventArgs e)
        {
            // Shared by all four connection boxes. btCheck is enabled only when every box is
            // non-empty after trimming and no update runs, and any edit disables btUpdate so a
            // changed connection must be checked again.
            btCheck.Enabled = !btUpdatePressed && edServer.Text.Trim().Length > 0 && edNameDB.Text.Trim().Length > 0 && edSysUser.Text.Trim().Length > 0 && edSysPwd.Text.Trim().Length > 0;

            btUpdate.Enabled = false;
        }

        private void cbTypeDB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // dbType follows the selected index, and Config.Instance.DB_TYPE and MainVar.cDB_TYPE
            // are updated with it so both type tests in this form agree. Oracle locks the user box
            // to oraEC. Any other index, including -1, stores the PostgreSQL type while dbType
            // keeps the raw index.
            dbType = cbTypeDB.SelectedIndex;
            lSys.Text = CommonResource.cSysUser;
            edSysUser.Enabled = true;
            lEc.Text = CommonResource.cPassw;
            if (dbType == 0)
            {
                Config.Instance.DB_TYPE = "PG";
            }
            else if (dbType == 1)
            {
                Config.Instance.DB_TYPE = "MS";
            }
            else if (dbType == 2)
            {
                Config.Instance.DB_TYPE = "ORA";
                lSys.Text = CommonResource.cUser + @" EC";
                edSysUser.Text = oraEC;
                edSysUser.Enabled = false;
                lEc.Text = CommonResource.cPassw;
            }
            else
            {
                Config.Instance.DB_TYPE = "PG";
            }
            MainVar.cDB_TYPE = Config.Instance.DB_TYPE;
            btUpdate.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Frees the designer components before the base form is disposed.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The combo items "PostgreSQL", "MS SQL" and "Oracle" fix the meaning
        /// of dbType 0, 1 and 2. The boxes default to localhost, the default database name and
        /// postgres, btUpdate and btCheck start disabled, and timAuto ticks every 500 ms once
        /// enabled.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MForm));
            pnLeft = new KryptonPanel();
            btClose = new KryptonButton();
            btUpdate = new KryptonButton();
            timAuto = new System.Windows.Forms.Timer(components);
            conPanel = new KryptonPanel();
            cbTypeDB = new KryptonComboBox();
            kryptonLabel5 = new KryptonLabel();
            btCheck = new KryptonButton();
            edSysPwd = new KryptonTextBox();
            lEc = new KryptonLabel();
            edSysUser = new KryptonTextBox();
            edNameDB = new KryptonTextBox();
            kryptonLabel4 = new KryptonLabel();
            edServer = new KryptonTextBox();
            kryptonLabel3 = new KryptonLabel();
            lSys = new KryptonLabel();
            kryptonPanel2 = new KryptonPanel();
            groupBox5 = new GroupBox();
            edInfo = new KryptonTextBox();
            krMan = new KryptonManager(components);
            ((System.ComponentModel.ISupportInitialize)pnLeft).BeginInit();
            pnLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)conPanel).BeginInit();
            conPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)cbTypeDB).BeginInit();
            ((System.ComponentModel.ISupportInitialize)kryptonPanel2).BeginInit();
            kryptonPanel2.SuspendLayout();
            groupBox5.SuspendLayout();
            SuspendLayout();
            // 
            // pnLeft
            // 
            pnLeft.Controls.Add(btClose);
            pnLeft.Controls.Add(btUpdate);
            pnLeft.Dock = DockStyle.Bottom;
            pnLeft.Location = new Point(0, 378);
            pnLeft.Name = "pnLeft";
            pnLeft.Size = new Size(792, 38);
            pnLeft.TabIndex = 2;
            // 
            // btClose
            // 
            btClose.Location = new Point(178, 7);
            btClose.Name = "btClose";
            btClose.Size = new Size(155, 24);
            btClose.TabIndex = 1;
            btClose.Values.Image = (Image)resources.GetObject("btClose.Values.Image");
            btClose.Values.Text = "Відмінити";
            btClose.Click += new EventHandler(btClose_Click);
            // 
            // btUpdate
            // 
            btUpdate.BackColor = SystemColors.ButtonFace;
            btUpdate.Enabled = false;
            btUpdate.ForeColor = SystemColors.ControlText;
            btUpdate.Location = new Point(12, 6);
            btUpdate.Name = "btUpdate";
            btUpdate.Size = new Size(155, 25);
            btUpdate.TabIndex = 0;
            btUpdate.Values.Image = (Image)resources.GetObject("btUpdate.Values.Image");
            btUpdate.Values.Text = "Оновити";
            btUpdate.Click += new EventHandler(btUpdate_Click);
            // 
            // timAuto
            // 
            timAuto.Interval = 500;
            timAuto.Tick += new EventHandler(timAuto_Tick);
            // 
            // conPanel
            // 
            conPanel.Controls.Add(cbTypeDB);
            conPanel.Controls.Add(kryptonLabel5);
            conPanel.Controls.Add(btCheck);
            conPanel.Controls.Add(edSysPwd);
            conPanel.Controls.Add(lEc);
            conPanel.Controls.Add(edSysUser);
            conPanel.Controls.Add(edNameDB);
            conPanel.Controls.Add(kryptonLabel4);
            conPanel.Controls.Add(edServer);
            conPanel.Controls.Add(kryptonLabel3);
            conPanel.Controls.Add(lSys);
            conPanel.Dock = DockStyle.Left;
            conPanel.Location = new Point(0, 0);
            conPanel.Name = "conPanel";
            conPanel.Size = new Size(174, 378);
            conPanel.TabIndex = 3;
            // 
            // cbTypeDB
            // 
            cbTypeDB.DropDownStyle = ComboBoxStyle.DropDownList;
            cbTypeDB.DropDownWidth = 142;
            cbTypeDB.Items.AddRange(new object[] { "PostgreSQL", "MS SQL", "Oracle" });
            cbTypeDB.Location = new Point(12, 36);
            cbTypeDB.Name = "cbTypeDB";
            cbTypeDB.Size = new Size(155, 21);
            cbTypeDB.TabIndex = 152;
            cbTypeDB.SelectedIndexChanged += new EventHandler(cbTypeDB_SelectedIndexChanged);
            // 
            // kryptonLabel5
            // 
            kryptonLabel5.Location = new Point(15, 16);
            kryptonLabel5.Name = "kryptonLabel5";
            kryptonLabel5.Size = new Size(50, 20);
            kryptonLabel5.TabIndex = 151;
            kryptonLabel5.Values.Text = "Тип БД";
            // 
            // btCheck
            // 
            btCheck.BackColor = SystemColors.ButtonFace;
            btCheck.Enabled = false;
            btCheck.ForeColor = SystemColors.ControlText;
            btCheck.Location = new Point(12, 254);
            btCheck.Name = "btCheck";
            btCheck.Size = new Size(155, 25);
            btCheck.TabIndex = 150;
            btCheck.Values.Image = Resources.setting16;
            btCheck.Values.Text = "Перевірка з'єднання";
            btCheck.Click += new EventHandler(btCheck_Click);
            // 
            // edSysPwd
            // 
            edSysPwd.BackColor = SystemColors.Window;
            edSysPwd.Location = new Point(12, 218);
            edSysPwd.Name = "edSysPwd";
            edSysPwd.PasswordChar = '*';
            edSysPwd.Size = new Size(155, 23);
            edSysPwd.TabIndex = 145;
            edSysPwd.TextChanged += new EventHandler(edServer_TextChanged);
            // 
            // lEc
            // 
            lEc.Location = new Point(15, 198);
            lEc.Name = "lEc";
            lEc.Size = new Size(53, 20);
            lEc.TabIndex = 144;
            lEc.Values.Text = "Пароль";
            // 
            // edSysUser
            // 
            edSysUser.BackColor = SystemColors.Window;
            edSysUser.Location = new Point(12, 175);
            edSysUser.Name = "edSysUser";
            edSysUser.Size = new Size(155, 23);
            edSysUser.TabIndex = 143;
            edSysUser.Text = "postgres";
            edSysUser.TextChanged += new EventHandler(edServer_TextChanged);
            // 
            // edNameDB
            // 
            edNameDB.BackColor = SystemColors.Window;
            edNameDB.Location = new Point(12, 129);
            edNameDB.Name = "edNameDB";
            edNameDB.Size = new Size(155, 23);
            edNameDB.TabIndex = 141;
            edNameDB.Text = "RalroLor";
            edNameDB.TextChanged += new EventHandler(edServer_TextChanged);
            // 
            // kryptonLabel4
            // 
            kryptonLabel4.Location = new Point(12, 63);
            kryptonLabel4.Name = "kryptonLabel4";
            kryptonLabel4.Size = new Size(71, 20);
            kryptonLabel4.TabIndex = 139;
            kryptonLabel4.Values.Text = "Сервер БД";
            // 
            // edServer
            // 
            edServer.BackColor = SystemColors.Window;
            edServer.Location = new Point(12, 86);
            edServer.Name = "edServer";
            edServer.Size = new Size(155, 23);
            edServer.TabIndex = 136;
            edServer.Text = "localhost";
            edServer.TextChanged += new EventHandler(edServer_TextChanged);
            // 
            // kryptonLabel3
            // 
            kryptonLabel3.Location = new Point(15, 109);
            kryptonLabel3.Name = "kryptonLabel3";
            kryptonLabel3.Size = new Size(51, 20);
            kryptonLabel3.TabIndex = 140;
            kryptonLabel3.Values.Text = "Ім'я БД";
            // 
            // lSys
            // 
            lSys.Location = new Point(12, 155);
            lSys.Name = "lSys";
            lSys.Size = new Size(141, 20);
            lSys.TabIndex = 142;
            lSys.Values.Text = "Системний користувач";
            // 
            // kryptonPanel2
            // 
            kryptonPanel2.Controls.Add(groupBox5);
            kryptonPanel2.Dock = DockStyle.Fill;
            kryptonPanel2.Location = new Point(174, 0);
            kryptonPanel2.Name = "kryptonPanel2";
            kryptonPanel2.Size = new Size(618, 378);
            kryptonPanel2.TabIndex = 4;
            // 
            // groupBox5
            // 
            groupBox5.BackColor = Color.Transparent;
            groupBox5.Controls.Add(edInfo);
            groupBox5.Dock = DockStyle.Fill;
            groupBox5.ForeColor = Color.FromArgb(21, 66, 139);
            groupBox5.Location = new Point(0, 0);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new Size(618, 378);
            groupBox5.TabIndex = 132;
            groupBox5.TabStop = false;
            groupBox5.Text = "Інформація";
            // 
            // edInfo
            // 
            edInfo.Dock = DockStyle.Fill;
            edInfo.Location = new Point(3, 16);
            edInfo.Multiline = true;
            edInfo.Name = "edInfo";
            edInfo.ReadOnly = true;
            edInfo.ScrollBars = ScrollBars.Both;
            edInfo.Size = new Size(612, 359);
            edInfo.TabIndex = 3;
            // 
            // MForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(792, 416);
            Controls.Add(kryptonPanel2);
            Controls.Add(conPanel);
            Controls.Add(pnLeft);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "MForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Створення (оновлення) бази даних ЕнергоЦентр";
            FormClosed += new FormClosedEventHandler(MForm_FormClosed);
            Load += new EventHandler(MForm_Load);
            ((System.ComponentModel.ISupportInitialize)pnLeft).EndInit();
            pnLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)conPanel).EndInit();
            conPanel.ResumeLayout(false);
            conPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)cbTypeDB).EndInit();
            ((System.ComponentModel.ISupportInitialize)kryptonPanel2).EndInit();
            kryptonPanel2.ResumeLayout(false);
            groupBox5.ResumeLayout(false);
            groupBox5.PerformLayout();
            ResumeLayout(false);
        }
    }
}
