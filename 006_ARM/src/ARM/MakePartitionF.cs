/*
 * A form for choosing the start date of splitting data tables into partitions, asking the user to
 * confirm the long operation, and writing a timestamped progress log to a read-only text box and
 * to the program logger. Load fills the captions in the active language and sets the date picker;
 * the click handler confirms and checks the server-version flag, then resets the cancel flag and
 * locks the input panel. Closing the form raises the cancel flag, which readers of cancelUpdate
 * see because its getter pumps the message queue. The helpers read connection-string parts and
 * give per-table sort clauses.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM.Properties;

namespace ARM
{
   /// <summary> Форма создания/обновления архивной базы
   /// </summary>
   public partial class MakePartitionF : KryptonForm {
      private DM dm;
      string tableSpace = " TABLESPACE = pg_default";
      bool   pgVersion11OrAbove = false;
      bool   pgVersion12OrAbove = false;
      private DateTime dtStart = DateTime.MinValue;
      private DateTime dtArc = DateTime.MinValue;
      /// <summary>
      /// Both names share one sort clause in getOrderBy: idfiders, dt, ind, dr, h25.
      /// </summary>
      string[] dataTableNames = { "d_gr", "d_gr30" };
      static string onConflict = " ON CONFLICT DO NOTHING";
      DateTime realStartDt = DateTime.Now;

      const string cLF = "\r\n";

      /// <summary> Инициализирует указанное имя экземпляра класса <see cref="MakePartitionF" /> class.
      /// </summary>
      public MakePartitionF() {
         InitializeComponent();
      }
      /// <summary> Загрузка формы - изменение визуальных элементов в согласии с видом базы.
      /// </summary>
      private void ArcBaseConnectF_Load(object sender, EventArgs e) {
         if (MainVar.ExistsArcBase)
            this.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Оновлення архівної БД", "Updating an archive database", "Обновление архивной БД");
         else
            this.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Створення архівної БД", "Creating an archive database", "Создание архивной БД");

         lStart.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Дата розподілу архівної\r\nта основної БД",
                        "Distribution date of archive\r\nand main database", "Дата распределения архивной\r\nи основной БД");

         this.btCreateUpdate.Enabled = true;

         ToolTip tt = new ToolTip();
         tt.SetToolTip(this.edStartPartition, MainVar.ToLang(Config.Instance.activeLanguage, "Дата старту розподілу\r\nЧим раніше, тим довше триватиме процес розподілу",
            "Start partition date\r\nThe earlier, the longer the partition process will take", "Дата старта разделения\r\nЧем раньше, тем дольше будет длиться процесс разделения"));

         this.btCreateUpdate.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Створити розділення", "Create partition", "Создать разделение");
         // Picks day 1 of the month after today; AddMonths rolls a December date into January of
         // the next year.
         this.edStartPartition.Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1) ;
      }     // ArcBaseConnectF_Load
    
      /// <summary> Из строки подключения к БД выделить значение параметра по имени
      /// </summary>
      /// <param name="dbStr">Строка подключения</param>
      /// <param name="pName">Имя параметра</param>
      /// <returns>Значение параметра</returns>
      private string paramByName(string dbStr, string pName) {
         // Returns the text between "pName=" and the next comma; for "a=1,b=2," and "b", p becomes
         // 4 + 2 = 6, the comma is at 7, and the result is "2". A parameter with no comma after
         // it, or one not found, gives an empty string.
         int p = dbStr.IndexOf(pName + "=");
         if (p >= 0) {
            p += pName.Length + 1;
            int p1 = dbStr.IndexOf(',', p);
            if (p1 > 0 && p1 > p)
               return dbStr.Substring(p, p1 - p);
         }
         return string.Empty;
      }     // paramByName

      /// <summary> Запись сообщений в протокол выполнения
      /// </summary>
      /// <param name="s">Формат строки для печати и WriteLine</param>
      /// <param name="par"> Параметры печати</param>
      private void AddInfo(string s, params object[] par) {
         try {
            s = string.Format(s, par);
            // Hides the quoted value after "password" in SQL messages: the opening quote is
            // searched from just past the word, and end - p asterisks replace it up to the closing
            // quote, so 'abc' (quotes 4 apart) becomes '****'.
            if (s.StartsWith("SQL:") && s.ToLower().Contains("password")) {
               int p = s.ToLower().IndexOf("password");
               if (p > 0) {
                  p = s.IndexOf('\'', p + 8);
                  if (p > 0) {
                     int end = s.IndexOf('\'', p + 1);
                     if (end > p)
                        s = s.Substring(0, p+1) + "".PadRight(end - p, '*') + s.Substring(end);
                  }
               }
            }
            // The logger gets the text with all CR LF pairs removed, while the text box keeps
            // them.
            calriVex.Program.Logger.ToLog(s.Replace(cLF, ""));
            // A leading CR LF becomes a blank line placed before the timestamp rather than after
            // it.
            if (s.StartsWith(cLF)) {
               txtLog.AppendText(cLF);
               if (s.Length > 2)
                  s = s.Substring(2);
            }
            s = "[" + DateTime.Now.ToString(MainVar.cDTime) + "] " + s + cLF;
            txtLog.AppendText(s);
         }
         catch {
            calriVex.Program.Logger.ToLog(s);
            txtLog.AppendText(s);
         }
      }     // AddInfo
      
      /// <summary> Существует ли запрос отмены выполняемой операции
      /// </summary>
      private bool cancelUpdate {
          // While no cancel is requested, reading the flag runs Application.DoEvents, so a long
          // loop that polls it keeps the window responsive and can receive the close that sets it.
          get {
             if (!_cancelUpdate)
                Application.DoEvents();
             return _cancelUpdate; 
          }
          set { _cancelUpdate = value; }
      }
      /// <summary> Существует ли запрос отмены выполняемой операции
      /// </summary>
      bool _cancelUpdate = false;

      /// <summary> Кнопка запуска выполнения запроса
      /// </summary>
      private void btCreateUpdate_Click(object sender, EventArgs e) {
         dtArc = this.edStartPartition.Value.Date;
         String quest;
         if (MainVar.ExistsMonthPartition)
            quest = MainVar.ToLang(Config.Instance.activeLanguage, "Оновлення архівної бази даних забере багато часу. Продовжити?",
                                                                   "Updating the archive database will take a long time. Continue?", 
                                                                   "Обновление архивной базы данных займет много времени. Продолжить?");
         else
            quest = MainVar.ToLang(Config.Instance.activeLanguage, "Створення архівної бази даних забере багато часу. Продовжити?",
                                                                   "Creating an archive database will take a long time. Continue?", 
                                                                   "Создание архивной базы данных займет много времени. Продолжить?");

         // Button2 makes "No" the default answer.
         if (MessageBox.Show(this, quest, CommonResource.mAttention, MessageBoxButtons.YesNo,
                               MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            return;
         // Nothing further runs unless the PostgreSQL 11-or-later flag is set.
         if (!this.pgVersion11OrAbove)
            return;

         cancelUpdate = false;
         this.panCreateUpdate.Enabled = false;
      }     // btCreateUpdate_Click

      string getDbInfo(string connStr) {
         string[] ps = connStr.Split(';');
         // Expects the first four ';' parts to be server, port, database and user, each as
         // key=value; "Server=s;Port=p;Database=d;User Id=u" gives "DB: d Server: s:p User:u".
         // Fewer parts or a part without '=' throws.
         string server = ps[0].Split('=')[1] + ":" + ps[1].Split('=')[1];
         string database = ps[2].Split('=')[1];
         string user = ps[3].Split('=')[1];
         return "DB: " + database + " Server: " + server + " User:" + user;
      }
      // showCurrentDB
      void showCurrentDB(DM _dm) {
         // If getDbInfo throws, the catch falls back to the connection's Database name alone.
         if (_dm != null && _dm.DBCon != null)
            try { AddInfo("=== Current " + getDbInfo(_dm.DBCon.ConnectionString)); }
            catch { AddInfo("=== Current DB: " + _dm.DBCon.Database); }
      }     // showCurrentDB

      /// <summary> Изменение даты старта разделения
      /// </summary>
      private void edArcDate_ValueChanged(object sender, EventArgs e) {
         // Keeps dtArc equal to the picked date with its time part dropped.
         this.dtArc = this.edStartPartition.Value.Date;
      }     // edArcDate_ValueChanged

      /// <summary> Закрытие формы
      /// </summary>
      private void MakeArcBaseF_FormClosing(object sender, FormClosingEventArgs e) {
         // Raises the flag that code polling cancelUpdate reads.
         cancelUpdate = true;
      }     // MakeArcBaseF_FormClosing

      string getOrderBy(string tabName) {
         // Gives the ORDER BY clause for a known data table; any other name gets an empty string,
         // so no sorting is added.
         switch (tabName) {
            case "d_autoread": return "order by idfiders, dt, dr"; 
            case "d_gr": case "d_gr30": return "order by idfiders, dt, ind, dr, h25"; 
            case "d_quality": return "order by idfiders, dt, idparam"; 
            case "d_jurnal": return "order by idfiders, dt, idsob"; 
            case "d_log": return "order by dt"; 
         }
         return "";
      }
   }     // class MakePartitionF
}
