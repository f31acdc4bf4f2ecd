using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using ICSharpCode.SharpZipLib.Zip;

namespace ARM
{
    /// <summary>
    /// Форма для копирования и записи изменений в базу данных
    /// </summary>
    public partial class MakeBackup : KryptonForm
    {
        /// <summary>
        /// Объект доступа к данным
        /// </summary>
        private DM dm;

        /// <summary>
        /// Набор данных для выборки даных из базы
        /// </summary>
        private DataSet ds = new DataSet();

        #region Объявления переменных для резервного копирования

        /// <summary>
        /// StreamWriter для записи в резервную копию
        /// </summary>
        private StreamWriter sw;

        /// <summary>
        /// StreamReader для чтения из файла резервной копии
        /// </summary>
        public StreamReader sr;

        /// <summary>
        /// Имя текущей таблицы
        /// </summary>
        private string currTblName;

        /// <summary>
        /// Тип резервного копирования для текущей таблицы
        /// </summary>
        private int currBackupType;

        /// <summary>
        /// Строка для записи
        /// </summary>
        private StringBuilder currStr = new StringBuilder();
        #endregion

        /// <summary>
        /// Индекс текущей таблицы
        /// </summary>
        private int currI;

        /// <summary>
        /// Имя файла резервной копии
        /// </summary>
        private string fileName;

        /// <summary>
        /// Сообщение о выполнении восстановления из резервной копии
        /// </summary>
        private bool recoverSuccess;

        /// <summary>
        /// Сообщение о выполнении резервного копирования
        /// </summary>
        private bool backupSuccess;

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        private string errMessage;

        /// <summary>
        /// Класс для записи в лог
        /// </summary>
        private ecLogger logger;

        /// <summary>
        /// Конструктор формы
        /// </summary>
        /// <param name="dm">Класс доступа к данным</param>
        public MakeBackup(DM dm)
        {
            this.dm = dm;

            InitializeComponent();

            dtBegin.Value = dtEnd.Value = DateTime.Now;

            // The backup button position and the visibility of the restore button both depend on
            // Config.Instance.weAre. Restore is only offered when it is true.
            btnBackup.Top = Config.Instance.weAre ? 3 : 15;
            btnRecover.Visible = Config.Instance.weAre;
        }

        /// <summary>
        /// Инициализация при открытии формы
        /// </summary>
        private void MakeBackup_Load(object sender, EventArgs e)
        {
            chbData.Checked = Config.Instance.chbDataChecked;
            chbConf.Checked = Config.Instance.chbConfChecked;

            // The logger is created on Load because it needs the window Handle.
            logger = new ecLogger(MsgType.TRACE, Handle);

            SetLang();
        }

        /// <summary>
        /// Записывает переменные при закрытии формы
        /// </summary>
        private void MakeBackup_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The checkbox states are saved to Config on closing and restored in MakeBackup_Load.
            Config.Instance.chbDataChecked = chbData.Checked;
            Config.Instance.chbConfChecked = chbConf.Checked;
        }

        /// <summary>
        /// Установка локализации
        /// </summary>
        private void SetLang()
        {
            Text = CommonResource.cCustomBackup;

            chbData.Text = CommonResource.cBackupData;
            chbConf.Text = CommonResource.cBackupConfig;

            lblDtBegin.Values.ExtraText = CommonResource.lblFrom;
            lblDtEnd.Values.ExtraText = CommonResource.lblTo;
            lblFile.Text = CommonResource.cBackupFile;

            btnBackup.Text = CommonResource.cCopy;
            btnRecover.Text = CommonResource.cRestore;
        }

