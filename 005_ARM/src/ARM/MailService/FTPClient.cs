/*
 * Uploads one local file to an FTP address in a single binary, passive-mode store and reports the
 * outcome as true or false. The constructor fixes the address, credentials and file. CallPoint
 * reads the whole file into memory, writes it to the request stream and then reads the server's
 * final reply. The reply is logged through WWErrors at level 2 and any exception at level 1.
 */
using System;
using System.IO;
using System.Net;
using Common;

namespace ARM.MailService
{
    /// <summary>Uploads a layout's file to an FTP server (the FTP transport of DeParsingTask).</summary>
    public class FTPClient
    {
        private readonly string uri;
        private readonly string password;
        private readonly string user;
        private readonly string localFile;
        private readonly int transportId;

        /// <param name="uri">ftp://host[:port]/path/name of the file on the server.</param>
        public FTPClient(string uri, string password, string user, string localFile, int transportId)
        {
            this.uri = uri.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ? uri : "ftp://" + uri;
            this.password = password;
            this.user = user;
            this.localFile = localFile;
            this.transportId = transportId;
        }

        /// <summary>Stores the file on the server (passive mode); false when the server refuses it.</summary>
        public bool CallPoint()
        {
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(uri);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                // An empty or null user logs in as "anonymous", and a null password is sent as an
                // empty string.
                request.Credentials = new NetworkCredential(string.IsNullOrEmpty(user) ? "anonymous" : user, password ?? string.Empty);
                request.UsePassive = true;
                request.UseBinary = true;
                byte[] data = File.ReadAllBytes(localFile);
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    WWErrors.ToConsole(2, transportId, "FTP {0}: {1}", uri, response.StatusDescription);
                    // Only replies 226 (closing data connection) and 250 (file action OK) count as
                    // stored.
                    return response.StatusCode == FtpStatusCode.ClosingData || response.StatusCode == FtpStatusCode.FileActionOK;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including from reading the local file, is logged and turned into
                // false.
                WWErrors.ToConsole(1, transportId, "FTP {0}: {1}", uri, ex.Message);
                return false;
            }
        }
    }
}
