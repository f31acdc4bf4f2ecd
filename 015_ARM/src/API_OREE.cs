/*
 * Fetches day-ahead price profiles from an HTTP JSON API and stores them as hourly tariffs per
 * company. The constructor takes the base address from the "ipadres" column and the key from the
 * inherited password. HandShake checks both and probes the "idmwap" endpoint. LoadProfileData then
 * walks each company that has a non-null xeic value day by day and calls SendRequest with that
 * value as the path. It turns each day's periods into ibs_tarif insert statements, which it runs
 * through queryResult and ExecSqls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace ARM
{
    /// <summary>
    /// Talks only over HTTP, so no port connection or device time request is used, and the archive,
    /// energy and event loaders are left empty.
    /// </summary>
    public class API_OREE : MeterDevice
    {
        private readonly string apiUrl;
        private string access_token;

        private const string cGET = "GET";

        /// <summary>
        /// ServicePointManager settings are process-wide, and a new validation callback is appended
        /// each time a device with an address is built; the callback accepts a certificate only
        /// when no SSL policy errors are reported.
        /// </summary>
        public API_OREE(IDataReader myRead, Connect con) : base(myRead, con)
        {
            isNeedPortConnect = false;
            deviceType = 1;
            useTimeRequest = false;

            if (!string.IsNullOrEmpty(myRead["ipadres"]?.ToString()))
            {
                apiUrl = myRead["ipadres"].ToString();
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback += delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };
            }

            access_token = password;
        }

        /// <summary>
        /// Builds the address as base plus dataType plus an optional "?param", sends it with the
        /// API key header and returns the whole body in result. On any exception it logs a hint for
        /// 404, 403 or 400 found in the message, puts the message into result and returns false, so
        /// callers can tell a response from an error text.
        /// </summary>
        private bool SendRequest(string url_, string method, string dataType, string param, out string result)
        {
            string url = url_ + dataType;

            if (!string.IsNullOrEmpty(param))
            {
                url = url + '?' + param;
            }

            try
            {
                if (useDump)
                    WWErrors.ToConsole("S-> " + url);

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                // ReadTimeout serves both as the connect timeout and the stream read timeout.
                request.Timeout = (int)ReadTimeout;
                request.ReadWriteTimeout = (int)ReadTimeout;
                request.Method = method;
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Host = new Uri(url).Host;
                request.Headers.Add("X-API-KEY", access_token);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    result = sr.ReadToEnd();

                    if (useDump)
                        WWErrors.ToConsole("R<- " + result);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("404"))
                    WWErrors.ToConsole("Помилка! Невірний URL API!");
                else if (ex.Message.Contains("403"))
                    WWErrors.ToConsole("Помилка авторизації!");
                else if (ex.Message.Contains("400"))
                    WWErrors.ToConsole("Помилка в запиті!");

                result = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Leaves handshake untouched when the address or key is empty, or when trade_day in the
        /// first element of the reply does not parse; it sets it false only when an exception is
        /// thrown.
        /// </summary>
        public override void HandShake(int repeat)
        {
            if (string.IsNullOrEmpty(apiUrl))
            {
                WWErrors.ToConsole(MainVar
                    .ToLang(Config.Instance.activeLanguage, "Помилка! Не введений лінк до API", "Error! API link is not entered", "Ошибка! Не введена ссылка на API"), this);
                return;
            }

            if (string.IsNullOrEmpty(access_token))
            {
                WWErrors.ToConsole(MainVar
                    .ToLang(Config.Instance.activeLanguage, "Помилка! Не задано API-ключ", "Error! API key is not specified", "Ошибка! Не указан API-ключ"), this);
                return;
            }

            try
            {
                string method = "idmwap";
                string param = string.Empty;
                string result;
                if (SendRequest(apiUrl, cGET, method, param, out result))
                {
                    // разбор ответа от API
                    dynamic ret = JsonConvert.DeserializeObject(result);
                    DateTime date;
                    if (!DateTime.TryParse(ret[0]["trade_day"].ToString(), out date))
                    {
                        WWErrors.ToConsole("Помилка в відповіді!");
                        return;
                    }

                    handshake = true;
                }
                else
                    WWErrors.ToConsole(result);

            }
            catch (Exception ex)
            {
                handshake = false;
                WWErrors.ToConsole(ARM.Properties.CommonResource.cConnectionError, ex);
            }
        }

        /// <summary>
        /// No device clock exists, so the local machine time is returned.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void LoadArchiveData()
        {
        }

        public override void LoadProfileData()
        {
            try
            {
                WWErrors.ToConsole("Отримання даних ОРЕЕ", this);

                // Only companies with typecomp 1 and a non-null xeic are fetched; their xeic is
                // used as the request path.
                string query = "select * from ibs_company where typecomp = 1 and xeic is not null";
                IDataReader data = SQLQuery.Select(query, DBToolKit.sqlConn, true);
                while (data.Read())
                {
                    int comp_ref = int.Parse(data["idcomp"].ToString());
                    string eic = data["xeic"]?.ToString();
                    // Starts at the first day of the previous month, moved earlier to today minus
                    // the configured depth if that is earlier; with depth 60 the start becomes 60
                    // days ago, while with depth 10 it stays at the first of the previous month.
                    DateTime startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
                    int deep = GetDeep(2, IdDevice, PortID);
                    if (startDate > DateTime.Today.AddDays(-deep)) startDate = DateTime.Today.AddDays(-deep);

                    query = string.Format("select max(dt) from ibs_tarif where comp_ref = {0}", comp_ref);
                    object testData = SQLQuery.SelectScalar(query, DBToolKit.sqlConn);
                    // Resumes the day after the newest stored tariff when that is later than the
                    // computed start, so days already loaded are not fetched again.
                    if (testData != DBNull.Value && (DateTime)testData > startDate) 
                        startDate = ((DateTime)testData).Date.AddDays(1);

                    // codppko is read as a day offset from today; a value of 1 also requests
                    // tomorrow's prices.
                    DateTime lastDate = DateTime.Today.AddDays(int.Parse(data["codppko"].ToString()));
                    while (startDate <= lastDate)
                    {
                        string method = "";
                        string param = "date=" + startDate.ToString("dd.MM.yyyy");
                        string result;
                        if (SendRequest(apiUrl, cGET, eic, param, out result))
                        {
                            // разбор ответа от API
                            dynamic ret = JsonConvert.DeserializeObject(result);
                            if (ret.Count > 0)
                            {
                                DateTime retDate;
                                bool parsed = DateTime.TryParse(ret[0]["trade_day"].ToString(), out retDate);
                                // A day is stored only when the reply's trade_day equals the
                                // requested date; otherwise it is skipped without a message.
                                if (parsed && retDate == startDate)
                                {
                                    dynamic items = ret[0]["data"];
                                    if (items != null)
                                    {
                                        List<string> queries = new List<string>();
                                        int count = items.Count;
                                        foreach (dynamic item in items)
                                        {
                                            // Periods are 1-based and become hour = period - 1; a
                                            // missing period counts as 1 and a missing price as 0.
                                            method = item["period"]?.ToString() ?? "1";
                                            int hour = int.Parse(method) - 1;
                                            double price = double.Parse(item["price"]?.ToString() ?? "0");

                                            int ish25 = 0;
                                            // 23 periods mean the short daylight-saving day, so
                                            // from period 4 onward the hour moves up by one and
                                            // hour 3 is skipped; period 4 is stored at hour 4.
                                            if (count == 23 && hour >= 3) hour++;
                                            // 25 periods mean the long day: period 5 is stored as
                                            // a second hour 3 with ish25 = 1, and period 6 onward
                                            // moves down one hour, so period 6 goes to hour 4.
                                            if (count == 25 && hour == 4)
                                            {
                                                ish25 = 1;
                                                hour = 3;
                                            }
                                            if (count == 25 && hour > 4) hour--;

                                            DateTime datetime = startDate.AddHours(hour);
                                            method = string.Format("insert into ibs_tarif (comp_ref, class_ref, dt, val, ish25, typetarif) values ({0}, 0, {1}, {2}, {3}, 1)",
                                                comp_ref, MainVar.DateToDateTimeFormat(datetime), price.ToString().Replace(',', '.'), ish25);
                                            queries.Add(method);
                                        }

                                        if (queries.Count > 0)
                                        {
                                            // Each day's inserts are run as one batch through the
                                            // shared queryResult array.
                                            queryResult = queries.ToArray();
                                            ExecSqls();
                                            queries.Clear();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            WWErrors.ToConsole(result);
                            // A failed request stops this company's remaining days, and the loop
                            // moves on to the next company.
                            break;
                        }

                        startDate = startDate.AddDays(1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the load for all companies and is rethrown after
                // CatchException has logged it.
                throw WWErrors.CatchException(ex, isWrire: true, isForm: true, logMsg:ARM.Properties.CommonResource.logReadDataError);
            }
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }
    }
}
