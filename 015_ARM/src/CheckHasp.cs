/*
 * Works out how long until expiry: one method turns the date from getTechEndDate into days left
 * from today, and two network methods, once NetConnect returns true, send one command byte over
 * the shared client and read a four-byte integer reply.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ARM {
    public static partial class CheckHasp
    {
        private static TcpClient client;

        public static int CheckTechEndExpiration() {
            var dt = getTechEndDate();
            // Compares dates only, so any time later today gives 0 and yesterday gives -1.
            return (int)(dt.Date - DateTime.Today).TotalDays;
        }
        private static int CheckHaspTimeExpiration_Network()
        {
            if (!NetConnect()) return 0;
            try
            {
                byte[] answer = new byte[4];
                var stream = client.GetStream();
                stream.Write(new byte[] { 0x66 }, 0, 1);
                stream.Read(answer, 0, answer.Length);
                // The four bytes are read in the machine's byte order.
                return BitConverter.ToInt32(answer, 0);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static int GetTechEndExpiration_Network() {
            if(!NetConnect()) return 0;
            try {
                byte[] answer = new byte[4];
                var stream = client.GetStream();
                stream.Write(new byte[] {0x6C}, 0, 1);
                stream.Read(answer, 0, answer.Length);
                return BitConverter.ToInt32(answer, 0);
            } catch(Exception) {
                // A failure gives -1000000 here, where the method above gives 0.
                return -1000000;
            }
        }
    }
}