        /// <summary>
        /// Формирование команды для вставки значений из строки записи
        /// </summary>
        /// <param name="tbl">Таблица</param>
        /// <param name="row">Строка записи</param>
        /// <param name="tblName">Имя таблицы для вставки</param>
        internal static String MakeInsertSQL(DataTable tbl, DataRow row, string tblName)
        {
            string str = string.Empty;
            StringBuilder sb = new StringBuilder("INSERT INTO ");
            sb.Append(tblName);
            sb.Append(" (");
            for (int col = 0; col <= tbl.Columns.Count - 1; col++)
            {
                if (col < tbl.Columns.Count - 1)
                {
                    sb.AppendFormat("{0}, ", tbl.Columns[col].ColumnName);
                }
                else
                {
                    sb.AppendFormat("{0}) VALUES (", tbl.Columns[col].ColumnName);
                }
            }
            // Заполняем строку запроса
            for (int col = 0; col <= row.ItemArray.Length - 1; col++)
            {
                Object obj = row.ItemArray[col];
                if (obj.GetType() == typeof(String))
                {
                    // Strings are quoted, and embedded single quotes are doubled. For example,
                    // O'Neil is written as 'O''Neil'.
                    sb.AppendFormat("'{0}'", row[col].ToString().Replace("'", "''"));
                }
                else
                // Преобразуем даты для сохранения в базе данных (для каждой СУБДшки свое условие)
                if (obj.GetType() == typeof(DateTime))
                {
                    // Dates are formatted for the database type in MainVar.cDB_TYPE. An empty
                    // value is written as null.
                    str = string.IsNullOrEmpty(row[col].ToString()) ? "null" : MainVar.DateToDateTimeFormat(Convert.ToDateTime(row[col]), MainVar.cDB_TYPE);
                    sb.Append(str);
                }
                else
                // Если бинарные данные, то значение должно быть представлено в виде шестнадцатеричной строки
                // Для MS SQL пишем NULL.
                if (obj.GetType() == typeof(byte[]))
                {
                    DateTime dt;
                    if (DateTime.TryParse(row[col].ToString(), out dt))
                        sb.Append(MainVar.DateToDateTimeFormat(dt, MainVar.cDB_TYPE));
                    else if (MainVar.cDB_TYPE == "MS")
                    {
                        sb.Append("null");
                    }
                    else
                    {
                        // Each byte becomes two lowercase hex digits. For example, {0x0A, 0xFF} is
                        // written as decode('0aff', 'hex').
                        StringBuilder hex = new StringBuilder(((byte[])obj).Length * 2);
                        foreach (byte d in (byte[])obj)
                        {
                            hex.AppendFormat("{0:x2}", d);
                        }
                        sb.AppendFormat("decode('{0}', 'hex')", hex.ToString());
                    }
                }
                else if (obj.GetType() == typeof(DBNull))
                {
                    sb.Append("null");
                }
                else
                // Заменяем десятичный разделитель с запятой на точку для других типов данных
                {
                    // A decimal comma from the current culture is turned into a dot, so 3,5 is
                    // written as 3.5. An empty value is written as null.
                    str = row[col].ToString().Replace(',', '.');
                    if (str == string.Empty)
                    {
                        str = "null";
                    }
                    sb.Append(str);
                }
                // The separator logic depends on the row having exactly as many items as the table
                // has columns, which holds for rows of that table.
                if (col < tbl.Columns.Count - 1)
                {
                    sb.Append(", ");
                }
                else
                {
                    sb.Append(")");
                }
            }
            sb.Append(";");
            return sb.ToString();
        }

        /// <summary>
        /// Создание zip архива копии базы данных
        /// </summary>
        /// <param name="srcFile">Имя создаваемого файла</param>
        internal static void Zip(string srcFile)
        {
            ZipFile zipFile = null;
            try
            {
                // "_dt" holds the period and database version. It is stored in the archive next to
                // the script and deleted afterwards, together with the unpacked script.
                string sInfo = Path.Combine(Path.GetDirectoryName(srcFile), "_dt");

                zipFile = ZipFile.Create(string.Format("{0}.zip", srcFile));

                zipFile.BeginUpdate();
                zipFile.Add(srcFile, Path.GetFileName(srcFile));
                zipFile.Add(sInfo, "_dt");
                zipFile.CommitUpdate();
                zipFile.Close();
                zipFile = null;

                File.Delete(srcFile);
                File.Delete(sInfo);
            }
            catch
            {
                // An unfinished archive would pass for a backup, so it is removed.
                if (zipFile != null)
                {
                    zipFile.Close();
                    File.Delete(string.Format("{0}.zip", srcFile));
                }
            }
        }

        /// <summary>
        /// Добавление строки в лог
        /// </summary>
        private void AddToLog(string str)
        {
            txtLog.AppendText(string.Format("{0}", str));
            logger.ToLog(str);
        }

