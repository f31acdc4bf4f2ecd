/*
 * Reports licence and support expiry figures, either from a local end date or from a server over
 * the shared TCP client. Each network query first needs NetConnect to succeed, then sends one
 * command byte and reads a four-byte integer reply.
 */
using System;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Windows.Forms;
using R4SmartClass;
using System.IO.Compression;
using System.Security.Cryptography;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    public static partial class CheckHasp
    {
        private static TcpClient client;

        public static int CheckTechEndExpiration()
        {
            // Whole days until the end date: tomorrow gives 1, today 0, past dates negative.
            return (int)(getTechEndDate().Date - DateTime.Today).TotalDays;
        }

        private static int CheckHaspTimeExpiration_Network()
        {
            if (!NetConnect()) return 0;
            try
            {
                byte[] Data = new byte[4];
                client.GetStream().Write(new byte[] { 0x66 }, 0, 1);
                client.GetStream().Read(Data, 0, Data.Length);
                // BitConverter decodes in this machine's byte order.
                return BitConverter.ToInt32(Data, 0);
            }
            catch
            {
                // A failed exchange returns 0, the same as a failed connection.
                return 0;
            }
        }

        private static int GetTechEndExpiration_Network()
        {
            if (!NetConnect()) return 0;
            try
            {
                byte[] Data = new byte[4];
                client.GetStream().Write(new byte[] { 0x6C }, 0, 1);
                client.GetStream().Read(Data, 0, Data.Length);
                return BitConverter.ToInt32(Data, 0);

            }
            catch
            {
                // Failure here gives -1000000, but a failed connection above still returns 0.
                return -1000000;
            }
        }
    }
}
