/*
 * Reads a device that answers a text command with a comma-separated line of counters, and stores
 * one value per configured channel. HandShake only loads the Channels2 list and succeeds when it
 * is non-empty, so there is no device exchange until LoadProfileData sends "meter" plus a line
 * feed and reads up to the next line feed. Each counter is divided by the channel factor, offset
 * by a start value from t_schetparam and written as a current value. Near an interval boundary it
 * is also written as interval and day records. GetTime returns the local clock, and the time
 * cannot be set.
 */
using System;
using System.ServiceProcess;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Management;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ARM
{
    public class We826T216 : MeterDevice
    {
        public We826T216(IDataReader myRead, Connect con) : base(myRead, con)
        {
            this.useTimeRequest = false;
        }
        /// <summary>
        /// Reads single bytes with timeout tm, at most 1024 of them, until byte 13 or 141, then
        /// reads and drops one more byte. Each byte is appended as its decimal number text, and any
        /// read error ends the loop and returns what was gathered.
        /// </summary>
        string ReadLine(uint tm)
        {
            string retStr = "";
            int i;
            try
            {
                byte[] buf = new byte[1];
                for (i = 0; i < 1024; i++)
                {
                    comPort.Read(tm, buf, 1, false);
                    if (buf[0] == 141 || buf[0] == 13)
                    {
                        comPort.Read(tm, buf, 1, false);
                        break;
                    }
                    retStr += buf[0].ToString();
                }
            }
            catch { }
            return retStr;
        }
        public override void HandShake(int repeat)
        {
            try
            {
                // Once handshake is set it is kept, so the channel list is loaded only once per
                // object.
                if (handshake)
                    return;
                LoadChannels2();
                if (this.Channels2.Count == 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }
                handshake = true;
            }
            catch (Exception e)
            {
                string strMess = Capt + Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(e, true, true, strMess);
            }
        }        
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }
        public override void SetTime(DateTime newTime)
        {
        }
        public override void LoadArchiveData()
        {
        }
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrentData, this);
            try
            {
                byte[] buf3 = { (byte)'m', (byte)'e', (byte)'t', (byte)'e', (byte)'r', (byte)(10) };
                comPort.Write(buf3, 0, buf3.Length);
                // The reply is read up to the terminating byte 10; an empty reply aborts the load
                // with an exception.
                string response = comPort.Read(useDump, this.ReadTimeout, false, (int)this.ReadTimeout / 10, (byte)(10));
                if (string.IsNullOrEmpty(response))
                {
                    throw new Exception(Properties.CommonResource.logNoAnswer);
                }
                DateTime tmNow = DateTime.Now;
                List<string> sqlList = new List<string>();
                // The reply is a comma-separated list, and channel N takes the Nth field
                // (1-based). Empty fields are kept, so a missing value leaves only its own channel
                // unread.
                string[] arrParams = response.Split(new string[] { "," }, StringSplitOptions.None);
                foreach (Channel2 ch in Channels2)
                {
                    // Channels numbered past the reply's field count are skipped, and a field that
                    // is not an integer leaves its channel unwritten.
                    if (ch.channel <= arrParams.Length)
                    {
                        Double val = 0;
                        int Count = 0;
                        if (int.TryParse(arrParams[ch.channel - 1], out Count))
                        {
                            // Example: count 1500 with koef 1000 gives 1.5, and a stored start
                            // value of 100 for the slave meter makes it 101.5.
                            val = ((Double)Count) / ch.koef;
                            object myReadScal = SQLQuery.SelectScalar(string.Format("select val from t_schetparam where paramname='VAL_POKAZ_START1' and idschet={0}", ch.idSlaveMeter), DBToolKit.sqlConn);
                            if (myReadScal != null)
                            {
                                Double valStart = 0;
                                if (double.TryParse(myReadScal.ToString(), out valStart))
                                    val += valStart;
                            }
                            // The time is rounded to the channel period, and Point numbers periods
                            // from midnight starting at 1, e.g. period 30 at 10:30 gives 630/30+1
                            // = 22, while midnight gives 1.
                            DateTime gr1 = tmNow.RoundToNearest(new TimeSpan(0, ch.period, 0));
                            int Point = (gr1.Hour * 60 + gr1.Minute) / ch.period + 1;
                            sqlList.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + tmNow.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + ch.channelDr + ", 8, 0, 255, 100, 0"));
                            // Only within 5 minutes of that boundary is an interval record (kind
                            // 30, with Point) written at the boundary time. At Point 1 a kind 8
                            // record at midnight is added too, and the flags report that interval
                            // and daily data were obtained.
                            if (Math.Abs((gr1 - tmNow).TotalMinutes) < 5)
                            {
                                sqlList.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + gr1.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + ch.channelDr + ", 30, 0, 255 ,100," + Point));
                                GetGrPOK = true;
                                OnlyCurrent = true;
                                if (Point == 1)
                                {
                                    sqlList.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + gr1.ToString(MainVar.cDTime) + "', " + val.ToString("F5") + ", 1, 1, " + ch.channelDr + ", 8, 0, 255 ,100,0"));
                                    GetAuOK = true;
                                }
                            }
                        }
                    }
                }
                // SQL runs only if at least one channel produced a value.
                if (sqlList.Count > 0)
                {
                    queryResult = sqlList.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception e)
            {
                string strMess = Capt + Properties.CommonResource.cLoadCurrentError;
                throw WWErrors.CatchException(e, true, true, strMess);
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
