/*
 * Runs a limiter task on a remote meter API and returns one cApiLimiter per meter result. The task
 * is either "set" (parametrization) or "read". The method first creates the task with a POST,
 * unless a known task id is passed in to resume it. It then polls the task's progress until it
 * reaches 100, and then pages through the per-meter results of the first task instance. It uses
 * the class members apiUrl, totalWaitSec, sleepNext, Channels, logger and SendRequest.
 * Cancellation through the mass task's token is checked before and after every request and wait.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace ARM
{
    public partial class ClientAPI
    {
        /// <summary>
        /// isSet selects parametrization (lim is required) or read (lim is ignored). meterList
        /// overrides the default meter set. When idOnDCU is given, task creation is skipped and
        /// polling resumes that id. UpdateIdFunc, task and dcuId are only used to report a newly
        /// created id and progress. It throws on request failure, a malformed response,
        /// cancellation, a canceled device task or timeout.
        /// </summary>
        List<cApiLimiter> limiterInternalFunc(bool isSet, cApiLimiter lim = null, List<string> meterList = null, UpdateIdFuncDelegate UpdateIdFunc = null,cMassTask task = null, int? dcuId = null, int? idOnDCU = null)
        {
            int id = 0;
            string rc = null;
            dynamic res = null;
            var lims = new List<cApiLimiter>();
            // A set request with no limiter values returns an empty list without contacting the
            // API.
            if (isSet && lim == null)
                return lims;

            // Meter names are wrapped in single quotes and comma-joined, e.g. ["A","B"] gives
            // "'A', 'B'". When meterList is null, the ln of every entry in Channels is used. An
            // empty list yields "meters: [ ]".
            string metersToSend = (meterList == null) ? String.Join(", ", Channels.Select(c => (new StringBuilder("'")).Append(c.ln).Append("'").ToString())) : String.Join(", ", meterList.Select(s => (new StringBuilder("'")).Append(s).Append("'").ToString()));
            DateTime dateNow = DateTime.Now;
            // The run_at value is the current time converted to UTC, with milliseconds and a
            // trailing Z.
            dateNow = dateNow.ToUniversalTime();
            string date = dateNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            // The body is single-quoted JSON-like text with uppercase tokens, which are filled in
            // by StringBuilder.Replace. Every occurrence of a token is replaced, and the task
            // timeout sent to the server equals the local wait budget, totalWaitSec.
            string body = (isSet) ?
            (new StringBuilder("{ \r\n")).Append("  'description': 'EC set limiter', \r\n").Append("  'priority': 1, \r\n").Append("  'run_at': 'DATE', \r\n").Append("  'timeout': TIMEOUT, \r\n").Append("  'meters': [ METERS ],\r\n").Append("  'retries': 0, \r\n").Append("  'limiter': {'monitored_value': { OBIS }, \r\n").Append("  'threshold_normal': T_NORMAL, \r\n").Append("  'min_over_threshold_duration': MIN_OVER, \r\n").Append("  'min_under_threshold_duration': MIN_UNDER\r\n").Append("  }\r\n}")
                    .Replace("DATE",date).Replace("METERS", metersToSend).Replace("OBIS", lim.monitored_value.ToString()).Replace("T_NORMAL", lim.threshold_normal.ToString())
                    .Replace("MIN_OVER", lim.min_over_threshold_duration.ToString()).Replace("MIN_UNDER", lim.min_under_threshold_duration.ToString()).Replace("TIMEOUT", totalWaitSec.ToString()).ToString()
                : (new StringBuilder("{ \r\n")).Append("'description': 'EC read limiter', \r\n").Append("'priority': 1, \r\n").Append("'run_at': 'DATE', \r\n").Append("'timeout': TIMEOUT, \r\n").Append("'meters': [METERS], \r\n").Append("'retries': 0\r\n}")
                    .Replace("METERS", metersToSend).Replace("DATE", date).Replace("TIMEOUT", totalWaitSec.ToString()).ToString();

            string url = (isSet) ? "user-tasks/meter-limiter-parametrization" : "user-tasks/meter-limiter-read";

            var cts = task?.cts;
            if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

            // With idOnDCU set, SendRequest is short-circuited, so rc stays null and res is never
            // parsed in this branch.
            if (idOnDCU != null || SendRequest(apiUrl, url, cPOST, body, out rc))
            {
                if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                if (idOnDCU == null)
                {
                    try
                    {
                        // A parse failure leaves res null, which the check below turns into an
                        // exception carrying the raw response text.
                        res = JsonConvert.DeserializeObject(rc);
                    }
                    catch
                    {
                        res = null;
                    }
                }

                // A newly created task must report an id and a state equal to "created", compared
                // case-insensitively; otherwise the response text is thrown.
                if (idOnDCU == null && !(res?["id"] != null && res?["state"]?.ToString()?.ToLower() == "created"))
                    throw new Exception(rc);

                // ID is substituted with the task id on every poll; only id, progress and
                // state_type are requested.
                string reqStringId = "{'filters': {'limit': 'stream', 'where': {'task_id': {'eq': ID}},'fields': ['id','progress','state_type']}}";
                // This start time bounds both the progress polling and the meter-result phase
                // against totalWaitSec.
                DateTime dateTimeStart = DateTime.Now;

                dynamic tId = (idOnDCU != null) ? idOnDCU : res?["id"];
                // The new id is handed to UpdateIdFunc only when task, dcuId and the callback are
                // all present and the id parses as an int. Assigning idOnDCU here also suppresses
                // the pause below.
                if (idOnDCU == null && UpdateIdFunc != null && task != null && dcuId != null && tId != null)
                {
                    if (Int32.TryParse(tId.ToString(), out id))
                    {
                        idOnDCU = id;
                        UpdateIdFunc(task, dcuId.Value, id);
                    }
                }

                // A 2-second pause before the first poll happens only when the task id was not
                // stored.
                if (idOnDCU == null)
                    Thread.Sleep(2000);

                if (logger != null)
                    logger.ToLog(String.Format("Task id on DCU = {0} (idOnDCU = {1}) on DcuId in DB={2} and TaskId in DB={3}...",
                        new object[] { (tId == null) ? "null" : tId.ToString(), (idOnDCU == null) ? "null" : idOnDCU.ToString(), dcuId, task?.id }));

                dynamic data;
                float progress;
                int stateType;
                while (true)
                {
                    if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                    if (SendRequest(apiUrl, "user-tasks/instances/search", cPOST, reqStringId.Replace("ID", tId?.ToString()), out rc))
                    {
                        if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                        try
                        {
                            res = JsonConvert.DeserializeObject(rc);
                        }
                        catch
                        {
                            res = null;
                        }

                        // A successful HTTP call whose body lacks a data member aborts the job.
                        if (res?["data"] == null)
                            throw new Exception((new StringBuilder("No 'data' found in ")).Append((isSet) ? "SetLimiter" : "GetLimiter").Append(" response").ToString());
                    }
                    else
                        throw new Exception(rc);

                    data = res?["data"];
                    progress = 0;
                    stateType = 0;
                    // Only the first returned instance drives progress. An empty array or an
                    // unparsable progress leaves progress at 0, so polling continues.
                    if ((data as JArray).Count > 0 && Single.TryParse(data[0]?["progress"]?.ToString(), out progress))
                    {
                        task?.updateProgressFunc?.Invoke(task, dcuId, idOnDCU, progress);

                        // A state_type above 2 is treated as cancellation on the device. The
                        // message is chosen by the active language through MainVar.ToLang.
                        if (Int32.TryParse(data[0]?["state_type"]?.ToString(), out stateType) && stateType > 2)
                            throw new Exception(MainVar.ToLang(Config.Instance.activeLanguage, "Завдання на DCU було перервано користувачем", "Task on DCU was canceled by user", "Задание на ДЦУ било прервано пользователем"));
                    }

                    // The exit test is "not below 100", so a progress of 100 or more ends polling.
                    if (!(progress < 100))
                        break;

                    // Exceeding totalWaitSec since dateTimeStart aborts with a timeout.
                    if ((DateTime.Now - dateTimeStart).TotalSeconds > totalWaitSec)
                        throw new Exception((new StringBuilder("Timeout while ")).Append((isSet) ? "set limiter" : "get limiter").ToString());

                    if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                    dateNow = DateTime.Now;
                    // The wait between polls is half of sleepNext, slept in 500 ms steps so
                    // cancellation is noticed quickly. For example, a sleepNext of 5000 gives
                    // about five sleeps.
                    while ((DateTime.Now - dateNow).TotalMilliseconds < sleepNext / 2)
                    {
                        Thread.Sleep(500);

                        if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);
                    }

                    if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);
                }

                // A fixed 2-second pause separates task completion from reading the per-meter
                // results.
                Thread.Sleep(2000);

                // The return inside the foreach ends the method after the first instance in data.
                // With an empty data array, this loop repeats until totalWaitSec has passed and
                // the timeout below is thrown.
                do
                {
                    // Read results additionally request the limiter and disconnect_control objects
                    // that the parsing below reads.
                    string reqString =  ((isSet) ? 
                        "{'filters': {'limit': 'stream', 'fields': ['logical_device_name','state','error'] }}" : 
                        "{'filters': {'limit': 'stream', 'fields': ['logical_device_name','state','error','limiter','disconnect_control'] }}");
            
                    foreach (dynamic m in data)
                    {
                        // skip counts responses without data for this instance. It is not reset by
                        // pending re-queries, so the third such response throws: skip 1 and 2
                        // retry, 3 throws.
                        int skip = 0;
                        while (true)
                        {
                            if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                            if (!SendRequest(apiUrl, 
                                string.Format("user-tasks/instances/{0}/meter-instances/search", m["id"]), 
                                cPOST, reqString, out rc))
                                throw new Exception(rc);

                            if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                            dynamic meterRes = JsonFixer.DeserializeSafe<dynamic>(rc);
                            dynamic meterData = meterRes?["data"];
                            if (meterData == null)
                            {
                                skip++;
                                if (skip <= 2)
                                    continue;
                                else
                                    throw new Exception((new StringBuilder("No 'data' found in ")).Append((isSet) ? "SetLimiter" : "GetLimiter").Append(" response 2").ToString());
                            }

                            // pending marks that some meter is not yet in a final state. When it
                            // is set, the whole meter list for this instance is fetched again
                            // after a wait.
                            bool pending = false;
                            foreach (dynamic item in meterData)
                            {
                                string m_state = item["state"]?.ToString()?.ToLower();
                                // States are lowercased and a meter counts as final when it is
                                // excluded, completed, or any state starting with "finished". The
                                // first non-final meter stops the scan.
                                if (m_state != cExcluded &&
                                    m_state != cCompleted &&
                                    !m_state.StartsWith("finished"))
                                {
                                    if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                                    dateNow = DateTime.Now;
                                    // A full sleepNext wait, in 500 ms steps, precedes re-querying
                                    // the meter list.
                                    while ((DateTime.Now - dateNow).TotalMilliseconds < (sleepNext))
                                    {
                                        Thread.Sleep(500);

                                        if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);
                                    }

                                    if (cts != null && cts.IsCancellationRequested) throw new OperationCanceledException(cts.Token);

                                    // The overall budget also bounds waiting for meter states. It
                                    // is measured from the same start as the progress polling.
                                    if ((DateTime.Now - dateTimeStart).TotalSeconds > totalWaitSec)
                                        throw new Exception((new StringBuilder("Timeout while ")).Append((isSet) ? "set limiter" : "get limiter").ToString());

                                    pending = true;
                                    break;
                                }

                                cApiLimiter l;
                                if (isSet == false)
                                {
                                    dynamic limiter = item["limiter"];
                                    dynamic monitoredValue;
                                    // A limiter object with no values is treated as absent, so
                                    // neither thresholds nor monitored_value are filled.
                                    if (limiter != null && !((JToken)limiter).HasValues)
                                    {
                                        limiter = null;
                                        monitoredValue = null;
                                    }
                                    else
                                        monitoredValue = limiter["monitored_value"];

                                    dynamic disconnectControl = item["disconnect_control"];

                                    // Disconnect-control fields are copied only when that token
                                    // has values; otherwise they stay null.
                                    l = new cApiLimiter()
                                    {
                                        ln = item["logical_device_name"]?.ToString(),
                                        state = m_state,
                                        error = item[cError]?.ToString(),
                                        output_state = ((JToken)disconnectControl).HasValues ? disconnectControl["output_state"]?.ToString() : null,
                                        control_state = ((JToken)disconnectControl).HasValues ? disconnectControl["control_state"]?.ToString() : null,
                                        control_mode = ((JToken)disconnectControl).HasValues ? disconnectControl["control_mode"]?.ToString() : null,
                                    };

                                    // The monitored OBIS reference is kept as strings, exactly as
                                    // received.
                                    if (monitoredValue != null)
                                    {
                                        l.monitored_value = new cApiObis()
                                        {
                                            class_id = monitoredValue?["class_id"]?.ToString(),
                                            logical_name = monitoredValue?["logical_name"]?.ToString(),
                                            attribute_index = monitoredValue?["attribute_index"]?.ToString(),
                                        };
                                    }

                                    // Thresholds and durations use Int32.Parse, so a missing or
                                    // non-integer value throws and aborts the whole job.
                                    // emergency_profile_active is lowercased before Boolean.Parse.
                                    if (limiter != null && ((JToken)limiter).HasValues)
                                    {
                                        l.threshold_active = Int32.Parse(limiter?["threshold_active"]?.ToString());
                                        l.threshold_normal = Int32.Parse(limiter?["threshold_normal"]?.ToString());
                                        l.threshold_emergency = Int32.Parse(limiter?["threshold_emergency"]?.ToString());
                                        l.min_over_threshold_duration = Int32.Parse(limiter?["min_over_threshold_duration"]?.ToString());
                                        l.min_under_threshold_duration = Int32.Parse(limiter?["min_under_threshold_duration"]?.ToString());
                                        l.emergency_profile_active = Boolean.Parse(limiter?["emergency_profile_active"]?.ToString()?.ToLower());
                                    }
                                }
                                else
                                {
                                    // Set results carry only the device name, final state and
                                    // error text.
                                    l = new cApiLimiter()
                                    {
                                        ln = item["logical_device_name"]?.ToString(),
                                        state = m_state,
                                        error = item[cError]?.ToString(),
                                    };
                                }

                                lims.Add(l);
                            }

                            // A pending meter restarts the query for the same instance after the
                            // wait above.
                            if (pending)
                                continue;

                            break;
                        }

                        // The result list is returned once the first instance has only final meter
                        // states.
                        return lims;
                    }
                } while ((DateTime.Now - dateTimeStart).TotalSeconds <= totalWaitSec);

                // This is reached only when the outer loop ran out of time without any instance to
                // process.
                throw new Exception((new StringBuilder("Timeout while ")).Append((isSet) ? "set limiter" : "get limiter").ToString());
            }
            else
                throw new Exception(rc);
        }
    }
}