        /// <summary>
        /// Обновляет последнюю строку лога с указанным значением
        /// </summary>
        private void ChangeLogCounter(int number)
        {
            string[] lines = txtLog.Lines;
            // The last log line is the empty line left by the "\r\n" ending the "copying ..."
            // message. It is replaced by the running row count, for example "[1500]".
            lines[lines.Length - 1] = string.Format("[{0}]", number);
            txtLog.Lines = lines;

            // Устанавливаем каретку в конец текста TextBox'a
            txtLog.SelectionStart = txtLog.TextLength;
            txtLog.ScrollToCaret();
        }

        private void chbData_CheckedChanged(object sender, EventArgs e)
        {
            // The period is disabled only when configuration alone is selected, since
            // configuration tables are copied whole.
            dtBegin.Enabled = dtEnd.Enabled = chbData.Checked || !chbConf.Checked;
        }

        private void chbConf_CheckedChanged(object sender, EventArgs e)
        {
            dtBegin.Enabled = dtEnd.Enabled = chbData.Checked || !chbConf.Checked;
        }

        /// <summary>
        /// Создает insert-запросы для записей текущей таблицы
        /// </summary>
        private void workerTables_DoWork(object sender, DoWorkEventArgs e)
        {
            string sSQL = string.Format("SELECT * FROM {0}", currTblName);

            // Если указан период для выборки, то используем его
            if (dtBegin.Enabled && currBackupType == 1)
            {
                sSQL += string.Format(" WHERE dt >= {0} AND dt < {1}", MainVar.DateToDateFormat(dtBegin.Value), MainVar.DateToDateFormat(dtEnd.Value));
            }

            string tblName = string.Format("tbl{0}", currTblName);

            if (!dm.ExecQry(ds, tblName, sSQL))
            {
                backupSuccess = false;

                errMessage = CommonResource.cBackupRecoveryError;

                return;
            }

            int i = 1;
            foreach (DataRow dr in ds.Tables[tblName].Rows)
            {
                sw.WriteLine(MakeInsertSQL(ds.Tables[tblName], dr, currTblName));
                i++;
                // Progress is reported every 500 rows. The short sleep gives the UI thread a
                // chance to process the queued reports.
                if (i % 500 == 0)
                {
                    workerTables.ReportProgress(i);
                    System.Threading.Thread.Sleep(1);
                }
            }
            // This final report shows the count after the last row, even when the row total is not
            // a multiple of 500.
            workerTables.ReportProgress(i);

            logger.ToLog(string.Format(Properties.CommonResource.cBackupCopied, i));

            System.Threading.Thread.Sleep(1);

            backupSuccess = true;
        }

