/*
 * Polls a Modbus meter over TCP or RTU for its current quality parameters and stores them through
 * SQL procedure calls. The constructor works out the slave address, the transport mode and the
 * device type keys from meter parameters and the database, then builds the modbus client.
 * HandShake must run before any polling: it loads the register map from sp_UserRegisters into the
 * registers list and, if no serial is known yet, reads the register tagged "SN". LoadQualityParams
 * then merges the registers into near-contiguous groups of one register type, reads each group
 * with a single request, scales the values and queues AddToQuality calls. The archive, profile,
 * energy and event loads do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ARM.Properties;


namespace ARM
{
    /// <summary>
    /// Опрос счетчиков Modbus (Tcp и Rtu)
    /// </summary>

    public class ModbusMeter : MeterDevice
    {
        private readonly modbus mb;
        private byte slaveId = 0;
        /// <summary>
        /// Filled by loadRegistersList during HandShake and read by HandShake and
        /// LoadQualityParams; each call to loadRegistersList replaces it with a new list.
        /// </summary>
        List<Register> registers;
        /// <summary>
        /// Set by LoadCurrent; once true, later LoadQualityParams calls return at once without
        /// polling.
        /// </summary>
        private bool curReaded = false;

        /// <summary>
        /// Together with idSubType, these are the keys of the sp_UserRegisters query; the defaults
        /// stay in place if the type lookup finds no row or fails.
        /// </summary>
        private int idBasicType = 155;
        private int idSubType = -1;
        private MainVar.eTYPE etype = MainVar.eTYPE.Unknown;


        #region === Add SQL/XML Query Maper ===

        /// <summary>
        /// One register row. regNum is the start address, dataLen is in bytes and is halved to get
        /// the 16-bit register count, koef divides the raw value, idParam 0 means the value is not
        /// stored, and denom "SN" marks the serial number register.
        /// </summary>
        private class Register
        {
            public string regName;
            public UInt16 regNum;
            public byte regType;
            public Type dataType;
            public UInt16 dataLen;
            public double koef;
            public UInt16 idUnit;
            public UInt16 idParam;
            public string denom;
            public string addinfo;
        }

        #endregion === Add SQL/XML Query Maper ===


        public ModbusMeter(IDataReader myRead, Connect con)
            : base(myRead, con)
        {

            mb = new modbus(this);
            try
            {

                nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                nCall = String.Empty;
            }

            useTimeRequest = false;

            // Any CallNum that does not parse as a byte, including an empty one, falls back to
            // slave 1 after a console warning.
            if (!byte.TryParse(nCall, out slaveId))
            {
                WWErrors.ToConsole(CommonResource.cNoCallWill1 + " (1-255)", this);
                slaveId = 1;
            }

            // The transport follows the port type unless MODBUS_MODE is a numeric byte; then 0
            // selects TCP and any other number selects RTU.
            bool useModbusTCP = (comPort is NetworkPort);
            bool useExtFunc = false;
            byte tbyte;
            if (MeterParam.ContainsKey("MODBUS_MODE") && byte.TryParse(MeterParam["MODBUS_MODE"].ToString(), out tbyte))
            {
                useModbusTCP = tbyte == 0;
            }
            // Extended functions are enabled only when MODBUS_EXT parses to exactly 1.
            if (MeterParam.ContainsKey("MODBUS_EXT") && byte.TryParse(MeterParam["MODBUS_EXT"].ToString(), out tbyte))
            {
                useExtFunc = tbyte == 1;
            }

            try
            {
                IDataReader idr = SQLQuery.Select(
                    $@"select u.* from t_schet m, sp_usertypeschet u where m.idschet={idDevice} and u.idSubType=m.idsubtypeschet and u.idBasicType=m.idtypeschet",
                    DBToolKit.sqlConn, true);
                if (idr != null && idr.Read())
                {
                    int.TryParse(idr["idBasicType"].ToString(), out idBasicType);
                    int.TryParse(idr["idSubType"].ToString(), out idSubType);
                    int tint;
                    // On database schema 5.3 or later, the wiring type comes from the etypeu
                    // column of the device type row. Older schemas take it from the feeder row
                    // further down.
                    if (MainVar.CompareVersionDB("5.3") >= 0)
                    {
                        if (idr["etypeu"] != null && idr["etypeu"] != DBNull.Value && int.TryParse(idr["etypeu"].ToString(), out tint))
                        {
                            etype = (MainVar.eTYPE)tint;
                        }
                    }
                    idr.Close();
                }

                if (MainVar.CompareVersionDB("5.3") < 0)
                {
                    // тип схемы из подключения, не из настроек псведоустройства 
                    String str = SQLQuery.SelectScalar($@"select etype from t_fiders where idfiders={idFider}", DBToolKit.sqlConn).ToString();
                    int tint;
                    if (str != null && int.TryParse(str.ToString(), out tint))
                    {
                        etype = (MainVar.eTYPE)tint;
                    }
                }

                if (useDump)
                {
                    WWErrors.ToConsole(String.Format("Using eType={0}, idBasicType={1}, idSubType={2}",
                        etype, idBasicType, idSubType),
                        this);
                }

            }
            catch
            {
            }

            // Built last so that the slave id, transport and extended-function flag found above
            // are set on the client used by every later request.
            mb = new modbus(this)
            {
                Slave = slaveId,
                useModbusTCP = useModbusTCP,
                useExtFunc = useExtFunc
            };

        }

        /// <summary>
        /// Handshake succeeds only when at least one register row loads; otherwise the handshake
        /// flag stays unchanged and nothing is thrown.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                // здесь загружает список регистров
                if (loadRegistersList()) // опрашиваемые показатели 
                {


                    if (MeterSerial == 0)
                    {

                        // ищем регистр серийного номера (denom = "SN")


                        Int32 pos = registers.FindIndex(x => x.denom == "SN");
                        if (pos >= 0)
                        {

                            if (useDump)
                            {
                                WWErrors.ToConsole("<< " + CommonResource.logGetSerial, this);
                            }
                            // Reads dataLen/2 registers decoded as one value. For example, a
                            // UInt32 serial has dataLen 4, so 2 registers are requested.
                            Object[] ObjRead = mb.sendRequest(registers[pos].regNum, (UInt16)(registers[pos].dataLen / 2), new Type[] { registers[pos].dataType });

                            ulong v = 0;
                            if (ObjRead != null && ObjRead.Length >= 1)
                            {
                                // A null or empty reply throws, but a reply that does not parse as
                                // ulong leaves MeterSerial at 0 without an error.
                                if (ulong.TryParse(ObjRead[0].ToString(), out v))
                                {
                                    MeterSerial = v;
                                    WWErrors.ToConsole($"{CommonResource.cMeterSerial}: {MeterSerial}", this);
                                }
                            }
                            else
                            {
                                throw new Exception(CommonResource.cReadSerialError);
                            }
                        }

                    }
                    handshake = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading or reading is rethrown through WWErrors with the
                // connect-error caption added.
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + CommonResource.cErrConnect);
            }
        }



        /// <summary> Читаем текущие показатели качества </summary>
        public override void LoadCurrent()
        {
            LoadQualityParams();
            curReaded = true;
        }

        /// <summary> Читаем текущие показатели качества </summary>
        public override void LoadQualityParams()
        {
            if (curReaded) return;

            // здесь опрашивает показатели
            WWErrors.ToConsole(CommonResource.logReadCurrentData, this);
            DateTime now = DateTime.Now;
            List<string> squer = new List<string>();

            // RTU requests are capped at 30 registers and TCP requests at 125. Up to 5 unused
            // registers may be bridged inside one request.
            var groups = BuildCompatibleGroups(registers, mb.useModbusTCP ? (ushort)125 : (ushort)30, 5);

            foreach (var g in groups)
            {
                // в одной из групп должны быть параметры, которые записываем в БД, иначе ничего не опрашиваем
                // по этой группе
                if (g.Registers.Count != g.Registers.Count(x => x.idParam <= 0))
                {
                    Object[] regData;
                    // regType 1 is read with sendRequestInput. Every other type, including the
                    // default 0, uses sendRequest.
                    if (g.RegType == 1)
                    {
                        regData = mb.sendRequestInput(g.StartReg, g.Count, g.DataTypes);
                    }
                    else
                    {
                        regData = mb.sendRequest(g.StartReg, g.Count, g.DataTypes);
                    }

                    // Values are matched to registers by position, so a group is kept only if the
                    // reply has one value per entry, filler registers included. Otherwise the
                    // whole group is dropped.
                    if (regData != null && regData.Length == g.Registers.Count)
                    {
                        for (int i = 0; i < regData.Length; i++)
                        {
                            Register r = g.Registers[i];
                            if (r.idParam > 0)
                            {
                                Object val = regData[i];
                                // koef 0 and 1 leave the raw value unchanged. For example, a raw
                                // 2305 with koef 10 becomes 230.5 after rounding to 5 decimals.
                                if (r.koef != 0 && r.koef != 1.0)
                                {
                                    val = Math.Round(System.Convert.ToDouble(val) / r.koef, 5);
                                }
                                // Every row from this poll shares the same timestamp `now`,
                                // formatted with MainVar.cDTime.
                                squer.Add(MainVar.MakeExecSQL("AddToQuality", $@"{IdFider},'{now.ToString(MainVar.cDTime)}',{r.idParam},{val}"));
                            }
                        }

                    }
                }
            }

            // The queued calls run only if some value was collected. The two flags are set only on
            // that path.
            if (squer.Count > 0)
            {
                queryResult = squer.ToArray();
                ExecSqls();
                OnlyCurrent = true;
                GetGrPOK = true;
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




        /// <summary>
        /// Подготовка списка регистров для опроса.
        /// </summary>
        /// <returns></returns>
        private bool loadRegistersList()
        {

            if (useDump)
            {
                WWErrors.ToConsole(CommonResource.logReadChannelConfig, this);
            }

            // Throws when the register table is marked as unavailable, so HandShake fails with the
            // connect error.
            if (!MainVar.UseMeterRegisters)
            {
                throw new Exception(MainVar.ToLang(Config.Instance.activeLanguage,
                    "Помилка: немає таблиці sp_UserRegisters",
                    "Error: sp_UserRegisters table is absent",
                    "Ошибка: нет таблицы sp_UserRegisters"));
            }

            string query = $@"select * from sp_UserRegisters where idsubtype={idSubType} and idbasictype={idBasicType}";

            IDataReader idr = null;

            try
            {

                // The shared connection is opened or reused before the reader is created.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                idr = SQLQuery.Select(query, DBToolKit.sqlConn, true);

                registers = new List<Register>();
                while (idr.Read())
                {
                    // Each row is parsed on its own: a bad row is logged and skipped while the
                    // rest still load.
                    try
                    {
                        // не для всех регистров задан idparam (reserved & unused)
                        Register r = new Register();

                        if (idr["rName"] is DBNull || idr["rName"].ToString() == "")
                        {
                            r.regName = "";
                        }
                        else
                        {
                            r.regName = idr["rName"].ToString();
                        }




                        if (idr["idparam"] is DBNull || idr["idparam"].ToString() == "")
                        {
                            r.idParam = 0;  // reserved or unused
                        }
                        else
                        {
                            r.idParam = Convert.ToUInt16(idr["idparam"]);
                        }

                        if (idr["idunit"] is DBNull || idr["idunit"].ToString() == "")
                        {
                            r.idUnit = 0;
                        }
                        else
                        {
                            r.idUnit = Convert.ToUInt16(idr["idunit"]);
                        }


                        // A register without rnum cannot be addressed, so the row is rejected
                        // here.
                        if (idr["rnum"] is DBNull || idr["rnum"].ToString() == "")
                        {
                            throw (new Exception("regNum is not defined"));
                        }

                        if (idr["rtype"] is DBNull || idr["rtype"].ToString() == "")
                        {
                            r.regType = 0; // holdings
                        }
                        else
                        {
                            r.regType = Convert.ToByte(idr["rtype"]);
                        }
                        r.regNum = Convert.ToUInt16(idr["rnum"]);
                        // The data type code decides the byte length. For strings, dlen is used
                        // instead.
                        r.dataType = toModbusbDataType(idr["dtype"]);
                        r.dataLen = typeToModbusLen(r.dataType, idr["dlen"]);


                        // With no dcoef the divisor is 1.0, which LoadQualityParams treats as no
                        // scaling.
                        if (!(idr["dcoef"] is DBNull) && idr["dcoef"].ToString() != "")
                        {
                            r.koef = Convert.ToDouble(idr["dcoef"]);

                        }
                        else
                        {
                            r.koef = 1.0;
                        }

                        if (!(idr["denom"] is DBNull) && idr["denom"].ToString() != "")
                        {
                            r.denom = idr["denom"].ToString();
                        }

                        if (!(idr["addinfo"] is DBNull) && idr["addinfo"].ToString() != "")
                        {
                            r.addinfo = idr["addinfo"].ToString();
                        }

                        registers.Add(r);

                    }
                    catch (Exception ex)
                    {
                        WWErrors.ToConsole("Error to add register : {0}", ex.Message);
                    }


                }
                idr.Close();
            }
            finally
            {
                // Closes the reader on the exception path too, when the normal Close above was not
                // reached.
                if (idr != null && !idr.IsClosed)
                {
                    idr.Close();
                }

            }

            // registers stays null only if the query threw before the list was created. An empty
            // table also returns false.
            if (registers == null)
            {
                return false;
            }

            return registers.Count > 0;
        }



        /// <summary>
        /// One Modbus read request: StartReg and Count in 16-bit registers, with Registers holding
        /// the real and filler entries in address order.
        /// </summary>
        private class RegisterGroup
        {
            public byte RegType { get; set; }
            public ushort StartReg { get; set; }
            public ushort Count { get; set; }
            public List<Register> Registers { get; set; }
            /// <summary>
            /// Rebuilt on every access, one type per entry, in the same order the reply values are
            /// matched by.
            /// </summary>
            public Type[] DataTypes => Registers.Select(r => r.dataType).ToArray();
        }

        /// <summary>
        /// Greedy merge over the registers sorted by type and then by address. A register joins the
        /// current group if it has the same type, starts at most maxGap registers after the group's
        /// end, and the request would not exceed maxRegsPerRequest. Otherwise it starts a new
        /// group.
        /// </summary>
        private List<RegisterGroup> BuildCompatibleGroups(List<Register> registers, ushort maxRegsPerRequest = 125, ushort maxGap = 0)
        {
            var result = new List<RegisterGroup>();
            if (registers == null || registers.Count == 0)
                return result;

            // Сортируем copy: сначала по типу, затем по номеру (на случай если список не отсортирован)
            var sortedCopy = registers.OrderBy(r => r.regType).ThenBy(r => r.regNum).ToList();

            RegisterGroup current = null;

            foreach (var reg in sortedCopy)
            {
                var regStart = reg.regNum;
                // For example, a UInt32 register with dataLen 4 occupies 2 registers.
                var regLen = (ushort)(reg.dataLen / 2);

                if (current == null)
                {
                    //начинаем новую группу
                    current = new RegisterGroup
                    {
                        RegType = reg.regType,
                        StartReg = regStart,
                        Count = regLen
                    };
                    current.Registers = new List<Register>();
                    current.Registers.Add(reg);
                    continue;
                }

                // индекс текущий первый не занятый 16-bit регистр в группе
                ushort currentUsing = (ushort)(current.StartReg + current.Count);

                // gap = сколько пустых регистров между концом текущей группы и началом reg
                ushort gap = (ushort)(reg.regNum - currentUsing);
                // The gap is ushort, so a register that starts before the group's end, such as an
                // overlap or a duplicate address, wraps to a large gap and opens a new group. In
                // the example, the check is 104+1-100=5, which is within 125.
                bool compatible = (reg.regType == current.RegType)
                                  && (gap <= maxGap)
                                  // проверка перебора по макс регистров
                                  && ((reg.regNum + regLen - current.StartReg) <= maxRegsPerRequest);

                // The addresses in between get UInt16 filler entries with idParam 0. In the
                // example, these are 102 and 103, giving Count 5 and four entries.
                if (compatible)
                {
                    // добавлем reserved registers
                    for (ushort i = currentUsing; i < reg.regNum; i++)
                    {
                        current.Registers.Add(new Register()
                        {
                            regName = $"Reserved_{i}",
                            regNum = i,
                            regType = reg.regType,
                            dataType = typeof(UInt16),
                            dataLen = 2,
                            idParam = 0
                        });

                    }

                    // расширяем текущую группу и добавляем этот регистр
                    current.Registers.Add(reg);
                    ushort newEndReg = (ushort)(reg.regNum + regLen);
                    current.Count = (ushort)(newEndReg - current.StartReg);
                }
                else
                {
                    // не совместимо - завершаем текущую и начинаем новую
                    result.Add(current);
                    current = new RegisterGroup
                    {
                        RegType = reg.regType,
                        StartReg = regStart,
                        Count = regLen
                    };
                    current.Registers = new List<Register>();
                    current.Registers.Add(reg);
                }
            }

            // The last open group is added here, since the loop adds a group only when a new one
            // starts.
            if (current != null)
                result.Add(current);

            return result;
        }



        /// <summary>
        /// Maps the numeric type code: 1–8 are Int16, UInt16, Int32, UInt32, Int64, UInt64, float
        /// and double, and 9 is string. An empty, non-numeric or unknown code gives UInt16.
        /// </summary>
        private Type toModbusbDataType(object t)
        {
            if (t == null || t is DBNull || t.ToString() == "")
            {
                return typeof(UInt16);
            }
            int dtype;

            if (int.TryParse(t.ToString(), out dtype))
            {
                switch (dtype)
                {
                    case 1: return typeof(Int16);
                    case 2: return typeof(UInt16);
                    case 3: return typeof(Int32);
                    case 4: return typeof(UInt32);
                    case 5: return typeof(Int64);
                    case 6: return typeof(UInt64);
                    case 7: return typeof(float);
                    case 8: return typeof(double);
                              
                    case 9: return typeof(String);
                    default: return typeof(UInt16);
                }
            }

            return typeof(UInt16);
        }

        /// <summary>
        /// Returns the length in bytes. For a string it is dlen when that parses as UInt16; for a
        /// string without a usable dlen, and for any other type, it is 2 bytes, one register.
        /// </summary>
        private UInt16 typeToModbusLen(Type t, object slen)
        {
            if (t == typeof(Int16) || t == typeof(UInt16))
            {
                return 2;
            }
            else if (t == typeof(Int32) || t == typeof(UInt32) || t == typeof(float))
            {
                return 4;
            }
            else if (t == typeof(Int64) || t == typeof(UInt64) || t == typeof(double))
            {
                return 8;
            }
            else if (t == typeof(String))
            {
                UInt16 sinLen;
                if (slen != null && !(slen is DBNull)  && UInt16.TryParse(slen.ToString(), out sinLen))
                {
                    return sinLen;
                }
            }

            return 2;
        }
    }
}
