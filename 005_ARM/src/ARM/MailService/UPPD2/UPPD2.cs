/*
 * Sends one file to a UPPD server over a new TCP connection on each call. It writes a UTF-8 header
 * line with user, password, file name and byte length, then the raw file bytes, and waits for a
 * single reply byte. Only a reply byte equal to UPPD2Results.CompleteOk gives success. Any other
 * byte gives NotReady, and any exception while connecting, reading or writing gives
 * WrongConnection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Common;

namespace ARM.MailService.UPPD2
{
    /// <summary>
    /// Hands a layout's file to the data transfer server of a UPPD transport over TCP: a header
    /// line "user;password;file name;length", the file, and the server's answer, one byte of
    /// UPPD2Results (255 - taken).
    /// </summary>
    public class UPPD2
    {
        private readonly int transportId;

        public UPPD2(int transportId)
        {
            this.transportId = transportId;
        }

        public UPPD2Results SendActiveOBJ(MailTaskRecord task, STransportInfo transport, string fileName, ref SMaketProcessingResult dataResult)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(transport.UPPDServerAddress, transport.UPPDServerPort);
                    NetworkStream s = client.GetStream();
                    // Only the wait for the reply is limited, to 60 seconds, and expiry throws
                    // into the catch.
                    s.ReadTimeout = 60000;
                    byte[] data = File.ReadAllBytes(fileName);
                    byte[] header = Encoding.UTF8.GetBytes(string.Format("{0};{1};{2};{3}\n", transport.UPPDUser, transport.UPPDPassword, Path.GetFileName(fileName), data.Length));
                    s.Write(header, 0, header.Length);
                    s.Write(data, 0, data.Length);
                    // ReadByte returns -1 if the server closes without answering, which maps to
                    // NotReady.
                    int answer = s.ReadByte();
                    WWErrors.ToConsole(2, transportId, "UPPD {0}:{1} {2}: {3}", transport.UPPDServerAddress, transport.UPPDServerPort, Path.GetFileName(fileName), answer);
                    return answer == (int)UPPD2Results.CompleteOk ? UPPD2Results.CompleteOk : UPPD2Results.NotReady;
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, transportId, "UPPD {0}:{1}: {2}", transport.UPPDServerAddress, transport.UPPDServerPort, ex.Message);
                return UPPD2Results.WrongConnection;
            }
        }
    }
}
