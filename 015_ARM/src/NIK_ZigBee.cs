using System;
using System.Linq;
using System.Data;

namespace ARM
{
    /// <summary>
    /// Объект системы для работы с приборами учета среза ими через ZIGBee
    /// </summary>
    public class NIK_ZigBee : NIK_PLC
    {
        /// <summary>
        /// Объект системы для работы с приборами учета среза ими через ZIGBee
        /// </summary>
        /// <param name="myRead">данные</param>
        /// <param name="con">подключение к БД</param>
        public NIK_ZigBee(IDataReader myRead, Connect con) : base(myRead, con)
        {
            parPeriodName = "ZigBee_PERIOD";
            parName = "LAST_ZIGBEE_READ_DATE";

            InitAddrAndParam(myRead, parPeriodName);
        }
        /// <summary>
        /// Чтение списка узлов ZigBee
        /// </summary>
        /// <param name="useMsg">Показывать сообщения?</param>
        /// <param name="err">Ошибка чтения</param>
        /// <returns>Результат чтения</returns>
        protected override bool ReadMetersTable(bool useMsg, out string err)
        {
            byte[] bufferIn;
            try
            {
                if (useMsg)
                    WWErrors.ToConsole(Properties.CommonResource.logRaadMeterConfig, this);
                err = "";
                meterList.Clear();

                ushort address = 200;
                // Tables 200 to 250 are requested in order. The list collects rows from every
                // table read before the first empty reply.
                for (; address <= 250; address++)
                {
                    //Чтение одной таблицы
                    byte[] strSend = CreateQueryData(3, 2, "0.0.130.130.130." + address.ToString());
                    comPort.Write(WriteTimeout, DelayHD, strSend);
                    bufferIn = GetBuffer(false, strSend);
                    // A reply of two bytes or fewer means the concentrator has no more rows, so
                    // reading stops at the first empty table rather than running on to 250.
                    if (bufferIn.Length <= 2)
                    {
                        if (meterList.Count <= 0 & useMsg)
                            WWErrors.ToConsole("Таблица счетчиков пуста", new object[0]);
                        break;
                    }

                    CreateHT(bufferIn, false);
                    //Запись в список адресов, считанных из таблицы
                    byte[] sHT = (byte[])HT[0];
                    // Each table row is 12 bytes: two 16-bit call-number parts at offsets 0 and 2,
                    // then an 8-byte hardware address at offset 4. Trailing bytes short of a full
                    // row are ignored.
                    int rows = sHT.Length / 12;
                    PLC_NODE_INFO group = default(PLC_NODE_INFO);

                    for (int i = 0; i < rows; i++)
                    {
                        group.wNodeID = 0;
                        group.wParentID = 0;

                        //Copy MAC
                        group.MacAddr = new byte[8];
                        Array.Copy(sHT, 4 + i * 12, group.MacAddr, 0, group.MacAddr.Length);

                        group.age = 1;
                        //Call Number
                        ushort urn1 = BitConverter.ToUInt16(sHT, i * 12);
                        ushort urn2 = BitConverter.ToUInt16(sHT, 2 + i * 12);
                        // The call number joins the two parts as urn1 * 16384 + urn2, e.g. urn1 =
                        // 2, urn2 = 5 gives 32773. The parts overlap if urn2 is 16384 or more.
                        group.iCall = ((uint)urn1 << 14) + urn2;
                        meterList.Add(group);
                        if (useMsg)
                            WWErrors.ToConsole($"#{meterList.Count}: CallNum={group.iCall} [{urn1}.{urn2}] NodeAddr:{BitConverter.ToUInt64(group.MacAddr, 0):X}", this);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure discards the whole read. Meters already added stay in the list.
                err = e.Message;
                return false;
            }
        }

    }
}
