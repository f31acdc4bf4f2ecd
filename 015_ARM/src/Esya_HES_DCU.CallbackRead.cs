/*
 * Requests one kind of meter data for every channel through an HTTP API, then waits for the
 * results to arrive as jobs and turns them into SQL calls. The first pass over Channels picks a
 * start time and a request code per channel. It posts a job whose results go to CallbackUrl and
 * registers the job name with addJob when the API answers success. Between the passes the method
 * polls getWaitJobCount once a second for up to CallbackTimeout seconds. The second pass reads
 * whatever result strings JobList holds, filters samples by the per-channel start time kept in
 * chStart, and builds AddToData and AddToQuality statements that run in batches through
 * queryResult and ExecSqlsDesc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace ARM
{
    public partial class Esya_HES_DCU : MeterDevice
    {

        #region esya
        /// <summary>
        /// The call blocks for the HTTP requests plus the wait loop, up to CallbackTimeout seconds.
        /// Results that have not arrived by then are dropped when JobList is cleared at the end.
        /// </summary>
        private void readDataOld(jDataType dType)
        {
            string mRespString = null;
            dynamic json = null;
            string mReqBody = @"";
            // Ends up holding the start time of the last channel that reached the date choice. The
            // result loop falls back to it for a channel with no entry in chStart. Stays MinValue
            // if no channel got that far.
            DateTime vmsgTime = DateTime.MinValue;

            List<string> snapValues = new List<string>();
            // Start time actually requested, keyed by the Channel object, so each meter's samples
            // are filtered by its own lower bound rather than by whatever vmsgTime ended at.
            Dictionary<Channel, DateTime> chStart = new Dictionary<Channel, DateTime>();
            DateTime ts; double pv;
            foreach (var ch in Channels) //проходим циклом по каналам
            {
                // A channel is skipped when none of its flags asks for this data type; Hours
                // counts as wanted if either needGR or needGRPok is set. Types not listed here,
                // such as Instant, fall to the final else below and are skipped there.
                if (((dType == jDataType.Daily) && (ch.needAU == false))
                    || ((dType == jDataType.Hours) && (ch.needGR == false) && (ch.needGRPok == false))
                    || ((dType == jDataType.Cur) && (ch.needCur == false))
                    || ((dType == jDataType.Events) && (ch.needSOB == false))
                    || ((dType == jDataType.Snap) && (ch.needParam == false)))
                    continue;

                // An exception for one channel is logged in the catch below and the loop moves on
                // to the next channel.
                try
                {
                    string oRequest;
                    if (dType == jDataType.Daily)
                    {
                        vmsgTime = GetLastDataBillingV2(ch.idSlaveMeter);
                        // Archives already loaded up to midnight today or later need no request.
                        // Example: last billing yesterday 00:00 gives a request from yesterday to
                        // tomorrow 00:00; last billing today 00:00 skips the channel.
                        if (vmsgTime >= DateTime.Today)
                            continue;
                        oRequest = "1.0.99.2.0.255";
                        WWErrors.ToConsole($"SN-{ch.serial} : {Properties.CommonResource.logLoadArchiveDataFromDate.Trim()} {vmsgTime}");
                    }
                    else if (dType == jDataType.Hours)
                    {
                        vmsgTime = GetLastDataGrPokazV2(ch.idSlaveMeter);
                        // Compared with the current time rather than midnight, so a profile loaded
                        // up to earlier today is still requested.
                        if (vmsgTime >= DateTime.Now)
                            continue;
                        oRequest = "1.0.99.1.0.255";
                        WWErrors.ToConsole($"SN-{ch.serial} : {Properties.CommonResource.logLoadProfileDataFromDate.Trim()} {vmsgTime}");
                    }
                    else if ((dType == jDataType.Cur) || (dType == jDataType.Snap))
                    {
                        // Current values and snapshots are asked for from midnight today.
                        vmsgTime = DateTime.Today;
                        oRequest = "1.0.94.91.0.255";
                    }
                    else if (dType == jDataType.Events)
                    {
                        vmsgTime = GetLastDataJurnalV2(ch.idSlaveMeter);
                        // The empty request code makes the check below skip the channel, so no job
                        // is sent for events.
                        oRequest = "";
                    }
                    else
                        continue;

                    if (String.IsNullOrEmpty(oRequest))
                        continue;

                    // Recorded only for channels that really get a request; the result loop uses
                    // it as the lower bound for samples.
                    chStart[ch] = vmsgTime;
                    string jobName = makeJobName();
                    // The request window runs from the chosen start to midnight tomorrow, and
                    // results are reported to CallbackUrl under jobName.
                    mReqBody = MakeRequestBody(jobName, CallbackUrl, ch.serial.ToString(), oRequest, vmsgTime, DateTime.Today.AddDays(1));
                    if (SendRequest(ApiUrl, "", cPOST, mReqBody, out mRespString))
                    {
                        try
                        {
                            json = JsonConvert.DeserializeObject(mRespString);
                        }
                        catch
                        {
                            // An unparseable reply is treated like a failed one: the job is not
                            // registered and nothing waits for it.
                            json = null;
                        }
                        // Through short-circuit &&, addJob runs only after a success status; a job
                        // that addJob refuses is neither logged nor waited for. useDump only
                        // controls the log line.
                        if (json != null && json["status"] != null && json["status"].ToString() == "success" && addJob(jobName))
                            if (useDump)
                            {
                                WWErrors.ToConsole($"Add job {jobName} meter={ch.serial}");
                            }
                    }
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole($"{Properties.CommonResource.logErrDataParse.Trim()} ({ch.serial}) :{ex.Message}");
                }
            }
            int pause = CallbackTimeout;
            WWErrors.ToConsole($"Wait for jobs results (timeout={pause} sec)...");
            // Stops as soon as no jobs are pending, otherwise after CallbackTimeout one-second
            // sleeps; a zero or negative timeout skips waiting.
            for (; getWaitJobCount() > 0 && pause > 0; pause--)
            {
                Thread.Sleep(1000);
            }


            // The read-and-clear below runs under a lock on JobList, so code that takes the same
            // lock cannot change entries between enumeration and Clear.
            lock (JobList)
            {
                WWErrors.ToConsole($"Jobs count={JobList.Count()}, with results={JobList.Count(x => x.Value != null)}");

                foreach (KeyValuePair<string, string> job in JobList) //проходим циклом по опросам
                {
                    // A null value means no result arrived for that job before the wait ended; it
                    // adds no rows.
                    if (job.Value != null)
                    {
                        try  //парсим ответ
                        {
                            json = JsonConvert.DeserializeObject(job.Value);

                            // Expected shape: jobMeterStatusResponse.meters[], each with status,
                            // meterId and response.samples[].meterjson.
                            dynamic jsonRes = json["jobMeterStatusResponse"]["meters"];
                            foreach (dynamic meter in jsonRes)
                            {
                                ulong mSer = 0uL;
                                // Meters that failed or whose meterId is not a ulong are skipped,
                                // as is a successful meter whose serial matches no channel.
                                if (meter["status"].ToString() == "SUCCESS" && ulong.TryParse(meter["meterId"].ToString(), out mSer))
                                {
                                    Channel channel = Channels.Find(x => x.serial == mSer); //по серийному номеру находим канал
                                    if (channel != null)
                                    {
                                        DateTime chFrom;
                                        // A channel with no recorded start takes vmsgTime as left
                                        // by the request loop.
                                        if (!chStart.TryGetValue(channel, out chFrom))
                                            chFrom = vmsgTime;
                                        dynamic jsonValue = meter["response"]["samples"];
                                        foreach (var dataUnit in jsonValue)
                                        {
                                            dynamic meterJson = dataUnit["meterjson"];
                                            // meterjson may be an array of readings or a single
                                            // object; a single object is handled as an array of
                                            // one.
                                            int count = meterJson is JArray ? ((JArray)meterJson).Count : 1;
                                            for (int i = 0; i < count; i++)
                                            {
                                                dynamic jo = meterJson is JArray ? meterJson[i] : meterJson;
                                                // The lower bound is the start date this meter's
                                                // channel was requested from. Samples
                                                // dated in the future are rejected.
                                                if (JsonToDate(jo["ts"], dType, out ts) && ts >= chFrom && ts <= DateTime.Now)
                                                {
                                                    switch (dType)
                                                    {
                                                        case jDataType.Instant:
                                                        case jDataType.Cur:
                                                            {
                                                                // Three-phase channels add neither energy nor
                                                                // quality rows in this branch.
                                                                if (channel.phase3)
                                                                    break;

                                                                // Each row is added only when getValue returns true,
                                                                // so a field it rejects just leaves that row out.
                                                                if (channel.needCur)
                                                                {
                                                                        
                                                                    //кВтч в Втч получ.
                                                                    if (getValue(jo["wh_exp"], out pv, 1000))
                                                                    {
                                                                        // The two energy rows differ only in the sixth
                                                                        // value, 1 for wh_exp and 2 for wh_imp, and both go
                                                                        // under the channel's idSlaveFider.
                                                                        snapValues.Add(MainVar.MakeExecSQL("AddToData",
                                                                                $"{channel.idSlaveFider},'{ts.ToString(MainVar.cDTime)}',{pv},1,1,1,8,0,255,1,0"));
                                                                    }
                                                                    
                                                                    //кВтч в Втч отдан
                                                                    if (getValue(jo["wh_imp"], out pv, 1000))
                                                                    {
                                                                        snapValues.Add(MainVar.MakeExecSQL("AddToData",
                                                                                $"{channel.idSlaveFider},'{ts.ToString(MainVar.cDTime)}',{pv},1,1,2,8,0,255,1,0"));
                                                                    }

                                                                }
                                                                // Quality rows also need needParam, so a channel
                                                                // with only needCur stops after the energy rows.
                                                                if (!channel.needParam)
                                                                    break;

                                                                double vol;
                                                                // Quality rows go under the device-level idFider,
                                                                // not the channel, with a parameter code: 1 for
                                                                // w_imp (scale 1000), 7 for freq, 11 for v and 8 for
                                                                // i_p (scale 10 each).
                                                                if (getValue(jo["w_imp"], out vol, 1000))
                                                                {
                                                                    snapValues.Add(MainVar.MakeExecSQL("AddToQuality",
                                                                            $"{idFider},'{ts.ToString(MainVar.cDTime)}',1,{vol}"));

                                                                }

                                                                if (getValue(jo["freq"], out vol, 10))
                                                                {
                                                                    snapValues.Add(MainVar.MakeExecSQL("AddToQuality",
                                                                                $"{idFider},'{ts.ToString(MainVar.cDTime)}',7,{vol}"));
                                                                }
                                                                if (getValue(jo["v"], out vol, 10))
                                                                {
                                                                    snapValues.Add(MainVar.MakeExecSQL("AddToQuality",
                                                                                $"{idFider},'{ts.ToString(MainVar.cDTime)}',11,{vol}"));
                                                                }
                                                                if (getValue(jo["i_p"], out vol, 10))
                                                                {
                                                                    snapValues.Add(MainVar.MakeExecSQL("AddToQuality",
                                                                                $"{idFider},'{ts.ToString(MainVar.cDTime)}',8,{vol}"));
                                                                }
                                       
                                                                break;
                                                            }
                                                        case jDataType.Daily:
                                                            {
                                                                // drMeter is a bit mask: 0x01 writes wh_exp as zone
                                                                // 1, 0x02 wh_imp as zone 2, 0x04 the sum
                                                                // varh_q1+varh_q2 as zone 3 and 0x08 varh_q3+varh_q4
                                                                // as zone 4, the last two only on three-phase
                                                                // channels. Example: drMeter 0x05 on a single-phase
                                                                // meter gives only the zone 1 row.
                                                                if ((channel.drMeter & 0x01) == 0x01)
                                                                {
                                                                    var ddd = jo["wh_exp"];
                                                                    if (ddd != null)
                                                                    {
                                                                        int zone = 1;
                                                                        snapValues.Add(MainVar.MakeExecSQL("AddToData",
                                                                                $"{channel.idSlaveFider},'{ts.ToString(MainVar.cDTime)}',{Convert.ToDouble(ddd)},1,1,{zone},8,0,255,1,0"));
                                                                    }

                                                                }

                                                                if ((channel.drMeter & 0x02) == 0x02)
                                                                {
                                                                    var ddd = jo["wh_imp"];
                                                                    if (ddd != null)
                                                                    {
                                                                        int zone = 2;
                                                                        snapValues.Add(MainVar.MakeExecSQL("AddToData",
                                                                                $"{channel.idSlaveFider},'{ts.ToString(MainVar.cDTime)}',{Convert.ToDouble(ddd)},1,1,{zone},8,0,255,1,0"));
                                                                    }
                                                                }

                                                                if (channel.phase3 && (channel.drMeter & 0x04) == 0x04)
                                                                {
                                                                    var q1 = jo["varh_q1"];
                                                                    var q2 = jo["varh_q2"];
                                                                    // Both quadrants must be present; the row holds
                                                                    // their sum, so q1 = 2.5 and q2 = 1.0 give 3.5.
                                                                    if ((q1 != null) && (q2 != null))
                                                                    {
                                                                        int zone = 3;
                                                                        snapValues.Add(MainVar.MakeExecSQL("AddToData",
                                                                                $"{channel.idSlaveFider},'{ts.ToString(MainVar.cDTime)}',{Convert.ToDouble(q1) + Convert.ToDouble(q2)},1,1,{zone},8,0,255,1,0"));
                                                                    }
                                                                }

                                                                if (channel.phase3 && (channel.drMeter & 0x08) == 0x08)
                                                                {
                                                                    var q3 = jo["varh_q3"];
                                                                    var q4 = jo["varh_q4"];
                                                                    if ((q3 != null) && (q4 != null))
                                                                    {
                                                                        int zone = 4;
                                                                        snapValues.Add(MainVar.MakeExecSQL("AddToData",
                                                                                $"{channel.idSlaveFider},'{ts.ToString(MainVar.cDTime)}',{Convert.ToDouble(q3) + Convert.ToDouble(q4)},1,1,{zone},8,0,255,1,0"));
                                                                    }
                                                                }

                                                                break;
                                                            }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A parse error abandons the rest of this job's meters, but rows
                            // already built for it stay in snapValues and are still written below.
                            json = null;
                        }


                    }
                    // Rows are flushed after each job, so each ExecSqlsDesc call handles one job's
                    // statements. GetAuOK is set once a batch has been passed on, and clearing the
                    // list lets the next job start empty.
                    if (snapValues.Count > 0)
                    {
                        queryResult = snapValues.ToArray();
                        ExecSqlsDesc(queryResult.Length);
                        GetAuOK = true;
                        snapValues.Clear();
                    }
                }
                // Every job is dropped, answered or not, so the next call starts with an empty
                // list.
                JobList.Clear();
            }

            // Final flush for any rows still pending once the lock is released, with the same
            // steps as the per-job flush.
            if (snapValues.Count > 0)
            {
                queryResult = snapValues.ToArray();
                ExecSqlsDesc(queryResult.Length);
                GetAuOK = true;
            }

        }
        #endregion
    }
}
