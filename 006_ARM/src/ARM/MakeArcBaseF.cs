/*
 * Moves rows dated before a chosen split date from the main PostgreSQL database into an archive
 * database, and creates the archive database and its tables when they are missing. On load, the
 * form fills the archive connection fields from saved settings or from the main connection string,
 * and proposes a split date. The button handler then walks the fixed table list. For each table it
 * streams the old rows with COPY from main to archive, deletes them from main and logs the count
 * through AddInfo. A run that is not cancelled records the split date in t_sysparam. Closing the
 * form sets a cancel flag, which the loop checks before each table.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM.Properties;
using Npgsql;

namespace ARM
{
   /// <summary> Форма создания/обновления архивной базы: данные таблиц dataTableNames до даты
   /// распределения переносятся из основной БД в архивную (PostgreSQL)
   /// </summary>
   public partial class MakeArcBaseF : KryptonForm {
      /// <summary>
      /// Split date, read from the picker at the start of each run with the time dropped; rows
      /// whose dt is before it are moved.
      /// </summary>
      private DateTime dtArc = DateTime.MinValue;
      /// <summary>
      /// Tables are moved in this order, and each must have a dt column because the export and the
      /// delete both filter on it; a table missing from the main database gives an empty column
      /// list and is skipped.
      /// </summary>
      string[] dataTableNames = { "d_gr", "d_gr30", "d_autoread", "d_quality", "d_jurnal", "d_log" };

      const string cLF = "\r\n";

      public MakeArcBaseF() {
         InitializeComponent();
      }

      /// <summary> Загрузка формы: параметры архивной БД из настроек (по умолчанию - сервер и
      /// пользователь основной БД)
      /// </summary>
      private void MakeArcBaseF_Load(object sender, EventArgs e) {
         string lang = Config.Instance.activeLanguage;
         // The main connection string supplies the defaults: the server as host:port, the database
         // name with _arc appended, and the same user. The password is always taken from it, never
         // from settings.
         NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder(MainVar.ConStr);
         edServer.Text = string.IsNullOrEmpty(Config.Instance.arcServer) ? csb.Host + ":" + csb.Port : Config.Instance.arcServer;
         edBase.Text = string.IsNullOrEmpty(Config.Instance.arcDataBase) ? csb.Database + "_arc" : Config.Instance.arcDataBase;
         edUser.Text = string.IsNullOrEmpty(Config.Instance.arcUserName) ? csb.Username : Config.Instance.arcUserName;
         edPassw.Text = csb.Password;

         // A stored archive date that parses in MainVar.cDT format marks an archive as existing;
         // it switches the caption and button to update wording and is the base for the proposed
         // split date.
         string sDt = MainVar.GetLastArcDate(MainVar.localDM);
         DateTime lastDt;
         MainVar.ExistsArcBase = DateTime.TryParseExact(sDt, MainVar.cDT, null, System.Globalization.DateTimeStyles.None, out lastDt);
         this.Text = MainVar.ExistsArcBase ? MainVar.ToLang(lang, "Оновлення архівної БД", "Updating an archive database", "Обновление архивной БД")
                                           : MainVar.ToLang(lang, "Створення архівної БД", "Creating an archive database", "Создание архивной БД");
         this.btCreateUpdate.Text = MainVar.ExistsArcBase ? MainVar.ToLang(lang, "Оновити архівну БД", "Update archive DB", "Обновить архивную БД")
                                                          : MainVar.ToLang(lang, "Створити архівну БД", "Create arc database", "Создать архивную БД");
         lServer.Text = CommonResource.cServDB;
         lBase.Text = CommonResource.cDBName1;
         lUser.Text = CommonResource.cSysUser;
         lPassw.Text = CommonResource.cPassw;
         lStart.Text = MainVar.ToLang(lang, "Дата розподілу архівної\r\nта основної БД",
                        "Distribution date of archive\r\nand main database", "Дата распределения архивной\r\nи основной БД");
         // The data of the last year stay in the main database.
         this.edArcDate.Value = MainVar.ExistsArcBase ? lastDt.AddYears(1) : new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddYears(-1);
      }

      /// <summary> Запись сообщений в протокол выполнения
      /// </summary>
      private void AddInfo(string s, params object[] par) {
         // The message is formatted with its arguments first, then written to the program log and,
         // prefixed with the current time in MainVar.cDTime format, to the on-screen log.
         s = string.Format(s, par);
         calriVex.Program.Logger.ToLog(s);
         txtLog.AppendText("[" + DateTime.Now.ToString(MainVar.cDTime) + "] " + s + cLF);
      }

      /// <summary> Существует ли запрос отмены выполняемой операции
      /// </summary>
      private bool cancelUpdate {
         // While no cancel is pending, each read pumps the message queue with
         // Application.DoEvents, so the form repaints and a close can set the flag during the long
         // copy loop.
         get {
            if (!_cancelUpdate)
               Application.DoEvents();
            return _cancelUpdate;
         }
         set { _cancelUpdate = value; }
      }
      bool _cancelUpdate = false;

      /// <summary> Подключение к архивной БД (к БД postgres, если dataBase = null)
      /// </summary>
      private NpgsqlConnection ArcConnection(string dataBase) {
         NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder(MainVar.ConStr);
         // The server field is split at colons: the first part is the host and the second, if
         // present, the port. For example "db1:5433" gives host db1 and port 5433, while "db1"
         // keeps the main port. A non-numeric port throws, and the button handler's catch logs it.
         string[] hostPort = edServer.Text.Trim().Split(':');
         csb.Host = hostPort[0];
         if (hostPort.Length > 1)
            csb.Port = int.Parse(hostPort[1]);
         // With no database named, the connection goes to the postgres database, where the archive
         // database can be looked up and created.
         csb.Database = dataBase ?? "postgres";
         csb.Username = edUser.Text.Trim();
         csb.Password = edPassw.Text;
         csb.Pooling = false;
         NpgsqlConnection con = new NpgsqlConnection(csb.ConnectionString);
         con.Open();
         return con;
      }

      private static object Scalar(NpgsqlConnection con, string sql, params object[] par) {
         using (NpgsqlCommand cmd = new NpgsqlCommand(sql, con)) {
            cmd.CommandTimeout = MainVar.CommandTimeout;
            for (int i = 0; i < par.Length; i++)
               cmd.Parameters.AddWithValue("p" + i, par[i]);
            return cmd.ExecuteScalar();
         }
      }

      /// <summary> Кнопка запуска: создать архивную БД (если ее нет) и перенести в нее данные до
      /// даты распределения
      /// </summary>
      private void btCreateUpdate_Click(object sender, EventArgs e) {
         string lang = Config.Instance.activeLanguage;
         dtArc = this.edArcDate.Value.Date;
         string quest = MainVar.ExistsArcBase
            ? MainVar.ToLang(lang, "Оновлення архівної бази даних забере багато часу. Продовжити?", "Updating the archive database will take a long time. Continue?", "Обновление архивной базы данных займет много времени. Продолжить?")
            : MainVar.ToLang(lang, "Створення архівної бази даних забере багато часу. Продовжити?", "Creating an archive database will take a long time. Continue?", "Создание архивной базы данных займет много времени. Продолжить?");
         if (MessageBox.Show(this, quest, CommonResource.mAttention, MessageBoxButtons.YesNo,
                               MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            return;

         // The cancel flag is reset and the input panel is disabled for the run; the finally block
         // enables the panel again even after an error.
         cancelUpdate = false;
         this.panCreateUpdate.Enabled = false;
         string arcBase = edBase.Text.Trim();
         try {
            // The archive database is looked up by exact name in pg_database and created only when
            // missing; any double quotes in the name are doubled so it stays one quoted
            // identifier.
            using (NpgsqlConnection srv = ArcConnection(null))
               if (Scalar(srv, "select 1 from pg_database where datname = @p0", arcBase) == null) {
                  AddInfo("CREATE DATABASE {0}", arcBase);
                  Scalar(srv, "CREATE DATABASE \"" + arcBase.Replace("\"", "\"\"") + "\"");
               }
            using (NpgsqlConnection main = new NpgsqlConnection(MainVar.ConStr))
            using (NpgsqlConnection arc = ArcConnection(arcBase)) {
               main.Open();
               foreach (string tab in dataTableNames) {
                  if (cancelUpdate)
                     break;
                  // Builds a list such as "dt" timestamp without time zone, "val" numeric from the
                  // main table's live columns in position order. The archive table gets the same
                  // names and types but no keys or defaults.
                  string cols = Convert.ToString(Scalar(main, "select string_agg(quote_ident(attname) || ' ' || format_type(atttypid, atttypmod), ', ' order by attnum) " +
                     "from pg_attribute where attrelid = to_regclass(@p0) and attnum > 0 and not attisdropped", tab));
                  if (cols == "")
                     continue;
                  // IF NOT EXISTS leaves an existing archive table as it is, so an update appends
                  // rows to it.
                  Scalar(arc, "CREATE TABLE IF NOT EXISTS " + tab + " (" + cols + ")");
                  long rows = 0;
                  // COPY takes no parameters: the date is a formatted literal.
                  using (TextReader reader = main.BeginTextExport("COPY (SELECT * FROM " + tab + " WHERE dt < " + MainVar.DateToDateFormat(dtArc) + ") TO STDOUT"))
                  using (TextWriter writer = arc.BeginTextImport("COPY " + tab + " FROM STDIN")) {
                     string line;
                     // Each exported line is one row in COPY text format and is passed on
                     // unchanged with its newline, so rows counts the rows copied.
                     while ((line = reader.ReadLine()) != null) {
                        writer.Write(line + "\n");
                        rows++;
                     }
                  }
                  // The delete runs only after both COPY streams are disposed, and it uses the
                  // same dtArc as the export, this time as a bound parameter.
                  Scalar(main, "DELETE FROM " + tab + " WHERE dt < @p0", dtArc);
                  AddInfo("{0}: {1}", tab, rows);
               }
               // A cancelled run skips recording the date, so the stored archive date keeps its
               // previous value even though tables copied before the cancel were moved.
               if (!_cancelUpdate) {
                  // The date is stored as text in MainVar.cDT, the format the load handler parses.
                  // The row is inserted the first time and updated after that.
                  if (Scalar(main, "select count(*) from t_sysparam where paramname = 'ARC_BASE_DATE'").ToString() == "0")
                     Scalar(main, "insert into t_sysparam (idparam, paramtype, paramname, val, paramdescr) values (251, 0, 'ARC_BASE_DATE', @p0, '')", dtArc.ToString(MainVar.cDT));
                  else
                     Scalar(main, "update t_sysparam set val = @p0 where paramname = 'ARC_BASE_DATE'", dtArc.ToString(MainVar.cDT));
                  MainVar.ExistsArcBase = true;
                  AddInfo(CommonResource.cFinished);
               }
            }
            // The connection settings are saved after any run that threw no exception, whether or
            // not it was cancelled.
            Config.Instance.arcServer = edServer.Text.Trim();
            Config.Instance.arcDataBase = arcBase;
            Config.Instance.arcUserName = edUser.Text.Trim();
            Config.Instance.Save();
         }
         catch (Exception ex) {
            AddInfo(CommonResource.cError + ": " + ex.Message);
         }
         finally {
            this.panCreateUpdate.Enabled = true;
         }
      }

      /// <summary> Закрытие формы
      /// </summary>
      private void MakeArcBaseF_FormClosing(object sender, FormClosingEventArgs e) {
         // The copy loop reads this flag before each table, so the table in progress is finished
         // first.
         cancelUpdate = true;
      }
   }
}
