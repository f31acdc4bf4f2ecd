/*
 * Relays traffic between two configured ports on a background thread. One side waits for a peer,
 * and the other side is opened once that peer connects. ecPort holds the settings, and
 * CreateConnection turns them into a LAN, serial or modem Connection. DoReDirect loops forever
 * through WaitForConnect, OnConnect and CloseConnection, rebuilding the incoming connection for
 * each session. OnConnect polls both sides in turn and copies every chunk read from one side to
 * the other, while StopReDirect aborts the thread and closes both shared connection fields.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.IO.Ports;
using System.Threading;
using Common;

namespace ARM
{
    /// <summary>
    /// Класс описывающий порт перегонки трафика
    /// </summary>
    public class ecPort
    {
        // Тип порта
        public int TypePort = 0;
        // ip адрес
        public String IPAddr;
        // ip порт
        public String IPPort;
        // Модем строка
        public String ModemStr;
        // Номер Com порта
        public int RSPort = 1;
        // Скорость физического интерфейса
        public int RSSpeed = 9600;
        // Режим порта
        public string PortMode;
    }

    // Класс, описывающий Thread перегонки трафика
    public class ReDirectThread
    {
        // Главный тред конфигурации
        private Thread mainThread;
        // Порт для перегонки AM->PM
        private readonly ecPort PortOut;
        // Порт для перегонки PM->AM
        private readonly ecPort PortIn;
        // Активное входное соединение
        private Connection InConnect;
        // Пассивное исходящее соединение
        private Connection OutConnect;
        // Логер
        private readonly ecLogger logger;
        // Таймаут отсутствия трафика
        private const int NoDataTimeout = 30;


        // Конструктор класса
        public ReDirectThread(ecPort PortIn_, ecPort PortOut_, ecLogger logger_)
        {
            // The ports and logger are stored as given; nothing is opened until StartReDirect
            // starts the thread.
            PortIn = PortIn_;
            PortOut = PortOut_;
            logger = logger_;
        }

        // Запуск процесса
        public void StartReDirect()
        {
            // The thread runs ReDirectProc, which receives this instance as its start argument, so
            // the relay loop runs off the caller's thread until StopReDirect aborts it.
            mainThread = new Thread(ReDirectProc);
            mainThread.Start(this);
        }

        // Остановка процесса  
        public void StopReDirect()
        {
            // The relay thread is aborted before the connections are closed; CloseConnection
            // returns without closing when a field is null.
            mainThread.Abort();
            mainThread = null;

            CloseConnection(OutConnect);
            CloseConnection(InConnect);
        }

        // Начало процесса redirect 
        private static void ReDirectProc(object o)
        {
            // The start argument is the ReDirectThread passed by StartReDirect; this static entry
            // only hands control back to that instance.
            ReDirectThread thread = (ReDirectThread)o;

            thread.DoReDirect();
        }

        // --- Выполняемая функция процесса ---
        private void DoReDirect()
        {
            // The incoming connection is built before the loop and rebuilt after every session, so
            // each session starts from a new Connection with the same settings.
            InConnect = CreateConnection(PortIn);

            // The loop has no exit of its own; it ends only when StopReDirect aborts the thread.
            for (; ; )
            {
                // On a failed open the loop retries WaitForConnect at once, with the same
                // InConnect and no pause between attempts.
                ecErrors err = WaitForConnect();
                if (err != ecErrors.NO_ERRORS)
                    continue;

                // The result is not checked, so an open failure, a write error and an idle timeout
                // all end the session the same way.
                err = OnConnect();

                // Both sides are closed after every session, including when OutConnect could not
                // be created and is null.
                CloseConnection(OutConnect);
                CloseConnection(InConnect);
                logger.ToLog("Сессия завершена", MsgType.MSG);

                InConnect = CreateConnection(PortIn);
            }

        }

        // Получить соединение
        private Connection CreateConnection(ecPort Port)
        {
            // error changes only when the LAN port number fails to parse; for a TypePort other
            // than 0, 1 or 2 the result is null while error still holds NO_ERRORS.
            ecErrors error = ecErrors.NO_ERRORS;
            Connection connect = null;

            // TypePort selects the medium: 0 is serial, 1 is modem and 2 is LAN, and any other
            // value leaves connect null.
            switch (Port.TypePort)
            {
                // LAN
                case 2:
                    String ipAddr = Port.IPAddr;
                    int ipPort;
                    // IPPort is text, so "5000" parses to 5000; a non-numeric value leaves the
                    // case with no connection and a database parameter error.
                    if (!int.TryParse(Port.IPPort, out ipPort))
                    {
                        error = ecErrors.DataBaseParametrError;
                        break;
                    }

                    // Only the exact string "OUT" makes this side connect out to IPAddr; any other
                    // mode, including null, listens instead.
                    if (Port.PortMode == "OUT")
                    {
                        connect = new NetworkConnection(ipAddr, ipPort);
                    }
                    else // Active LAN server client
                    {
                        // The listener accepts on every local address at ipPort, so IPAddr is not
                        // used in this mode.
                        TcpListener server = new TcpListener(IPAddress.Any, ipPort);
                        connect = new NetworkConnection(server);
                    }
                    break;
                // RS
                case 0:
                    // The serial port is passed as the number's text, so RSPort 1 becomes "1".
                    String serPort = Port.RSPort.ToString();
                    int serSpeed = Port.RSSpeed;
                    connect = new Rs232Connection(serPort, serSpeed);

                    break;
                // Modem
                case 1:
                    // A modem uses ModemStr plus the same RSPort and RSSpeed as the serial case;
                    // the last argument is true only when PortMode is exactly "OUT".
                    String portName = Port.ModemStr;

                    string name = Port.RSPort.ToString();
                    int speed = Port.RSSpeed;

                    connect = new ModemConnection(portName, name, speed, Port.PortMode == "OUT");
                    break;
            }

            if (connect != null)
            {
                // Every connection, whatever its type, gets these fixed timing, retry and logger
                // settings here rather than from ecPort.
                connect.Htm = 200;
                connect.Rtm = 500;
                connect.Wtm = 100;
                connect.WriteDelay = 25;
                connect.ReOpenTm = 5000;
                connect.TTL = -1;
                connect.Logger = logger;
                connect.ConnectTryMax = 3;
                logger.ToLog("Успешная инициализация соединения '" + connect + "'", MsgType.MSG);
            }
            else
            {
                logger.ToLog("Невозможно инициализировать соединение - " + ecLogger.GetErrorMessage(error), MsgType.ERROR);
            }

            // Callers must handle null: WaitForConnect checks InConnect, and OnConnect checks
            // OutConnect directly.
            return connect;
        }

        // Закрыть соединение
        public void CloseConnection(Connection connect)
        {
            // The message is written before the null check, so a null connection still logs the
            // closing line and nothing more.
            logger.ToLog("Закрытие соединения (" + connect + ")...", MsgType.MSG);
            ecErrors error;

            if (connect != null)
                error = connect.Close();
            else
                return;

            // A close failure is only logged with its error code; the caller continues either way.
            if (error == ecErrors.NO_ERRORS)
                logger.ToLog("Соединение закрыто", MsgType.MSG);
            else
                logger.ToLog("Ошибка закрытия соединения", MsgType.ERROR, error);
        }

        // Ожидание входящего соединения
        public ecErrors WaitForConnect()
        {
            // Starting from CreateConnectionFail makes a null InConnect, left by a failed
            // CreateConnection, report failure without any open attempt.
            ecErrors error = ecErrors.CreateConnectionFail;
            if (InConnect != null)
            {
                logger.ToLog("Ожидание подключения (" + InConnect + ")... ", MsgType.MSG);

                // Open's result, success or error, is passed back unchanged to DoReDirect, which
                // retries on any error.
                error = InConnect.Open();
                if (error != ecErrors.NO_ERRORS)
                {
                    logger.ToLog("Ошибка подключения (" + InConnect + ")", MsgType.ERROR);
                }
                else
                {
                    logger.ToLog("Подключено (" + InConnect + ")", MsgType.MSG);
                }
            }
            return error;
        }

        // Обработка входящего подключения
        public ecErrors OnConnect()
        {
            // The outgoing side is created only after a peer has connected to the incoming side,
            // and it is kept in the field so DoReDirect and StopReDirect can close it.
            OutConnect = CreateConnection(PortOut);
            // Returning here leaves InConnect open; DoReDirect closes it right after.
            if (OutConnect == null)
            {
                return ecErrors.CreateConnectionFail;
            }

            // If the outgoing side fails to open, its error is returned and no data is relayed.
            ecErrors error = OutConnect.Open();

            if (error != ecErrors.NO_ERRORS)
            {
                logger.ToLog("Ошибка открытия пассивного порта", MsgType.ERROR);
                return error;
            }

            // lastTime marks the last moment data moved in either direction; if data last moved at
            // 10 s and a pass finishes at 40.5 s, the 30-second check ends the session with
            // NO_ERRORS.
            DateTime lastTime = DateTime.Now;

            do
            {
                // The buffer size is read from Config on every pass, and a new buffer is allocated
                // for each read.
                int bufSize = Config.Instance.maxBufSize;
                byte[] buf = new byte[bufSize];
                int readSize = 0;

                // ---------------------------------------------------------------

                try
                {
                    // A read exception is logged and treated like an empty read, so a failing read
                    // alone never ends the session; only the idle timeout or a write failure does.
                    readSize = InConnect.ReadAvailable(buf, 0, bufSize);
                }
                catch (Exception ex)
                {
                    logger.ToLog("Ошибка чтения из активного порта: " + ex, MsgType.DEBUG);
                }

                // Data from the incoming side resets the idle timer and is written unchanged to
                // the outgoing side, using the byte count just read.
                if (readSize > 0)
                {
                    logger.ToLog("A>>", buf, readSize, MsgType.DEBUG);

                    lastTime = DateTime.Now;

                    try
                    {
                        OutConnect.Write(buf, 0, readSize);
                        logger.ToLog("P<<", buf, readSize, MsgType.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        logger.ToLog("Ошибка записи в пассивный порт: " + ex, MsgType.DEBUG);
                        // A write failure ends the session at once with WriteError.
                        return ecErrors.WriteError;
                    }
                }

                // ---------------------------------------------------------------

                readSize = 0;
                // The reverse direction, outgoing to incoming, repeats the same steps with a new
                // buffer.
                buf = new byte[bufSize];

                try
                {
                    readSize = OutConnect.ReadAvailable(buf, 0, bufSize);
                }
                catch (Exception ex)
                {
                    logger.ToLog("Ошибка чтения из пассивного порта: " + ex, MsgType.DEBUG);
                }

                if (readSize > 0)
                {
                    logger.ToLog("P>>", buf, readSize, MsgType.DEBUG);

                    lastTime = DateTime.Now;

                    try
                    {
                        InConnect.Write(buf, 0, readSize);
                        logger.ToLog("A<<", buf, readSize, MsgType.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        logger.ToLog("Ошибка записи в активный порт: " + ex, MsgType.DEBUG);
                        // A failed write back to the incoming side also ends the session with
                        // WriteError.
                        return ecErrors.WriteError;
                    }
                }

                // ---------------------------------------------------------------

                if ((DateTime.Now - lastTime).TotalSeconds > NoDataTimeout)
                    break;

            } while (true);
            // ---------------------------------------------------------------
            return ecErrors.NO_ERRORS;
        }

        // Обработка входящего подключения
        public ecErrors OnConnectTest()
        {
            // Instead of relaying, this answers the incoming side on its own, without using
            // OutConnect.
            int bufSize = Config.Instance.maxBufSize;

            // The ten replies are dash-separated hex bytes sent in order, one per received chunk,
            // whatever that chunk contains.
            String[] msg = new String[] {
// 1
@"04-03-08-03-E8-00-01-01-90-01-90-91-ED",
// 2
@"04-03-04-00-74-00-F8-EE-AB",
// 3
"04-03-12-02-02-09-02-00-00-00-64-00-00-00-64-01-00-01-00-01-05-EC-11",
// 4
"04-03-04-39-06-02-06-C2-CC",
// 5
"04-03-02-49-06-C3-D6",
// 6
"04-03-5A-08-B9-08-B9-08-A4-0E-F8-0E-F3-0E-FA-01-64-01-59-01-4C-FD-49-FD-4D-FD-7B-FE-88-FE-B9-FE-AD-03-1A-03-02-02-DE-FF-A8-FF-A6-FF-A7-08-B5-00-02-00-38-00-10-00-01-00-0D-00-04-00-05-08-B1-00-01-00-3A-00-19-00-02-00-0D-00-09-00-04-08-A1-00-00-00-39-00-13-00-01-00-0C-00-03-00-07-99-25",
// 7
"04-03-6A-01-5F-00-02-00-1D-00-0F-00-02-00-04-00-02-00-02-01-54-00-0A-00-1D-00-0E-00-02-00-06-00-01-00-02-01-4D-00-02-00-1E-00-10-00-01-00-06-00-01-00-02-00-1B-00-1D-00-1C-00-60-00-66-00-69-13-87-FF-A7-FF-FF-00-0B-FF-36-FF-98-00-E5-01-3F-01-39-01-2E-FD-48-FD-49-FD-6F-FE-8C-FE-B6-FE-AB-03-1A-03-04-02-E7-00-0F-FF-36-FF-98-00-E5-2D-DC",
// 8
"04-03-44-05-52-00-41-05-4B-02-2C-00-0E-04-14-00-00-00-00-00-00-00-00-0C-02-0C-01-0B-FB-00-00-00-00-00-00-1C-CB-10-E3-18-EF-04-AE-04-A0-04-9A-04-62-04-65-04-56-07-EF-07-5E-07-76-00-E1-00-74-00-89-0D-E6-0D-C2-0D-C5-A0-E5",
// 9
"04-03-6C-0B-74-06-2E-07-65-07-EA-08-48-08-1B-07-AC-07-64-0A-AD-04-54-03-73-02-4E-01-09-00-4E-01-1C-01-8F-0A-9D-04-4D-03-71-02-50-01-0B-00-6D-01-15-01-95-03-3B-01-36-00-E0-00-51-00-35-00-70-00-67-00-2C-03-1F-01-1F-00-FC-00-9C-00-4C-00-4A-00-48-00-63-02-D1-01-0B-00-F4-00-96-00-40-00-1E-00-47-00-60-06-D9-05-FD-06-47-7E-7C-5E-88-7A-1F-21-3F",
// 10
@"04-03-34-FF-A7-1A-00-00-00-00-00-FF-C6-66-3F-00-01-AE-49-0A-00-04-00-00-00-74-44-00-3A-0E-06-FF-E1-FA-49-FF-E3-A8-92-00-43-F6-77-08-B6-08-B8-08-A3-0E-F9-0E-F0-0E-F8-17-F3"
};

            // trafIndex counts replies sent; the chunk received after the tenth reply ends the
            // method with NO_ERRORS before anything is parsed.
            int trafIndex = 0;

            for (; ; )
            {
                int readSize = 0;
                byte[] buf = new byte[bufSize];

                try
                {
                    // As in OnConnect, a read exception is logged and treated as no data.
                    readSize = InConnect.ReadAvailable(buf, 0, bufSize);
                }
                catch (Exception ex)
                {
                    logger.ToLog("Ошибка чтения из активного порта: " + ex, MsgType.DEBUG);
                }

                // Empty reads just repeat the loop, which polls with no pause until data arrives.
                if (readSize > 0)
                {
                    logger.ToLog(">>", buf, readSize, MsgType.DEBUG);

                    if (trafIndex >= 10)
                        return ecErrors.NO_ERRORS;

                    // Splitting on '-' gives the hex tokens, and each non-blank token becomes one
                    // byte, so "0A-FF" yields 0x0A and 0xFF.
                    String[] bytesHex = msg[trafIndex].Split('-');
                    trafIndex++;

                    // The buffer is sized to the token count, and i counts the bytes actually
                    // filled, so only the first i bytes are sent.
                    buf = new byte[bytesHex.Length];
                    int i = 0;
                    foreach (string b in bytesHex)
                    {
                        if (b.Trim() == "")
                            continue;
                        buf[i++] = byte.Parse(b.Trim(), System.Globalization.NumberStyles.HexNumber);
                    }

                    try
                    {
                        // A failed write ends the test exchange with WriteError.
                        InConnect.Write(buf, 0, i);
                        logger.ToLog("<<", buf, i, MsgType.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        logger.ToLog("Ошибка записи в активный порт: " + ex, MsgType.DEBUG);
                        return ecErrors.WriteError;
                    }
                }
            }
        }
    }
}
