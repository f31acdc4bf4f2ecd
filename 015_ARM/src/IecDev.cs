/*
 * Drives a meter device over IEC 60870-5-104. The constructor reads the device parameters, loads
 * channels and deletes quality records older than the retention interval. HandShake starts a
 * master session on the device's TCP connection and passes it NextData as the callback for each
 * received value. NextData matches the object address to a channel, scales the value, can rescale
 * it into a range, and inserts it into the quality table.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Protocols2;

namespace ARM
{
    class IecDev : MeterDevice
    {
        Protocols2.IEC10x.IEC104.IEC104 _iec;
        bool NoSendReqCommand;
        readonly bool NoConvertDT;

        /// <summary>
        /// Retention interval. Records older than now minus this span are deleted when the device
        /// is constructed.
        /// </summary>
        TimeSpan _dataDeep = new TimeSpan(0, 120, 0);   // Интервал хранения данных (не загружаем)
        /// <summary>
        /// Default low and high bounds (indexes 0 and 1), keyed by drMeter. NextData uses them when
        /// a channel enables conversion but does not set its own scale params.
        /// </summary>
        Dictionary<int, double?[]> _convertChannels = new Dictionary<int, double?[]>
        {
            { 10001, new double?[] { 0, 300} },     // Q1 1
            { 10002, new double?[] { 0, 14400 } },  // Q2 2
            { 10004, new double?[] { -12960, 12960} },  // P
            { 10005, new double?[] { -12960, 12960 } },  // P
            { 10006, new double?[] { -12960, 12960 } }  // P
        };

        public IecDev(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            int dd;
            // SIGNAL_DATA_DEEP is read as minutes. A missing or non-integer value keeps the
            // 120-minute default.
            if (MeterParam.ContainsKey("SIGNAL_DATA_DEEP") && int.TryParse(MeterParam["SIGNAL_DATA_DEEP"].ToString(), out dd))
            {
                _dataDeep = new TimeSpan(0, dd, 0);
            }
            if (MeterParam.ContainsKey("NO_REQ_COMMAND") && MeterParam["NO_REQ_COMMAND"].ToString() == "1")
            {
                NoSendReqCommand = true;
            }
            if (MeterParam.ContainsKey("NO_CONVERT_DT") && MeterParam["NO_CONVERT_DT"].ToString() == "1")
            {
                NoConvertDT = true;
            }
            LoadChannels2();
            // Must follow LoadChannels2, because the delete is limited to the fider ids of the
            // loaded channels.
            ClearPrevData();
        }

        // Удалаяем данные журнала сигналов
        void ClearPrevData()
        {
            string callnums = string.Join(",", Channels2.Select(x => x.idSlaveFider.ToString()));
            DateTime dt = DateTime.Now - _dataDeep;
            string sql1 = "delete from d_quality where idfiders in (" + callnums + ") and dt < " + MainVar.DateToDateFormat(dt) + ";";
            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new[] { sql1 });
        }

        public override void HandShake(int repeat)
        {
            // nCall must parse as a ushort common address, or Parse throws.
            ushort Ca = ushort.Parse(nCall);
            _iec = new Protocols2.IEC10x.IEC104.IEC104(true, Ca);

            _iec.ShowMessages = true;
            _iec.SaveToLog = false;
            _iec.DetailLog = useDump;
            _iec.IsCloseCon = false;
            _iec.CylceRequest = true;
            _iec.MasterMustSendStartDt = true;
            _iec.NoDataDuration = new TimeSpan(0, 0, 30);   // Таймаут ожидания приема

            // Unless NO_REQ_COMMAND is 1, a C_EV_NA_1 request carrying the value 1 is queued to
            // repeat every minute.
            if (!NoSendReqCommand)
            {
                var o = new Protocols2.IEC10x.RequestObject(Protocols2.IEC10x.AsduType.C_EV_NA_1, BitConverter.GetBytes(1), DateTime.Now, null)
                {
                    Interval = new TimeSpan(0, 1, 0)
                };
                _iec.Requests.Add(o);
            }

            // The port must be a NetworkPort. Its TCP client and read/write timeouts are reused
            // for the session.
            var port = comPort as NetworkPort;
            var cnn = new Common.NetworkConnection(port.tcpClient)
            {
                Rtm = (int)port.readTm,
                Wtm = (int)port.writeTm
            };
            _iec.RunMaster(cnn, WWErrors.ToConsole, WWErrors.Logger, NextData);
        }

        // Получение нового значения
        bool NextData(string ioa, object value, int valueIndex, Protocols2.IEC10x.UserClass uc, DateTime dt,
            Protocols2.IEC10x.ASDU dataUnit)
        {
            logger.ToLog(string.Format("ioa={0} value={1} valueIdex={2} uc={3} dt={4} dataUnit={5}", ioa, value, valueIndex, uc, dt, dataUnit));

            // Находим канал
            var ch = Channels2.FirstOrDefault(x => x.callnum == ioa);
            if (ch != null)
            {
                // The channel id falls back to 1 when the channel has no MChannels.
                int channel = ch.MChannels.FirstOrDefault()?.id ?? 1;
                // The value is parsed from its string form, so non-numeric values throw here.
                double res = double.Parse(value.ToString()) * ch.meterkoef;

                // Пересчет значения
                if (ch.MParams.ContainsKey("SIGNAL_DATA_CONVERT") && ch.MParams["SIGNAL_DATA_CONVERT"] == "1")
                {
                    // The table defaults are read first, and SignalScaleHI and SignalScaleLO
                    // override them. Conversion runs only if both bounds end up set.
                    double? hi = _convertChannels.ContainsKey(ch.drMeter) ? _convertChannels[ch.drMeter][1] : null;
                    double? lo = _convertChannels.ContainsKey(ch.drMeter) ? _convertChannels[ch.drMeter][0] : null;
                    if (ch.MParams.ContainsKey("SignalScaleHI") && !string.IsNullOrEmpty(ch.MParams["SignalScaleHI"]))
                        hi = double.Parse(ch.MParams["SignalScaleHI"]);
                    if (ch.MParams.ContainsKey("SignalScaleLO") && !string.IsNullOrEmpty(ch.MParams["SignalScaleLO"]))
                        lo = double.Parse(ch.MParams["SignalScaleLO"]);
                    if (hi != null && lo != null)
                    {
                        logger.ToLogDebug($"hi={hi} lo={lo}");
                        // Maps 0..9999 linearly onto lo..hi. With lo -12960 and hi 12960, a value
                        // of 0 gives -12960, 4999.5 gives 0, and 9999 gives 12960.
                        res = (lo + res * (hi - lo) / 9999).Value;
                    }
                }

                // When NO_CONVERT_DT is 1, the timestamp is stored as received. Otherwise
                // ToLocalTime converts it.
                DateTime realDateTime = NoConvertDT ? dt : dt.ToLocalTime();

                string sql1 = this.MakeSql_InsertInQuality(ch.idSlaveFider, realDateTime, res, channel);
                queryResult = new[] { sql1 };
                this.ExecSqls();
            }
            // Returns true for every value, including addresses with no matching channel.
            return true;
        }


        /// <summary>
        /// Reports the local clock instead of reading the device.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }

        public override void LoadProfileData()
        {
        }

        public override void LoadArchiveData()
        {
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }
    }
}