        /// <summary>
        /// По обработке обновляет счетчик записей в логе
        /// </summary>
        private void workerTables_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ChangeLogCounter(e.ProgressPercentage);
        }

        /// <summary>
        /// Продолжает работать после создания insert-запросов для записей текущей таблицы
        /// </summary>
        private void workerTables_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AddToLog("\r\n");

            if (backupSuccess)
            {
                AddToLog(string.Format("{0}.\r\n", CommonResource.cFinished));
            }
            else
            {
                // After a failed table, the partial script and "_dt" are removed so no incomplete
                // backup is left in the folder.
                sw.Close();
                string dir = Path.GetDirectoryName(fileName);

                string fn = Path.GetFileNameWithoutExtension(fileName);
                if (File.Exists(Path.Combine(dir, fn)))
                    File.Delete(Path.Combine(dir, fn));

                fn = "_dt";
                if (File.Exists(Path.Combine(dir, fn)))
                    File.Delete(Path.Combine(dir, fn));

                AddToLog(string.Format("{0}\r\n", CommonResource.cBackupCopyingError));
                Err.ShowError(CommonResource.cError, CommonResource.cBackupCopyingError, errMessage);

                // The buttons are re-enabled here because the chain of workers stops at this
                // point.
                btnBackup.Enabled = btnRecover.Enabled = true;

                return;
            }

            // The tables are copied one at a time. Each completion starts the worker again for the
            // next row of tblTables, so only one worker writes to sw at a time.
            if (currI < ds.Tables["tblTables"].Rows.Count - 1)
            {
                AddToLog("\r\n");

                currTblName = ds.Tables["tblTables"].Rows[++currI]["tablename"].ToString();
                currBackupType = Convert.ToInt32(ds.Tables["tblTables"].Rows[currI]["backuptype"]);
                if (currStr.Length > 0) currStr.Remove(0, currStr.Length - 1);

                AddToLog(string.Format("{0} \"{1}\"...\r\n", CommonResource.cCopying, ds.Tables["tblTables"].Rows[currI]["description"]));

                workerTables.RunWorkerAsync();
            }
            else
            {
                // закрываем резервную копию
                sw.Close();

                AddToLog("\r\n");
                AddToLog(string.Format("{0}...\r\n", CommonResource.cArchiveSaving));

                System.Threading.Thread.Sleep(1);

                workerArchive.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Вызывает метод сжатия файла резервной копии
        /// </summary>
        private void workerArchive_DoWork(object sender, DoWorkEventArgs e)
        {
            Zip(fileName);
        }

        /// <summary>
        /// После сжатия файла резервной копии выводит сообщение об успешном копировании базы данных
        /// </summary>
        private void workerArchive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null || !File.Exists(fileName + ".zip"))
            {
                AddToLog(string.Format("{0}\r\n", CommonResource.cBackupCopyingError));
                Err.ShowError(CommonResource.cError, CommonResource.cBackupCopyingError);

                btnBackup.Enabled = btnRecover.Enabled = true;

                return;
            }

            AddToLog(string.Format("{0}.\r\n", CommonResource.cFinished));

            MessageBox.Show(CommonResource.cBackupCreated, CommonResource.cFinished, MessageBoxButtons.OK, MessageBoxIcon.Information);

            btnBackup.Enabled = btnRecover.Enabled = true;
        }

        /// <summary>
        /// Считывает файл резервной копии и выполняет команды восстановления данных
        /// </summary>
        private void workerRecover_DoWork(object sender, DoWorkEventArgs e)
        {
            recoverSuccess = true;

            // An empty script counts as a failed restore.
            if (sr.EndOfStream)
            {
                workerRecover.CancelAsync();
                recoverSuccess = false;
            }

            // запросы обрабатываем пакетно, для этого сравниваем наименование первой таблицы insert-запросов
            string qryTable = string.Empty;
            string qry = string.Empty;
            string s = string.Empty;
            bool b = false;
            StringBuilder qryBuffer = new StringBuilder();

            while (!sr.EndOfStream)
            {
                if (!b)
                    qry = sr.ReadLine();

                if (qry.StartsWith("INSERT INTO"))
                {
                    // "INSERT INTO " is 12 characters, so the table name is the text after it up
                    // to the first space. For example, "INSERT INTO sp_x (a, b) VALUES ..." gives
                    // "sp_x".
                    s = qry.Remove(0, 12).Substring(0, qry.Remove(0, 12).IndexOf(' '));

                    // При смене таблицы или накоплении пакета размером 100 Кб выполняем его и готовимся к формированию следующего пакета.
                    b = qryTable != s;

                    // A batch is executed when the table changes or when the buffer passes 100000
                    // characters. The buffer then restarts with the line that triggered the flush,
                    // so that line is never lost.
                    if (b || qryBuffer.Length > 100000)
                    {
                        try
                        {
                            dm.ExecCommand(false, qryBuffer.ToString());
                        }
                        catch
                        {
                            recoverSuccess = false;
                        }

                        qryBuffer.Remove(0, qryBuffer.Length);
                        qryBuffer.Append(qry);

                        workerRecover.ReportProgress(0);

                        b = false;
                        qryTable = s;
                    }
                    else qryBuffer.Append(String.Format("\r\n{0}", qry));
                }
                else
                // Иначе накапливаем пакет без ограничений
                {
                    // Lines that are not INSERTs, such as the DELETE commands at the top of the
                    // script, are appended to the current batch with no size check.
                    qryBuffer.Append(String.Format("\r\n{0}", qry));
                }
            }

            // Вставляем последний пакет.
            if (qryBuffer.Length > 0 && !dm.ExecCommand(qryBuffer.ToString()))
            {
                recoverSuccess = false;
            }
        }

        /// <summary>
        /// Записывает сообщение в лог после восстановлениия данных из резервной копии
        /// </summary>
        private void workerRecover_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AddToLog(recoverSuccess ?
                    string.Format("\r\n{0}.\r\n", CommonResource.cBackupRestored) :
                    string.Format("\r\n{0}!\r\n", CommonResource.cBackupRestoreFailed));

            sr.Close();

            // Удаляем временные файлы
            if (File.Exists(Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName))))
                File.Delete(Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)));

            if (File.Exists(Path.Combine(Path.GetDirectoryName(fileName), "_dt")))
                File.Delete(Path.Combine(Path.GetDirectoryName(fileName), "_dt"));
        }

        /// <summary>
        /// По обработке пакета запросов добавляет в лог точки
        /// </summary>
        private void workerRecover_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            AddToLog(" .");
        }

        #region для резервного копирования

        /// <summary>
        /// Создает резервную копию выбранных таблиц
        /// </summary>
        private void btnBackup_Click(object sender, EventArgs e)
        {
            txtLog.Text = string.Empty;

            // выбран ли тип копирования
            if (!chbConf.Checked && !chbData.Checked)
            {
                AddToLog(string.Format("{0}.\r\n", CommonResource.cBackupTypeNotSelected));

                return;
            }

            // указано ли имя файла для резервной копии
            if (string.IsNullOrEmpty(txtFile.Text))
            {
                AddToLog(string.Format("{0}.\r\n", CommonResource.cBackupFileNotSpecified));
                Err.ShowError(CommonResource.cError, CommonResource.cBackupSpecifyFile);

                return;
            }

            // The info file "_dt" is written in the same folder as the script. A backup file with
            // that name would collide with it.
            if (Path.GetFileNameWithoutExtension(txtFile.Text) == "_dt")
            {
                AddToLog(string.Format("{0}.\r\n", CommonResource.cBackupIncorrectFileName));
                Err.ShowError(CommonResource.cError, CommonResource.cBackupIncorrectFileName);

                return;
            }

            // если файл существует, перезаписываем его, если пользователь согласен
            if (File.Exists(txtFile.Text))
            {
                if (MessageBox.Show(CommonResource.cBackupFileExists, CommonResource.cBackupFileExists,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                {
                    AddToLog(string.Format("{0}.\r\n", CommonResource.cBackupAborted));

                    return;
                }
            }

            btnBackup.Enabled = btnRecover.Enabled = false;

            // создаем файл и выполняем резервное копирование таблиц
            fileName = Path.Combine(Path.GetDirectoryName(txtFile.Text), Path.GetFileNameWithoutExtension(txtFile.Text));

            // This creates or truncates the script file before the writer opens it with append
            // switched off.
            File.Create(fileName).Close();
            // The script is written in code page 1251. The restore reads it with the same
            // encoding, and the two must stay equal or non-Latin text is corrupted.
            sw = new StreamWriter(fileName, false, Encoding.GetEncoding(1251));

            // выбираем таблицы для копирования согласно параметрам
            string qry = "SELECT * FROM sp_backuptables";
            // Type 3 tables are selected for both "data" and "configuration". When both boxes are
            // checked, no filter is applied and every listed table is copied.
            if (chbData.Checked && !chbConf.Checked) qry += " WHERE backuptype IN (1,3)";
            else
            if (!chbData.Checked && chbConf.Checked) qry += " WHERE backuptype IN (2,3)";
            qry += " ORDER BY sortnum";

            // If the table list cannot be read, the empty script is removed and the form returns
            // to its idle state.
            if (!dm.ExecQry(ds, "tblTables", qry))
            {
                AddToLog(string.Format("{0}. {1}.\r\n", CommonResource.cBackupSelectDataError, CommonResource.cBackupAborted));

                sw.Close();
                if (File.Exists(fileName)) File.Delete(fileName);

                btnBackup.Enabled = btnRecover.Enabled = true;

                return;
            }

            currI = 0;

            // копируем первую таблицу
            DataTable t = ds.Tables["tblTables"];
            if (t.Rows.Count > 0)
            {
                // currStr is trimmed before each table, but its last character is kept.
                if (currStr.Length > 0) currStr.Remove(0, currStr.Length - 1);
                currTblName = t.Rows[0]["tablename"].ToString();
                currBackupType = Convert.ToInt32(t.Rows[0]["backuptype"]);

                AddToLog(string.Format("{0} \"{1}\"...\r\n", CommonResource.cCopying, t.Rows[0]["description"]));

                // записываем данные о резервной копии (даты, версию БД и т.п.)
                string ver = MainVar.GetParamStr("DB_VERSION", false);
                // The format is "dd.MM.yyyy|dd.MM.yyyy|version". btnRecover_Click splits it on '|'
                // and reads the version from the third element.
                string infoStr = string.Format("{0}|{1}|{2}\r\n",
                    dtBegin.Value.Date.ToString("dd.MM.yyyy"),
                    dtEnd.Value.Date.ToString("dd.MM.yyyy"),
                    ver);
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(fileName), "_dt"), infoStr);

                // записываем команды удаления записей для таблицы
                for (int i = t.Rows.Count - 1; i > -1; i--)
                {
                    // Tables with backuptype 1 lose only the rows inside the chosen period.
                    // All other tables are cleared completely, matching what workerTables_DoWork
                    // selects for them.
                    sw.Write(string.Format("DELETE FROM {0}{1};\r\n", t.Rows[i]["tablename"],
                        (Convert.ToInt32(t.Rows[i]["backuptype"]) == 1 ?
                        string.Format(" WHERE dt >= {0} AND dt < {1}", MainVar.DateToDateFormat(dtBegin.Value), MainVar.DateToDateFormat(dtEnd.Value)) :
                        string.Empty)
                        ));
                }

                workerTables.RunWorkerAsync();
            }
        }
        #endregion

        #region для восстановления

        /// <summary>
        /// Выполняет скрипты из файла для восстановления резервной копии
        /// </summary>
        private void btnRecover_Click(object sender, EventArgs e)
        {
            txtLog.Text = string.Empty;

            SaveFileDialog sfd = new SaveFileDialog();

            sfd.Title = CommonResource.cBackupSpecifyBackupFile;
            sfd.Filter = string.Format("{0} (*.zip)|*.zip", CommonResource.cBackupFile);
            sfd.DefaultExt = "zip";
            // A save dialog is used to pick an existing archive. With overwrite prompting off and
            // CheckFileExists on, only existing files are accepted and no overwrite question is
            // asked.
            sfd.OverwritePrompt = false;
            sfd.CheckFileExists = true;

            if (sfd.ShowDialog() != DialogResult.OK)
                return;

            Recover(sfd.FileName);
        }

        /// <summary>
        /// Восстановление из архива после проверки версии БД
        /// </summary>
        internal void Recover(string file)
        {
            fileName = file;

            // The archive is unpacked next to itself. The script and "_dt" are then read from that
            // folder by name.
            MainForm.UnzipArchive(fileName, string.Empty);

            string[] s = new string[3];

            try
            {
                // The line break is removed before splitting so that it does not become part of
                // the version string compared below.
                s = File.ReadAllText(Path.Combine(Path.GetDirectoryName(fileName), "_dt")).Replace("\r\n", string.Empty)
                    .Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch
            {
                return;
            }

            // выдаем предупреждение при несоответствии версий БД
            string ver = MainVar.GetParamStr("DB_VERSION", false);

            // When the database version in the archive differs from the current one, the user must
            // confirm before anything is overwritten.
            if (s[2] != ver)
                if (MessageBox.Show(string.Format(CommonResource.cBackupWrongDBVersion, ver, s[2]), CommonResource.mAttention,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;

            // This second confirmation shows the backup period, because restoring replaces the
            // data in that period.
            if (MessageBox.Show(string.Format(CommonResource.cBackupOperationWillRewriteData, s[0], s[1]), CommonResource.mAttention,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;

            sr = new StreamReader(Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)), Encoding.GetEncoding(1251));

            AddToLog(CommonResource.cBackuping);            
            workerRecover.RunWorkerAsync();
        }
        #endregion

        /// <summary>
        /// Указывает резервный файл
        /// </summary>
        private void btnSelectDir_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            sfd.Title = CommonResource.cBackupSpecifyBackupFile;
            sfd.Filter = string.Format("{0} (*.zip)|*.zip", CommonResource.cBackupFile);
            sfd.DefaultExt = "zip";
            sfd.OverwritePrompt = true;
            sfd.CheckFileExists = false;

            if (sfd.ShowDialog() != DialogResult.OK)
                return;

            txtFile.Text = sfd.FileName;
        }
    }
}
