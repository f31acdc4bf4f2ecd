/*
 * Holds the state and checks used to update the program files. Static fields, created when the
 * class is first used, give a log file under MainVar.Instance.ConfigPath, paths under the main
 * folder for the version file and a Temp folder, and a DM instance. TimeToCheck treats the version
 * file's last access time as the moment of the last check and then reads the UPDATE_ENABLE
 * parameter. ExistNewVersion compares the version file text with the DB_VERSION parameter, and
 * isTableExist runs a count against t_update_b. TryDeleteFile clears a target path before a copy,
 * and GetSha1 fingerprints a file as hex text.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using ARM.Properties;
using System.Reflection.Emit;
using System.Data.OleDb;

namespace ARM
{
    /// <summary>
    /// Обновлятор
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// These static initializers run on first use of Updater and read MainVar.Instance, so
        /// MainVar must be ready by then.
        /// </summary>
        static readonly ecLogger logger = new ecLogger(MainVar.Instance.ConfigPath + "Update.log", "Updater", (byte)UpdateLevel.Info,
            MainVar.Instance.ConfigPath + "Update.log.1", 10240, 990999993, 10);

        /// <summary>
        /// Paths are built by appending to MainFolder with backslashes. For example, MainFolder
        /// "C:\App" gives "C:\App\version" and "C:\App\Temp\".
        /// </summary>
        private static readonly string ecPath = MainVar.Instance.MainFolder + @"\";
        private static readonly string versionPath = ecPath + "version";
        private static readonly string tempPath = ecPath + "Temp" + @"\";
        private static readonly DM dm = new DM();
        private static bool isDoUp = false;

        /// <summary>
        /// Режим
        /// </summary>
        public enum CopyMode
        {
            /// <summary>
            /// Обновление
            /// </summary>
            Update,
            /// <summary>
            /// Новый файл
            /// </summary>
            New,
            /// <summary>
            /// Удаление
            /// </summary>
            Delete
        }

        /// <summary>
        /// Проверка таблиц в базе данных
        /// </summary>
        private static bool isTableExist()
        {
            try
            {//если таблицы не существует значит необходимо создать обоновления или нужно обновлять программу
                // Any exception yields false. Otherwise a negative number from dm.GetNumberNE
                // gives false, and zero or more gives true.
                if (dm.GetNumberNE("select count(*) from t_update_b where u_mode = 0") < 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Существует ли новая версия
        /// </summary>
        /// <returns></returns>
        private static bool ExistNewVersion()
        {
            // The file text must parse as a System.Version; a missing file or bad format throws to
            // the caller. Both versions are kept in the static fields for later use.
            selfVerion = new Version(File.ReadAllText(versionPath));
            serverVerion = new Version(dm.GetParamStr("DB_VERSION"));
            logger.ToLog(string.Format(CommonResource.logVersInfo, selfVerion, serverVerion));
            // Only a strictly higher server version counts as new; equal versions return false.
            if (serverVerion <= selfVerion)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Если пора обновляться
        /// </summary>
        /// <returns></returns>
        private static bool TimeToCheck()
        {
            if (!File.Exists(versionPath))//если файла нет значит программа собрана неправильно
            {
                logger.ToLog(CommonResource.logUpdateNoVersionFile);
                return false;
            }

            DateTime lastUpdate = File.GetLastAccessTime(versionPath);
            // The access time is reset to now before the period test, so every call restarts the
            // period even when it then returns false.
            File.SetLastAccessTime(versionPath, DateTime.Now);

            logger.ToLog(CommonResource.logLastCheckDate + " " + lastUpdate.ToString() + ", " + CommonResource.logUpdatePeriod + checkPeriod.ToString());

            // Returns false while less than checkPeriod has passed. With the one-second period, a
            // check 0.5 s after the previous one is skipped without reading UPDATE_ENABLE.
            if (lastUpdate + checkPeriod > DateTime.Now) return false;
            // Only the exact string "1" enables updating.
            bool updateEnabled = dm.GetParamStr("UPDATE_ENABLE") == "1";

            logger.ToLog(CommonResource.logUpdateEnable + " " + updateEnabled.ToString());
            return updateEnabled;
        }
        /// <summary>
        /// Удалить файл чтобы перезаписать его
        /// </summary>
        private static bool TryDeleteFile(string copyTo)
        {
            try
            {
                string path = Path.GetDirectoryName(copyTo);
                // A missing directory is created and nothing is deleted, since the file cannot
                // exist there yet.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                else if (File.Exists(copyTo))
                {
                    try
                    {
                        File.Delete(copyTo);
                    }
                    catch (Exception)
                    {//если файл не удаляется то мы его переименовываем а старый удаляем
                        // A file that cannot be deleted is moved aside under the extension .old,
                        // replacing any earlier .old file; for example, app.dll becomes app.old.
                        // If that also fails, the method returns false.
                        string tempFile = Path.ChangeExtension(copyTo, "old");
                        if (File.Exists(tempFile))
                            File.Delete(tempFile);
                        File.Move(copyTo, tempFile);
                    }
                }
            }
            catch { return false; }
            return true;
        }

        public static string GetSha1(string path)
        {
            try
            {
                SHA1 sha1 = SHA1.Create();
                FileStream fileStream = File.OpenRead(path);
                fileStream.Position = 0;
                byte[] hash = sha1.ComputeHash(fileStream);
                fileStream.Close();
                // Gives the 20-byte hash as 40 upper-case hex digits without dashes. Any read
                // error returns an empty string.
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
            catch
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Обновление файлов
        /// </summary>
        static readonly Hashtable updateFiles = new Hashtable();
        static Version selfVerion;
        static Version serverVerion;
        /// <summary>
        /// Период которого не хватает для проверки обновлений
        /// </summary>
        static readonly TimeSpan checkPeriod = new TimeSpan(0, 0, 0, 1);
        /// <summary>
        /// Created along with the other statics, so the form exists as soon as Updater is first
        /// used.
        /// </summary>
        static readonly ProgressForm _progressForm = new ProgressForm(CommonResource.cCheckUpdates);
        static int fileProcent = 0;
        static int totalProcent = 0;
    }
}
