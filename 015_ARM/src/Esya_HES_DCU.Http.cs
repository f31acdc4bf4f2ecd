/*
 * Talks JSON over HTTP to an external API and tracks the asynchronous jobs it starts. GetToken
 * logs in through SendRequest with auth set, and stores a bearer token that later SendRequest
 * calls attach. MakeRequestBody fills a job template, and jobs are registered in the shared static
 * JobList with a null value while they wait. A callback listener receives completion notices and
 * writes each raw notice into JobList under its jobName, but only if that name was registered
 * first. Every access to JobList is under a lock, because the callback handler runs on the
 * server's side while the polling code reads and deletes entries.
 */
using ARM.Properties;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ARM
{
  public partial class Esya_HES_DCU : MeterDevice
  {
    #region Основное
    // Глобальный список ответов { uid, data } если Data == null - ждем
    private static Dictionary<string, string> JobList = new Dictionary<string, string>();
    // Каналы УСПД
    private class Channel
    {
      public int idSlaveFider, idSlaveMeter;  // id фидера из slave_fiders, id счетчика из slave_meters
      public ulong serial;
      public bool phase3;
      public int drMeter;                     // Кол-во попыток связи со счетчиком
      public int period;                      // Период опроса, мин.
      public bool needCur;                   // нужно ли получать тек. данные для данного счетчика
      public bool needAU;                    // нужно ли получать данные АУ для данного счетчика
      public bool needGR;                    // нужно ли получать графики для данного счетчика
      public bool needGRPok;                 // нужно ли получать графики ПК для данного счетчика
      public bool needSOB;                   // нужно ли получать графики СОБЫТИЙ для данного счетчика
      public bool needParam;                 // Нужно ли читать параметры
    }

    #endregion
    #region Чтение данных

    /// <summary>
    /// Отправка и прием json сообщений по http
    /// Возвращает false, в случае ошибки, текст ошибки в result.
    /// </summary>
    private bool SendRequest(string apiUrl, string func, string method, string bodyParam, out string result, bool auth = false)
    {
      // Адрес с функцией (или без)
      string url = string.IsNullOrEmpty(func) ? apiUrl : $"{apiUrl}/{func}";
      // Параметры GET
      if (method == cGET && !string.IsNullOrEmpty(bodyParam))
      {
        // For GET the body is appended unchanged as the query string, so the caller must pass an
        // already formatted query such as "a=1&b=2".
        url += "?" + bodyParam;
      }

      try
      {
        if (useDump)
        {
          WWErrors.ToConsole($"S-> {url}");
        }

        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
        // ReadTimeout is used, in milliseconds, for both the connect and response wait and for
        // each stream read or write.
        httpWebRequest.Timeout = (int)ReadTimeout;
        httpWebRequest.ReadWriteTimeout = (int)ReadTimeout;
        httpWebRequest.Method = method;
        if (!auth && !string.IsNullOrEmpty(access_token))
        {
          httpWebRequest.Headers.Add("Authorization", "Bearer " + access_token);
        }

        httpWebRequest.Host = new Uri(url).Host;
        if (httpWebRequest.Method == cPOST)
        {
          httpWebRequest.ContentType = "application/json";
          if (string.IsNullOrEmpty(bodyParam))
          {
            // An empty POST body becomes "{}" so the request still carries valid JSON.
            bodyParam = "{}";
          }

          if (useDump && !auth)
          {
            WWErrors.ToConsole($"S-> {bodyParam}");
          }

          byte[] data = Encoding.UTF8.GetBytes(bodyParam);
          // The length is the UTF-8 byte count, not the character count, and it must be set before
          // the request stream is opened.
          httpWebRequest.ContentLength = data.Length;
          using (Stream rs = httpWebRequest.GetRequestStream())
          {
            rs.Write(data, 0, data.Length);
          }
        }

        // GetResponse throws on a non-success HTTP status, so an error reply ends in the catch
        // below and result holds the exception message, not the server's body.
        using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
        {
          StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
          result = sr.ReadToEnd();
        }

        return true;
      }
      catch (Exception ex)
      {
        WWErrors.ToConsole(Capt + CommonResource.cReadError, ex);
        // Any failure, whether connection, timeout or status, returns false, and the message goes
        // to result.
        result = ex.Message;
        return false;
      }
    }

    #endregion
    #region 
    /// <summary>
    /// Saves this thread's name for the server, then starts listening on the port; each incoming
    /// request is passed to ServerOnProcessRequest.
    /// </summary>
    private void RunCallbackListener(int port)
    {
      MeterThreadName = Thread.CurrentThread.Name;
      _server = new HttpServer(1, false, 0, MeterThreadName);
      _server.ProcessRequest += ServerOnProcessRequest;
      _server.Start(port);
    }

    /// <summary>
    /// Reads the whole request body. If it is JSON with a jobName, the raw body is stored as that
    /// job's result. The reply is 200 "ACK" whether or not parsing succeeded or the job was known.
    /// </summary>
    private void ServerOnProcessRequest(HttpListenerContext context)
    {
      try
      {
        // Тут тело данных
        string callbackResult = new StreamReader(context.Request.InputStream).ReadToEnd();
        if (useDump)
        {
          WWErrors.ToConsole($"HES callback: R<- {callbackResult}");
        }

        byte[] response;
        try
        {
          // A failure in parsing or in the dynamic member access is caught just below and only
          // logged, so the sender is still acknowledged.
          dynamic json = JsonConvert.DeserializeObject(callbackResult);
          // Если в json содержится jobName
          // {"status":"Completed","jobName":"job_name","startDate":"2022-07-21 10:25:38","completeDate":"2022-07-21 11:29:30","jobResult":"{\"jobId\":token,\"failed\":[],\"responses\":[{\"responseDataList\":[],\"sentNotification\":true}]}"}
          if (json != null && json["jobName"] != null)
          {
            // Пишем ответ
            SetJobResult(json["jobName"].ToString(), callbackResult);
          }
        }
        catch (Exception ex)
        {
          // Тут только ошибка парсинга в лог
          if (useDump)
          {
            WWErrors.ToConsole("Json exception: " + ex.Message);
          }
        }

        response = Encoding.UTF8.GetBytes("ACK");
        // And write the response to the output stream.
        context.Response.StatusCode = 200;
        context.Response.KeepAlive = false;
        context.Response.ContentLength64 = response.Length;
        context.Response.OutputStream.Write(response, 0, response.Length);
        context.Response.Close();
      }
      catch (Exception ex1)
      {
        // Тут только ошибка в лог
        if (useDump)
        {
          WWErrors.ToConsole("Get callback exception: " + ex1.Message);
        }
      }
    }

    /// <summary>
    /// Replaces the # placeholders in jsonRequest. For example, meters "101,102" become
    /// '101','102', and then every single quote turns into a double quote, giving "101","102". That
    /// last step also applies to quotes inside the other substituted values. The timeout date is
    /// tomorrow at midnight.
    /// </summary>
    private string MakeRequestBody(string JobName, string callbackUrl, string meters, string profile, DateTime dtStart, DateTime dtStop)
    {
      string[] ms = meters.Split(',');
      return jsonRequest.Replace("#JOB_NAME", JobName)
        .Replace("#CALLBACK_URL", callbackUrl)
        .Replace("#METERS", string.Join(",", ms.Select(m => "'" + m + "'")))
        .Replace("#TIMEOUT_DATE", DateTime.Today.AddDays(1).ToString(jDTime))
        .Replace("#PROFILE", profile)
        .Replace("#START_DATE", dtStart.ToString(jDTime))
        .Replace("#STOP_DATE", dtStop.ToString(jDTime))
        .Replace('\'', '\"');
    }

    /// <summary>
    /// Registers a job as waiting, with a null result. It returns false when the name is already
    /// present or is null, because Dictionary.Add throws in those cases.
    /// </summary>
    private bool addJob(string jobName)
    {
      lock (JobList)
      {
        try
        {
          JobList.Add(jobName, null);
          return true;
        }
        catch
        {
          return false;
        }
      }
    }
    /// <summary>
    /// Stores data only for a name already added by addJob. A callback for an unknown name is
    /// ignored and returns false.
    /// </summary>
    public static bool SetJobResult(string jobName, string data)
    {
      // ответ от colback, пишем data в JobList
      lock (JobList)
      {
        if (JobList.ContainsKey(jobName))
        {
          JobList[jobName] = data;
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Returns true when the name is absent, otherwise the result of Remove.
    /// </summary>
    private bool deleteJob(string jobName)
    {
      lock (JobList)
      {
        try
        {
          if (JobList.ContainsKey(jobName))
          {
            return JobList.Remove(jobName);
          }
        }
        catch
        {
          return false;
        }
        return true;
      }
    }

    private int getWaitJobCount()
    {
      lock (JobList)
      {
        // A null value means no callback has arrived yet for that job.
        return JobList.Count(x => x.Value == null);
      }
    }

    /// <summary>
    /// The name is "EC_", then the local time to milliseconds, then 32 hex characters from 16
    /// random bytes.
    /// </summary>
    private string makeJobName() => "EC_" + DateTime.Now.ToString("yyyyMMdd_HHmmss.fff") + "_" + randomHex(16);

    private static string randomHex(int size)
    {
      byte[] buf = new byte[size];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(buf);
      }
      // BitConverter gives uppercase pairs joined by dashes, such as "AB-01". Removing the dashes
      // leaves two characters per byte.
      return BitConverter.ToString(buf).Replace("-", "");
    }
    #endregion
    #region Авторизация
    /// <summary>
    /// The token is cleared first, so a failed login leaves no token behind. The password field
    /// holds the user and password separated by ';' or a space. Only the first two entries are
    /// used, and fewer than two is rejected.
    /// </summary>
    private bool GetToken(out string err)
    {
      try
      {
        access_token = null;
        if (string.IsNullOrEmpty(password))
        {
          err = "User;Password is not defined in RalroLor";
          return false;
        }

        string[] p = password.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (p.Length <= 1)
        {
          err = "User or Password is not defined in RalroLor";
          return false;
        }

        string answer = null;
        dynamic json = null;

        // Serializing the values, rather than splicing strings, escapes quotes in the credentials.
        string body = JsonConvert.SerializeObject(new { username = p[0], password = p[1] });

        if (SendRequest(ApiAuthUrl, "", cPOST, body, out answer, true))
        {
          try
          {
            json = JsonConvert.DeserializeObject(answer);
          }
          catch
          {
            json = null;
          }
          // The token is set only if the reply parses and has access_token, and success is judged
          // by that token alone.
          if (json != null && json["access_token"] != null)
          {
            access_token = json["access_token"].ToString();
          }
        }
        // err receives the raw reply even on success, or the error message that SendRequest
        // returned.
        err = answer;
        return !string.IsNullOrEmpty(access_token);
      }
      catch (Exception ex)
      {
        access_token = null;
        err = ex.Message;
        WWErrors.ToConsole("Get token exception: {0}", ex.Message);
        return false;
      }
    }
    #endregion
  }
}
