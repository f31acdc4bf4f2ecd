/*
 * Reads an SM-100 or SM-200 meter through a modbus object as a MeterDevice subclass. The
 * constructor picks the slave address and the model. HandShake retries a five-value read and keeps
 * the reply in valArr. LoadEnergyParam turns parts of that reply into AddToQuality statements, so
 * HandShake must succeed first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
    public class SM_200 : MeterDevice
    {
        private enum SMVers
        {
            SM100 = 1,
            SM200 = 2
        }

        private readonly modbus mb;
        /// <summary>
        /// Reply from the HandShake read; stays null until an attempt returns a non-null result.
        /// </summary>
        private object[] valArr;
        /// <summary>
        /// Defaults to SM200; the constructor switches to SM100 only when the type name is exactly
        /// "SM-100".
        /// </summary>
        private SMVers vers = SMVers.SM200;

        public SM_200(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // nCall must parse as a byte (0 to 255); text such as "300" or an empty string logs a
            // warning and uses slave 1.
            if (!byte.TryParse(nCall, out var slave))
            {
                WWErrors.ToConsole(Properties.CommonResource.cNoCallWill1, Device);
                slave = 1;
            }

            try
            {
                // получаем тип прибора
                type = SQLQuery.SelectScalar($@"select nametype from sp_usertypeschet where idsubtype in (select coalesce(idsubtypeschet, idtypeschet) from t_schet where idschet = {idDevice})", DBToolKit.sqlConn)
                    .ToString();
            }
            catch
            {
                // Any failure of the query, including a null scalar whose ToString throws, falls
                // back to the reader's nametypeschet column.
                type = myRead["nametypeschet"].ToString();
            }

            if (type == "SM-100")
                vers = SMVers.SM100;
            mb = new modbus(this) { Slave = slave };
        }

        public override void HandShake(int repeat)
        {
            // The post-decrement leaves repeat at -1 only when every attempt fails: with repeat 3
            // and three failures, the checks see 3, 2, 1, 0, leaving -1 and reaching the throw;
            // success on the third try leaves 0.
            while (repeat-- > 0)
            {
                try
                {
                    var t = Enumerable.Repeat(typeof(short), 5).ToArray();
                    valArr = mb.sendRequest(4, 30000, 5, t);
                    // A null reply counts as a failed attempt and uses up one retry.
                    if (valArr == null) continue;
                    // The serial comes from the stored nMeter text, not from the reply; a parse
                    // failure lands in the catch and also costs an attempt.
                    MeterSerial = ulong.Parse(nMeter);
                    WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString(), Device);
                    WWErrors.ToConsole(Properties.CommonResource.cMeterVersion + valArr[1]);
                    handshake = true;
                    break;
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cConnectionError2, ex);
                }
            }

            if (repeat < 0)
                throw new Exception(Properties.CommonResource.cHandshakeNikError);
        }

        public override DateTime GetTime()
        {
            // Returns the local clock, not a time read from the meter.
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
            WWErrors.ToConsole(Properties.CommonResource.logReadCurrentData, Device);
            try
            {
                var _ssql = new List<string>();
                var dt = DateTime.Now;

                if (vers == SMVers.SM200)
                {
                    // Each raw value is cast to short and divided by 100, so 2305 is written as
                    // 23.05; SM200 stores indexes 2 and 3 under codes 9000 and 9001.
                    _ssql.Add(MainVar.MakeExecSQL("AddToQuality", idFider + "," +
                                                                       "'" + dt.ToString(MainVar.cDTime) + "'," +
                                                                       9000 + "," +
                                                                       (((short)valArr[2]) / 100.0).ToString("F2")
                    ));
                    _ssql.Add(MainVar.MakeExecSQL("AddToQuality", idFider + "," +
                                                                       "'" + dt.ToString(MainVar.cDTime) + "'," +
                                                                       9001 + "," +
                                                                       (((short)valArr[3]) / 100.0).ToString("F2")
                    ));
                }

                if (vers == SMVers.SM100)
                {
                    // SM100 uses index 4 instead, under the same code 9000, giving a single
                    // statement.
                    _ssql.Add(MainVar.MakeExecSQL("AddToQuality", idFider + "," +
                                                                       "'" + dt.ToString(MainVar.cDTime) + "'," +
                                                                       9000 + "," +
                                                                       (((short)valArr[4]) / 100.0).ToString("F2")
                    ));

                }


                queryResult = _ssql.ToArray();
                ExecSqls();
            }

            catch (Exception e1)
            {
                // Errors here, including a null valArr when HandShake never succeeded, go to
                // WWErrors.CatchException with a message that starts with the device caption.
                var str = Capt + ARM.Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(e1, true, true, str);
            }
        }

        public override void LoadLogEventData()
        {
        }
    }
}
