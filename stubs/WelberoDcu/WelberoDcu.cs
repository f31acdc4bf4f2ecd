// Stand-in for a data concentrator with the REST API v1 over HTTPS that 015's ClientAPI speaks (the
// concentrator of the workplace's bulk meter operations):
//   POST /v1/login {name, password}                         -> {token}; 401 for a wrong user or password
//   POST /v1/user-tasks/meter-disconnect-control-read        {meters}                  -> {id, state: created}
//   POST /v1/user-tasks/meter-disconnect-control-parametrization {meters, output_state, control_mode}
//   POST /v1/user-tasks/meter-limiter-read                   {meters}
//   POST /v1/user-tasks/meter-limiter-parametrization        {meters, limiter: {monitored_value, threshold_normal,
//                                                              min_over_threshold_duration, min_under_threshold_duration}}
//   POST /v1/user-tasks/instances/search {filters: {where: {task_id: {eq}}}}      -> {data: [{id, progress, state_type}]}
//   POST /v1/user-tasks/instances/{id}/meter-instances/search                      -> {data: [meter results]}
// Every call but the login needs the token (Authorization: Bearer). It runs a task at once on the
// meters it holds (by logical device name): reads or switches their relays, reads or sets their
// limiters; a meter it does not hold is excluded, one that does not answer finishes with an error.
// The certificate (CN=localhost) is made once with openssl in ~/.config/WelberoDcu and put among the
// certificates Mono trusts for this user (~/.config/.mono/new-certs/Trust), as a concentrator's own
// certificate would be on an operator's machine: ClientAPI accepts only a valid certificate.
//   WelberoDcu.exe <port> [user:password] <logical device name>[=noanswer] ...
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Stubs
{
    public class WelberoDcu
    {
        public class Limiter
        {
            public int ClassId = 3;
            public string Obis = "1.0.1.7.0.255";
            public int Attribute = 2;
            public int Normal = 10000;
            public int Emergency = 5000;
            public int OverDuration = 60;
            public int UnderDuration = 60;
            public bool EmergencyActive;
        }

        public class Meter
        {
            public string Ln;
            /// <summary>The meter answers its concentrator.</summary>
            public bool Online = true;
            public string OutputState = "connected";
            public string ControlState = "connected";
            public int ControlMode = 4;
            public Limiter Limiter = new Limiter();
        }

        private class Job
        {
            public int Id, InstanceId;
            public List<Dictionary<string, object>> Results = new List<Dictionary<string, object>>();
        }

        public readonly Dictionary<string, Meter> Meters = new Dictionary<string, Meter>();
        public string User = "admin", Password = "admin";
        /// <summary>The calls it was asked: method and path.</summary>
        public readonly List<string> Received = new List<string>();
        public int Port;
        private readonly Dictionary<int, Job> jobs = new Dictionary<int, Job>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private int lastId;
        private TcpListener listener;
        private X509Certificate2 certificate;
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public Meter Add(string ln)
        {
            var m = new Meter { Ln = ln };
            Meters[ln] = m;
            return m;
        }

        #region API
        /// <summary>The status and JSON answer to a call.</summary>
        public KeyValuePair<int, string> Answer(string method, string path, string authorization, string body)
        {
            lock (this)
            {
                Received.Add(method + " " + path);
                var req = string.IsNullOrEmpty(body) ? new Dictionary<string, object>() : Json.DeserializeObject(body) as Dictionary<string, object>;
                if (path == "/v1/login")
                {
                    if (Str(req, "name") != User || Str(req, "password") != Password)
                        return Reply(401, new Dictionary<string, object> { { "error", "wrong user name or password" } });
                    string token = Guid.NewGuid().ToString("N");
                    tokens.Add(token);
                    return Reply(200, new Dictionary<string, object> { { "token", token } });
                }
                if (authorization == null || !authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
                    return Reply(401, new Dictionary<string, object> { { "error", "unauthorized" } });
                if (method != "POST")
                    return Reply(404, new Dictionary<string, object> { { "error", "not found" } });
                switch (path)
                {
                    case "/v1/user-tasks/meter-disconnect-control-read":
                        return Created(req, RelayRead);
                    case "/v1/user-tasks/meter-disconnect-control-parametrization":
                        string state = Str(req, "output_state");
                        if (state != "connected" && state != "disconnected")
                            return Reply(400, new Dictionary<string, object> { { "error", "output_state must be connected or disconnected" } });
                        int mode = Convert.ToInt32(req.ContainsKey("control_mode") ? req["control_mode"] : 4);
                        return Created(req, m => RelaySet(m, state, mode));
                    case "/v1/user-tasks/meter-limiter-read":
                        return Created(req, LimiterRead);
                    case "/v1/user-tasks/meter-limiter-parametrization":
                        var lim = req.ContainsKey("limiter") ? req["limiter"] as Dictionary<string, object> : null;
                        if (lim == null || !lim.ContainsKey("threshold_normal"))
                            return Reply(400, new Dictionary<string, object> { { "error", "limiter.threshold_normal is missing" } });
                        return Created(req, m => LimiterSet(m, lim));
                    case "/v1/user-tasks/instances/search":
                        int taskId = Convert.ToInt32(((((req["filters"] as Dictionary<string, object>)["where"] as Dictionary<string, object>)["task_id"]) as Dictionary<string, object>)["eq"]);
                        var data = new List<object>();
                        Job job;
                        if (jobs.TryGetValue(taskId, out job))
                            data.Add(new Dictionary<string, object> { { "id", job.InstanceId }, { "progress", 100 }, { "state_type", 2 } });
                        return Reply(200, new Dictionary<string, object> { { "data", data }, { "count_before_limit", data.Count } });
                }
                const string prefix = "/v1/user-tasks/instances/", suffix = "/meter-instances/search";
                if (path.StartsWith(prefix) && path.EndsWith(suffix))
                {
                    int instance;
                    Job job = int.TryParse(path.Substring(prefix.Length, path.Length - prefix.Length - suffix.Length), out instance)
                        ? jobs.Values.FirstOrDefault(j => j.InstanceId == instance) : null;
                    if (job != null)
                        return Reply(200, new Dictionary<string, object> { { "data", job.Results }, { "count_before_limit", job.Results.Count } });
                }
                return Reply(404, new Dictionary<string, object> { { "error", "not found" } });
            }
        }

        /// <summary>A task on the meters of the request, run at once: each meter's result.</summary>
        private KeyValuePair<int, string> Created(Dictionary<string, object> req, Func<Meter, Dictionary<string, object>> run)
        {
            var job = new Job { Id = ++lastId, InstanceId = ++lastId };
            foreach (object o in req.ContainsKey("meters") ? (object[])req["meters"] : new object[0])
            {
                string ln = Convert.ToString(o);
                Meter m;
                Dictionary<string, object> r;
                if (!Meters.TryGetValue(ln, out m) || !m.Online)
                    r = new Dictionary<string, object>
                    {
                        { "state", m == null ? "excluded" : "finished with error" }, { "error", m == null ? "meter is not registered" : "meter does not answer" },
                        { "disconnect_control", new Dictionary<string, object>() }, { "limiter", new Dictionary<string, object>() }
                    };
                else
                    r = run(m);
                r["logical_device_name"] = ln;
                job.Results.Add(r);
            }
            jobs[job.Id] = job;
            return Reply(200, new Dictionary<string, object> { { "id", job.Id }, { "state", "created" } });
        }

        private static Dictionary<string, object> Relay(Meter m)
        {
            return new Dictionary<string, object> { { "output_state", m.OutputState }, { "control_state", m.ControlState }, { "control_mode", m.ControlMode } };
        }

        private static Dictionary<string, object> Completed(string key, object value)
        {
            return new Dictionary<string, object> { { "state", "completed" }, { "error", null }, { key, value } };
        }

        private Dictionary<string, object> RelayRead(Meter m)
        {
            return Completed("disconnect_control", Relay(m));
        }

        private Dictionary<string, object> RelaySet(Meter m, string state, int mode)
        {
            var before = Relay(m);
            m.OutputState = m.ControlState = state;
            m.ControlMode = mode;
            return Completed("disconnect_control", new Dictionary<string, object> { { "before", before }, { "after", Relay(m) } });
        }

        private Dictionary<string, object> LimiterRead(Meter m)
        {
            Limiter l = m.Limiter;
            var r = Completed("limiter", new Dictionary<string, object>
            {
                { "monitored_value", new Dictionary<string, object> { { "class_id", l.ClassId }, { "logical_name", l.Obis }, { "attribute_index", l.Attribute } } },
                { "threshold_active", l.EmergencyActive ? l.Emergency : l.Normal },
                { "threshold_normal", l.Normal },
                { "threshold_emergency", l.Emergency },
                { "min_over_threshold_duration", l.OverDuration },
                { "min_under_threshold_duration", l.UnderDuration },
                { "emergency_profile_active", l.EmergencyActive }
            });
            r["disconnect_control"] = Relay(m);
            return r;
        }

        private Dictionary<string, object> LimiterSet(Meter m, Dictionary<string, object> lim)
        {
            Limiter l = m.Limiter;
            var mv = lim.ContainsKey("monitored_value") ? lim["monitored_value"] as Dictionary<string, object> : null;
            if (mv != null)
            {
                l.ClassId = Convert.ToInt32(mv["class_id"]);
                l.Obis = Convert.ToString(mv["logical_name"]);
                l.Attribute = Convert.ToInt32(mv["attribute_index"]);
            }
            l.Normal = Convert.ToInt32(lim["threshold_normal"]);
            if (lim.ContainsKey("min_over_threshold_duration"))
                l.OverDuration = Convert.ToInt32(lim["min_over_threshold_duration"]);
            if (lim.ContainsKey("min_under_threshold_duration"))
                l.UnderDuration = Convert.ToInt32(lim["min_under_threshold_duration"]);
            return new Dictionary<string, object> { { "state", "completed" }, { "error", null } };
        }

        private static string Str(Dictionary<string, object> d, string key)
        {
            return d != null && d.ContainsKey(key) ? Convert.ToString(d[key]) : null;
        }

        private static KeyValuePair<int, string> Reply(int status, object body)
        {
            return new KeyValuePair<int, string>(status, Json.Serialize(body));
        }
        #endregion

        #region HTTPS
        /// <summary>Serves the API over HTTPS on 127.0.0.1:port (0: a free port, kept in Port).</summary>
        public void Start(int port)
        {
            certificate = Certificate();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                    string[] request = ReadLine(ssl).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(ssl); line != ""; line = ReadLine(ssl))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    int length = headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0;
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = ssl.Read(body, read, length - read);
                        if (n <= 0)
                            break;
                        read += n;
                    }
                    headers.TryGetValue("Authorization", out value);
                    KeyValuePair<int, string> answer = Answer(request[0], request.Length > 1 ? request[1].Split('?')[0] : "/", value, Encoding.UTF8.GetString(body));
                    byte[] content = Encoding.UTF8.GetBytes(answer.Value);
                    Write(ssl, string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: application/json\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                        answer.Key, answer.Key == 200 ? "OK" : answer.Key == 401 ? "Unauthorized" : answer.Key == 400 ? "Bad Request" : "Not Found", content.Length));
                    ssl.Write(content);
                    ssl.Flush();
                }
            }
            catch (IOException) { }
            catch (AuthenticationException) { }
        }

        private static string ReadLine(Stream s)
        {
            var line = new StringBuilder();
            for (int b = s.ReadByte(); b >= 0 && b != '\n'; b = s.ReadByte())
                if (b != '\r')
                    line.Append((char)b);
            return line.ToString();
        }

        private static void Write(Stream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        /// <summary>The stand-in's certificate, made on first use, and trusted by Mono for this user.</summary>
        private static X509Certificate2 Certificate()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string dir = Path.Combine(home, ".config", "WelberoDcu");
            string pem = Path.Combine(dir, "cert.pem"), key = Path.Combine(dir, "key.pem"), pfx = Path.Combine(dir, "cert.pfx");
            lock (typeof(WelberoDcu))
            {
                if (!File.Exists(pfx))
                {
                    Directory.CreateDirectory(dir);
                    OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 3650 -subj \"/O=WelberoDcu stand-in/CN=localhost\" -addext \"subjectAltName=DNS:localhost,IP:127.0.0.1\" "
                        + "-addext \"basicConstraints=critical,CA:TRUE\" -keyout \"" + key + "\" -out \"" + pem + "\"");
                    // Mono reads a PKCS#12 only in the older ciphers.
                    OpenSsl("pkcs12 -export -inkey \"" + key + "\" -in \"" + pem + "\" -out \"" + pfx + "\" -passout pass:stand-in -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
                }
                string trust = Path.Combine(home, ".config", ".mono", "new-certs", "Trust");
                string trusted = Path.Combine(trust, OpenSsl("x509 -noout -subject_hash -in \"" + pem + "\"").Trim() + ".0");
                if (!File.Exists(trusted) || File.ReadAllText(trusted) != File.ReadAllText(pem))
                {
                    Directory.CreateDirectory(trust);
                    File.Copy(pem, trusted, true);
                }
                return new X509Certificate2(pfx, "stand-in", X509KeyStorageFlags.Exportable);
            }
        }

        private static string OpenSsl(string args)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new InvalidOperationException("openssl " + args + " failed");
            return output;
        }
        #endregion

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("WelberoDcu <port> [user:password] <logical device name>[=noanswer] ...");
                return;
            }
            var dcu = new WelberoDcu();
            foreach (string a in args.Skip(1))
            {
                if (a.Contains(':'))
                {
                    dcu.User = a.Substring(0, a.IndexOf(':'));
                    dcu.Password = a.Substring(a.IndexOf(':') + 1);
                }
                else
                    dcu.Add(a.Split('=')[0]).Online = !a.EndsWith("=noanswer");
            }
            dcu.Start(int.Parse(args[0]));
            Console.WriteLine("Listening on https://localhost:" + dcu.Port + "/v1/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
