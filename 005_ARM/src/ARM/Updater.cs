/*
 * Updates the program's files from content stored in the database after a login. Check goes
 * through gates in order: a time and enable check based on the version file, a version comparison,
 * MainVar.UpServerWorking and a probe of the staging table. After the user confirms, it starts a
 * worker thread and shows a modal progress form. The worker compares the SHA-1 hashes of the
 * listed files, queues the differing ones in t_update_b under a new batch id, and polls for rows
 * marked ready. It decodes their hex text into zip files in a temp folder, unpacks them and
 * collects temp-to-target pairs in updateFiles. ReplaceOldFiles then stages every file beside its
 * target before swapping any, and writes the server version into the version file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using ARM.Properties;
using System.Security.Cryptography;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace ARM
{
    public class Updater
    {
        public enum CopyMode
        {
            Update = 0,
            New = 1,
            Delete = 2
        }

        /// <summary>
        /// One second: a check proceeds whenever the version file was last accessed more than this
        /// long ago.
        /// </summary>
        private static readonly TimeSpan checkPeriod = new TimeSpan(0, 0, 0, 1);
        private static readonly ecLogger logger = new ecLogger(".updater");
        private static readonly string ecPath;
        private static readonly string versionPath;
        private static readonly string tempPath;

        /// <summary>
        /// The shared MainVar.localDM, which the static constructor creates and connects if it is
        /// missing.
        /// </summary>
        private static readonly DM dm;
        /// <summary>
        /// Keys are unpacked temp file paths and values are target paths under ecPath.
        /// DownloadFilesToTempFolder fills it and ReplaceOldFiles consumes it.
        /// </summary>
        private static readonly Hashtable updateFiles;

        /// <summary>
        /// Set by ExistNewVersion. Both versions appear in the confirmation prompt, and
        /// serverVerion is written to the version file after replacement.
        /// </summary>
        private static Version selfVerion = null;
        private static Version serverVerion = null;

        private static readonly ProgressForm _progressForm;

        /// <summary>
        /// The per-file share and the running total passed to the logger as progress.
        /// </summary>
        private static int fileProcent;
        private static int totalProcent;

        static Updater()
        {
            // Pwd runs the check right after the login, before the program has made its connection.
            if (MainVar.localDM == null)
            {
                MainVar.localDM = new DM();
                MainVar.localDM.Connect();
            }
            dm = MainVar.localDM;
            ecPath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar;
            // When the program runs from a Utils subfolder, removing the six characters "Utils"
            // plus the separator makes ecPath point at the parent folder.
            if(ecPath.EndsWith("Utils" + Path.DirectorySeparatorChar))
            {
                ecPath = ecPath.Remove(ecPath.Length - 6, 6);
            }
            versionPath = ecPath + "version";
            // The fixed subfolder of the system temp folder where archives are written and
            // unpacked.
            tempPath = Path.GetTempPath() + Path.DirectorySeparatorChar + @"RalroLorUpdate" + Path.DirectorySeparatorChar;
            
            updateFiles = new Hashtable();
            _progressForm = new ProgressForm(CommonResource.mECUpdate);
            // The logger receives the progress form's window handle.
            logger.WinPtr = _progressForm.Handle;
        }
        
        public static void Check()
        {
            logger.ToLog(CommonResource.logCheckUpdates);
            try
            {
                // TimeToCheck runs first because it also stamps the version file's access time.
                // Each later gate runs only if the earlier ones pass, and any exception, such as
                // an unparsable version, is logged by the catch below.
                if(!TimeToCheck() || !ExistNewVersion() || !MainVar.UpServerWorking() || !isTableExist())
                    return;

                if(MessageBox.Show(string.Format(CommonResource.mUpdateAvailable, selfVerion, serverVerion),
                    CommonResource.mECUpdate, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                    return;

                // Download and replacement run on the worker thread while the modal progress form
                // blocks this caller until it closes.
                Thread updateThread = new Thread(UpdateInThread);
                updateThread.Start();
                _progressForm.ShowDialog();
            }
            catch(Exception e)
            {
                logger.ToLog(CommonResource.logUpdateError + " " + e);
            }
            finally
            {
                logger.ToLog(CommonResource.logCheckUpdatesFinished);
            }
        }

        private static void UpdateInThread()
        {
            try
            {
                // Applies the configured language from this thread before it writes any log
                // messages.
                MainVar.SetLanguage(Config.Instance.activeLanguage);
                Thread.Sleep(500);
                if (!DownloadFilesToTempFolder())
                    return;
	            
                // Files are replaced only if the download set isDoUp.
                if (!isDoUp || !ReplaceOldFiles())
                    return;
                logger.ToLog(CommonResource.logUpdateComplete);
            }
            catch(Exception e)
            {
                logger.ToLog(CommonResource.logUpdateError + " " + e);
            }
            finally
            {
                // Progress is reported as 100 on every exit path, including failures.
                logger.ReportProgress(100);
            }
        }
		/// <summary>
		/// Set by DownloadFilesToTempFolder. It is true only when every queued row reached u_mode
		/// 10. It is reset on an empty polling round, on any row at u_mode -1, and when nothing
		/// needed loading.
		/// </summary>
		private static bool isDoUp=false;

        /// <summary>
        /// The first pass copies each unpacked file beside its target with a ".new" suffix, so a
        /// copy failure stops before any target is touched. The second pass clears each target and
        /// moves the ".new" file into place; a failure there returns false with the version file
        /// unchanged.
        /// </summary>
        private static bool ReplaceOldFiles()
        {
            logger.ToLog(CommonResource.logOldFilesReplace);
            foreach (string path in updateFiles.Keys)
            {
                string copyTo = (string)updateFiles[path];
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(copyTo));
                    File.Copy(path, copyTo + ".new", true);
                }
                catch (Exception)
                {
                    logger.ToLog(string.Format(CommonResource.logNoFileReplace, copyTo));
                    return false;
                }
            }
            foreach (string path in updateFiles.Keys)
            {
                string copyTo = (string)updateFiles[path];
                
                if (!TryDeleteFile(copyTo))
                {
                    logger.ToLog(string.Format(CommonResource.logNoFileReplace, copyTo));
                    return false;
                }
                File.Move(copyTo + ".new", copyTo);
            }

            // The version file is written only after every file is in place, and ExistNewVersion
            // compares against it next time.
            File.WriteAllText(versionPath, serverVerion.ToString());
            return true;
        }

        private static bool DownloadFilesToTempFolder()
        {
            updateFiles.Clear();

            try
            {
                logger.ToLog(CommonResource.logUpdateStart);
                DataTable files = dm.ExecQryNE("select * from t_update");
                // Example: 4 rows give 25 each; 3 rows give 33 each, so the total reaches 99; no
                // rows give 100.
                fileProcent = files.Rows.Count == 0 ? 100 : 100 / files.Rows.Count;
                totalProcent = 0;

                // The new batch id is one above the current maximum. int.MinValue from GetNumberNE
                // is treated as an empty table and gives 1.
                int tmp_id = dm.GetNumberNE("select max(u_id) + 1 from t_update_b ");
                if (tmp_id == int.MinValue)
                    tmp_id = 1;

                foreach (DataRow r in files.Rows)
                {
                    totalProcent += fileProcent;

                    string path = (string)r["path"];
                    string sha1 = (string)r["sha1"];
                    int update_mode = Convert.ToInt32(r["update_mode"]);
                    // The relative path must resolve strictly inside both the install folder and
                    // the temp folder; rows that don't are logged and skipped.
                    if (!IsInsideFolder(ecPath, path) || !IsInsideFolder(tempPath, path))
                    {
                        logger.ToLog(CommonResource.logFileLoadErr + ": " + path);
                        continue;
                    }
                    string fullPath = Path.Combine(ecPath, path);

                    // A mode 0 row is updated only if the file already exists locally. For other
                    // modes a missing file gives GetSha1 an empty hash, so it differs from any
                    // nonempty stored hash and is queued.
                    if (update_mode == 0 && !File.Exists(fullPath))
                    {
                        logger.ToLog(string.Format(CommonResource.logUpdateFileNotFound, path));
                        continue;
                    }

                    if (GetSha1(fullPath) != sha1)
                    {
                        logger.ToLog(CommonResource.logNeedUpdate + ": " + path, totalProcent);
                        // Queued rows start at u_mode 0. The loop below waits for them to appear
                        // at u_mode 1 with u_text, then marks them 10.
                        dm.ExecCommandNE("insert into t_update_b(u_id, u_path, u_mode) values({0}, '{1}', 0) ", tmp_id, path);
                    }
                }

                // The number of rows queued for this batch, compared after each round with the
                // number completed.
                int files_to_load = dm.GetNumberNE("select count(*) from t_update_b where u_id = {0}  and u_type = {1}", tmp_id, 0);
                if (files_to_load > 0)
                {
                    int i = 0;
                    // Runs up to eight rounds with a 15-second sleep before each, about two
                    // minutes in all. Setting i to 8 ends the loop early once everything has
                    // loaded.
                    while (i < 8)
                    {
                        if (i == 0)
                            logger.ToLog(CommonResource.lbMessage);
                        i++;
                        Thread.Sleep(15000);

                        DataTable files_must_b_updated = dm.ExecQryNE("select * from t_update_b where u_id = {0} and u_mode = 1 and u_type = {1} ", tmp_id, 0);
                        if (files_must_b_updated.Rows.Count == 0)
                        {
                            if (i == 8)
                                logger.ToLog(CommonResource.logNotFoundFiles);

                            isDoUp = false;
                        }
                        else
                        {
                            foreach (DataRow r in files_must_b_updated.Rows)
                            {
                                string path = (string)r["u_path"];
                                if (!IsInsideFolder(ecPath, path) || !IsInsideFolder(tempPath, path))
                                {
                                    logger.ToLog(string.Format(CommonResource.logFileLoadError, path));
                                    continue;
                                }
                                string tPath = tempPath + path + ".zip";

                                string copyTmpPath = tempPath + path;
                                // When the target temp path is neither a file nor a folder, its
                                // parent folder is created so the archive can be written there.
                                if (!File.Exists(tempPath + path) && !Directory.Exists(tempPath + path))
                                {
                                    copyTmpPath = Path.GetDirectoryName(copyTmpPath);
                                    Directory.CreateDirectory(copyTmpPath);
                                }

                                // Writes the decoded bytes to "<path>.zip", overwriting any
                                // previous archive.
                                if (Blob2File(path, tPath, tmp_id, true) == -1)
                                {
                                    logger.ToLog(string.Format(CommonResource.logFileLoadError, path));
                                    continue;
                                }

                                // Removing the old unpacked copy makes the existence check after
                                // unzipping reflect only this archive. UnzipArchive extracts
                                // beside the archive and then deletes it.
                                if (File.Exists(tempPath + path))
                                    File.Delete(tempPath + path);
                                UnzipArchive(tPath, string.Empty);
                                if (!File.Exists(tempPath + path))
                                {
                                    logger.ToLog(string.Format(CommonResource.logFileLoadError, path));
                                    continue;
                                }
                                // Hashtable.Add throws if the same temp path was added before. The
                                // outer catch then ends the download with false.
                                updateFiles.Add(tempPath + path, ecPath + path);
                                dm.ExecCommandNE("update t_update_b set u_mode = 10  where u_id = {0} and u_path = '{1}' ", tmp_id, path);
                                logger.ToLog(CommonResource.logLoadComlete + ": " + path);
                            }
                        }

                        int okCnt = dm.GetNumberNE("select count(*) from t_update_b where u_id = {0} and u_mode = 10 and u_type = {1} ", tmp_id, 0);
                        // All queued rows reached 10, so the update is ready and the loop ends.
                        if (okCnt == files_to_load)
                        {
                            isDoUp = true;
                            i = 8;
                        }
                    }

                    // Any row at u_mode -1 cancels the update, and each such path is logged.
                    int notFoundCnt = dm.GetNumberNE("select count(*) from t_update_b where u_id = {0} and u_mode = -1 and u_type = {1} ", tmp_id, 0);
                    if (notFoundCnt > 0)
                    {
                        logger.ToLog(CommonResource.logNotFoundFiles);
                        isDoUp = false;
                        DataTable files_err = dm.ExecQryNE("select * from t_update_b where u_id = {0} and u_mode = -1 and u_type = {1} ", tmp_id, 0);
                        foreach (DataRow r in files_err.Rows)
                        {
                            string path = (string)r["u_path"];
                            logger.ToLog(CommonResource.logFileLoadErr + ": " + path);
                        }
                    }

                    logger.ToLog(CommonResource.logLoadComlete);

                    // The batch rows are deleted after polling whether or not the update proceeds.
                    dm.ExecCommandNE("delete from t_update_b where u_id = {0} ", tmp_id);
                }
                else
                {
                    logger.ToLog(CommonResource.mNoResults);
                    isDoUp = false;
                }
            }
            catch (Exception e)
            {
                logger.ToLog(CommonResource.logFileLoadErr, e);
                return false;
            }

            return isDoUp;
        }
        
        /// <summary>
        /// Returns the number of bytes written, or -1 if writing fails. With overide false and an
        /// existing file, it returns that file's length without querying.
        /// </summary>
        private static long Blob2File(string path, string tPath, int id, bool overide)
        {
            if (File.Exists(tPath) && !overide)
                return new FileInfo(tPath).Length;

            string st = dm.GetString("select u_text from t_update_b where u_id = {0} and u_mode = 1 and u_path = '{1}'", id, path);
            byte[] b = HexToBytes(st);
            int Len = b.Length;
            try
            {
                FileMode fm = overide ? FileMode.Create : FileMode.CreateNew;
                FileStream f = new FileStream(tPath, fm, FileAccess.Write, FileShare.Write);
                f.Write(b, 0, Len);
                f.Close();
            }
            catch (Exception e)
            {
                Len = -1;
                logger.ToLog(CommonResource.logFileLoadErr, e);
            }
            return Len;
        } 
        /// <summary>
        /// Преобразует строку шестнадцатиричных чисел в массив байт
        /// </summary>
        /// <param name="s">Строка шестнадцатиричных чисел, разделённых точками</param>
        /// <returns>Массив байтов</returns>
        public static byte[] HexToBytes(string s)
        {
            // Each byte takes two hex digits plus one separator character, and the separator is
            // never checked. Example: "0A.FF.10" has length 8, so (8+1)/3 = 3 bytes: 0x0A, 0xFF,
            // 0x10. An empty string gives an empty array.
            int len = (s.Length + 1) / 3;
            byte[] b = new byte[len];
            for (int i = 0; i < len; i++)
            {
                b[i] = byte.Parse(s.Substring(i * 3, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return b;
        }
        /// <summary>
        /// Распаковывает архив
        /// </summary>
        /// <param name="zipFile">Имя архива - полный путь</param>
        /// <param name="fileName">Имя файла внутри архива если нужен один</param>
        public static void UnzipArchive(string zipFile, string fileName)
        {
            // Extracts into the archive's own folder, passing fileName to FastZip as its file
            // filter. If extraction fails and a single file was requested, that partly written
            // file is deleted. The archive is deleted afterwards in every case.
            string tmpDir = Path.GetDirectoryName(zipFile);
            try
            {
                FastZip fz = new FastZip();
                fz.ExtractZip(zipFile, tmpDir, fileName);
            }
            catch
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (File.Exists(Path.Combine(tmpDir, fileName)))
                    {
                        try
                        {
                            File.Delete(Path.Combine(tmpDir, fileName));
                        }
                        catch
                        {

                        }
                    }
                }
            }

            try
            {
                File.Delete(zipFile);
            }
            catch
            { }
        } 

        /// <summary>
        /// baseDir and relPath are joined by plain concatenation, so baseDir must end with a
        /// separator, as ecPath and tempPath do. The result must be longer than the root and start
        /// with it, ignoring case. Example: "C:\App\" with "..\x.dll" resolves to "C:\x.dll" and
        /// fails. An empty relPath has equal length and fails. A path that cannot be resolved
        /// returns false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string relPath)
        {
            try
            {
                string root = Path.GetFullPath(baseDir);
                string full = Path.GetFullPath(baseDir + relPath);
                return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private static bool isTableExist()
        {
            try
            {
                // A negative count or an exception means the staging table can't be used.
                int cnt = dm.GetNumberNE("select count(*) from t_update_b where u_mode = 0");
                if (cnt < 0)
                    return false;
                else
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool ExistNewVersion()
        {
            // Unparsable text in the version file or in DB_VERSION throws, and Check's catch
            // handles it.
            selfVerion = new Version(File.ReadAllText(versionPath));
            serverVerion = new Version(dm.GetParamStr("DB_VERSION"));

            logger.ToLog(string.Format(CommonResource.logVersInfo, selfVerion, serverVerion));
            return serverVerion > selfVerion;
        }

        /// <summary>
        /// Uses the version file's last access time as the time of the last check and updates it at
        /// once, so the period counts from this call even if later gates stop the update. After
        /// that, UPDATE_ENABLE must equal "1".
        /// </summary>
        private static bool TimeToCheck()
        {
            if(!File.Exists(versionPath))
            {
                logger.ToLog(CommonResource.logUpdateNoVersionFile);
                return false;
            }

            DateTime lastCheckDate = File.GetLastAccessTime(versionPath);
            File.SetLastAccessTime(versionPath,DateTime.Now);

            logger.ToLog(CommonResource.logLastCheckDate + " " + lastCheckDate.ToString() + ", " + CommonResource.logUpdatePeriod + checkPeriod.ToString());
            if (lastCheckDate + checkPeriod > DateTime.Now)
                return false;

            bool isUpdateEnable = dm.GetParamStr("UPDATE_ENABLE") == "1";
            logger.ToLog(CommonResource.logUpdateEnable + " " + isUpdateEnable.ToString());
            return isUpdateEnable;
        }

        /// <summary>
        /// Creates a missing folder. Otherwise it deletes an existing target, and if the delete
        /// throws it renames the target to the "old" extension, first removing any earlier ".old"
        /// file. ChangeExtension replaces the extension, so "App.exe" becomes "App.old". Returns
        /// false only if these steps throw.
        /// </summary>
        private static bool TryDeleteFile(string copyTo)
        {
            try
            {
                string dir = Path.GetDirectoryName(copyTo);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                else if (File.Exists(copyTo))
                {
                    try
                    {
                        File.Delete(copyTo);
                    }
                    catch (Exception)
                    {
                        string OldName = Path.ChangeExtension(copyTo, "old");
                        if (File.Exists(OldName))
                            File.Delete(OldName);
                        File.Move(copyTo, OldName);
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns the hash as 40 uppercase hex characters without dashes. Any error, such as a
        /// missing file, returns an empty string, which callers treat as a mismatch with a nonempty
        /// stored hash.
        /// </summary>
        static public string GetSha1(string path)
        {
            try
            {
                SHA1 sha1 = SHA1.Create();
                FileStream f = File.OpenRead(path);
                f.Position = 0;
                byte[] hash = sha1.ComputeHash(f);
                f.Close();
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
