using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ARM;

namespace Common
{
    /// <summary>
    /// TCP link: out to an address and port (active), from a listener that waits for the peer
    /// (passive), or over a client that is already connected.
    /// </summary>
    public class NetworkConnection : Connection
    {
        readonly TcpListener listener;
        readonly string ip;
        readonly int ipPort;
        TcpClient client;

        public NetworkConnection(TcpListener tcpListener)
        {
            listener = tcpListener;
            Name = "tcp:" + listener.LocalEndpoint;
        }

        public NetworkConnection(string ipAddr, int port)
        {
            ip = ipAddr;
            ipPort = port;
            active = true;
            Name = "tcp:" + ip + ":" + ipPort;
        }

        public NetworkConnection(TcpClient tcpClient)
        {
            client = tcpClient;
            active = true;
            Name = "tcp:" + client.Client.RemoteEndPoint;
        }

        public TcpClient TcpClient
        {
            get { return client; }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Passive: waits up to TTL for the next peer (the one before is closed when CloseWhenReopen).
        /// Active: connects, with the retries of Reopen.
        /// </summary>
        public override ecErrors Open()
        {
            try
            {
                if (listener != null)
                {
                    if (CloseWhenReopen && client != null)
                        client.Close();
                    listener.Start();
                    DateTime end = DateTime.Now.AddMilliseconds(TTL);
                    while (!listener.Pending())
                    {
                        if (TTL >= 0 && DateTime.Now > end)
                            return ecErrors.ConnectionTimeLimit;
                        Thread.Sleep(50);
                    }
                    client = listener.AcceptTcpClient();
                }
                else if (ip != null && (client?.Client == null || !client.Connected))
                {
                    client = new TcpClient();
                    if (!client.ConnectAsync(ip, ipPort).Wait(Math.Max(Wtm, 1000)))
                        throw new TimeoutException(Name);
                }
                client.NoDelay = true;
                return ecErrors.NO_ERRORS;
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                LastException = ex;
                Log(ex.Message, MsgType.ERROR);
                return Reopen(ecErrors.CreateConnectionFail);
            }
        }

        public override ecErrors Close()
        {
            try
            {
                client?.Close();
                listener?.Stop();
                return ecErrors.NO_ERRORS;
            }
            catch (Exception ex)
            {
                LastException = ex;
                return ecErrors.CloseConnectionFail;
            }
        }

        public override Stream GetStream()
        {
            return client.GetStream();
        }

        public override int Write(byte[] data, int offset, int size)
        {
            if (WriteDelay > 0)
                Thread.Sleep(WriteDelay);
            client.GetStream().WriteTimeout = Wtm;
            client.GetStream().Write(data, offset, size);
            return size;
        }

        public override int Read(byte[] data, int offset, int size)
        {
            int got = 0;
            DateTime end = DateTime.Now.AddMilliseconds(Rtm);
            while (got < size && DateTime.Now < end)
            {
                if (client.Available > 0)
                    got += client.GetStream().Read(data, offset + got, Math.Min(size - got, client.Available));
                else if (client.Client.Poll(10000, SelectMode.SelectRead) && client.Available == 0)
                    throw new IOException(Name + ": closed by the peer");
            }
            return got;
        }

        public override int ReadAvailable(byte[] data, int offset, int size)
        {
            DateTime end = DateTime.Now.AddMilliseconds(Htm);
            while (client.Available == 0 && DateTime.Now < end)
                Thread.Sleep(10);
            return client.Available > 0 ? client.GetStream().Read(data, offset, Math.Min(size, client.Available)) : 0;
        }

        public override int CheckAvailable()
        {
            return client.Available;
        }
    }
}
