/*
 * Polls a meter over the serial port with one fixed request frame, collects the records it returns
 * until a record number repeats, and stores the decoded values through the AddToQuality procedure.
 * The constructor sets the address byte used in the request and which channel's records are kept.
 * HandShake only sets the flag, and GetTime returns the PC clock. LoadEnergyParam drives the
 * exchange: it calls GetBuffer once per request to read and check one reply frame, then maps
 * record numbers to parameter ids before calling ExecSqls. Profile, archive, event and
 * clock-setting calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ARM.Properties;

namespace ARM {
    public class RCU01 : MeterDevice {
        /// <summary>
        /// Address byte written into position 2 of the request frame in LoadEnergyParam.
        /// </summary>
        private readonly byte meterAdr;
        /// <summary>
        /// Chooses which records LoadEnergyParam keeps: 1 by default, 2 only when the RCU01_CHANNEL
        /// meter parameter is exactly "2".
        /// </summary>
        private readonly int channel = 1;

        public RCU01(IDataReader myRead, Connect con) : base(myRead, con) {
            // An empty CallNum column falls back to address 12; otherwise nCall is parsed, which
            // throws for text that is not a number from 0 to 255.
            if (!string.IsNullOrEmpty(myRead["CallNum"].ToString()))
                meterAdr = Byte.Parse(nCall);
            else
                meterAdr = 12;
            if (MeterParam.ContainsKey("RCU01_CHANNEL") && MeterParam["RCU01_CHANNEL"].ToString() == "2")
                channel = 2;
        }


        /// <summary>
        /// No exchange with the device happens here; the call only marks the connection as
        /// established, and a repeated call returns at once.
        /// </summary>
        public override void HandShake(int repeat) {
            try {
                if (handshake) return;
                handshake = true;
            }
            catch (Exception ex) {
                var cap = Capt + CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, cap);
            }
        }

        /// <summary>
        ///     Получаем байты ответа, иначе Exception
        /// </summary>
        /// <returns></returns>
        private byte[] GetBuffer() {
            // A reply is read in two parts: a 4-byte header whose second byte is the data length L
            // and whose fourth byte must be 0x68, then L + 2 more bytes whose last byte must be
            // 0x16. Only the first L bytes of the second part are returned, so the two trailing
            // bytes are dropped; e.g. L = 20 reads 22 bytes and returns 20.
            var buffer = new byte[4];
            try {
                //Читаем первые 4 байта
                comPort.Read(ReadTimeout, buffer, 104, buffer.Length);
                //Проверка на то, вернулось 4 байта и SD=0x68
                if (buffer.Length != 4 || buffer[3] != 0x68)
                    throw new Exception("Ошибка: счетчик не отвечает");
                //Читаем оставшиеся байты
                var buffer2 = new byte[buffer[1] + 2];
                comPort.Read(ReadTimeout, buffer2, buffer2.Length);
                //Проверка ED
                if (buffer2[buffer2.Length - 1] != 0x16)
                    throw new Exception("Ошибка: счетчик не отвечает");
                //Копируем только полезные
                var result = new byte[buffer[1]];
                Array.Copy(buffer2, 0, result, 0, result.Length);
                return result;
            }
            catch (Exception ex) {
                // Every failure, including the marker checks, is rethrown as a plain Exception
                // whose message embeds the original exception text.
                throw new Exception("Ошибка: " + ex);
            }
        }

        ///<summary>
        ///Чтение текущих даты и времени из прибора
        ///</summary>
        public override DateTime GetTime() {
            try {
                // The device clock is not read; the PC's current time is returned.
                return DateTime.Now;
            }
            catch (Exception ex) {
                throw WWErrors.CatchException(ex, true, true, Capt + CommonResource.cReadDateTimeError2);
            }
        }


        ///<summary>
        ///Выставление значений даты и времени в приборе
        ///</summary>
        public override void SetTime(DateTime newTime) {
        }


        /// <summary>
        /// Nothing is loaded for profiles, archives or events; only LoadEnergyParam reads data.
        /// </summary>
        public override void LoadProfileData() {
        }

        public override void LoadArchiveData() {
        }

        /// <summary>
        ///     Вычитка энергетики
        /// </summary>
        public override void LoadEnergyParam() {
            try {
                // Decoded values keyed by record number; a key that is already present marks the
                // end of a polling cycle.
                var paramValues = new Dictionary<int, double>();
                byte[] command = { 0x10, 0x5B, 0x0C, 0x00, 0x67, 0x16 };
                command[2] = meterAdr;
                // One timestamp, taken before polling, is shared by every row written.
                var date = DateTime.Now;
                // Each pass sends the same request and reads one record; the loop ends only when a
                // record number already in paramValues comes back, or when an exception leaves it.
                while (true) {
                    comPort.Write(WriteTimeout, DelayHD, command);
                    var result = GetBuffer();
                    // Record number from bytes 8–9 of the returned data, in machine byte order.
                    var adr = BitConverter.ToUInt16(result, 8);
                    if (paramValues.ContainsKey(adr))
                        break;
                    // Records outside the listed cases, and records for the other channel, are
                    // skipped without being stored, so they can never end the loop.
                    switch (adr) {
                        case 100:
                        case 101:
                        case 102:
                        case 103:
                        case 104:
                        case 105:
                        case 106:
                        case 107: {
                                // Records 100–107 store the single byte at offset 10 unscaled.
                                if (channel != 1) continue;
                                double v = result[10];
                                paramValues.Add(adr, v);
                            }
                            continue;
                        case 300:
                        case 301:
                        case 302: {
                                if (channel != 1) continue;
                                // The raw 16-bit value is scaled by 16/1000; e.g. raw 15000 gives
                                // 240.0.
                                var v = (double)BitConverter.ToUInt16(result, 10) * 16 / 1000;
                                paramValues.Add(adr, v);
                            }
                            continue;
                        case 304: {
                                if (channel != 1) continue;
                                // Scaled by 1/10; e.g. raw 500 gives 50.0.
                                var v = (double)BitConverter.ToUInt16(result, 10) / 10;
                                paramValues.Add(adr, v);
                            }
                            continue;
                        case 305:
                        case 306:
                        case 307: {
                                // Records 305–307 are kept only for channel 2, with the same
                                // scaling as 300–302.
                                if (channel != 2) continue;
                                var v = (double)BitConverter.ToUInt16(result, 10) * 16 / 1000;
                                paramValues.Add(adr, v);
                            }
                            continue;
                        case 308: {
                                if (channel != 1) continue;
                                // The bit fields of this word become records 382–387: two-bit
                                // fields at bits 0–1, 2–3, 4–5 and 6–7, then single bits 8 and 9.
                                // E.g. 0x0206 gives 2, 1, 0, 0, 0, 1.
                                var rre = BitConverter.ToUInt16(result, 10);
                                double v = rre & 3;
                                paramValues.Add(382, v);
                                v = (rre >> 2) & 3;
                                paramValues.Add(383, v);
                                v = (rre >> 4) & 3;
                                paramValues.Add(384, v);
                                v = (rre >> 6) & 3;
                                paramValues.Add(385, v);
                                v = (rre >> 8) & 1;
                                paramValues.Add(386, v);
                                v = (rre >> 9) & 1;
                                paramValues.Add(387, v);
                                // 308 itself is stored as -1 so that a second 308 reply ends the
                                // loop.
                                paramValues.Add(308, -1);
                            }
                            break;
                    }
                }
                // The array has one slot per stored key, but only keys found in match produce a
                // statement, so records 100–107 and the 308 marker write nothing.
                queryResult = new string[paramValues.Count];
                var cnt = 0;
                // Maps record numbers to parameter ids. Channel 2 records 305–307 share ids 11–13
                // with channel 1 records 300–302, and 304 is written as 388.
                var match = new Dictionary<int, int> {
                    {300, 11},
                    {301, 12},
                    {302, 13},
                    {305, 11},
                    {306, 12},
                    {307, 13},
                    {382, 382},
                    {383, 383},
                    {384, 384},
                    {385, 385},
                    {386, 386},
                    {387, 387},
                    {304, 388}
                };
                foreach (var key in paramValues.Keys)
                    if (match.ContainsKey(key)) {
                        var val = paramValues[key];
                        // Each row carries idFider, the timestamp formatted with MainVar.cDTime,
                        // the mapped id and the value.
                        queryResult[cnt++] = MainVar.MakeExecSQL("AddToQuality", idFider + "," //idSchet
                                                                                 + "'" + date.ToString(MainVar.cDTime) + "',"
                                                                                 + match[key] //idEnegyParam REG-263
                                                                                 + "," + val); //energyValue
                    }
                ExecSqls();
            }
            catch (Exception ex) {
                // Any failure, including a timeout inside GetBuffer, is passed to
                // WWErrors.CatchException and its result is thrown.
                var cap = Capt + CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(ex, true, true, cap);
            }
        }

        public override void LoadLogEventData() {
        }
    } //class RCU01
} //namespace ARM
