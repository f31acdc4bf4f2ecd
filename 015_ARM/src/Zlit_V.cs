/*
 * Reads a serial-connected meter through the modbus helper and writes its readings to the database
 * as SQL batches. HandShake must run first, because it sets the slave address and the isTSRV30
 * flag. It sends an identification request, reads the serial number and then marks the device as
 * connected. The isTSRV30 flag then chooses the register addresses, the record lengths and the
 * value layout used by GetTime and LoadProfileData. It also makes LoadArchiveData return at once.
 * LoadProfileData walks the hourly archive forward from the last stored date, and LoadArchiveData
 * stores the current totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace ARM
{
    public class Zlit_V : MeterDevice
    {
        /// <summary>
        /// Protocol helper bound to this device; HandShake sets its Slave address, and later
        /// requests use that address.
        /// </summary>
        readonly modbus mb;
        /// <summary>
        /// Stays false until a reply to the identification request contains the marker string that
        /// HandShake checks.
        /// </summary>
        bool isTSRV30;
        public Zlit_V(IDataReader myRead, Connect con) : base(myRead, con)
        {
            mb = new modbus(this);
            // A missing or unreadable CallNum column is ignored here, and an empty value falls
            // back to address "1".
            try
            {
                nCall = myRead["CallNum"].ToString();
            }
            catch { }
            if (string.IsNullOrEmpty(nCall))
                nCall = "1";
        }
        /// <summary>
        /// Adds the value as seconds to 1970-01-01, so 86400 gives 1970-01-02 00:00. Every caller
        /// here passes false, so the meter's clock value is used without time zone conversion.
        /// </summary>
        static DateTime Unix2Date(uint dt, bool toLocaltime)
        {
            var Result = new DateTime(1970, 1, 1).AddSeconds(dt);
            if (toLocaltime)
                Result = Result.ToLocalTime();
            return Result;
        }
        /// <summary>
        /// Waits for len bytes and checks the CRC. It throws separate "No answer" and "CRC Error"
        /// exceptions, which the caller's catch then reports.
        /// </summary>
        byte[] ReadData(int len)
        {
            var data = mb.waitSlaveAnswer(len);
            if (data != null)
            {
                if (!mb.CheckResponse(data, data.Length))
                    throw new Exception("CRC Error");
                else
                    return data;
            }
            else
                throw new Exception("No answer");
        }

        public override void HandShake(int repeat)
        {
            // nCall must parse as a byte (0-255), or this throws before any port traffic.
            if (!byte.TryParse(nCall, out byte addr))
                throw new Exception(Properties.CommonResource.logCallNumNotEnter);
            mb.Slave = addr;
            try
            {
                // Each attempt swallows its own exception, and the loop stops at the first
                // success. If every attempt fails, isTSRV30 stays false and the serial read below
                // still runs.
                for (int i = 0; i < repeat; i++)
                {
                    try
                    {
                        // The frame holds the address, function 0x11 and two bytes that the CRC
                        // overwrites.
                        var trans = new byte[] { addr, 0x11, 0, 0 };
                        byte[] CRC = new byte[2];
                        mb.GetCRC(trans, trans.Length, ref CRC);
                        trans[trans.Length - 2] = CRC[0];
                        trans[trans.Length - 1] = CRC[1];
                        comPort.Write(WriteTimeout, DelayHD, trans);
                        // The third header byte is the count of data bytes, and the second read
                        // takes that count plus 2 CRC bytes. For example, a count of 20 makes the
                        // second read take 22 bytes.
                        trans = new byte[3];
                        comPort.Read(ReadTimeout, trans, 3, true);
                        trans = new byte[trans[2] + 2];
                        comPort.Read(ReadTimeout, trans, trans.Length, true);
                        string sAnsw = System.Text.Encoding.GetEncoding(1251).GetString(trans);
                        // The text is cut at the first NUL byte. With no NUL, IndexOf returns -1
                        // and Substring throws, so that attempt counts as failed.
                        sAnsw = sAnsw.Substring(0, sAnsw.IndexOf("\0"));
                        if (sAnsw.Contains("ТСРВ-030"))//ответ на запрос MODE==1
                            isTSRV30 = true;
                        else
                            sAnsw = "УРСВ-311/310 " + sAnsw;
                        WWErrors.ToConsole("Тип лічильника " + sAnsw, this);
                        break;
                    }
                    catch { }
                }

                var data = mb.sendRequest(addr, 0x8000, 2, 3, 9);
                if (data == null)
                    throw new Exception(Properties.CommonResource.cReadSerialError.TrimEnd() + " : " + mb.modbusStatus);
                // The serial number is the unsigned 32-bit value at reply offset 3. The handshake
                // flag is set only after this read succeeds.
                var snum = modbus.GetValueUInt32(data, 3).ToString();
                WWErrors.ToConsole(Properties.CommonResource.logMeterSerial.TrimEnd() + " " + snum, this);
                handshake = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a null serial reply, is rethrown through WWErrors with
                // the device caption and a connect-error message.
                var msg = Capt + ": " + Properties.CommonResource.cErrConnect;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }
        public override DateTime GetTime()
        {
            try
            {
                // Each variant keeps its clock at a different register address.
                ushort addr = (ushort)(isTSRV30 ? 0x8010 : 0x800A);
                // Reads the clock as 32-bit Unix seconds at reply offset 3. Any failure becomes
                // one generic date-read error, and the original exception is dropped.
                return Unix2Date(modbus.GetValueUInt32(mb.sendRequest(mb.Slave, addr, 2, 3, 9), 3), false);
            }
            catch
            {
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
        }
        public override void SetTime(DateTime newTime)
        {
            // Only logs a message; the device clock is not changed.
            WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Встановлення часу не підтримується", "Time setting is not supported", "Установка времени не поддерживается"), this);
        }
        public override void LoadProfileData()
        {
            try
            {
                var startProfile = GetLastDataQualityGrParam(idDevice, PortID);
                WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataFromDate + startProfile.ToString(), this);
                var SQL_List = new List<string>();
                var dCurrent = startProfile;
                // Each pass requests one archive record at dCurrent and moves dCurrent forward, so
                // the loop ends once the record time passes the current time.
                while (dCurrent < DateTime.Now)
                {
                    //чтение массива часовых архивов
                    var trans = new byte[] { mb.Slave, 0x41, 0, 0, 0, 1, 1, 0, 0, 255, 255, 255, 255, 0, 0 };
                    // Bytes 9-12 carry the hour, day, month and two-digit year of the requested
                    // record, so 2025 is sent as 25. The last two bytes receive the CRC.
                    trans[9] = (byte)dCurrent.Hour;
                    trans[10] = (byte)dCurrent.Day;
                    trans[11] = (byte)dCurrent.Month;
                    trans[12] = (byte)(dCurrent.Year - 2000);
                    byte[] CRC = new byte[2];
                    mb.GetCRC(trans, trans.Length, ref CRC);
                    trans[trans.Length - 2] = CRC[0];
                    trans[trans.Length - 1] = CRC[1];
                    comPort.Write(WriteTimeout, DelayHD, trans);

                    // The two variants return records of different lengths.
                    int len = isTSRV30 ? 50 : 35;
                    trans = ReadData(len);

                    // The record's own timestamp plus one second. If it is not later than
                    // dCurrent, no newer record exists yet, so the request time steps forward by
                    // meterInterval minutes to avoid asking for the same record again.
                    var d = Unix2Date(modbus.GetValueUInt32(trans, 3), false).AddSeconds(1);
                    //ждем данные с даты, в которой получим данные
                    if (d <= dCurrent)
                        dCurrent = dCurrent.AddMinutes(meterInterval);
                    else
                    {
                        double valA, valR = 0;
                        // The first variant stores a scaled integer, so 12345 becomes 12.345. The
                        // other variant reads two floats at offsets 11 and 19, each rounded to 3
                        // decimals.
                        if (isTSRV30)
                            valA = modbus.GetValueUInt32(trans, 19) / 1000d;
                        else
                        {
                            valA = Math.Round(modbus.GetValueFloat32(trans, 11), 3, MidpointRounding.AwayFromZero);
                            valR = Math.Round(modbus.GetValueFloat32(trans, 19), 3, MidpointRounding.AwayFromZero);
                        }
                        // The last argument is 1 only when Hour plus Minute is 0, which means a
                        // midnight record.
                        if (isTSRV30)
                            SQL_List.Add(MainVar.GetQualityGrSQL(idFider, d, (int)MainVar.EnergyDirection.p, valA, 1, 1, 0, (byte)(d.Hour + d.Minute == 0 ? 1 : 0)));
                        else
                        {
                            // Writes three rows per record: p, r and their difference valA minus
                            // valR, stored under R.
                            SQL_List.Add(MainVar.GetQualityGrSQL(idFider, d, (int)MainVar.EnergyDirection.p, valA, 1, 0, 1, 0));
                            SQL_List.Add(MainVar.GetQualityGrSQL(idFider, d, (int)MainVar.EnergyDirection.r, valR, 1, 0, 1, 0));
                            SQL_List.Add(MainVar.GetQualityGrSQL(idFider, d, (int)MainVar.EnergyDirection.R, valA - valR, 1, 0, 1, 0));
                        }

                        //Обновитьт дату последнего успешного чтения профиля
                        if (SQL_List.Count > 0 && d.Hour == 0)
                        {
                            // Rows are flushed whenever a midnight record arrives, so the batches
                            // follow day boundaries and earlier days are saved even if a later
                            // read throws.
                            queryResult = SQL_List.ToArray();
                            ExecSqls();//выполняем запросы

                            SQL_List.Clear();
                            if (isTSRV30)
                            {
                                GetGrPOK = true;
                                GetAuOK = true;
                            }
                            else
                                GetGrOK = true;
                        }
                        dCurrent = d;
                    }
                }
                // Rows left over after the loop are executed here.
                if (SQL_List.Count > 0)
                {
                    queryResult = SQL_List.ToArray();
                    ExecSqls();

                    GetGrPOK = true;
                    GetAuOK = true;
                }
            }
            catch (Exception ex)
            {
                var msg = Capt + ": " + Properties.CommonResource.logReadDataError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }
        public override void LoadArchiveData()
        {
            // The TSRV30 variant has no current-totals read.
            if (isTSRV30)
                return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);
            try
            {
                var SQL_List = new List<string>();
                var receiveDT = DateTime.Now;
                //чтение рассчетных показаний
                var types = Enumerable.Repeat(typeof(int), 6).ToArray();
                // Reads 12 registers from 0x80CC as six ints, which form three pairs of integer
                // part and fraction.
                var data = mb.sendRequest(0x04, 0x80CC, 12, types);
                // The fraction is zero-padded to three digits, so the pair 123 and 45 becomes
                // "123.045", which is 123.045.
                double value = Math.Round(double.Parse(((int)data[0]).ToString(CultureInfo.InvariantCulture) + "." + ((int)data[1]).ToString("D3", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), 3, MidpointRounding.AwayFromZero);
                SQL_List.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + receiveDT.ToString(MainVar.cDTime) + "', " + value.ToString("F5") + ", 1, 1, " + ((int)MainVar.EnergyDirection.V_).ToString() + ", 8, 0, 255, 100, 0"));
                value = Math.Round(double.Parse(((int)data[2]).ToString(CultureInfo.InvariantCulture) + "." + ((int)data[3]).ToString("D3", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), 3, MidpointRounding.AwayFromZero);
                SQL_List.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + receiveDT.ToString(MainVar.cDTime) + "', " + value.ToString("F5") + ", 1, 1, " + ((int)MainVar.EnergyDirection.p_).ToString() + ", 8, 0, 255, 100, 0"));
                // The third pair uses absolute values, so any sign is dropped.
                value = Math.Round(double.Parse(Math.Abs((int)data[4]).ToString(CultureInfo.InvariantCulture) + "." + Math.Abs((int)data[5]).ToString("D3", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), 3, MidpointRounding.AwayFromZero);
                // All three rows share the same receiveDT timestamp and differ only in direction:
                // V_, p_ and r_.
                SQL_List.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + receiveDT.ToString(MainVar.cDTime) + "', " + value.ToString("F5") + ", 1, 1, " + ((int)MainVar.EnergyDirection.r_).ToString() + ", 8, 0, 255, 100, 0"));
                //выполняем запросы
                queryResult = SQL_List.ToArray();
                ExecSqls();
            }
            catch (Exception ex)
            {
                var msg = Capt + Properties.CommonResource.cReadError2;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }
        /// <summary>
        /// Does nothing for this device, and neither does LoadLogEventData.
        /// </summary>
        public override void LoadEnergyParam()
        {
            return;
        }
        public override void LoadLogEventData()
        {

        }
    }
}
