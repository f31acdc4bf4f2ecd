// Stands in for the billing server's web API (promcalccab/api/NodeConsumption) that the balance
// program asks for a node's consumption in a month: a loopback HTTP server answering from its own
// data file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace BillingServer
{
    /// <summary>
    /// BillingServer [prefix] [data file]: listens on the prefix (default http://127.0.0.1:18090/) and
    /// answers GET .../NodeConsumption?renid=&amp;seljur=&amp;nodename=&amp;yearmonth= with
    /// {"consumption": value} from the data file (default billing.csv beside it; lines
    /// renid;seljur;nodename;yearmonth;consumption, read anew on each request), or 404 when it has
    /// no such line.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:18090/";
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "billing.csv");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Billing server stand-in on " + prefix + ", data " + data);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Answer(ctx, data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private static void Answer(HttpListenerContext ctx, string data)
        {
            var q = ctx.Request.QueryString;
            string[] key = { q["renid"], q["seljur"], q["nodename"], q["yearmonth"] };
            string line = !ctx.Request.Url.AbsolutePath.EndsWith("/NodeConsumption", StringComparison.OrdinalIgnoreCase) || !File.Exists(data) ? null
                : File.ReadAllLines(data, Encoding.UTF8).FirstOrDefault(l => l.Split(';').Length == 5 && l.Split(';').Take(4).Select(s => s.Trim()).SequenceEqual(key));
            Console.WriteLine(ctx.Request.RawUrl + (line == null ? " -> not found" : " -> " + line));
            double value = 0;
            if (line != null)
                value = double.Parse(line.Split(';')[4].Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
            byte[] body = Encoding.UTF8.GetBytes(line == null ? "{\"error\": \"not found\"}"
                : string.Format(CultureInfo.InvariantCulture, "{{\"nodename\": \"{0}\", \"yearmonth\": \"{1}\", \"consumption\": {2}}}", key[2].Replace("\"", "\\\""), key[3], value));
            ctx.Response.StatusCode = line == null ? 404 : 200;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
