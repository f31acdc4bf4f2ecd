/*
 * Polls an Acrel meter over Modbus through the single mb client set up in the constructor.
 * HandShake reads the serial number, LoadCurrent reads two register blocks and turns each
 * non-negative value into an AddToData SQL call run by ExecSqls, and GetTime decodes the clock
 * bytes from a raw response.
 */
using ARM.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591

namespace ARM
{
    public class Acrel_ADL400 : MeterDevice
    {
        readonly modbus mb;

        public Acrel_ADL400(System.Data.IDataReader myRead, Connect con) : base(myRead, con)
        {
            // CallNum must parse as a byte (0–255); anything else is logged and slave 1 is used.
            if (!byte.TryParse(myRead["CallNum"].ToString(), out byte mNumber))
            {
                WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
                mNumber = 1;
            }
            mb = new modbus(this) { Slave = mNumber };

            // MODBUS_MODE 0 selects Modbus TCP and any other byte value selects the non-TCP
            // framing; a missing or unparsable value leaves the client's default.
            if (MeterParam.ContainsKey("MODBUS_MODE"))
                if (byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out byte mb_mode))
                    mb.useModbusTCP = mb_mode == 0;
        }

        public override void HandShake(int repeat)
        {
            // A null answer or an exception uses up an attempt; only a successful read reaches the
            // break.
            while (repeat-- > 0)
            {
                try
                {
                    ushort add = 0x0081;
                    dynamic answ = mb.sendRequest(add, 2, new Type[] { typeof(UInt32) });
                    if (answ == null)
                        continue;
                    MeterSerial = answ[0];
                    WWErrors.ToConsole(CommonResource.logMeterSerial + MeterSerial.ToString(), this);
                    handshake = true;
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole(Capt + ": " + CommonResource.cConnectionError2, e);
                    continue;
                }
                break;                
            }
            // repeat ends below zero only after every attempt failed: with repeat 3 and three
            // failures it leaves -1, while success on the third try breaks at 0.
            if (repeat < 0)
                throw new Exception(CommonResource.cHandshakeNikError);
        }

        public override void LoadCurrent()
        {
            WWErrors.ToConsole(CommonResource.logLoadCurrent, this);
            try
            {
                List<string> sql = new List<string>();
                for (int j = 0; j < 2; j++)
                {
                    Type[] datatype = (Enumerable.Repeat(typeof(Int32), 10)).ToArray();
                    dynamic res = mb.sendRequest((ushort)(j == 0 ? 0x0010 : 0x28), 20, datatype);                    
                    if (res == null)
                        throw new Exception(CommonResource.cError + " " + mb.modbusStatus);

                    DateTime dt = DateTime.Now;
                    // Pass 0 gives tp 1 for values 0–4 and tp 2 for values 5–9, and pass 1 gives 3
                    // and 4. The switch makes dr the index modulo 5, so index 7 of pass 1 becomes
                    // tp 4, dr 2.
                    int tp = j == 0 ? 1 : 3;
                    int dr = 0;
                    for (int i = 0; i < res.Length; i++)
                    {
                        if (i == 5)
                            tp++;
                        switch (i)
                        {
                            case 0:
                            case 5:
                                dr = 0; break;
                            case 1:
                            case 6:
                                dr = 1; break;
                            case 2:
                            case 7:
                                dr = 2; break;
                            case 3:
                            case 8:
                                dr = 3; break;
                            case 4:
                            case 9:
                                dr = 4; break;
                        }
                        if (res[i] >= 0)
                        {
                            // Negative readings are skipped; others are scaled by 1/100, so raw
                            // 12345 is written as 123.45000.
                            double val = res[i] / 100.0;
                            sql.Add(MainVar.MakeExecSQL("AddToData", $"{idFider},'{dt.ToString(MainVar.cDTime)}',{val.ToString("F5")},1,1,{tp},8,{dr},255,100,0"));
                        }
                    }
                }
                // Nothing is stored unless both blocks were read, because a null block throws
                // before this point.
                queryResult = sql.ToArray();
                ExecSqls();
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + " " + CommonResource.cLoadCurrentError);
            }
        }

        public override void LoadArchiveData()
        {
        }

        public override void LoadProfileData()
        {
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }

        public override DateTime GetTime()
        {
            ushort add = 0x003C;
            byte[] res = mb.sendRequest(mb.Slave, add, 0x06);
            // The TCP frame carries six more leading bytes than the RTU frame, so every offset is
            // shifted by 6 and at least 19 bytes are then needed.
            int shift = mb.useModbusTCP ? 6 : 0;
            if (res.Length < 13 + shift)
                throw new Exception(CommonResource.cReadDateTimeError);
            // Each field is one byte, from seconds at offset 4 up to a two-digit year at offset 9;
            // out-of-range values make the DateTime constructor throw.
            int yr = (res[9 + shift]) + 2000;
            int mth = (res[8 + shift]);
            int day = (res[7 + shift]);
            int hour = (res[6 + shift]);
            int min = (res[5 + shift]);
            int sec = (res[4 + shift]);
            return new DateTime(yr, mth, day, hour, min, sec);
        }

        public override void SetTime(DateTime newTime)
        {
        }
    }
}
