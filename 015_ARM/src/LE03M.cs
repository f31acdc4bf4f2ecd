/*
 * Reads one energy total from a Modbus meter as raw reply bytes and writes it as a current
 * reading. It adds an interval reading when the clock is within five minutes of an interval
 * boundary. The constructor takes the slave address from the CallNum column and selects Modbus TCP
 * when the MODBUS_MODE parameter is 0, and that choice decides which buffer offsets hold the
 * value. HandShake performs no exchange, and time comes from the local clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ARM.Properties;

namespace ARM
{
    public class LE03M : MeterDevice
    {
        private readonly modbus mb;

        public LE03M(IDataReader myRead, Connect con) : base(myRead, con)
        {
            byte id;
            if (!byte.TryParse(myRead["CallNum"].ToString(), out id))
            {
                WWErrors.ToConsole("Не вірно вказано логічний номер (" + myRead["CallNum"].ToString() + ")!!! Буде використано номер за замовчуванням (1).", this);
                id = 1;
            }

            mb = new modbus(this) { Slave = id };

            byte b;
            // MODBUS_MODE 0 selects TCP and any other byte value clears it; a missing or
            // non-numeric setting leaves the modbus default untouched.
            if (MeterParam.ContainsKey("MODBUS_MODE") && byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out b))
                mb.useModbusTCP = (b == 0);

            useTimeRequest = false;
        }

        public override void HandShake(int repeat)
        {
            // Marks the handshake as done without any exchange, so the read in LoadProfileData is
            // the first contact with the device.
            handshake = true;
        }
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }
        public override void SetTime(DateTime newTime)
        {
        }
        public override void LoadProfileData()
        {
            WWErrors.ToConsole("Читання показань з лічильника", this);

            bool grExist = false;
            try
            {
                // Raw read of three registers from address 0; the fixed offsets below depend on
                // the framing chosen in the constructor.
                byte[] buf = mb.sendRequest(mb.Slave, (ushort)0, (ushort)3);
                if (buf == null)
                    throw new Exception("Помилка читання даних з лічильника: " + mb.modbusStatus);


                DateTime dt = DateTime.Now;
                DateTime tDt = dt.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                int iHalfHour = (tDt.Hour * 60 + tDt.Minute) / meterInterval + 1;

                List<string> queryResult = new List<string>();

                int[] code = new int[] { 1 };
                for (int i = 0; i < code.Length; i++)
                {
                    // Takes the bytes at offsets 4, 6, 8 (RTU) or 10, 12, 14 (TCP) and assembles
                    // them little-endian with the top byte zero. For example, 0x01, 0x02, 0x03
                    // give 0x010203 = 66051, which is stored as 6605.1 after dividing by 10.
                    byte[] bytes = new byte[4];
                    bytes[2] = buf[mb.useModbusTCP ? 10 : 4];
                    bytes[1] = buf[mb.useModbusTCP ? 12 : 6];
                    bytes[0] = buf[mb.useModbusTCP ? 14 : 8];

                    double tEnergy = BitConverter.ToUInt32(bytes, 0) / 10d;

                    // Placeholder order differs from argument order: {3:F5} is tEnergy and {2} is
                    // the code.
                    queryResult.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{3:F5},1,1,{2},8,0,255,100,0",
                        idFider, dt.ToString(MainVar.cDTime), code[i], tEnergy)));

                    // An interval row is written only within five minutes of tDt. When tDt is the
                    // first interval of the day (iHalfHour 1), the value is also stored as a
                    // current reading stamped at tDt.
                    if (Math.Abs((tDt - dt).TotalMinutes) < new TimeSpan(0, 5, 0).TotalMinutes)
                    {
                        queryResult.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{3:F5},1,1,{2},30,0,255,100,{4}",
                            idFider, tDt.ToString(MainVar.cDTime), code[i], tEnergy, iHalfHour)));
                        grExist = true;

                        if (iHalfHour == 1)
                            queryResult.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{3:F5},1,1,{2},8,0,255,100,0",
                                idFider, tDt.ToString(MainVar.cDTime), code[i], tEnergy)));
                    }
                }

                this.queryResult = queryResult.ToArray();
                ExecSqls();

                // GetAuOK is set once the rows are executed, while GetGrPOK and OnlyCurrent follow
                // whether an interval row was written.
                GetAuOK = true;
                GetGrPOK = grExist;
                OnlyCurrent = grExist;
            }
            catch (Exception ex)
            {
                string msgErr = Capt + ": Помилка читання показань";
                throw WWErrors.CatchException(ex, true, true, msgErr);
            }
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
