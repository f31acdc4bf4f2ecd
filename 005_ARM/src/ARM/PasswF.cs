using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// Login dialog that Pwd.CheckPwd drives: a connection from Schemas.xml, a user and a password.
    /// btOk_Click connects as that user, checks the user's web_users row and rights to the
    /// program and sets MainVar (ConStr, cDB_TYPE, UserInfo, DB_VERS). CheckResult: 0 ok,
    /// 1 wrong password, 2 user closed, 3 user blocked, 4 no such user, 5 program not allowed,
    /// 6 LDAP failure, -1 no connection (ErrStr holds why).
    /// </summary>
    public class PasswF : KryptonForm
    {
        public static string ErrStr = "";
        public int CheckResult = -1;
        public bool useLDAP;

        public KryptonComboBox cbSchema;
        public KryptonCheckBox cbUseLDAP;
        KryptonTextBox edUser;
        KryptonTextBox edPassword;
        KryptonButton btOk;
        KryptonButton btCancel;

        readonly DataTable schemas = new DataTable("Schemas");
        readonly ecLogger logger;

        public PasswF(string title, string un, bool useUn, bool isDB, string schemaPath, bool needAutoConnect, ecLogger ecLog)
        {
            logger = ecLog;
            InitializeComponent();
            Text = string.IsNullOrEmpty(title) ? CommonResource.cUserIdent : title;

            foreach (string column in new[] { "BS", "Server", "BaseName", "BaseType", "UserName", "Passw", "StorePassw" })
                schemas.Columns.Add(column, typeof(string));
            string file = Path.Combine(schemaPath, "Schemas.xml");
            try
            {
                if (File.Exists(file))
                    schemas.ReadXml(file);
            }
            catch (Exception ex)
            {
                logger?.ToLog(file, ex);
            }
            foreach (DataRow row in schemas.Rows)
                cbSchema.Items.Add(row["BS"].ToString());

            // The last connection of this program (its Config) comes first.
            string server = (string)MainVar.GetConfigValue("Server", "");
            string dataBase = (string)MainVar.GetConfigValue("DataBase", "");
            DataRow[] last = schemas.Select("Server='" + server.Replace("'", "''") + "' and BaseName='" + dataBase.Replace("'", "''") + "'");
            if (last.Length > 0)
                cbSchema.Text = last[0]["BS"].ToString();
            else if (cbSchema.Items.Count > 0 && server == "")
                cbSchema.SelectedIndex = 0;

            edUser.Text = useUn && !string.IsNullOrEmpty(un) ? un : (string)MainVar.GetConfigValue("UserName", "");
            if ((bool)MainVar.GetConfigValue("isStorePwd", false) || needAutoConnect)
                edPassword.Text = (string)MainVar.GetConfigValue("Password", "");
            // A domain to ask (LDAP) exists only on Windows.
            cbUseLDAP.Enabled = Environment.OSVersion.Platform == PlatformID.Win32NT;
            cbUseLDAP.Checked = useLDAP = cbUseLDAP.Enabled && !(bool)MainVar.GetConfigValue("dntUseLDAP", true);
        }

        void InitializeComponent()
        {
            cbSchema = new KryptonComboBox { Location = new Point(110, 12), Width = 260, DropDownStyle = ComboBoxStyle.DropDown };
            edUser = new KryptonTextBox { Location = new Point(110, 42), Width = 260 };
            edPassword = new KryptonTextBox { Location = new Point(110, 72), Width = 260, PasswordChar = '*' };
            cbUseLDAP = new KryptonCheckBox { Location = new Point(110, 102), AutoSize = true };
            cbUseLDAP.Values.Text = "LDAP";
            cbUseLDAP.CheckedChanged += (s, e) => useLDAP = cbUseLDAP.Checked;
            btOk = new KryptonButton { Location = new Point(190, 132), Size = new Size(85, 27) };
            btOk.Values.Text = CommonResource.btOk;
            btOk.Click += btOk_Click;
            btCancel = new KryptonButton { Location = new Point(285, 132), Size = new Size(85, 27), DialogResult = DialogResult.Cancel };
            btCancel.Values.Text = CommonResource.btCancel;
            KryptonLabel lbSchema = new KryptonLabel { Location = new Point(10, 14), AutoSize = true };
            lbSchema.Values.Text = CommonResource.cDB;
            KryptonLabel lbUser = new KryptonLabel { Location = new Point(10, 44), AutoSize = true };
            lbUser.Values.Text = CommonResource.cUser;
            KryptonLabel lbPassword = new KryptonLabel { Location = new Point(10, 74), AutoSize = true };
            lbPassword.Values.Text = CommonResource.cPassw;
            KryptonPanel panel = new KryptonPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { lbSchema, cbSchema, lbUser, edUser, lbPassword, edPassword, cbUseLDAP, btOk, btCancel });
            Controls.Add(panel);
            ClientSize = new Size(384, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            AcceptButton = btOk;
            CancelButton = btCancel;
        }

        static string DbTypeOf(string baseType)
        {
            switch ((baseType ?? "").ToUpper())
            {
                case "MS SQL": return "MS";
                case "ORACLE": return "ORA";
                case "MYSQL": return "MYSQL";
                default: return "PG";
            }
        }

        public void btOk_Click(object sender, EventArgs e)
        {
            ErrStr = "";
            CheckResult = Login();
            // Pwd reads CheckResult after the dialog closes, and answers a failure with the tries left.
            DialogResult = DialogResult.OK;
        }

        int Login()
        {
            if (useLDAP)
            {
                ErrStr = CommonResource.errLDAPAuthent;
                return 6;
            }
            DataRow[] rows = schemas.Select("BS='" + cbSchema.Text.Replace("'", "''") + "'");
            string server = rows.Length > 0 ? rows[0]["Server"].ToString() : (string)MainVar.GetConfigValue("Server", "");
            string dataBase = rows.Length > 0 ? rows[0]["BaseName"].ToString() : (string)MainVar.GetConfigValue("DataBase", "");
            string dbType = rows.Length > 0 ? DbTypeOf(rows[0]["BaseType"].ToString()) : (string)MainVar.GetConfigValue("DB_TYPE", "PG");
            string host = server;
            int port = MainVar.DbPort;
            string[] hostPort = server.Split(':');
            if (hostPort.Length == 2)
            {
                host = hostPort[0];
                int.TryParse(hostPort[1], out port);
            }
            // The program's connection (MainVar) changes only once the login is accepted.
            string conStr = string.Format(MainVar.GetConStr(dbType), MainVar.GetProviderName(dbType), edUser.Text, edPassword.Text, host, dataBase, port);

            IDbConnection con = DM.getNewDbConnectionByType(dbType, conStr);
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                ErrStr = ex.Message;
                logger?.ToLog(CommonResource.cErrConnect, ex);
                // A refused login (SQLSTATE 28P01/28000 on PostgreSQL, ORA-01017) is a wrong password.
                return ex.Message.Contains("28P01") || ex.Message.Contains("28000") || ex.Message.Contains("ORA-01017") ? 1 : -1;
            }
            try
            {
                IDbCommand cmd = con.CreateCommand();
                cmd.CommandText = "select id, fio, closed, blocked, idgr from web_users where login = @login";
                IDbDataParameter p = cmd.CreateParameter();
                p.ParameterName = "@login";
                p.Value = edUser.Text;
                cmd.Parameters.Add(p);
                sUserInfo user = new sUserInfo { userName = edUser.Text, userDbUn = edUser.Text, userDbPwd = edPassword.Text };
                // Pwd names the typed user in its messages for a closed, blocked, unknown or barred user.
                MainVar.UserInfo.userName = user.userName;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return 4;
                    if (Convert.ToInt32(reader["closed"]) != 0)
                        return 2;
                    if (Convert.ToInt32(reader["blocked"]) != 0)
                        return 3;
                    user.userId = Convert.ToInt32(reader["id"]);
                    user.userFIO = reader["fio"].ToString();
                    user.userGroup = Convert.ToInt32(reader["idgr"]);
                }
                user.useEcRole = user.userName == "ecrole";
                user.LoadUserAccess(con, user.UseGroupAccess ? user.userGroup : user.userId);
                if (user.getAppAccess(MainVar.CurrentAppName) == AppAccess.NO_ACCESS)
                    return 5;

                cmd = con.CreateCommand();
                cmd.CommandText = "select val from t_sysparam where paramname = 'DB_VERSION'";
                MainVar.DB_VERS = Convert.ToString(cmd.ExecuteScalar());
                MainVar.UserInfo = user;
                MainVar.DbPort = port;
                MainVar.cDB_TYPE = dbType;
                MainVar.ConStr = conStr;
                RememberLogin(server, dataBase, dbType);
                return 0;
            }
            catch (Exception ex)
            {
                ErrStr = ex.Message;
                logger?.ToLog(CommonResource.cErrConnect, ex);
                return -1;
            }
            finally
            {
                con.Close();
            }
        }

        /// <summary>Keeps the connection in the program's Config, and the password where it stores one.</summary>
        void RememberLogin(string server, string dataBase, string dbType)
        {
            object config = null;
            try
            {
                Type type = typeof(MainVar).Assembly.GetType("ARM.Config");
                config = type.GetProperty("Instance").GetValue(null, null);
                foreach (var value in new[] { Tuple.Create("UserName", edUser.Text), Tuple.Create("Server", server), Tuple.Create("DataBase", dataBase), Tuple.Create("DB_TYPE", dbType) })
                    type.GetField(value.Item1)?.SetValue(config, value.Item2);
                if ((bool)MainVar.GetConfigValue("isStorePwd", false))
                    type.GetField("Password")?.SetValue(config, edPassword.Text);
            }
            catch (Exception ex)
            {
                logger?.ToLog("Config", ex);
            }
        }
    }
}
