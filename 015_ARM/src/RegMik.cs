/*
 * Reads current values from a slave device through the modbus helper and writes them as data rows
 * for each linked channel. HandShake must succeed first: it probes the slave with one request,
 * takes the serial number from the configured meter number and fills Channels from the database
 * through loadChannels. LoadArchiveData then walks those channels and reads one value per channel.
 * It writes a current-value row, and adds period-boundary rows when the PC clock is near a period
 * boundary. Time, profile, energy and event calls do nothing.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using ARM.Properties;

namespace ARM {
    /// <summary>
    /// Прилад ДІВ-1
    /// </summary>
    public class RegMik : MeterDevice {
        /// <summary>
        /// Request helper built around this device; its modbusStatus text is added to error
        /// messages when a request returns null.
        /// </summary>
        private readonly modbus mb;
        private readonly byte slaveId;
        /// <summary>
        /// Filled only by loadChannels during HandShake; LoadArchiveData depends on it being
        /// filled.
        /// </summary>
        ArrayList Channels;

        public RegMik(IDataReader myRead, Connect con) : base(myRead, con) {
            // An empty CallNum column sets nCall itself to "1", so slaveId becomes 1; any other
            // text must parse as a byte.
            if (myRead["CallNum"].ToString() == "")
                nCall = "1";
            slaveId = Byte.Parse(nCall);
            mb = new modbus(this);
        }

        /// <summary>
        /// Builds one Channel per slave feeder that is linked to this master and has an open meter
        /// record. Each Channel takes the call number and the command group value, which is used as
        /// the period in minutes, and the list is ordered by channel.
        /// </summary>
        private void loadChannels() {
            Channels = new ArrayList();
            try {
                //Channels
                var qq = "select l.idSlave, m.callnum, gr.value as periodgr from t_FiderLink l, t_schet m, sp_grcom gr"
                    + " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider;
                // When sub-devices were selected, only slaves whose feeders belong to those meter
                // ids are kept.
                if (SubDevices != null && SubDevices.Count > 0)
                    qq += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                qq += " order by channel";
                if (useDump)
                    WWErrors.ToConsole("Формування списку каналів" + ((SubDevices != null && SubDevices.Count > 0) ? " (" + SubDevicesString + ")" : ""), this);
                IDataReader myReader = null;
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try {

                    myReader = SQLQuery.Select(qq, DBToolKit.sqlConn, true);
                    while (myReader.Read()) {
                        // An empty callnum becomes 0, which LoadArchiveData skips; non-numeric
                        // idSlave, callnum or periodgr throws and ends the load.
                        var ch = new Channel {
                            idSlaveFider = Int32.Parse(myReader["idSlave"].ToString()),
                            callNum = (myReader["callnum"].ToString() != "") ? ushort.Parse(myReader["callnum"].ToString()) : (ushort)0,
                            periodGr = Int32.Parse(myReader["periodgr"].ToString())
                        };
                        Channels.Add(ch);
                    }
                    myReader.Close();
                }
                finally {
                    // Closes the reader on the exception path as well; after the normal Close,
                    // this check skips it.
                    if (myReader != null && !myReader.IsClosed)
                        myReader.Close();
                }
                if (useDump)
                    WWErrors.ToConsole("Обрано каналів " + Channels.Count.ToString(), this);
                // An empty result is an error, so a handshake cannot succeed without at least one
                // channel.
                if (Channels.Count == 0)
                    throw new Exception("Не знайдено канали для читання");
            }
            catch (Exception ex) {
                WWErrors.ToConsole("Помилка формування списку каналів!", ex);
                // The error is logged here and rethrown unchanged, so HandShake counts it as a
                // failed attempt.
                throw;
            }
        }

        /// <summary>
        /// Makes up to repeat attempts, logging and retrying each failure; after the last one, a
        /// generic handshake error replaces the original exception. With repeat of 0 or less, no
        /// attempt is made and handshake stays false without an exception.
        /// </summary>
        public override void HandShake(int repeat) {
            handshake = false;
            var ind = 0;
            while (ind < repeat) {
                try {
                    // A null reply is the only check on the probe; its content is not used.
                    if (mb.sendRequest(slaveId, 0, 1, 3, 7) == null)
                        throw new Exception(CommonResource.cReadSerialError + ": " + mb.modbusStatus);
                    // The serial number comes from the configured nMeter text, not from the
                    // device.
                    MeterSerial = UInt64.Parse(nMeter);
                    loadChannels();//BSE-2682 - Конфигурировать каналы в зависимости от выделенных пользователем
                    handshake = true;
                    break;
                }
                catch (Exception ex) {
                    WWErrors.ToConsole(Capt + CommonResource.cConnectionError, ex);
                    ind++;
                    if (ind == repeat)
                        throw new Exception(CommonResource.cHandshakeNikError);
                }
            } //while
        }


        public override DateTime GetTime() {
            // The device clock is not read; the PC time is returned, and SetTime does nothing.
            return DateTime.Now;
        }


        public override void SetTime(DateTime newTime) {
        }

        public override void LoadArchiveData() {
            WWErrors.ToConsole(CommonResource.logLoadCurrentData, this);
            try {
                // Register addresses for call numbers 1–4; e.g. callNum 3 reads register 90 as a
                // 32-bit integer.
                var regs = new ushort[] { 10, 50, 90, 130 };
                // Channels with call number 0 are skipped. Each remaining channel is read, written
                // and passed to ExecSqls on its own, so an error stops the channels after it.
                foreach (var ch in Channels.Cast<Channel>().Where(ch => ch.callNum > 0)) {
                    double val = 0;
                    if (ch.callNum < 5) {
                        byte[] result = mb.sendRequest(slaveId, regs[ch.callNum - 1], 2, 3, 9);
                        if (result == null) {
                            throw new Exception("Помилка читання даних з лічильника: " + mb.modbusStatus);
                        }
                        val = modbus.GetValueInt32(result, 3);
                    }
                    else {
                        // Call numbers 5 and above are used directly as the register address; the
                        // value is read as a 32-bit float and rounded to two decimals, with halves
                        // rounded away from zero.
                        byte[] result = mb.sendRequest(slaveId, ch.callNum, 2, 3, 9);
                        if (result == null) {
                            throw new Exception("Помилка читання даних з лічильника: " + mb.modbusStatus);
                        }
                        val = Math.Round(modbus.GetValueFloat32(result, 3), 2, MidpointRounding.AwayFromZero);
                    }
                    DateTime dt = DateTime.Now;
                    DateTime auDT = dt.RoundToNearest(new TimeSpan(0, ch.periodGr, 0));
                    // auDT is the current time after RoundToNearest with a span of periodGr
                    // minutes. profind numbers the periods of the day from 1; e.g. auDT 10:30 with
                    // periodGr 30 gives 630 / 30 + 1 = 22.
                    int profind = ((auDT.Hour * 60 + auDT.Minute) / ch.periodGr) + 1;
                    // Up to three statements are built per channel; any slots not reached stay
                    // null when ExecSqls runs.
                    queryResult = new string[3];
                    var cnt = 0;
                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + dt.ToString(MainVar.cDTime) //уточнили, что писать нужно именно текущее время. Хотели как в профиле округ. до начала часа, но на клиенте это будет выглядеть как будто в архиве несколько раз накидывают одни же показания
                        + "', " + val.ToString("F5") + ", 1, 1, " + (1).ToString() + ", 8, 0, 255, 100, 0");

                    //2019.01.25 - если время не синхр-но, то попробуем словить границу периода
                    if (Math.Abs((auDT - dt).TotalMinutes) < ch.periodGr / 5.0) {
                        // This runs only when the clock is within a fifth of a period of auDT,
                        // e.g. under 6 minutes for a 30-minute period. The value is then also
                        // written at auDT as profile index profind, and the GetGrPOK and
                        // OnlyCurrent flags are set.
                        queryResult[cnt++] = MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + auDT.ToString(MainVar.cDTime)
                            + "', " + val.ToString("F5") + ", 1, 1, " + (1).ToString() + ", 30, 0, 255 ,100," + profind.ToString());
                        GetGrPOK = true;
                        OnlyCurrent = true;

                        //получим значения AU на начало часа
                        if (profind == 1) {
                            // profind 1 means auDT falls in the first period of the day, e.g.
                            // 00:00. The value is then also written at auDT with index 0, and
                            // GetAuOK is set.
                            queryResult[cnt++] = MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + auDT.ToString(MainVar.cDTime)
                                + "', " + val.ToString("F5") + ", 1, 1, " + (1).ToString() + ", 8, 0, 255 ,100,0");
                            GetAuOK = true;
                        }
                    }

                    ExecSqls();
                } //foreach
            }
            catch (Exception ex) {
                // Any read or database failure is passed to WWErrors.CatchException and its result
                // is thrown.
                var cap = Capt + CommonResource.cLoadCurrentError;
                throw WWErrors.CatchException(ex, true, true, cap);
            }
        }

        /// <summary>
        /// Profile, energy and event reads do nothing for this device.
        /// </summary>
        public override void LoadProfileData() {}

        public override void LoadEnergyParam() {}

        public override void LoadLogEventData() { }

        /// <summary>
        /// One row from loadChannels: the slave feeder id written into data rows, the call number
        /// that chooses the register, and the period in minutes.
        /// </summary>
        class Channel {
            public int idSlaveFider;
            public ushort callNum;
            public int periodGr;
        }
    
    } //class  regMik

} //namespace
