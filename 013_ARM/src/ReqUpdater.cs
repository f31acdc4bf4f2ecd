/*
 * Exchanges file and folder requests through the t_update_b table. ReqDataToDb inserts a row with
 * u_mode 0 and returns its id. GetDataFromDb later reads that id once the row has u_mode 1. For a
 * folder it returns the listing held in u_text; for a file, Blob2File writes the hex text as a zip
 * under the temp folder, UnzipArchive unpacks it, and the local path is returned. The read row is
 * then deleted. The DM and logger are static, so each new instance replaces them for every
 * instance.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ICSharpCode.SharpZipLib.Zip;
using ARM.Properties;

namespace ARM
{
    public class ReqUpdater
    {
        static DM dm;
        static ecLogger logger;

        private string tempPath;

        public ReqUpdater()
        {
            dm = new DM();
            logger = new ecLogger(".req");
            // The temp folder plus a RalroLorReq subfolder, ending in a separator so relative
            // request paths can be appended directly.
            tempPath = Path.GetTempPath() + Path.DirectorySeparatorChar + "RalroLorReq" + Path.DirectorySeparatorChar;
        }



        /// <summary>
        /// Resolves both paths to absolute form and accepts relPath only if the result still starts
        /// with the base, ignoring case. "..\x" resolves above the folder and gives false, as does
        /// any exception from malformed input.
        /// </summary>
        bool IsInsideTempPath(string relPath)
        {
            try
            {
                string basePath = Path.GetFullPath(tempPath);
                string fullPath = Path.GetFullPath(tempPath + relPath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A path counts as a folder when it ends with a separator, exists locally as a directory,
        /// or holds no dot at all. So "logs\app" is a folder, and "logs\app.txt" is a file unless
        /// such a directory exists.
        /// </summary>
        bool IsFolder(string inPath)
        {
            bool ret = false;
            if (Path.GetDirectoryName(inPath) == inPath.TrimEnd(Path.DirectorySeparatorChar.ToString().ToCharArray())
                || Directory.Exists(inPath) || !inPath.Contains("."))
            {
                ret = true;
            }
            return ret;

        }

        public int ReqDataToDb(string sPath)
        {

            //Определяем - переданный путь файл или папка
            MainVar.TypeReq sMode = (IsFolder(sPath) ? MainVar.TypeReq.GetDirInfo : MainVar.TypeReq.GetFileContent);

            {

                // The next id is the maximum plus one. int.MinValue is taken as no result, as with
                // an empty table, so numbering starts at 1.
                int iMax = dm.GetNumberNE("select max(u_id) + 1 from t_update_b ");

                if (iMax == int.MinValue) iMax = 1;

                // Quotes are doubled because the path is placed in the SQL as a quoted literal.
                string sPathSql = sPath.Replace("'", "''");

                // Both branches insert the same pending row with u_mode 0 and a u_type that
                // records the request kind; only the log text differs.
                if (sMode == MainVar.TypeReq.GetDirInfo)
                {
                    //Формируем реквест на командеру - папку
                    logger.ToLog(string.Format(CommonResource.txtGetReqUpdate1, sPath));
                    dm.ExecCommandNE("insert into t_update_b(u_id, u_path, u_mode, u_type) values({0}, '{1}', 0, {2}) ",
                        iMax, sPathSql, (int)sMode);
                }
                else
                {
                    //Формируем реквест на командеру - файл
                    logger.ToLog(string.Format(CommonResource.txtGetReqUpdate2, sPath));
                    dm.ExecCommandNE(
                        "insert into t_update_b(u_id, u_path, u_mode, u_type) values({0}, '{1}', 0, {2}) ",
                        iMax,
                        sPathSql, (int)sMode);
                }

                return iMax;

            }


        }

        public string GetDataFromDb(int idUp)
        {

            string sRet = "";

            {

                // Only answered rows with u_mode 1 match, so a still-pending request returns an
                // empty string and its row is left in place.
                DataTable dt = dm.ExecQryNE("select * from t_update_b where u_id = {0} and u_mode = 1 and u_type in ({1},{2})", idUp, (int)MainVar.TypeReq.GetFileContent, (int)MainVar.TypeReq.GetDirInfo);

                if (dt.Rows.Count == 0)
                {
                    logger.ToLog(CommonResource.mNoResults);
                    sRet = "";

                }
                else if (dt.Rows.Count > 1)
                {
                    logger.ToLog(CommonResource.errManyRecords);
                    sRet = "";
                }
                else
                {
                    //Определяем - в запросе был файл или содержимое папки
                    DataRow row = dt.Rows[0];
                    string temp1 = (string)row["u_path"];
                    // The kind is decided again from the stored path with IsFolder rather than
                    // from u_type; for a folder the result is that row's u_text.
                    MainVar.TypeReq curRequestType = (IsFolder(temp1) ? MainVar.TypeReq.GetDirInfo : MainVar.TypeReq.GetFileContent);

                    //Если в запросе был файл
                    if (curRequestType == MainVar.TypeReq.GetFileContent)
                    {
                        //Получаем имя запрашиваемого файла
                        string sPath = (string)row["u_path"];
                        // Paths that would leave the temp folder are rejected before anything is
                        // written.
                        if (!IsInsideTempPath(sPath))
                            logger.ToLog(String.Format(CommonResource.logFileLoadError, sPath));
                        else
                        {
                            //Формируем полный путь к архиву на принимающей стороне
                            string sAchiveFile = tempPath + sPath + ".zip";
                            // For u_path "cfg\app.ini" the archive is tempPath plus
                            // cfg\app.ini.zip and is unpacked into the cfg subfolder, and the
                            // result is tempPath plus cfg\app.ini. The parent folder is created
                            // first if the target is missing.
                            string sOutFile = tempPath + sPath;

                            if (!File.Exists(tempPath + sPath) && !Directory.Exists(tempPath + sPath))
                            {
                                sOutFile = Path.GetDirectoryName(sOutFile);
                                Directory.CreateDirectory(sOutFile);
                            }

                            if (Blob2File(sPath, sAchiveFile, idUp, true) == -1)
                                logger.ToLog(String.Format(CommonResource.logFileLoadError, sPath));
                            else
                            {
                                //Распаковываем его как есть
                                try
                                {
                                    UnzipArchive(sAchiveFile, String.Empty);
                                    logger.ToLog(CommonResource.logLoadComlete + ": " + sPath);
                                    sRet = tempPath + sPath;
                                }
                                catch (Exception e)
                                {
                                    logger.ToLog(CommonResource.logFileLoadErr, e);
                                }
                            }
                        }

                    }
                    //Если запросили содержимое папки
                    if (curRequestType == MainVar.TypeReq.GetDirInfo)
                    {
                        //Получаем список имён файлов в папке на сервере
                        sRet = dm.GetString("select u_text from t_update_b where u_id = {0} and u_mode = 1 and u_type = {1}", idUp, (int)curRequestType);
                    }

                    //Удаляем вспомогательную запись в t_update_b. Согласно нашему алгоритму это последовательный запрос файла|для=1 и  папки|для=0.
                    //Удаляем, чтобы не получить GetNumberNE - More then one record. Если записи в t_update_b останутся. Работать будет криво.

                    dm.ExecCommandNE("delete from t_update_b where u_id = {0} and u_type = {1} ",
                        idUp, (int)curRequestType);

                }
                // By here the answered row has been deleted, whichever branch ran and even if the
                // file failed, so repeating the id yields an empty string.
                return sRet;
            }

        }

        /// <summary>
        /// Returns the byte count written to tPath, or -1 when the write fails. With overide false,
        /// an existing file is kept and its length returned without a query, and CreateNew is used
        /// otherwise; with true, the file is truncated. Errors from the query and the hex
        /// conversion are outside the try and reach the caller.
        /// </summary>
        static long Blob2File(string path, string tPath, int id, bool overide)
        {
            if (File.Exists(tPath) && !overide)
                return new FileInfo(tPath).Length;


            string temp = dm.GetString("select u_text from t_update_b where u_id = {0} and u_mode = 1 and u_path = '{1}'", id, path.Replace("'", "''"));
            byte[] data = HexToBytes(temp);

            int size = data.Length;

            try
            {

                var mode = (overide ? FileMode.Create : FileMode.CreateNew);

                FileStream fs = new FileStream(tPath, mode, FileAccess.Write, FileShare.Write);
                fs.Write(data, 0, size);
                fs.Close();
            }
            catch (Exception e)
            {
                size = -1;
                logger.ToLog(CommonResource.logFileLoadErr, e);
            }
            return size;

        }

        /// <summary>
        /// Expects two hex digits per byte with one separator character between them, so three
        /// characters per byte. "0A-FF" has length 5, so n = (5+1)/3 = 2, and offsets 0 and 3 give
        /// 0x0A and 0xFF. The separator itself is never checked.
        /// </summary>
        public static byte[] HexToBytes(string s)
        {
            var n = (s.Length + 1) / 3;
            byte[] b = new byte[n];
            for (int i = 0; i < n; i++)
            {
                b[i] = byte.Parse(s.Substring(i * 3, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return b;
        }

        /// <summary>
        /// Метод распаковки ZIP-архива.
        /// </summary>
        /// <param name="zipFile">Полный путь к ZIP-архиву.</param>
        /// <param name="fileName">Имя файла из архива, который нужно распаковать. Если пустой - тогда всё.</param>
        public static void UnzipArchive(string zipFile, string fileName)
        {
            // Extracts into the archive's own folder, with fileName passed as FastZip's filter; an
            // empty one takes every entry.
            string path = Path.GetDirectoryName(zipFile);
            try
            {
                FastZip f = new FastZip();
                f.ExtractZip(zipFile, path, fileName);
            }
            catch
            {
                // When a name was given, a partly extracted file is deleted, ignoring delete
                // errors, and the original exception is rethrown.
                if (!string.IsNullOrEmpty(fileName) && File.Exists(Path.Combine(path, fileName)))
                {
                    try
                    {
                        File.Delete(Path.Combine(path, fileName));
                    }
                    catch
                    {
                    }
                }
                throw;
            }
        }

    }

}
