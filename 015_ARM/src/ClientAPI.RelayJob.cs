/*
 * Runs a relay (disconnect control) job through a remote task API for a set of meters, either
 * reading the relay state or setting it, and returns one record per meter. relayInternalFunc posts
 * a user task, or resumes one whose id is already known. It polls the task's instances until
 * progress reaches 100, then polls the instance's meter results until every meter is in a final
 * state. Cancellation through the mass task's token source is checked around each request and
 * every 500 ms while waiting. One clock, started after the task is accepted, limits both polling
 * phases to totalWaitSec, and a failed request throws with the response text.
 */
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using ICSharpCode.SharpZipLib.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ARM
{
    public partial class ClientAPI
    {
        /// <summary>
        /// A set call with no valid target state returns an empty list; otherwise the method
        /// returns the meter results or throws. Passing idOnDCU skips task creation and polls that
        /// existing task. Passing UpdateIdFunc together with task and dcuId lets the id of a newly
        /// created task be saved, so a later call can resume it.
        /// </summary>
        private List<cApiDisconnectControl> relayInternalFunc(bool isSet, cApiDisconnectControl dcSet = null, List<string> meterList = null, UpdateIdFuncDelegate UpdateIdFunc = null, cMassTask task = null, int? dcuId = null, int? idOnDCU = null)
        {
            int res;
            string html = null;
            dynamic data = null;

            List<cApiDisconnectControl> ret = new List<cApiDisconnectControl>();
            // -1 means no target state; for a read it stays -1 and is not used.
            int newState = -1;
            if (isSet && dcSet != null && dcSet.output_state == cConnected) newState = 1;
            else if (isSet && dcSet != null && dcSet.output_state == cDisconnected) newState = 0;
            // A set call sends nothing when dcSet is null or its output_state is neither
            // cConnected nor cDisconnected.
            if (isSet && newState != 0 && newState != 1) return ret;

            // The control mode defaults to 4 unless dcSet supplies a non-empty one; read calls
            // never send it.
            string controlMode = "4";
            if (isSet && dcSet != null && !string.IsNullOrEmpty(dcSet.control_mode)) controlMode = dcSet.control_mode;

            // Builds the quoted meter list, so meters A and B give 'A', 'B'. Without meterList,
            // the ln of every channel is used.
            string metersString = meterList == null ? string.Join(", ", Channels.Select(c => "'" + c.ln + "'")) : string.Join(", ", meterList.Select(s => "'" + s + "'"));
            // The timestamp is in UTC ISO 8601 form with milliseconds and a Z suffix; it fills
            // run_at with the current moment.
            string ts = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            // Both bodies are single-quoted JSON templates whose placeholders are replaced. The
            // set body adds output_state, taken from the cConnected or cDisconnected constant, and
            // control_mode, which is inserted without quotes.
            string postData = isSet ? "{ \r\n'description': 'EC set relay', \r\n'priority': 1, \r\n'run_at': 'DATE', \r\n'timeout': TIMEOUT, \r\n'meters': [ METERS ],\r\n'retries': 0, \r\n'output_state': 'NEWSTATE', \r\n'control_mode': CMODE\r\n}"
                    .Replace("METERS", metersString)
                    .Replace("DATE", ts)
                    .Replace("NEWSTATE", newState == 1 ? cConnected : cDisconnected)
                    .Replace("CMODE", controlMode)
                    .Replace("TIMEOUT", totalWaitSec.ToString())
                    .Replace("TIMEOUT", totalWaitSec.ToString())
                : "{ \r\n'description': 'EC read relay', \r\n'priority': 1, \r\n'run_at': 'DATE', \r\n'timeout': TIMEOUT, \r\n'meters': [ METERS ],\r\n'retries': 0\r\n}"
                    .Replace("METERS", metersString)
                    .Replace("DATE", ts)
                    .Replace("TIMEOUT", totalWaitSec.ToString())
                    .Replace("TIMEOUT", totalWaitSec.ToString());
            string url = isSet ? "user-tasks/meter-disconnect-control-parametrization" : "user-tasks/meter-disconnect-control-read";

            var cts = task?.cts;
            if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

            // With a known idOnDCU the POST is short-circuited and html stays null, so the reply
            // parsing below is skipped.
            if (idOnDCU != null || SendRequest(apiUrl, url, cPOST, postData, out html))
            {
                if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

                if (idOnDCU == null)
                {
                    try { data = JsonConvert.DeserializeObject(html); } catch { data = null; }
                }
                // A new task is accepted only if the reply has an id and a state equal to created,
                // compared without case; any other reply throws with the raw text.
                if (!(idOnDCU != null || (data?.id != null && data?.state?.ToString()?.ToLower() == "created")))
                    throw new Exception(html);

                // waitStart starts the timeout clock for both the progress and result phases.
                var waitStart = DateTime.Now;
                dynamic id = idOnDCU != null ? idOnDCU : data?.id;
                // The id is written back only when it parses as an integer. From then on idOnDCU
                // holds it, and the filters below use it.
                if (idOnDCU == null && UpdateIdFunc != null && task != null && dcuId != null && id != null)
                {
                    if (int.TryParse(id.ToString(), out res))
                    {
                        idOnDCU = res;
                        UpdateIdFunc(task, dcuId.Value, res);
                    }
                }
                // The 2 s pause happens only for a new task whose id could not be stored, so the
                // id is known only from the reply.
                if (idOnDCU == null)
                    Thread.Sleep(2000);
                logger?.ToLog($"Task id on DCU = {(id == null ? "null" : (object)id.ToString())} (idOnDCU = {(idOnDCU == null ? "null" : idOnDCU.ToString())}) on DcuId in DB={dcuId} and TaskId in DB={task?.id}...");

                dynamic progress = null;
                do
                {
                    if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

                    // The filter looks up the instances of this task by task_id; ID is replaced
                    // with the stored id or, failing that, the reply id.
                    string filter = "{'filters': {'limit': 'stream', 'where': {'task_id': {'eq': ID}},'fields': ['id','progress','state_type']}}";
                    if (SendRequest(apiUrl, "user-tasks/instances/search", cPOST, filter.Replace("ID", idOnDCU == null ? id?.ToString() : idOnDCU.ToString()), out html))
                    {
                        if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

                        try { data = JsonConvert.DeserializeObject(html); } catch { data = null; }
                        if (data?.data == null)
                            throw new Exception("No 'data' found in " + (isSet ? "SetRelay" : "GetRelay") + " response");
                    }
                    else throw new Exception(html);
                    progress = data?.data;
                    float prog = 0;
                    int state = 0;
                    // Only the first instance's progress and state_type are read. An empty array
                    // or a progress value that does not parse leaves prog at 0, so polling
                    // continues.
                    if ((progress as JArray).Count > 0 && float.TryParse(progress[0]?.progress?.ToString(), out prog))
                    {
                        task?.updateProgressFunc?.Invoke(task, dcuId, idOnDCU, prog);
                        // A state_type above 2 ends the job with a cancel message in the active
                        // language.
                        if (int.TryParse(progress[0]?.state_type?.ToString(), out state) && state > 2)
                        {
                            throw new Exception(MainVar.ToLang(Config.Instance.activeLanguage, "Завдання на DCU було перервано користувачем", "Task on DCU was canceled by user", "Задание на ДЦУ било прервано пользователем"));
                        }
                    }
                    if (prog >= 100)
                    {
                        break;
                    }
                    // The timeout is measured from waitStart, not from the last poll.
                    if ((DateTime.Now - waitStart).TotalSeconds > totalWaitSec)
                    {
                        throw new Exception("Timeout while " + (isSet ? "set relay" : "get relay") + " state");
                    }
                    if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);
                    var t = DateTime.Now;
                    // Waits half of sleepNext in 500 ms steps, so cancellation is noticed within
                    // about half a second; with sleepNext 4000 this is about four sleeps.
                    while ((DateTime.Now - t).TotalMilliseconds < sleepNext / 2) { Thread.Sleep(500); if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token); }
                }
                while (cts?.IsCancellationRequested != true);
                if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

                // Pauses 2 s after progress reaches 100, before the per-meter results are read.
                Thread.Sleep(2000);

                do
                {
                    string discConStr = "{'filters': {'limit': 'stream', 'fields': ['logical_device_name','state','error','disconnect_control'] }}";
                    // progress still holds the instance array from the last poll. The method
                    // returns after the first instance, so only that instance's meters are
                    // reported.
                    foreach (dynamic item in progress)
                    {
                        // retry counts only replies without data and is not reset when a pass
                        // repeats because meters are still pending.
                        int retry = 0;
                        bool repeat;
                        do
                        {
                            repeat = false;
                            if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

                            if (SendRequest(apiUrl, string.Format("user-tasks/instances/{0}/meter-instances/search", (object)item.id), cPOST, discConStr, out html))
                            {
                                if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

                                dynamic jo = JsonFixer.DeserializeSafe<object>(html);
                                dynamic output = jo?.data;
                                // An empty reply is retried: the third one throws because retry
                                // reaches 3, which is greater than 2. continue jumps to the while
                                // test with repeat set, so the same instance is queried again.
                                if (output == null)
                                {
                                    retry++;
                                    if (retry > 2)
                                        throw new Exception("No 'data' found in " + (isSet ? "SetRelay" : "GetRelay") + " response 2");
                                    repeat = true;
                                    continue;
                                }
                                foreach (dynamic meter in output)
                                {
                                    string state = meter?.state?.ToString()?.ToLower();
                                    // The final states are cExcluded, cError, cCompleted and any
                                    // state starting with finished. A single meter in another
                                    // state makes the whole list be fetched again after waiting
                                    // sleepNext.
                                    if (state != cExcluded && state != cError && state != cCompleted && !state.StartsWith("finished"))
                                    {
                                        if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);
                                        var t = DateTime.Now;
                                        while ((DateTime.Now - t).TotalMilliseconds < sleepNext) { Thread.Sleep(500); if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token); }
                                        if (cts?.IsCancellationRequested == true) throw new OperationCanceledException(cts.Token);

                                        if ((DateTime.Now - waitStart).TotalSeconds > totalWaitSec)
                                        {
                                            throw new Exception("Timeout while " + (isSet ? "set relay" : "get relay") + " state");
                                        }
                                        // Results already collected in this pass are dropped, so
                                        // the next pass rebuilds the list from scratch without
                                        // duplicates.
                                        ret.Clear();
                                        repeat = true;
                                        break;
                                    }
                                    else
                                    {
                                        // A read job reports the current relay values directly,
                                        // while a set job reports them under before and after. An
                                        // empty disconnect_control leaves all fields null.
                                        // HasValues through JToken: under Mono a dynamic JObject's members are only its JSON keys.
                                        var discCon = meter?.disconnect_control;
                                        cApiDisconnectControl dc;
                                        if (!isSet)
                                        {
                                            dc = new cApiDisconnectControl
                                            {
                                                ln = (string)meter?.logical_device_name?.ToString(),
                                                state = state,
                                                error = (string)meter[cError]?.ToString(),
                                                output_state = (string)(((JToken)discCon).HasValues ? discCon.output_state?.ToString() : null),
                                                control_state = (string)(((JToken)discCon).HasValues ? discCon.control_state?.ToString() : null),
                                                control_mode = (string)(((JToken)discCon).HasValues ? discCon.control_mode?.ToString() : null)
                                            };
                                        }
                                        else
                                        {
                                            // For a set job, the current fields come from after
                                            // and the before_ fields come from before.
                                            dc = new cApiDisconnectControl
                                            {
                                                ln = (string)meter?.logical_device_name?.ToString(),
                                                state = state,
                                                error = (string)meter[cError]?.ToString(),
                                                output_state = (string)(((JToken)discCon).HasValues ? discCon.after.output_state?.ToString() : null),
                                                control_state = (string)(((JToken)discCon).HasValues ? discCon.after.control_state?.ToString() : null),
                                                control_mode = (string)(((JToken)discCon).HasValues ? discCon.after.control_mode?.ToString() : null),
                                                before_output_state = (string)(((JToken)discCon).HasValues ? discCon.before.output_state?.ToString() : null),
                                                before_control_state = (string)(((JToken)discCon).HasValues ? discCon.before.control_state?.ToString() : null),
                                                before_control_mode = (string)(((JToken)discCon).HasValues ? discCon.before.control_mode?.ToString() : null),
                                            };
                                        }
                                        ret.Add(dc);
                                    }
                                }
                            }
                            else throw new Exception(html);
                        }
                        while (repeat);
                        // Reached once a pass finds every meter of the instance in a final state.
                        return ret;
                    }
                }
                while ((DateTime.Now - waitStart).TotalSeconds <= totalWaitSec);

                // Reached only when the outer loop passes the shared deadline without returning.
                throw new Exception("Timeout while " + (isSet ? "set relay" : "get relay") + " state");
            }
            else throw new Exception(html);
        }
    }
}
