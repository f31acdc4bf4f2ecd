using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ARM;
using Xunit;
using static Tests.Shared.Reflect;

namespace ecReDirect.Tests
{
    public class ReDirectTests
    {
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static TcpClient ConnectWithRetry(int port)
        {
            for (int i = 0; ; i++)
            {
                try { return new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (i < 50) { System.Threading.Thread.Sleep(100); }
            }
        }

        static TcpClient Accept(TcpListener listener)
        {
            var accepted = listener.AcceptTcpClientAsync();
            Assert.True(accepted.Wait(15000), "the relay did not open the passive side");
            return accepted.Result;
        }

        static string Receive(TcpClient client, int count)
        {
            client.ReceiveTimeout = 5000;
            var buf = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = client.GetStream().Read(buf, got, count - got);
                if (n == 0) break;
                got += n;
            }
            return Encoding.ASCII.GetString(buf, 0, got);
        }

        static ReDirectThread StartRelay(int inPort, TcpListener outListener)
        {
            var portIn = new ecPort { TypePort = 2, IPPort = inPort.ToString(), PortMode = "IN" };
            var portOut = new ecPort { TypePort = 2, IPAddr = "127.0.0.1", IPPort = ((IPEndPoint)outListener.LocalEndpoint).Port.ToString(), PortMode = "OUT" };
            var logger = new ecLogger(Path.GetTempPath(), "ReDirect.Tests.log", MsgType.DEBUG, IntPtr.Zero, null);
            var relay = new ReDirectThread(portIn, portOut, logger);
            relay.StartReDirect();
            return relay;
        }

        /// <summary>Waits (at most 10 s) until the relay listens on an in-side other than the one before, which it closed.</summary>
        static void WaitForListening(ReDirectThread relay, object before)
        {
            for (int i = 0; i < 100; i++)
            {
                object inConnect = Field<object>(relay, "InConnect");
                if (inConnect != null && inConnect != before && Field<TcpListener>(inConnect, "listener").Server.IsBound)
                    return;
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(false, "the relay did not listen again");
        }

        /// <summary>Stops the relay as the window's Stop does; true when its thread ended within 10 s.</summary>
        static bool Stop(ReDirectThread relay)
        {
            var thread = Field<System.Threading.Thread>(relay, "mainThread");
            relay.StopReDirect();
            return thread.Join(10000);
        }

        /// <summary>The device side takes the relay's connection, reads the "ping" sent and answers "pong!", which reaches the user.</summary>
        static void AssertPingPong(TcpClient active, TcpListener outListener)
        {
            using (var passive = Accept(outListener))
            {
                Assert.Equal("ping", Receive(passive, 4));
                passive.GetStream().Write(Encoding.ASCII.GetBytes("pong!"), 0, 5);
                Assert.Equal("pong!", Receive(active, 5));
            }
        }

        [Fact]
        public void RelayCarriesBytesBothWaysBetweenTwoSockets()
        {
            var outListener = new TcpListener(IPAddress.Loopback, 0);
            outListener.Start();
            int inPort = FreePort();
            var relay = StartRelay(inPort, outListener);
            try
            {
                using (var active = ConnectWithRetry(inPort))
                {
                    active.GetStream().Write(Encoding.ASCII.GetBytes("ping"), 0, 4);
                    AssertPingPong(active, outListener);
                }
            }
            finally
            {
                Stop(relay);
                outListener.Stop();
            }
        }

        [Fact]
        public void RelayReachesADeviceThatComesUpAfterItsFirstTry()
        {
            // The device's port refuses until it listens, 2 s after the user connected; the relay
            // tries again every 5 s, up to 3 tries.
            var outListener = new TcpListener(IPAddress.Loopback, FreePort());
            int inPort = FreePort();
            var relay = StartRelay(inPort, outListener);
            try
            {
                using (var active = ConnectWithRetry(inPort))
                {
                    active.GetStream().Write(Encoding.ASCII.GetBytes("ping"), 0, 4);
                    System.Threading.Thread.Sleep(2000);
                    outListener.Start();
                    AssertPingPong(active, outListener);
                }
            }
            finally
            {
                Stop(relay);
                outListener.Stop();
            }
        }

        [Fact]
        public void SessionEndsAfterThirtySecondsOfSilenceAndTheRelayWaitsAgain()
        {
            var outListener = new TcpListener(IPAddress.Loopback, 0);
            outListener.Start();
            int inPort = FreePort();
            var relay = StartRelay(inPort, outListener);
            try
            {
                using (var active = ConnectWithRetry(inPort))
                {
                    active.GetStream().Write(new byte[] { 1 }, 0, 1);
                    using (var passive = Accept(outListener))
                    {
                        Assert.Equal(1, passive.GetStream().ReadByte());
                        object first = Field<object>(relay, "InConnect");
                        var start = DateTime.Now;
                        passive.ReceiveTimeout = 40000;
                        // The relay closes the passive side when the session ends.
                        Assert.Equal(-1, passive.GetStream().ReadByte());
                        double silence = (DateTime.Now - start).TotalSeconds;
                        Assert.InRange(silence, 29, 39);
                        // A user connects again once the relay listens anew.
                        WaitForListening(relay, first);
                    }
                }
                using (var again = ConnectWithRetry(inPort))
                {
                    again.GetStream().Write(new byte[] { 2 }, 0, 1);
                    using (var passive = Accept(outListener))
                        Assert.Equal(2, passive.GetStream().ReadByte());
                }
            }
            finally
            {
                Stop(relay);
                outListener.Stop();
            }
        }

        [Fact]
        public void StopWhileTheRelayWaitsForAConnectionFreesThePort()
        {
            var outListener = new TcpListener(IPAddress.Loopback, 0);
            int inPort = FreePort();
            var relay = StartRelay(inPort, outListener);
            bool stopped;
            try
            {
                WaitForListening(relay, null);
            }
            finally
            {
                stopped = Stop(relay);
            }
            Assert.True(stopped, "the relay thread did not end");
            var again = new TcpListener(IPAddress.Any, inPort);
            again.Start();
            again.Stop();
        }

        [Fact]
        public void PortSetInTheWindowIsKeptInTheConfig()
        {
            using (var form = new ecReDirectMain())
            {
                Field<ComboBox>(form, "cbTypePortIn").SelectedIndex = 2;
                Field<TextBox>(form, "edIPPortIn").Text = "5017";
                Field<TextBox>(form, "edIPAddrOut").Text = "127.0.0.1";
                form.GetType().GetMethod("SavePortConf", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            }
            // A fresh read of the file, as at the next start.
            typeof(Config).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Assert.Equal("5017", Config.Instance.PortIn.IPPort);
            Assert.Equal(2, Config.Instance.PortIn.TypePort);
            using (var form = new ecReDirectMain())
                Assert.Equal("127.0.0.1", Field<TextBox>(form, "edIPAddrOut").Text);
        }
    }
}
