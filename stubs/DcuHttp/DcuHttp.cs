// Stand-in for a data concentrator with a REST API over HTTP/JSON (the Requester's GWX_DCU driver):
//   GET /rest/network                  the meters it reads: [{"nzav": serial, "id": n}]
//   GET /rest/lastValues?date=&ids=    for each meter (or those of ids) its last daily reading at or
//                                      before date: [{"nzav", "unixtime" "yyyy-MM-dd HH:mm:ss", "pokaz"}]
//   GET /rest/meterErrors              the errors its meters logged: [{"nzav", "unixtime", "errorNo"}]
// Each meter's register grows from its start reading with its mean consumption per day; another path
// answers 404.
//   DcuHttp.exe <port> [serial[:start reading[:per day]] ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class DcuHttp
    {
        public class Meter
        {
            public ulong Serial;
            public double Start = 100;
            public double PerDay = 12.5;
            public DateTime Base = DateTime.Today.AddDays(-60);
            public readonly List<KeyValuePair<DateTime, int>> Errors = new List<KeyValuePair<DateTime, int>>();

            public double Reading(DateTime t)
            {
                return Math.Round(Start + PerDay * Math.Max(0, (t - Base).TotalDays), 3);
            }
        }

        public readonly List<Meter> Meters = new List<Meter>();
        /// <summary>Paths asked, with their query.</summary>
        public readonly List<string> Received = new List<string>();
        private HttpListener listener;
        public int Port;
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        IEnumerable<Meter> Selected(string ids)
        {
            if (string.IsNullOrEmpty(ids))
                return Meters;
            var set = ids.Split(',').Select(x => x.Trim()).ToList();
            return Meters.Where((m, i) => set.Contains((i + 1).ToString()));
        }

        /// <summary>The JSON answer to a path and its query; null: not found.</summary>
        public string Answer(string path, System.Collections.Specialized.NameValueCollection q)
        {
            switch (path)
            {
                case "/rest/network":
                    return Json.Serialize(Meters.Select((m, i) => new Dictionary<string, object> { { "nzav", m.Serial }, { "id", i + 1 } }));
                case "/rest/lastValues":
                    DateTime at = DateTime.Now;
                    if (!string.IsNullOrEmpty(q["date"]))
                        at = DateTime.ParseExact(q["date"], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    DateTime day = at.Date;
                    return Json.Serialize(Selected(q["ids"]).Where(m => day >= m.Base).Select(m => new Dictionary<string, object>
                    {
                        { "nzav", m.Serial },
                        { "unixtime", day.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
                        { "pokaz", m.Reading(day) }
                    }));
                case "/rest/meterErrors":
                    return Json.Serialize(Selected(q["ids"]).SelectMany(m => m.Errors.Select(e => new Dictionary<string, object>
                    {
                        { "nzav", m.Serial },
                        { "unixtime", e.Key.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
                        { "errorNo", e.Value }
                    })));
            }
            return null;
        }

        /// <summary>Serves the API on 127.0.0.1:port (0: a free port, kept in Port).</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                port = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = listener.GetContext();
                        lock (Received)
                            Received.Add(ctx.Request.Url.PathAndQuery);
                        string body = Answer(ctx.Request.Url.AbsolutePath, ctx.Request.QueryString);
                        ctx.Response.StatusCode = body == null ? 404 : 200;
                        ctx.Response.ContentType = "application/json";
                        byte[] b = Encoding.UTF8.GetBytes(body ?? "{}");
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("DcuHttp <port> [serial[:start reading[:per day]] ...]");
                return;
            }
            var dcu = new DcuHttp();
            foreach (string a in args.Skip(1))
            {
                string[] p = a.Split(':');
                var m = new Meter { Serial = ulong.Parse(p[0]) };
                if (p.Length > 1) m.Start = double.Parse(p[1], CultureInfo.InvariantCulture);
                if (p.Length > 2) m.PerDay = double.Parse(p[2], CultureInfo.InvariantCulture);
                dcu.Meters.Add(m);
            }
            dcu.Start(int.Parse(args[0]));
            Console.WriteLine("Listening on http://127.0.0.1:" + dcu.Port + "/rest/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
