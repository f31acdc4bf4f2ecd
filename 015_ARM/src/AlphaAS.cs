/*
 * Drives one meter through the AMeters base class. HandShake opens a session in three steps: a
 * request carrying the call number, an acknowledgement that echoes the meter's mode character, and
 * a password command. It then sets the shared handshake flag, so later calls return at once. Every
 * load method reads registers through R5, parses the value inside the parentheses and hands the
 * built SQL to ExecSqls through queryResult. LoadArchiveData relies on ReadAuConfig first filling
 * _auConfig with the meter's stored readings and their dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ARM.Properties;

namespace ARM
{
    public class AlphaAS:AMeters
    {
        /// <summary>
        /// Holds the number of stored readings and a map from reading suffix to reading date;
        /// ReadAuConfig rebuilds it on every archive load.
        /// </summary>
        private DauConfig _auConfig = new DauConfig();

        public AlphaAS(System.Data.IDataReader myRead, Connect con) : base(myRead, con)
        {
            // Becomes the last character of the acknowledgement payload sent in HandShake.
            HANDSHAKE_MODE = '1';
            nCall = nCall.PadLeft(3, '0');
            nCall = myRead["CallNum"].ToString();
            // Uses the meter number as the call number when the CallNum column is empty.
            if (String.IsNullOrEmpty(nCall))
                nCall = nMeter;

            // An empty decrypted password falls back to a fixed default.
            password = decryptPassword(myRead["passw"].ToString());
            if (String.IsNullOrEmpty(password))
                password = "00000000";
        }

        public override void HandShake(int repeat)
        {
            // Only a password acknowledged by the meter sets this flag, so a failed session
            // retries the whole exchange.
            if (handshake)
                return;
            ClearInputData();
            byte[] StreamPacket = null;
            int n = 0;
            while (n < repeat)
            {
                // Closes the port at the start of each attempt, so every try begins a fresh
                // session.
                Close();                
                // Logs only after more than ten attempts, so the first message reports attempt 12.
                if (n > 10)
                    logger.ToLog(CommonResource.logHandshakeTry + (n + 1).ToString());

                MFormat messageFormat;
                byte[] bPacket = AMeters.EncryptMessage(AMeters.MFormat.Request, new string[] { nCall });
                logger.ToLogWrite(IecDecode(bPacket, bPacket.Length), useDump);
                comPort.Write(false, WriteTimeout, DelayHD, bPacket);
                string CommMode;
                try
                {
                    // Reads a reply that starts with 0x2F and ends with 0x0D. Byte 4 is taken as
                    // the mode character; for mode '5' the acknowledgement payload becomes "0" +
                    // "5" + "1" = "051".
                    ReadData(ref StreamPacket, 0x2f, false, 0x0D);
                    CommMode = ((char)StreamPacket[4]).ToString();
                }
                catch (Exception e)
                {
                    // A read failure, or a reply shorter than five bytes, counts as one failed
                    // attempt.
                    logger.ToLogError(CommonResource.cConnectionError, e);
                    n++;
                    continue;
                }

                bPacket = AMeters.EncryptMessage(AMeters.MFormat.Acknowledgement_ToI, new string[] { "0" + CommMode + HANDSHAKE_MODE });
                logger.ToLogWrite(IecDecode(bPacket, bPacket.Length), useDump);
                comPort.Write(false, WriteTimeout, DelayHD, bPacket);

                int dataLen = ReadData(ref StreamPacket);                
                string[] lines = DecryptMessage(StreamPacket, dataLen, out messageFormat);
                // Only a Command reply whose first line is "8048" moves on to the password step.
                // Any other reply uses up an attempt, and the loop starts again.
                if ((messageFormat == AMeters.MFormat.Command) && (lines[0] == "8048"))
                {
                    MeterSerial = ulong.Parse(lines[1].Trim('(', ')'));
                    bPacket = AMeters.EncryptMessage(AMeters.MFormat.Command, new string[] { "P1", "(" + password + ")" });
                    logger.ToLogWrite(IecDecode(bPacket, bPacket.Length), useDump);
                    comPort.Write(false, WriteTimeout, DelayHD, bPacket);                    

                    dataLen = ReadData(ref StreamPacket);
                    messageFormat = GetMessageFormat(StreamPacket, dataLen);
                    if (messageFormat == AMeters.MFormat.Acknowledgement)
                    {
                        handshake = true;
                        return;
                    }
                    // A rejected password throws at once instead of retrying.
                    throw new Exception(CommonResource.logHandshakeWrongPass);
                }
                n++;
            }
            // Reached only after all the attempts set by repeat have failed.
            throw new Exception(CommonResource.cMeterNoAnswer2);
        }

        /// <summary>
        /// Sends an R5 read for the given register address and returns the first decoded line. It
        /// returns an empty string when SendCommand reports failure, so callers must handle replies
        /// with no parenthesised value.
        /// </summary>
        public string R5(string register)
        {
            byte[] StreamPacket = null;
            int dataLen;
            string answ = string.Empty;
            if (SendCommand("R5", register, ref StreamPacket, out dataLen))
            {
                AMeters.MFormat messageFormat;
                answ = DecryptMessage(StreamPacket, dataLen, out messageFormat)[0];
            }
            return answ;
        }

        public override DateTime GetTime()
        {
            // Starts from the local clock. If the date register answers, its ddMMyy value replaces
            // the date at midnight, and then the HHmmss time register adds the time of day;
            // "134501", for example, adds 13:45:01.
            DateTime now = DateTime.Now;
            var dates = this.R5("0.9.2()").ValuesInParentheses();
            if (dates.Any())
                now = DateTime.ParseExact(dates.First(), "ddMMyy", null);
            var times = this.R5("0.9.1()").ValuesInParentheses();
            if (times.Any())
                now += DateTime.ParseExact(times.First(), "HHmmss", null).TimeOfDay;
            return now;
        }

        public override void LoadCurrent()
        {
            WWErrors.ToConsole(CommonResource.logLoadCurrentData, this);
            // Each key is a register template with a tariff placeholder, and each value is the
            // channel number stored with the reading.
            var commands = new Dictionary<string, int>()
            {
                { "1.8.{0}()", 1},
                { "2.8.{0}()", 2},
                { "3.8.{0}()", 3},
                { "4.8.{0}()", 4}
            };
            var tarifs = new List<int> { 0, 1, 2, 3 };
            DateTime dtNow = GetTimeSmart();
            var sqls = new List<string>();
            // Queries 16 registers (4 channels × tariffs 0–3); for example, "2.8.1()" is channel
            // 2, tariff 1. Only the number before '*' is parsed, so "(001234.5*kWh)" gives 1234.5.
            // Registers with no value are skipped.
            commands.Keys.ToList().ForEach(x =>
            {
                tarifs.ForEach(t =>
                {
                    var mm = this.R5(string.Format(x, t)).ValuesInParentheses();
                    if (mm.Any(v => !string.IsNullOrEmpty(v)))
                        sqls.Add(MakeSql_AddToData(dtNow, double.Parse(mm.First().Split('*')[0]), commands[x], t));
                });
            });
            queryResult = sqls.ToArray();
            ExecSqls();
        }

        public override void LoadArchiveData()
        {
            DateTime now = GetTimeSmart().Date;
            DateTime dtAutoread = GetLastDataBillingV2(IdDevice, PortID);
            WWErrors.ToConsole($"{CommonResource.logLoadArchiveDataLastData}{dtAutoread}]", this);
            // Nothing is read when the last stored reading is already dated today or later.
            if (dtAutoread >= now)
            {      
                WWErrors.ToConsole(CommonResource.cReadNotNeeded);
                return;
            }

            ReadAuConfig(dtAutoread);

            // {0} is the tariff and {1} the reading suffix from _auConfig, giving addresses such
            // as "1.8.2*03()".
            var channels = new Dictionary<string, int>()
            {
                { "1.8.{0}{1}", 1},
                { "2.8.{0}{1}", 2},
                { "3.8.{0}{1}", 3},
                { "4.8.{0}{1}", 4}
            };
            List<int> tarifs = new List<int> { 0, 1, 2, 3 };

            // Keeps readings dated at or after the last stored one, oldest first. Marks set to
            // DateTime.MinValue by ReadAuConfig drop out here.
            var marks = _auConfig.marks
                .Where(x => x.Value >= dtAutoread)
                .OrderBy(x => x.Value);

            WWErrors.ToConsole($"{CommonResource.logLoadArchiveData}({marks.Count()})", this);

            // Each stored reading is written and executed as its own batch; GetAuOK is set after
            // the first batch runs.
            foreach (var mark in marks)
            {
                var sqls = new List<string>();
                tarifs.ForEach(t =>
                {
                    channels.Keys.ToList().ForEach(x =>
                    {
                        var mm = this.R5(string.Format(x, t, mark.Key)).ValuesInParentheses();
                        if (mm.Any(v => !string.IsNullOrEmpty(v)))
                            sqls.Add(MakeSql_AddToData(mark.Value, double.Parse(mm.First().Split('*')[0]), channels[x], t));
                    });
                });
                queryResult = sqls.ToArray();
                ExecSqls();
                GetAuOK = true;
            }
        }

        private void ReadAuConfig(DateTime lastDT)
        {
            WWErrors.ToConsole("Чтение конфигурации показаний");
            // Register 0.1.0 gives how many readings the meter stores; First throws if the reply
            // holds no parenthesised value.
            _auConfig.cnt = int.Parse(this.R5("0.1.0()").ValuesInParentheses().First());
            WWErrors.ToConsole($"Счетчик хранит {_auConfig.cnt} показаний", useDump);

            DateTime today = DateTime.Now.Date;
            // Builds keys "*NN()" from cnt down to 1 with placeholder dates. The loop below
            // overwrites them all; for cnt 3 the keys are *03, *02, *01.
            _auConfig.marks = Enumerable.Range(1, _auConfig.cnt)
                .Reverse()
                .ToDictionary(x => $"*{x:00}()", x => today.AddDays(x - _auConfig.cnt));

            var error = false;
            // Once a reading date is missing, reads "ERROR", or is not newer than lastDT, each
            // following key gets MinValue without querying the meter. A date exactly equal to
            // lastDT keeps its value and still passes the >= filter in LoadArchiveData.
            foreach (var mark in _auConfig.marks.Keys.ToList())
            {
                if (error)
                    _auConfig.marks[mark] = DateTime.MinValue;
                else
                {
                    var stv = this.R5("0.1.2" + mark).ValuesInParentheses().First();
                    if (string.IsNullOrEmpty(stv) || stv == "ERROR")
                    {
                        error = true;
                        _auConfig.marks[mark] = DateTime.MinValue;
                    }
                    else
                    {
                        // Reading dates come back as ddMMyyHHmm.
                        _auConfig.marks[mark] = DateTime.ParseExact(stv, "ddMMyyHHmm", null);
                        WWErrors.ToConsole($"Прочитана дата показаний: {_auConfig.marks[mark]}", useDump);
                        if (_auConfig.marks[mark] <= lastDT)
                            error = true;
                    }
                }
            }
        }

        public override void LoadProfileData()
        {
            DateTime dtNow = GetTimeSmart();
            TimeSpan meterInterval_ = new TimeSpan(0, this.meterInterval, 0);
            // Resumes from the last stored profile point, rounded down to the meter interval in
            // minutes.
            DateTime startDt = GetLastPointProfilV2(IdDevice, PortID).RoundDown(meterInterval_);
            int dayCount = 1;
            Channels channels = new Channels();

            WWErrors.ToConsole(CommonResource.logLoadProfileData + $" {startDt}", this);
            while (startDt < dtNow)
            {
                var dgrs = new List<Dgr>();                
                // Requests one day of profile per loop pass, with both ends formatted by
                // ToEicString.
                string command = "P.01(" + startDt.ToEicString() + ";" + startDt.AddDays(dayCount).ToEicString() + ")";

                // Header lines starting with "P.01" set the start time and the channel layout.
                // Each other line is one interval row with one value per channel.
                var lines = R5(command).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                DateTime linesDate = startDt;
                foreach (string line in lines)
                {
                    var values = line.ValuesInParentheses();

                    if (line.StartsWith("P.01"))
                    {
                        string stv2 = values.First();
                        // An ERROR header stops parsing this day's lines, but the loop still moves
                        // on to the next day.
                        if (stv2 == "ERROR")
                            break;
                        var headerDate = stv2.FromEicString();
                        var roundDT = headerDate.RoundDown(meterInterval_);
                        // A header exactly on an interval boundary starts rows one interval
                        // earlier. With 30 minutes, a header at 10:30 gives a first row at 10:00,
                        // and so does a header at 10:17.
                        linesDate = roundDT.AddMinutes(meterInterval_.TotalMinutes * (headerDate == roundDT ? -1 : 0));
                        // The channel layout is reloaded from every header, so it can change
                        // within one reply.
                        channels.Load(values);
                        continue;
                    }

                    // The i-th value belongs to the i-th channel. For example, "4" on a channel
                    // typed "1.5" stores 2 under channel 1.
                    var dgr = values.Select((l, i) =>
                         new Dgr
                         {
                             dt = linesDate,
                             dr = channels.list[i].Dr,
                             val = double.Parse(l) * channels.list[i].Coef
                         }
                    );

                    dgrs.AddRange(dgr);

                    linesDate = linesDate.AddMinutes(meterInterval_.TotalMinutes);
                }

                // Rows with the same time and channel number are summed into one profile record.
                queryResult = dgrs.GroupBy(x => new ab<DateTime, int>(x.dt, x.dr)).Select(x => MakeSql_AddToGr(x.Key.dt, x.Sum(v => v.val), x.Key.dr)).ToArray();
                ExecSqls();
                GetGrOK = true;
                
                startDt = startDt.AddDays(dayCount);
            }
        }

        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(CommonResource.logLoadEnergyParam, this);
            DateTime dtNow = GetTimeSmart();
            var map = new Dictionary<string, Dmu>()
            {
                {"31.7.0", new Dmu { code = "1, 0, 31, 7, 0, 0" } },
                {"51.7.0", new Dmu { code = "1, 0, 51, 7, 0, 0" } },
                {"71.7.0", new Dmu { code = "1, 0, 71, 7, 0, 0" } },
                {"32.7.0", new Dmu { code = "1, 0, 32, 7, 0, 0" } },
                {"52.7.0", new Dmu { code = "1, 0, 52, 7, 0, 0" } },
                {"72.7.0", new Dmu { code = "1, 0, 72, 7, 0, 0" } },
                {"14.7", new Dmu { code = "1, 0, 14, 7, 0, 0" } },
                {"81.7.04", new Dmu { code = "1, 0, 81, 7, 40, 0" } },
                {"81.7.15", new Dmu { code = "1, 0, 81, 7, 51, 0" } },
                {"81.7.26", new Dmu { code = "1, 0, 81, 7, 62, 0" } }
            };

            // ToList runs the deferred Select before the angle lines below, so each val is filled
            // first. A missing or ERROR reply leaves val null and produces no SQL.
            var sqls = map.Select(x =>
            {
                var mm = this.R5(x.Key + "()").ValuesInParentheses().FirstOrDefault();
                if (!string.IsNullOrEmpty(mm) && mm != "ERROR")
                {
                    x.Value.val = double.Parse(mm.Split('*')[0]);                    
                    return MakeSql_InsertInQuality(dtNow, x.Value.val.Value, x.Value.code);
                }
                return "";
            }).Where(x => x != "").ToList();

            // Converts degrees to radians. A null angle stays null through the lifted nullable
            // arithmetic, which skips that phase.
            var phi_A = (map["81.7.04"].val * 2 * Math.PI) / 360;
            var phi_B = (map["81.7.15"].val * 2 * Math.PI) / 360;
            var phi_C = (map["81.7.26"].val * 2 * Math.PI) / 360;
            // For each phase this stores |U·I·cos φ|/1000 and U·I/1000. With U 230, I 10 and φ
            // 60°, that gives 1.15 and 2.3.
            if (phi_A != null)
            {
                sqls.Add(MakeSql_InsertInQuality(dtNow, (Math.Abs(map["31.7.0"].val.Value * map["32.7.0"].val.Value * Math.Cos(phi_A.Value))) / 1000, "0,0,21,7,0,255"));
                sqls.Add(MakeSql_InsertInQuality(dtNow, (map["31.7.0"].val.Value * map["32.7.0"].val.Value) / 1000, "0,0,29,7,0,255"));
            }
            if (phi_B != null)
            {
                sqls.Add(MakeSql_InsertInQuality(dtNow, (Math.Abs(map["51.7.0"].val.Value * map["52.7.0"].val.Value * Math.Cos(phi_B.Value))) / 1000, "0,0,41,7,0,255"));
                sqls.Add(MakeSql_InsertInQuality(dtNow, (map["51.7.0"].val.Value * map["52.7.0"].val.Value) / 1000, "0,0,49,7,0,255"));
            }
            if (phi_C != null)
            {
                sqls.Add(MakeSql_InsertInQuality(dtNow, (Math.Abs(map["71.7.0"].val.Value * map["72.7.0"].val.Value * Math.Cos(phi_C.Value))) / 1000, "0,0,61,7,0,255"));
                sqls.Add(MakeSql_InsertInQuality(dtNow, (map["71.7.0"].val.Value * map["72.7.0"].val.Value) / 1000, "0,0,69,7,0,255"));
            }

            queryResult = sqls.ToArray();
            ExecSqls();
        }

        public override void LoadLogEventData()
        {
        }

        public override void SetTime(DateTime newTime)
        {
        }




        private class Channels
        {
            public List<Channel> list;
            public void Load(List<string> config)
            {
                list = new List<Channel>();
                // config[3] is the channel count, and each channel's type and measure follow as
                // pairs. For a count of 2, the pairs are at indexes 4,5 and 6,7.
                int cnt = int.Parse(config[3]);
                for (int i = 0; i < cnt; i++)
                    list.Add(new Channel(config[3 + i * 2 + 1], config[3 + i * 2 + 2]));
            }
        }
        private class Channel
        {
            public string type;
            public string measure;
            /// <summary>
            /// Returns 0.5 when the part after the first dot is "5", otherwise 1; "2.5" gives 0.5
            /// and "2.0" gives 1.
            /// </summary>
            public double Coef
            {
                get
                {
                    if (type.Contains('.') && type.Split('.')[1] == "5")
                        return 0.5;
                    return 1.0;
                }
            }
            /// <summary>
            /// The integer before the first dot, so "2.5" maps to channel 2.
            /// </summary>
            public int Dr
            {
                get
                {
                    return int.Parse(type.Split('.')[0]);
                }
            }

            public Channel(string t, string m)
            {
                type = t;
                measure = m;
            }
        }
        /// <summary>
        /// One profile value before values with the same time and channel are summed.
        /// </summary>
        private class Dgr
        {
            public DateTime dt;
            public int dr;
            public double val;
        }
        /// <summary>
        /// val stays null until the register answers with a usable value.
        /// </summary>
        private class Dmu
        {
            public double? val;
            public string code;
        }
        private class DauConfig
        {
            public int cnt;
            public Dictionary<string, DateTime> marks;
        }
    }
}
