/*
 * Serves file requests stored in the t_update_b table against the directory in tbDir, which is
 * saved as Config.Instance.EtalonPath. Each pass purges rows older than a day and then handles
 * pending rows (u_mode 0) of four request types in a fixed order. First it uploads requested files
 * after a SHA-1 check, then it returns a JSON tree of a directory, then it uploads a
 * user-requested file as a zip, and last it writes files sent from the database into the
 * directory. Rows are marked 1 when handled and -1 when they can't be. The Refresh button and
 * mainTimer both run the four passes through doUpdate, using the static DM connection that
 * ConnectToDB opens. Settings come from Config.Instance and are saved back when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Web.Script.Serialization;
using System.Security.Cryptography;

namespace ARM{
    public partial class MainForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        /// <summary>
        /// Copies saved settings into the controls. Setting the checkboxes here fires their
        /// CheckedChanged handlers, but _loaded is still false, so those handlers skip writing back
        /// to Config.
        /// </summary>
        public MainForm()
        {
            // The config file name is built with a leading directory separator, for example
            // "\aldaRo.cfg" on Windows.
            MainVar.cConfFileName = string.Format("{0}aldaRo.cfg", Path.DirectorySeparatorChar);
            InitializeComponent();
            this.cbAutomatic.Checked = Config.Instance.autoUpdate;
            // The timer may be enabled here before its Interval is set, because MainForm_Load only
            // assigns autoPeriod * 1000 later. The first tick still re-checks the period against
            // lastAutoUpdate.
            this.mainTimer.Enabled = Config.Instance.autoUpdate;
            cbAutologin.Checked = Config.Instance.autoLogin;
            cbMinimizeOnStart.Checked = Config.Instance.minimizeOnStart;
            // When no reference directory is configured, the start-up folder becomes the default
            // and is saved at once, so later runs read a non-empty path.
            if (Config.Instance.EtalonPath == "" || Config.Instance.EtalonPath == null)
            {
                tbDir.Text = Application.StartupPath;
                Config.Instance.EtalonPath = Application.StartupPath;
                Config.Instance.Save();
            }
            else
                tbDir.Text = Config.Instance.EtalonPath;
            nudPeriod.Value = Config.Instance.autoPeriod;
        }

        /// <summary>
        /// Restores the window position, picks the UI language and sizes the timer. Only after that
        /// does it set _loaded, which lets the checkbox handlers start saving changes.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            this.Location = Config.Instance.MainFormLocation;
            
            // Looks up the saved ISO code in Languages.List. An unknown or missing code falls back
            // to "en", and the fallback is also written to Config.
            ILanguageTemplate language = Languages.List.Find(element => element.ISOCode == Config.Instance.activeLanguage);
            if (language == null)
            {
                Config.Instance.activeLanguage = "en";
                language = Languages.List.Find(element => element.ISOCode == "en");
            }
            MainVar.SetLanguage(language);
            SetLang();
            // autoPeriod is in seconds and Interval is in milliseconds, so a period of 10 gives a
            // 10000 ms tick.
            mainTimer.Interval = Config.Instance.autoPeriod * 1000;
            _loaded = true;
        }

        /// <summary>
        /// Copies caption texts from the CommonResource strings onto the form, the tray icon and
        /// the controls. Load calls it right after MainVar.SetLanguage.
        /// </summary>
        private void SetLang()
        {
            this.Text = ARM.Properties.CommonResource.logUpdateServ;
            lblDir.Text = ARM.Properties.CommonResource.lbEtalonDir;
            cbAutologin.Text = ARM.Properties.CommonResource.chbBackupAutologin;
            cbAutomatic.Text = ARM.Properties.CommonResource.cbAutoWork;
            cbMinimizeOnStart.Text = ARM.Properties.CommonResource.chbBackupMinimizeOnStart;
            btnUpdate.Text = ARM.Properties.CommonResource.btRefresh;
            appNotify.Text = ARM.Properties.CommonResource.logUpdateServ;
            lblLastUpdate.Text = ARM.Properties.CommonResource.lblLastUpdate;
        }
        /// <summary>
        /// Asks Pwd.CheckPwd for the user login and then opens the shared static DM connection. It
        /// returns false if the check returns anything other than 0 or if Connect throws. doUpdate
        /// and File2Blob both use localDM, so this must succeed before any update pass.
        /// </summary>
        public static bool ConnectToDB()
        {
            // With autologin on, the configured autoLoginTimeout is passed to the password check;
            // otherwise -1 is passed.
            int timeOut = Config.Instance.autoLogin ? Config.Instance.autoLoginTimeout : -1;
            if (Pwd.CheckPwd(ARM.Properties.CommonResource.cUserIdent, "", true, 5, true, timeOut, null, null) != 0)
                return false;
            try
            {
                // The new DM replaces any earlier one in the static field, so every later query
                // goes through this connection.
                localDM = new DM();
                localDM.Connect(null);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the exit and saves the window position, reference directory and period before
        /// writing Config to disk.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Program.Logger.ToLog(ARM.Properties.CommonResource.cExit);
            // A minimized window doesn't report its normal on-screen position, so the location is
            // kept only for a normal or maximized window.
            if (this.WindowState != FormWindowState.Minimized)
            {
                Config.Instance.MainFormLocation = this.Location;
            }
            // A blank or whitespace-only directory box is stored as the start-up folder, matching
            // the constructor's default.
            Config.Instance.EtalonPath = tbDir.Text.Trim() == "" ? Application.StartupPath : tbDir.Text.Trim();
            try
            {
                Config.Instance.autoPeriod = (int)nudPeriod.Value;
            }
            catch (Exception)
            {
                // If the numeric control's value can't be cast to int, the period is reset to 10
                // seconds instead of failing the save.
                Config.Instance.autoPeriod = 10;
            }

            Config.Instance.Save();
        }

        #region Обработчики
        /// <summary>
        /// Lets the user pick a new reference directory and saves it to Config immediately, not
        /// only on close.
        /// </summary>
        private void btnSelectDir_Click(object sender, EventArgs e)
        {
            if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                tbDir.Text = this.folderBrowserDialog.SelectedPath;
                Config.Instance.EtalonPath = tbDir.Text.ToString();
                Config.Instance.Save();
            }
        }

        /// <summary>
        /// Runs the four request passes by hand in the same order as the timer, logs each result
        /// and shows one summary box. This handler reads _execNow but doesn't set it.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // _execNow is true only while mainTimer_Tick is inside its passes. A click then is
            // refused, with a warning box shown only when not running as a service.
            if (_execNow)
            {
                if (!MainVar.isService)
                    MessageBox.Show(ARM.Properties.CommonResource.cUpdateInProgress, ARM.Properties.CommonResource.cOperationUnavailable, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Program.Logger.ToLog(ARM.Properties.CommonResource.cUpdateInProgress);
                return;
            }
            
            Program.Logger.ToLog(ARM.Properties.CommonResource.txtFindReqUpdate);
            // Stopping the timer keeps a tick from starting a second pass while this one runs or
            // while a message box pumps messages. The timer restarts at the end only if automatic
            // mode is checked.
            mainTimer.Stop();

            //1. Отправка файлов на сервер
            int respRelease = doUpdate(MainVar.TypeReq.GetUpdateAll);
            // doUpdate returns 0 on error, 1 when pending rows were processed and 2 when there was
            // nothing to do. Only 0 and 1 are logged per step.
            if (respRelease == 0)
                Program.Logger.ToLog(ARM.Properties.CommonResource.txtErrorUpdate);
            else if (respRelease == 1)
                Program.Logger.ToLog(ARM.Properties.CommonResource.cUpdateCompleteCorrect);
            
            //2. Oбхода директории
            int respRelease2 = doUpdate(MainVar.TypeReq.GetDirInfo);
            if (respRelease2 == 0)
                Program.Logger.ToLog(ARM.Properties.CommonResource.txtErrorUpdate);
            else if (respRelease2 == 1)
                Program.Logger.ToLog(ARM.Properties.CommonResource.cDataSend);
            
            //3. Oтправка файлов на клиент
            int respRelease3 = doUpdate(MainVar.TypeReq.GetFileContent);
            if (respRelease3 == 0)
                Program.Logger.ToLog(ARM.Properties.CommonResource.txtErrorUpdate);
            else if (respRelease3 == 1)
                Program.Logger.ToLog(ARM.Properties.CommonResource.cDataSend);

            //4.Сохранение клиенских файлов
            int respRelease4 = doUpdate(MainVar.TypeReq.PutFile);
            if (respRelease4 == 0)
                Program.Logger.ToLog(ARM.Properties.CommonResource.txtErrorUpdate);
            else if (respRelease4 == 1)
                Program.Logger.ToLog(ARM.Properties.CommonResource.cUpdateCompleteCorrect);

            //Вывод сообщений
            //Загаловок окна сообщений
            string cMess = ARM.Properties.CommonResource.cOperationComplete;
            /*Если хотя бы в одной операции пришла ошибка*/
            if (respRelease == 0 || respRelease2 == 0 || respRelease3 == 0 || respRelease4 == 0)
            {
                // The summary picks the first matching case in priority order. Any error wins,
                // then any processed step, then "nothing to do". For example, results 1, 2, 0, 2
                // show the error box.
                if (!MainVar.isService)
                    MessageBox.Show(this, ARM.Properties.CommonResource.txtErrorUpdate, cMess, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            /*Обновление завершено без ошибок*/
            else if (respRelease == 1 || respRelease2 == 1 || respRelease3 == 1 || respRelease4 == 1)
            {
                if (!MainVar.isService)
                    MessageBox.Show(this, ARM.Properties.CommonResource.cUpdateCompleteCorrect, cMess, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            /*Нет данных для обновления*/
            else if (respRelease == 2 || respRelease2 == 2 || respRelease3 == 2 || respRelease4 == 2)
            {
                if (!MainVar.isService)
                    MessageBox.Show(this, cMess, cMess, MessageBoxButtons.OK, MessageBoxIcon.Information);
                Program.Logger.ToLog(cMess);
            }
            if (cbAutomatic.Checked)
                mainTimer.Start();
        }
        #endregion
        #region Методы

        /// <summary>
        /// Создание/установка необходимого файла
        /// </summary>
        /// <param name="path">Путь, где создать/установить файл</param>
        /// <param name="blob">В каком массиве искать в файл</param>
        /// <returns></returns>
        static bool Blob2File(string path, string blob)
        {
            // The text is expected as dash-separated hex, as Bytes2Hex produces. This call sits
            // outside the try, so a malformed string throws to the caller rather than returning
            // false.
            byte[] BytFromFile = HexToBytes(blob);//Считыво массива с файла и записывает в массив BytFromFile[]
            int len = BytFromFile.Length;
            try
            {
                // FileMode.Create overwrites an existing file. Any open or write failure is
                // logged, and the method returns false.
                FileStream fsa = new FileStream(path, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write);
                fsa.Write(BytFromFile, 0, len);
                fsa.Close();
            }
            catch (Exception ex)
            {
                Program.Logger.ToLog(ARM.Properties.CommonResource.logFileLoadErr, ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Парсинг содержимого файла
        /// </summary>
        /// <param name="s">Файл для парсинга (строка)</param>
        /// <returns>Массив байт</returns>
        public static byte[] HexToBytes(string s)
        {
            // Each byte takes two hex digits plus one dash, except the last one. For "0A-FF",
            // which has length 5, (5+1)/3 = 2 bytes, read from offsets 0 and 3 as 10 and 255. A
            // null or empty string gives an empty array.
            int nbBytes = string.IsNullOrEmpty(s) ? 0 : (s.Length + 1) / 3;//Колличество байт
            byte[] bytes = new byte[nbBytes];
            for (int i = 0; i < nbBytes; i++)
            {
                // Reading two characters every third position skips the separators, so it doesn't
                // matter what character sits between the pairs.
                bytes[i] = byte.Parse(s.Substring(i * 3, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return bytes;
        }
        /// <summary>
        /// Получение Sha1-хэша файла
        /// </summary>
        /// <param name="path"> Путь к файлу</param>
        /// <returns></returns>
        public static string GetSha1(string path)
        {
            // Returns the SHA-1 of the file as 40 uppercase hex digits with no dashes, for
            // comparison with the sha1 column of t_update. Any failure, such as a missing or
            // locked file, returns an empty string.
            try
            {
                SHA1 sha = System.Security.Cryptography.SHA1.Create();//Создает хешированное значение 
                System.IO.FileStream fs = System.IO.File.OpenRead(path);//открывает файл
                fs.Position = 0;//из каой позиции начинать чтение файла
                byte[] b = sha.ComputeHash(fs);//происходит хэширование файла
                fs.Close();//закрыть файл
                return BitConverter.ToString(b).Replace("-", string.Empty);
            }
            catch { return string.Empty; }
        }
        /// <summary>
        /// Shared holder for the GetDirInfo tree. doUpdate clears it for each row and then replaces
        /// it with the fresh walk result.
        /// </summary>
        static Dictionary<string, object> outDict = new Dictionary<string, object>();
        /// <summary>
        /// Получение информации о файлах в каотологе
        /// </summary>
        /// <param name="root">Дирректория для обхода</param>
        /// <returns></returns>
        public static Dictionary<string, object> WalkDirectoryTree(DirectoryInfo root)
        {
            FileInfo[] files = null;
            Dictionary<string, object> dictionaryDir = new Dictionary<string, object>();
            try
            {
                // Only UnauthorizedAccessException is swallowed. In that case files stays null,
                // and the directory comes back empty without its subdirectories being walked.
                files = root.GetFiles("*.*");
            }
            catch (UnauthorizedAccessException) { }
            if (files != null)
            {
                foreach (FileInfo fi in files)
                {
                    dictionaryDir.Add(fi.FullName, null);
                }

                // Each subdirectory is walked recursively. An exception from GetDirectories or
                // from a deeper level goes up to the caller, which marks the request failed.
                foreach (DirectoryInfo di in root.GetDirectories())
                {
                    dictionaryDir.Add(di.FullName, WalkDirectoryTree(di));
                }
            }
            return dictionaryDir;
        }
        /// <summary>
        /// Cохранение файла в БД в блоке текста (иначе будет ошибка)
        /// </summary>
        /// <param name="path">Путь к файлу в БД</param>
        /// <param name="path3">Путь к файлу в файловой системе</param>
        /// <param name="id">Id записи</param>
        /// <returns></returns>
        public static Int32 File2Blob(string path, string path3, Int32 id)
        {
            Int32 retVal = 0;
            Byte[] MyData = null;
            try
            {
                // A read failure sets -1 but doesn't stop the method: the store step still runs
                // with MyData left null.
                try
                {
                    // Open a file stream for reading
                    FileStream fsInput = new FileStream(path3, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
                    MyData = new byte[fsInput.Length];
                    fsInput.Read(MyData, 0, MyData.Length);
                    fsInput.Close();
                }
                catch
                {
                    retVal = -1;
                }

                try
                {
                    // The {0} placeholder is left in the statement for the DM call, which receives
                    // the payload next to it. Oracle gets the raw bytes through BytesToBlob; other
                    // databases get the dash-separated hex text from Bytes2Hex.
                    string str = "update t_update_b set u_text = '{0}' where u_path = '" + SqlText(path) + "' and u_id =" + id;
                    if (MainVar.cDB_TYPE == "ORA")
                        localDM.BytesToBlob(str, MyData);
                    else
                        localDM.ExecCommand(str, Bytes2Hex(MyData));
                }
                catch (Exception)
                {
                    retVal = -1;
                }
                // The row is marked done only when both steps succeeded. This final update is
                // outside the inner try blocks, so its own failure propagates.
                if (retVal == 0)
                {
                    string cSQL = string.Format("update t_update_b set u_mode = 1 where u_id = {0} and u_path = '{1}'", id, SqlText(path));
                    localDM.ExecCommand(cSQL);
                }
                return retVal;
            }
            finally
            {
                // File contents can be large byte arrays on the large object heap, so the buffer
                // is dropped and a full collection with one-time LOH compaction is forced after
                // every transfer.
                MyData = null;
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;//Пытаемся принудительно очистить «кучу больших объектов» (LOH, large objects heap).
                GC.Collect();//Запускает сбор мусора всех поколений.
            }
        }
        /// <summary>
        /// Produces uppercase hex pairs joined by dashes, for example "0A-FF", which is the format
        /// HexToBytes reads back.
        /// </summary>
        public static string Bytes2Hex(byte[] b)
        {
            return BitConverter.ToString(b);
        }

        /// <summary>
        /// Экранирование строкового значения для SQL
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal: O'Neil becomes
            // O''Neil. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes SrcFile into a one-entry zip named SrcFile + ".zip", overwriting any existing
        /// archive. The entry carries only the file name. On success the ref argument is changed to
        /// the archive path; on failure it is left unchanged and the error is logged.
        /// </summary>
        public static void Zip(ref string SrcFile)
        {
            //Пожати файл
            try
            {
                //Открыть исходный файл
                var strmFile = new FileStream(SrcFile, FileMode.Open, FileAccess.Read);

                //Создать новый файл
                var strmZip = new FileStream(SrcFile + ".zip", FileMode.Create, FileAccess.Write);
                // Closing the zip stream finishes the archive, so it is closed before the
                // underlying file stream.
                var strmZipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(strmZip);

                //Настрйоки буфера
                var buffer = new byte[1024 * 4];
                //Название файла внутри архива
                var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(SrcFile));
                strmZipStream.PutNextEntry(entry);
                int count;
                // Copies in 4 KB chunks. The final read returns 0, and writing zero bytes changes
                // nothing, so the do-while loop ends cleanly.
                do
                {
                    count = strmFile.Read(buffer, 0, buffer.Length);
                    strmZipStream.Write(buffer, 0, count);
                } while (count > 0);

                //Закрыть потоки
                strmZipStream.Close();
                strmZip.Close();
                strmFile.Close();
                SrcFile = SrcFile + ".zip";
            }
            catch (Exception ex)
            {
                Program.Logger.ToLog(ARM.Properties.CommonResource.cError + " " + ex);
                // The error box appears only for an interactive, non-automatic run, so unattended
                // passes only log the error.
                if (!MainVar.isService && !Config.Instance.autoUpdate)
                    MessageBox.Show(ARM.Properties.CommonResource.cError + " " + ex, ARM.Properties.CommonResource.cError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        /// <summary>
        /// Extracts the archive into its own directory. fileName is passed as SharpZipLib's file
        /// filter. If extraction fails, any file of that name already sitting in the directory is
        /// deleted, and errors from the delete are ignored.
        /// </summary>
        public static void UnzipArchive(string zipFile, string fileName)
        {
            var directory = Path.GetDirectoryName(zipFile);
            try
            {
                (new ICSharpCode.SharpZipLib.Zip.FastZip()).ExtractZip(zipFile, directory, fileName);
            }
            catch
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(Path.Combine(directory, fileName)))
                {
                    try
                    {
                        File.Delete(Path.Combine(directory, fileName));
                    }
                    catch { }
                }
            }
        }
        #endregion

        #region Методы обработки запросов
        /// <summary>
        /// Handles every pending t_update_b row of one request type and returns 0 for error or an
        /// empty directory box, 1 when rows were processed, or 2 when none were pending. Per-row
        /// failures are recorded in u_mode and don't change the overall 1.
        /// </summary>
        private int doUpdate(MainVar.TypeReq reqType)
        {
            int retVal = 0;
            try
            {
                var pathEtalon = tbDir.Text;
                // Without a reference directory nothing runs, and the result is 0, which callers
                // treat as an error.
                if (pathEtalon.Trim() == "")
                    return retVal;

                //Удаление старых запросов
                localDM.ExecCommandNE("delete from t_update_b where u_date < {0}", MainVar.DateToDateFormat(DateTime.Now.AddDays(-1)));
                if (reqType == MainVar.TypeReq.GetUpdateAll)
                {
                    //Определение есть ли запросы для выполнения
                    if (localDM.GetNumberNE("select count(*) from t_update_b where u_mode = 0 and u_type = {0}", (int)MainVar.TypeReq.GetUpdateAll) > 0)
                    {
                        Program.Logger.ToLog("----------");
                        Program.Logger.ToLog(ARM.Properties.CommonResource.txtGetReqUpdate);
                        // oldFiles is a comma-separated list. Listed files are sent even when
                        // their hash differs from t_update, and the names must match u_path
                        // exactly.
                        var oldList = Config.Instance.oldFiles.Split(',').ToList();
                        foreach (System.Data.DataRow dr in localDM.ExecQryNE("select * from t_update_b where u_mode = 0 and u_type = {0}",
                                                                                (int)MainVar.TypeReq.GetUpdateAll).Rows)
                        {
                            //Путь к файлу
                            string fileName = (string)dr["u_path"];
                            //Путь к файлу в файловой системе
                            string path3 = Path.Combine(pathEtalon, fileName);
                            //Путь к архиву в файловой системе
                            string path4 = path3 + ".zip";

                            Int32 Id = (Int32)dr["u_id"];
                            //Проверяем наличие файла в файловой системе
                            Program.Logger.ToLog(" - " + string.Format(ARM.Properties.CommonResource.cWorkFile, fileName + "(" + path3 + ")"));
                            //Отправка файла только в том случае он существует и имеет валидный хэш
                            if (!IsInsideDir(pathEtalon, path3) || !File.Exists(path3))
                            {
                                Program.Logger.ToLog(ARM.Properties.CommonResource.msgNotFoundFile + " (" + path3 + ")");
                                string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}' and u_type = {2} ",
                                                                        Id, SqlText(fileName), (int)MainVar.TypeReq.GetUpdateAll);
                                localDM.ExecCommand(cSQL);
                            }
                            else
                            {
                                var sha1 = GetSha1(path3);
                                var baseSha1 = localDM.GetStringNE("select sha1 from t_update where path='{0}'", SqlText(fileName));
                                // A hash mismatch fails the row unless the file is in oldList. An
                                // unreadable file gets an empty hash from GetSha1, so it fails
                                // here too unless listed.
                                if (sha1 != baseSha1 && !oldList.Contains(fileName))
                                {
                                    Program.Logger.ToLog(ARM.Properties.CommonResource.msgNotFoundFile +
                                        " (Sha1 do not match! Base:" + baseSha1 + " File:" + sha1 + " File name:" + fileName + ")");
                                    string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}' and u_type = {2} ", Id, SqlText(fileName), (int)MainVar.TypeReq.GetUpdateAll);
                                    localDM.ExecCommand(cSQL);
                                }
                                else
                                {
                                    // With zip mode on, path3 is changed to the archive path.
                                    // File2Blob is then pointed at path4, which is the same
                                    // archive name computed earlier. If zipping failed, path4
                                    // doesn't exist, so the read fails.
                                    if (MainVar.UseZipUpdate)
                                    {
                                        //Если разрешена передача информации в zip-виде
                                        //Создаем zip
                                        Zip(ref path3);
                                        Program.Logger.ToLog(ARM.Properties.CommonResource.cArchiveSaving + ": " + path4);
                                    }
                                    //передача файла, выполненным процессом File2Blob
                                    if (File2Blob(fileName, MainVar.UseZipUpdate ? path4 : path3, Id) == -1)
                                    {
                                        Program.Logger.ToLog(ARM.Properties.CommonResource.logFileLoadErr + ": " + fileName);
                                        // A failed transfer leaves the row at u_mode 0, because
                                        // File2Blob sets no failure mode, so the next pass retries
                                        // it until the one-day purge removes it.
                                        continue;
                                    }
                                    else
                                    {
                                        Program.Logger.ToLog(ARM.Properties.CommonResource.logLoadComlete + ": " + fileName);

                                        if (MainVar.UseZipUpdate)
                                        {
                                            //Удаление архива после передачи 
                                            try { File.Delete(path4); }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                        // Reaching this point returns 1 even if every row failed; success here
                        // means rows were pending and were visited.
                        retVal = 1;
                    }
                    else
                        retVal = 2;
                }
                //Определение типа запроса
                else if (reqType == MainVar.TypeReq.GetFileContent)
                {
                    // User-requested files are always sent zipped, whatever UseZipUpdate says, and
                    // no hash check is made.
                    if (localDM.GetNumberNE("select count(*) from t_update_b where u_mode = 0 and u_type = {0}",
                                                (int)MainVar.TypeReq.GetFileContent) > 0)
                    {
                        Program.Logger.ToLog("   ");
                        foreach (DataRow dr in localDM.ExecQryNE("select * from t_update_b where u_mode = 0 and u_type = {0}",
                                                                                (int)MainVar.TypeReq.GetFileContent).Rows)
                        {
                            //Путь к файлу
                            string fileName = (string)dr["u_path"];
                            //Путь к файлу в файловой системе
                            string path3 = Path.Combine(pathEtalon, fileName);
                            //Путь к архиву в файловой системе
                            string path4 = path3 + ".zip";

                            Int32 Id = (Int32)dr["u_id"];

                            Program.Logger.ToLog(string.Format(ARM.Properties.CommonResource.txtGetReqUpdate2, fileName));
                            //Проверяем наличие файла в файловой системе
                            if (!IsInsideDir(pathEtalon, path3) || !File.Exists(path3))
                            {
                                string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}' and u_type = {2} ",
                                                                        Id, SqlText(fileName), (int)MainVar.TypeReq.GetFileContent);
                                localDM.ExecCommand(cSQL);
                                Program.Logger.ToLog(ARM.Properties.CommonResource.msgNotFoundFile + " (" + path3 + ")");
                            }
                            else
                            {
                                //Если попали сюда то запрос пользователем файла 
                                //Создаем zip
                                Zip(ref path3);
                                Program.Logger.ToLog(ARM.Properties.CommonResource.cArchiveSaving + ": " + path4);
                                // File2Blob already sets u_mode 1 on success. The branches below
                                // also write -1 on failure, so a failed user request isn't
                                // retried.
                                if (File2Blob(fileName, path4, Id) == -1)
                                {
                                    Program.Logger.ToLog(ARM.Properties.CommonResource.logFileLoadErr + ": " + fileName);
                                    string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}'",
                                                                    Id, SqlText(fileName));
                                    localDM.ExecCommand(cSQL);
                                }
                                else
                                {
                                    Program.Logger.ToLog(ARM.Properties.CommonResource.logLoadComlete + ": " + fileName);
                                    string cSQL = string.Format("update t_update_b set u_mode = 1 where u_id = {0} and u_path = '{1}'",
                                                            Id, SqlText(fileName));
                                    localDM.ExecCommand(cSQL);
                                    try
                                    {
                                        File.Delete(path4);
                                    }
                                    catch { }
                                }
                            }
                        }
                        retVal = 1;
                    }
                    else
                        retVal = 2;
                }
                //Определение типа запроса
                else if (reqType == MainVar.TypeReq.GetDirInfo)
                {
                    if (localDM.GetNumberNE("select count(*) from t_update_b where u_mode = 0 and u_type = {0}",
                                                (int)MainVar.TypeReq.GetDirInfo) > 0)
                    {
                        Program.Logger.ToLog("   ");
                        foreach (DataRow dr in localDM.ExecQryNE("select * from t_update_b where u_mode = 0 and u_type = {0}",
                                                                                (int)MainVar.TypeReq.GetDirInfo).Rows)
                        {
                            //Очищаем содержимое директории отслеживания файлов в базе данных
                            outDict.Clear();
                            //Путь к файлу
                            string fileName = (string)dr["u_path"];
                            //Путь к каталогу
                            string path3 = Path.Combine(pathEtalon, fileName);

                            Int32 Id = (Int32)dr["u_id"];

                            Program.Logger.ToLog(string.Format(ARM.Properties.CommonResource.txtGetReqUpdate1, fileName));
                            // Directory requests are checked only for staying inside the reference
                            // directory. A missing directory makes DirectoryInfo throw during the
                            // walk, which marks the row -1.
                            if (!IsInsideDir(pathEtalon, path3))
                            {
                                string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}'",
                                                            Id, SqlText(fileName));
                                localDM.ExecCommand(cSQL);
                                Program.Logger.ToLog(string.Format(ARM.Properties.CommonResource.txtErrDirContent, fileName));
                                continue;
                            }
                            try
                            {
                                //Получаем информацию о каталоге в объект
                                outDict = WalkDirectoryTree(new DirectoryInfo(path3));
                                //Сериализируем объект
                                JavaScriptSerializer jSer = new JavaScriptSerializer();
                                // The JSON tree is written into the SQL text through
                                // string.Format, and the row is then marked 1 by a second
                                // statement.
                                string jsonTree = jSer.Serialize(outDict);
                                //Записываем информацию о каталоге в базу данных
                                string str = string.Format("update t_update_b set u_text = '{0}' where u_id = {1} and u_path = '{2}' and u_type = {3} ",
                                                                        jsonTree, Id, SqlText(fileName), (int)reqType);
                                localDM.ExecCommand(str);
                                str = string.Format("update t_update_b set u_mode = 1 where u_id = {0} and u_path = '{1}'", Id, SqlText(fileName));
                                localDM.ExecCommand(str);
                                Program.Logger.ToLog(ARM.Properties.CommonResource.logLoadComlete + ": " + fileName);
                            }
                            catch (Exception)
                            {
                                string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}'",
                                                            Id, SqlText(fileName));
                                localDM.ExecCommand(cSQL);
                                Program.Logger.ToLog(string.Format(ARM.Properties.CommonResource.txtErrDirContent, fileName));
                            }
                        }
                        retVal = 1;
                    }
                    else
                        retVal = 2;
                }

                //Определение типа запроса
                else if (reqType == MainVar.TypeReq.PutFile)
                {

                    // Writes files sent from the database into the reference directory. This
                    // branch returns directly, so its 1 or 2 is not changed by the check after the
                    // try.
                    if (localDM.GetNumberNE("select count(*) from t_update_b where u_mode = 0 and u_type = {0}",
                                                (int)MainVar.TypeReq.PutFile) > 0)
                    {
                        Program.Logger.ToLog("   ");
                        Program.Logger.ToLog("Завантаження файлів на сервер");
                        foreach (DataRow dr in localDM.ExecQryNE("select * from t_update_b where u_mode = 0 and u_type = {0}",
                                                                                (int)MainVar.TypeReq.PutFile).Rows)
                        {
                            // Here the id is read as text, because it is only put into SQL
                            // strings.
                            string Id = dr["u_id"].ToString();
                            //Путь к файлу
                            string fileName = dr["u_path"].ToString();

                            Program.Logger.ToLog("Отримано файл для завантаження: " + fileName);
                            //Путь к файлу в файловой системе
                            string path3 = pathEtalon + Path.DirectorySeparatorChar + fileName;
                            if (!IsInsideDir(pathEtalon, path3))
                            {
                                string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}'", Id, SqlText(fileName));
                                localDM.ExecCommand(cSQL);
                                Program.Logger.ToLog(string.Format(ARM.Properties.CommonResource.logFileLoadError, fileName));
                                continue;
                            }
                            //Если не существует папки, создадим
                            if (!Directory.Exists(Path.GetDirectoryName(path3)))
                                Directory.CreateDirectory(Path.GetDirectoryName(path3));
                            //Удаляем старый файл
                            bool isDeleted = TryDeleteFile(path3);
                            //Если удаление не произошло перечисляем в полке ошибок
                            if (isDeleted)
                            {
                                //Получение содержимого файла из базы в виде байтового массива
                                string fileContent = dr["u_text"].ToString();
                                //Сохраняем содержимое в файл
                                isDeleted = Blob2File(path3, fileContent);
                            }
                            else
                                Program.Logger.ToLog("Помилка видалення застарілого файлу: " + fileName);
                            //Проверяем факт удачного сохранения в файл
                            if (!isDeleted)
                            {
                                string cSQL = string.Format("update t_update_b set u_mode = -1 where u_id = {0} and u_path = '{1}'", Id, SqlText(fileName));
                                localDM.ExecCommand(cSQL);
                                Program.Logger.ToLog(string.Format(ARM.Properties.CommonResource.logFileLoadError, fileName));
                            }
                            else
                            {
                                //Если файл существует то сохраняем результат в базу
                                string cSQL = string.Format("update t_update_b set u_mode = 1 where u_id = {0} and u_path = '{1}'", Id, SqlText(fileName));
                                localDM.ExecCommand(cSQL);
                                //После того как файлы сохранились в файловой системе 
                                //для каталогов удаляем записи о файлах, которые должны 
                                //были отслеживаться на клиенте для обновления
                                cSQL = string.Format("delete from t_update_b where (u_mode = 1 or u_mode = 10) and u_type = {0} and (u_path = '{1}' or u_path = '{2}')",
                                                                (int)MainVar.TypeReq.GetUpdateAll, SqlText(fileName), SqlText(fileName.Replace("\\", "\\\\")));
                                localDM.ExecCommand(cSQL);
                                Program.Logger.ToLog(ARM.Properties.CommonResource.logLoadComlete + ": " + fileName);
                            }
                        }
                        retVal = 1;
                    }
                    else
                        retVal = 2;
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                Program.Logger.ToLog("Exception: " + ex.Message);
            }
            // Covers the exit through the catch. A PutFile pass that threw ends as 2 here, while
            // the other three types keep their 0 or 1.
            if (reqType != MainVar.TypeReq.GetUpdateAll && reqType != MainVar.TypeReq.GetFileContent && reqType != MainVar.TypeReq.GetDirInfo)
                retVal = 2;
            return retVal;
        }
        #endregion
        #region Автоматическая работа программы
        
        /// <summary>
        /// Runs the four passes once the configured number of seconds has gone by since
        /// lastAutoUpdate. With autoPeriod 10 and lastAutoUpdate at 12:00:00, a tick at 12:00:05
        /// does nothing and one at 12:00:10 runs.
        /// </summary>
        private void mainTimer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            if (!_execNow && now >= Config.Instance.lastAutoUpdate.AddSeconds(Config.Instance.autoPeriod))
            {
                mainTimer.Stop();
                // The timer is stopped and _execNow is set for the whole run, so the Refresh
                // button refuses to start overlapping passes until both are reset at the end.
                this._execNow = true;
                //1. Проверка/отправка на сервер файлов основной базы
                Int32 respAutoRelease = doUpdate(MainVar.TypeReq.GetUpdateAll);
                if (respAutoRelease == 0)
                    Program.Logger.ToLog(ARM.Properties.CommonResource.txtErrorUpdate);
                else if (respAutoRelease == 1)
                {
                    Program.Logger.ToLog(ARM.Properties.CommonResource.cUpdateCompleteCorrect);
                }
                
                //2. Обход каталога
                Int32 respRelease2 = doUpdate(MainVar.TypeReq.GetDirInfo);

                //3. Проверка запросов пользователей
                Int32 respRelease3 = doUpdate(MainVar.TypeReq.GetFileContent);

                //4. Проверка клиенских файлов на сервере
                Int32 respRelease4 = doUpdate(MainVar.TypeReq.PutFile);

                //Успешная проверка/Обход каталога/Передача клиенских файлов
                if (respAutoRelease == 1 || respRelease2 == 1 || respRelease3 == 1 || respRelease4 == 1)
                {
                    // lastAutoUpdate moves forward only when at least one pass processed rows. The
                    // stored time drops milliseconds by rebuilding it from whole seconds, and the
                    // same value is shown in dtpLastUpdate.
                    Config.Instance.lastAutoUpdate = dtpLastUpdate.Value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                    Config.Instance.Save();
                    MainVar.ToDbLog(MainVar.DbLogMessageType.UpdateAuto, -1, ARM.Properties.CommonResource.cUpdateLogAutoUpdate);
                }
                this._execNow = false;
                mainTimer.Start();
            }
        }
        
        #endregion
        /// <summary>
        /// Restores the form from the tray after it was hidden by MainForm_Shown.
        /// </summary>
        private void appNotify_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Ignores changes made while the constructor fills the controls. After load, the new value
        /// only updates Config in memory; it reaches disk on the next Save.
        /// </summary>
        private void cbAutologin_CheckedChanged(object sender, EventArgs e)
        {
            if (!_loaded)
                return;
            Config.Instance.autoLogin = this.cbAutologin.Checked;
        }

        /// <summary>
        /// Turning automatic mode on or off also starts or stops the timer immediately.
        /// </summary>
        private void cbAutomatic_CheckedChanged(object sender, EventArgs e)
        {
            if (!_loaded)
                return;
            Config.Instance.autoUpdate = this.cbAutomatic.Checked;
            mainTimer.Enabled = Config.Instance.autoUpdate;
        }

        private void cbMinimizeOnStart_CheckedChanged(object sender, EventArgs e)
        {
            if (!_loaded)
                return;
            Config.Instance.minimizeOnStart = this.cbMinimizeOnStart.Checked;
        }

        /// <summary>
        /// Hiding happens on Shown rather than in the constructor, so the form has been created and
        /// positioned before it is hidden, and it stays reachable through the tray icon.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (Config.Instance.minimizeOnStart)
                this.Hide();
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath and compared without case. The base directory
        /// counts as inside, and so does anything under "root + separator". With root C:\e,
        /// C:\e\a.txt passes, while C:\e2\a.txt and C:\e\..\x fail. Any path error returns false.
        /// </summary>
        private static bool IsInsideDir(string baseDir, string path)
        {
            try
            {
                string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string full = Path.GetFullPath(path);
                return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
                    || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the way for a new file at path and returns true if the target location is free or
        /// was made free. A missing parent directory is created. A file that can't be deleted is
        /// renamed to the same name with the extension "old".
        /// </summary>
        private static bool TryDeleteFile(String path)
        {
            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                else
                    if (File.Exists(path))
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception)
                        {
                            // ChangeExtension replaces the extension, so both C:\e\a.dll and
                            // C:\e\a.exe would move to C:\e\a.old. Any earlier .old file is
                            // deleted first so the move can succeed.
                            var new_path = Path.ChangeExtension(path, "old");
                            if (File.Exists(new_path))
                                File.Delete(new_path);
                            File.Move(path, new_path);
                        }
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region Переменные
        /// <summary>
        /// One connection shared by every static and instance method here. It is set only by
        /// ConnectToDB, and it stays null until that succeeds.
        /// </summary>
        private static DM localDM;
        /// <summary>
        /// Загружена ли форма (до загрузки изменения настроек не сохраняются)
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Выполняется обновление или нет
        /// </summary>
        private bool _execNow = false;
        #endregion
    }
}
