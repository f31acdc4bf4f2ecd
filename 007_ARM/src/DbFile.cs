/*
 * Stores files as blobs in the d_files table, keyed by an integer fid, together with the lowercase
 * hex MD5 of the content, a display name and the extension, and reads them back to disk or as a
 * GDI+ Image. The first File2DB overload looks up an existing row with the same MD5 and returns
 * its fid; otherwise it passes the id from dm.GetMaxInt to the second overload, which inserts the
 * row. Hash and lookup failures come back as -1, false or null. SQL text is built by string
 * formatting, with name and extension run through EscapeSql.
 */
using System;
using System.Security.Cryptography;
using System.Drawing;
using System.Data;
using System.IO;


namespace ARM
{
    public  static  class DbFile
    {
        public static int File2DB(DM dm, string path, string name, bool findByMd5=true)
        {
            if (findByMd5)
            {
                string md5 = DbFile.GetFileMD5(path);
                // An unreadable or missing file has no hash, so it fails here before any query is
                // run.
                if (string.IsNullOrEmpty(md5)) return -1;
                try
                {
                    IDataReader reader = dm.Select("select fid from d_files where fmd5='" + md5 + "'");
                    if (reader != null)
                    {
                        if (reader.Read())
                        {
                            // A file with identical content reuses the stored row's id, even if
                            // the name differs, so no duplicate row is inserted.
                            int fileId =  int.Parse(reader[0].ToString());
                            reader.Close();
                            return fileId;
                        }
                        reader.Close();
                    }
                }
                catch
                {
                    return -1;
                }
            }
            // The false here is the update flag, so nothing is deleted before the insert.
            return File2DB(dm, path, name, dm.GetMaxInt("fid", "d_files"), false);
           
           
        }


        public static int File2DB(DM dm, string path, string name,int file_id, bool update = false)
        {
            // A -1 id from the caller, such as from GetMaxInt, is passed straight back as failure.
            if (file_id ==-1) return -1;
            string md5 = DbFile.GetFileMD5(path);
            if (string.IsNullOrEmpty(md5)) return -1;
            // With update set, the old row is removed first so that the insert can reuse the same
            // fid.
            if (update) DeleteFile(dm, file_id);
            // The doubled braces survive string.Format as a literal {0} for Img2Blob; the
            // extension loses its dot and is lowercased, so "Photo.JPG" stores "jpg".
            dm.Img2Blob(path, string.Format("insert into d_files (fid,fmd5,fname,fbytes,fext) values ({0},'{1}','{2}',{{0}},'{3}')", file_id, md5, EscapeSql(name), EscapeSql(System.IO.Path.GetExtension(path).Trim(new char[] { '.'}).ToLower())));
            return file_id;
            

        }
 

        public static  bool DeleteFile(DM dm,int file_id)
        {
            try
            {
                return dm.ExecCommand(string.Format("delete from d_files where fid={0}", file_id));
            }
            catch
            {
                return false;
            }
        }

        public static void UpdateFile(DM dm, string path, string name, int file_id)
        {
            dm.UpdateBlobFile(path, string.Format("update d_files set fname='{0}',fext='{1}',fbytes={{0}} where fid={2}", EscapeSql(name), EscapeSql(System.IO.Path.GetExtension(path).Trim(new char[] { '.' }).ToLower()), file_id));
        }


        public static long DB2File(DM dm,string path,int file_id,bool overide)
        {
            
            // The overide flag is passed to Blob2Image negated.
            return dm.Blob2Image(path, string.Format("select fbytes from d_files where fid={0}",file_id),!overide);
        }

        public static Image DB2Image(DM dm, int file_id)
        {
            
            try
            {
                // A null or non-byte result makes the cast or the stream constructor throw, which
                // the catch turns into null.
                byte [] content = (byte[])dm.GetObjectEx(string.Format("select fbytes from d_files where fid={0}", file_id));
                // The stream stays open for the image's lifetime, as GDI+ reads from it lazily.
                MemoryStream Stream = new MemoryStream(content);
                return System.Drawing.Image.FromStream(Stream);
            }
            catch
            {
                return null;
            }
        }


        public static string GetFileMD5(string filename)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        // The 16-byte hash becomes 32 lowercase hex characters, the form matched
                        // against fmd5 on lookup.
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubling single quotes keeps values inside SQL string literals, so "O'Brien" becomes
            // "O''Brien".
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
