using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ARM;
using System.Collections;
using ARM.Properties;

namespace ARM
{
    public class Updater
    {
        ///будем использовать теперь свой логгер, в static классе
        private static readonly ecLogger logger;
        private static readonly TimeSpan checkPeriod = new TimeSpan(0, 0, 0, 1);
        private static readonly string ecPath;
        private static readonly string versionPath;
        private static readonly string tempPath;
        private static readonly DM dm;
        private static readonly Hashtable updateFiles;
        private static System.Version selfVerion;
        private static System.Version serverVerion;
        private static readonly ProgressForm _progressForm;
        private static int fileProcent;
        private static int totalProcent;
        private static bool isDoUp = false;


        /// <summary>
        /// Чи наявна таблиця з переліком оновлень?
        /// </summary>
        /// <returns></returns>
        private static bool isTableExist()
        {
            try
            {
                // A negative count or any exception, such as the query failing, reports the table
                // as absent.
                if (dm.GetNumberNE("select count(*) from t_update_b where u_mode = 0") < 0)
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Чи є нова версія програамного коду?
        /// </summary>
        /// <returns></returns>
        private static bool ExistNewVersion()
        {
            //Версия клиента
            selfVerion = new Version(File.ReadAllText(versionPath));
            //Версия сервера
            serverVerion = new Version(dm.GetParamStr("DB_VERSION"));
            logger.ToLog(string.Format(CommonResource.logVersInfo, selfVerion, serverVerion));
            // Only a strictly newer server version counts, so equal versions return false.
            // Malformed version text throws out of this method.
            if (serverVerion <= selfVerion)
                return false;
            return true;
        }

        /// <summary>
        /// Чи потрібна перевірка? Є період часу, після якого проводиться перевірка, якщо для неї є дозвіл
        /// </summary>
        /// <returns></returns>
        private static bool TimeToCheck()
        {
            // With no version file, the check is skipped and the file is not created.
            if (!File.Exists(versionPath)) //для симуляции первого запуска
            {
                logger.ToLog(CommonResource.logUpdateNoVersionFile);
                return false;
            }
            // The file's last access time serves as the last-check stamp. It is reset before the
            // comparison, so every call restarts the period, even a call that returns false.
            DateTime fileDate = File.GetLastAccessTime(versionPath);
            File.SetLastAccessTime(versionPath, DateTime.Now);
            logger.ToLog(CommonResource.logLastCheckDate + " " + fileDate.ToString() + ", " + CommonResource.logUpdatePeriod + checkPeriod.ToString());
            // With the one-second period, a call within a second of the previous one returns false
            // without reading UPDATE_ENABLE.
            if (fileDate + checkPeriod > DateTime.Now)
                return false;
            // Only the exact text "1" turns updates on.
            bool enable_update = dm.GetParamStr("UPDATE_ENABLE") == "1";
            logger.ToLog(CommonResource.logUpdateEnable + " " + enable_update.ToString());
            return enable_update;
        }

        public enum CopyMode { Update, New, Delete };
        /// <summary>
        /// Пробует удалить или переименовать файл. Возвращает true, если файл отсутствует, или успешно удален/переименован или путь к нему создан
        /// </summary>
        /// <returns></returns>
        private static bool TryDeleteFile(string copyTo)
        {
            try
            {
                //create folder
                string folder = Path.GetDirectoryName(copyTo);
                // A missing folder is created and nothing is deleted, since the file cannot be
                // there yet.
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                else if (File.Exists(copyTo))
                {
                    try
                    {
                        //попробуем сначала удалить файл
                        File.Delete(copyTo);
                    }
                    catch (Exception)
                    {
                        //а если он занят, делаем ren
                        string bakfileTo = Path.ChangeExtension(copyTo, "old");
                        // A file that cannot be deleted is renamed instead, e.g. "bin\a.dll" to
                        // "bin\a.old", replacing any earlier .old file so the original name
                        // becomes free.
                        if (File.Exists(bakfileTo))
                            File.Delete(bakfileTo);
                        File.Move(copyTo, bakfileTo);
                    }
                }
                return true;
            }
            catch
            {
                // False means the target could be neither cleared nor prepared.
                return false;
            }
        }

        /// <summary>
        /// получаем хеш файла
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetSha1(string path)
        {
            try
            {
                System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
                FileStream fileStream = File.OpenRead(path);

                //turn pointer to begining of file 
                fileStream.Position = 0;
                byte[] rawHashValue = sha1.ComputeHash(fileStream);
                fileStream.Close();
                // The result is 40 uppercase hex characters with the dashes removed. Any error
                // gives an empty string.
                return BitConverter.ToString(rawHashValue).Replace("-", String.Empty);
            }
            catch
            {
                return String.Empty;
            }
        }
    }

}
