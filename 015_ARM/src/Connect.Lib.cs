/*
 * Builds a chain of communication units (a port plus an optional modem and link layer) from a
 * t_ports row, and opens, uses and closes them as one object. Init chooses the units from the
 * row's port type and also sets the repeat count and the HP_CODE. Open and SendSms walk the units
 * in list order, and Close walks them in reverse, adding each port's traffic and duration to the
 * session totals. When a reserve is configured, Open starts the reserve ports if opening fails and
 * stops them if it succeeds.
 */
using System;
using System.Collections;
using System.Data;
using System.IO.Ports;
using System.Net.Sockets;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Connect - комбинированный объект: список из одного или нескольких устройств связи, и один прибор (датчик)
    /// Его надо открыть с помощью Open, записать или считать данные с помощью Write и Read, и закрыть объект (Close)
    /// </summary>
	public class Connect : Device
    {
        /// <summary>
        /// Set to true only after every unit in ALUnits has opened (or sent its SMS), and reset to
        /// false at the start of each attempt and by Close.
        /// </summary>
        public bool IsOpened;
        private bool isFinished;        // Конец протокола связи, объект Connect может быть закрыт
        protected int repeatCnt;            // Количество циклических повторений чтения полей устройства
        protected ulong inTrafic;           // Входное количество байт
        protected ulong outTrafic;          // Выходное количество байт
        protected TimeSpan duration;        // Длительность сеанса связи

        /// <summary>
        /// Copied from the failing SerialPort2 when Open or SendSms throws, so callers can tell a
        /// busy COM port from other failures.
        /// </summary>
        public bool IsBusy { get; private set; }

        public int RepeatCnt
        {
            get
            {
                return repeatCnt;
            }
        }
        public ulong InTrafic
        {
            get
            {
                return inTrafic;
            }
        }
        public ulong OutTrafic
        {
            get
            {
                return outTrafic;
            }
        }
        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        public bool IsFinished
        {
            get
            {
                return isFinished;
            }
            set
            {
                isFinished = value;
            }
        }
        /// <summary>
        /// Units are stored in layer order: the physical port first, then a modem, then a link
        /// device. Open relies on this order and Close reverses it.
        /// </summary>
        private ArrayList aLUnits = new ArrayList();
        /// <summary>
        /// Список устройств связи, задействованных в конкретном сеансе передачи данных
        /// </summary>
        public ArrayList ALUnits
        {
            get
            {
                return aLUnits;
            }
        }

        /// <summary>
        /// Номер точки входа
        /// </summary>
        public int IdPorts { get; set; }

        /// <summary>
        /// Использовать ли резервный список портов?
        /// </summary>
        public bool UseReserve { get; private set; }

        /// <summary>
        /// Списк портов для использования с требованием резерва
        /// </summary>
        public string ReservePortList { get; private set; }

        #region Вспомогательные группы подключений

        /// <summary>
        /// Loads the port row by id. If no row matches, Init is never called, so the object keeps
        /// an empty unit list and IdPorts stays 0.
        /// </summary>
        public Connect(int idport):base(null)
        {
           IDataReader myRead = ModuleDB.Select("select * from t_ports where idports = " + idport.ToString(), true);
            if(myRead.Read()) Init(myRead, false);
            myRead.Close();
        }

        #endregion

        /// <summary>
        /// Создает объект порта указанного типа (заданного в БД)
        /// </summary>
        public Connect(IDataReader myRead):base(myRead)
        {
            Init(myRead, false);
        }
        public Connect(IDataReader myRead, bool reserv)
            : base(myRead)
        {
            Init(myRead, reserv);
        }

        /// <summary>
        /// Reads the port row into properties and builds ALUnits. The reserve flag, link layer,
        /// repeat count and HP_CODE tolerate missing or bad columns and fall back to defaults. A
        /// bad id/name or an unknown port type throws instead.
        /// </summary>
        private void Init(IDataReader myRead, bool reserv)
        {
            try
            {
                IdPorts = Convert.ToInt32(myRead["idports"]);
                Capt = myRead["nameports"].ToString();
                WWErrors.ToConsole("LCDB=" + myRead["lastconn"]);
            }
            catch
            {
                // Any failure reading the id or name is turned into one resource message, so the
                // original cause is not passed on.
                throw new Exception(CommonResource.cWrongAttributeIdPorts);
            }

            try
            {
                UseReserve = false;
                if (!(myRead["reservePort"] is DBNull))
                {
                    // Only the value 1 turns the reserve on. When reservePort is DBNull,
                    // ReservePortList keeps its previous value.
                    UseReserve = Convert.ToInt32(myRead["reservePort"]) == 1;
                    ReservePortList = myRead["reservPortList"].ToString();
                }
            }
            catch
            {
                UseReserve = false;
            }
            int itype = int.Parse(myRead["idTypePort"].ToString());
            switch (itype)
            {
                case ((int)PortType.NetWork):
                case ((int)PortType.NetWorkToComPort):
                    // Both network types share NetworkPort. Active is true only for a plain
                    // NetWork port, and false when the port forwards to a COM port.
                    NetworkPort netPort = new NetworkPort(myRead) { HoldGprs = Config.Instance.HoldGprs, UseDump = Config.Instance.useDump_, Active = (itype == (int)PortType.NetWork) };
                    ALUnits.Add(netPort);
                    // A dial modem is layered on top only when the modem string contains "atd" in
                    // any letter case.
                    if (myRead["modemstr"].ToString().ToLower().Contains("atd"))
                        ALUnits.Add(new DeviceModem2(myRead, this));
                    break;
                case ((int)PortType.ComPort):// ComPort
                    ALUnits.Add(new SerialPort2(myRead) { UseDump = Config.Instance.useDump_ });
                    break;
                // A local modem always gets both a serial port and a modem device, in that order.
                case ((int)PortType.LocalModem): // LocalModem
                    ALUnits.Add(new SerialPort2(myRead) { UseDump = Config.Instance.useDump_ });
                    ALUnits.Add(new DeviceModem2(myRead, this));
                    break;
                case ((int)PortType.NetWorkUdp):
                case ((int)PortType.NetWorkUdpToComPort):
                    NetworkPortUdp netPortUdp = new NetworkPortUdp(myRead) { Active = (itype == (int)PortType.NetWorkUdp), HoldGprs = Config.Instance.HoldGprs, UseDump = Config.Instance.useDump_ };
                    ALUnits.Add(netPortUdp);
                    break;
                case ((int)PortType.FilePort):// Файл, в который пишем результаты запроса
                    ALUnits.Add(new FilePort(myRead) { UseDump = Config.Instance.useDump_ });
                    break;
                default:
                    throw new Exception(CommonResource.cConnectTypeNotSupported + myRead["idTypePort"]);
            }
            try
            {
                // The catch lets rows without a NameTypeSchet column still build a unit list
                // without a link layer.
                if (myRead["NameTypeSchet"].ToString().Contains("Link")) ALUnits.Add(new DeviceLink(myRead, this));
            }
            catch
            { }
            try
            {
                repeatCnt = int.Parse(myRead["repeatcnt"].ToString());
            }
            catch
            {
                // Falls back to 3 repeats when repeatcnt is missing, null or not an integer.
                repeatCnt = 3;
            }
            #region HP_CODE
            try
            {
                if (MainVar.cDB_TYPE == "PG")
                {
                    int res;
                    // Takes the newest HP_CODE node parameter for this port, ordered by dateval.
                    // If there is no row or the value is not an integer, TryParse leaves res at 0,
                    // and that 0 is still written to every unit.
                    int.TryParse(ModuleDB.SelectStringNE(string.Format("select coalesce(paramval, '0') from t_reqtree t left join t_reqnodeparam p on t.idnode=p.idnode and paramdenom='HP_CODE' where typenode='PORT' and objref={0} order by dateval desc limit 1", IdPorts)), out res);
                    foreach (Device d in ALUnits)
                    {
                        d.HPCode = res;

                    }
                }
            }
            catch { }
            #endregion
        }
        /// <summary>
        /// Открывает комбинированный объект
        /// </summary>
        public override void Open()
        {
            IsOpened = false;
            IsBusy = false;
            // Holds the unit currently being opened, so the catch knows which layer failed.
            Device dev = null; // пригождается в случае исключения
            try
            {
                foreach (Device d in ALUnits)
                {
                    dev = d;
                    WWErrors.ToConsole(CommonResource.cOpening.Trim() + " " + d + "...", this);
                    d.Open();
                    WWErrors.ToConsole(d + " " + CommonResource.cOpened, this);
                }
                // Reached only if no unit threw, so the object is marked open only when every
                // layer is open.
                IsOpened = true;

                // Освобождаем резервные порты
                if (UseReserve)
                    FuncClass.StopReserv(ReservePortList);
            }
            catch
            {
                // Если требуется резев, активируем его
                if (UseReserve)
                {
                    // On any open failure the reserve ports are started before the exception is
                    // rethrown unchanged.
                    WWErrors.ToConsole(CommonResource.cUseReserve, this);
                    FuncClass.StartReserv(ReservePortList);
                }

                // Only a serial port reports busy state. Failures in other layers leave IsBusy
                // false.
                if (dev != null && dev is SerialPort2)
                {
                    IsBusy = (dev as SerialPort2).IsBusy;
                }
                throw;
            }
        }
        /// <summary>
        /// Walks the units in the same order as Open but asks each to send the message. Failures
        /// are rethrown through WWErrors.CatchException with the port caption prefixed.
        /// </summary>
        public void SendSms(string message)
        {
            IsOpened = false;
            IsBusy = false;
            Device dev = null; // пригождается в случае исключения
            try
            {
                foreach (Device d in ALUnits)
                {
                    dev = d;
                    WWErrors.ToConsole(CommonResource.cOpening.Trim() + " " + d + "...", this);
                    d.SendSms(message);
                    WWErrors.ToConsole(d + " " + CommonResource.cOpened, this);
                }
                IsOpened = true;
            }
            catch (Exception e)
            {
                if (dev is SerialPort2)
                {
                    IsBusy = (dev as SerialPort2).IsBusy;
                }
                string mess = Capt + ": " + CommonResource.cOpenError.Trim() + " " + e.Message;
                throw WWErrors.CatchException(e, false, true, mess);
            }
        }
        /// <summary>
        /// Закрывает комбинированный объект
        /// </summary>
        public override void Close()
        {
            {
                Device d;
                // Runs in reverse so the modem and link layers close before the port they use.
                // Each unit's exceptions are swallowed so the remaining units still close.
                for (int i = aLUnits.Count - 1; i >= 0; i--)
                {
                    d = (Device)aLUnits[i];
                    try
                    {
                        WWErrors.ToConsole(CommonResource.cClosing.Trim() + " " + d, this);
                        d.Close();
                        if (d is SerialPort2 || d is NetworkPort)
                        {
                            // Traffic and duration are added to the totals, not assigned, so
                            // closing the same object after a second session sums both sessions.
                            // Units other than SerialPort2 and NetworkPort contribute nothing
                            // here.
                            inTrafic += (ulong)((Port)d).InTrafic;
                            outTrafic += (ulong)((Port)d).OutTrafic;
                            duration += ((Port)d).Duration;
                        }
                    }
                    catch
                    { }
                }
            }
            IsOpened = false;
        }
        public override string ToString()
        {
            // Names the connection after its first unit, the physical port.
            if (aLUnits != null && aLUnits.Count > 0)
                return aLUnits[0].ToString();
            else
                return base.ToString();
        }
    }
}
