/*
 * Reads a metering device over comPort using its own binary frames. SendMeterCommand builds a
 * 0x7E-headed frame with the meter number, a rolling frame number, a command byte, a payload and
 * check bytes, then byte-stuffs it. It wraps that frame in a modem envelope when CallNum gives a
 * number, or in a relay envelope when STK_10X_RF_ADDR lists addresses, and ReadMeterData strips
 * the same layers from the reply. HandShake must succeed first: it fills the shared mType, tarCnt,
 * chArr and releyState fields from the meter's reply and sets handshake, and each Load method and
 * SetTime call it before sending anything. The loaders walk enabled channels, tariffs, days or
 * journal pages, turn each reply in the shared answer tuple into SQL strings in queryResult and
 * flush them with ExecSqls. SetTime and most loaders call Close on failure, which clears handshake
 * so the next call repeats the handshake.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Threading;

using ARM.Properties;
using QualeTo;

namespace ARM
{
    public class STK_10X : MeterDevice
    {
        /// <summary>
        /// Meter number parsed from Nmeter. SendMeterCommand puts it into bytes 2 to 5 of each
        /// frame, lowest byte first, so 123456 (0x0001E240) goes out as 40 E2 01 00. It is parsed
        /// outside the constructor's try, so a non-numeric Nmeter makes construction throw.
        /// </summary>
        readonly uint meterNum;
        /// <summary>
        /// Number parsed from CallNum. When it is above zero it selects the modem envelope in both
        /// SendMeterCommand and ReadMeterData, taking precedence over any relay address. Only its
        /// low 16 bits reach the wire, and it stays 0 when CallNum is empty or fails to parse.
        /// </summary>
        readonly uint modemNum;
        /// <summary>
        /// Taken from the two Uid-position bytes of the inner frame of each successfully read
        /// reply, so it changes with every read. LoadProfileData and LoadQualityParams switch to
        /// older rules for interval codes and empty slots when it is below 100.
        /// </summary>
        ushort meterVers;

        /// <summary>
        /// Set by HandShake to 3 when the channel mask exceeds 0x0F. A value of 3 also adds 12 to
        /// the channel byte in readings requests and makes LoadEnergyParam read the second and
        /// third phase blocks.
        /// </summary>
        int mType;                      // Тип счетчика 1 - однофазный, 3 - трехфазный
        /// <summary>
        /// HandShake always sets this to 3, so the readings loaders ask for tariff indexes 0, 1 and
        /// 2 of each enabled channel.
        /// </summary>
        int tarCnt;                     // Кол-во тарифов
        (byte[] pack, int len) answer;

        /// <summary>
        /// Frame number for byte 8 of each request, also repeated in the relay envelope. The setter
        /// turns 16 back into 1, so PackNum++ hands out 1, 2 … 15, 1, 2 and never 0.
        /// </summary>
        private byte PackNum
        {
            get
            {
                return packNum;
            }
            set
            {
                packNum = value;
                if (packNum == 16)
                {
                    packNum = 1;
                }
            }
        }

        /// <summary>
        /// Comma-separated decimal relay addresses from the STK_10X_RF_ADDR meter parameter, for
        /// example "5,17". When it is non-empty and modemNum is 0 it selects the relay envelope;
        /// each entry must parse as uint, and only its low 16 bits are sent.
        /// </summary>
        readonly string RFAddr = "";
        /// <summary>
        /// Filled by HandShake from bits 0 to 3 of the channel mask; the readings, archive and
        /// profile loaders skip any channel whose entry is 0.
        /// </summary>
        readonly int[] chArr = new int[4];          // Массив каналов 0 - выключен, 1 - включен
        /// <summary>
        /// Relay byte from the handshake reply. 0xff means no handshake has filled it yet, which
        /// GetRelayState reports as -1; Close does not reset it.
        /// </summary>
        byte releyState = 0xff;
        /// <summary>
        /// Backing field for PackNum; starting at 1 makes the first frame carry number 1.
        /// </summary>
        byte packNum = 0x01;

        /// <summary>
        /// Only the Nmeter parse can make construction fail. The CallNum and relay-address reads
        /// share one try with an empty catch, so a CallNum that fails to parse also skips the
        /// relay-address read, and the meter then uses the relay or plain path.
        /// </summary>
        public STK_10X(IDataReader myRead, Connect con) : base(myRead, con)
        {
            meterNum = uint.Parse(Nmeter);
            try
            {
                nCall = myRead["CallNum"].ToString();
                if (nCall != "")
                    modemNum = uint.Parse(nCall);
                if (MeterParam.ContainsKey("STK_10X_RF_ADDR") && !string.IsNullOrEmpty(MeterParam["STK_10X_RF_ADDR"].ToString()))
                    RFAddr = MeterParam["STK_10X_RF_ADDR"].ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds len bytes from start into a byte, so the total wraps modulo 256 in the default
        /// unchecked context: 0xF0 + 0x20 gives 0x10. An empty range gives 0. It supplies the
        /// payload check byte and the modem envelope's trailing byte.
        /// </summary>
        byte GetControlByte(byte[] data, int start, int len)
        {
            byte res = 0;
            for (int i = start; i < start + len; i++)
                res += data[i];
            return res;
        }

        /// <summary>
        /// Sends one command and waits for its reply. It retries up to devCon.RepeatCnt extra
        /// times, with a one-second pause, when the reply is empty or carries a status outside the
        /// accepted set. It returns true only for an accepted status, and returns false at once,
        /// without further retries, if building, writing or reading throws.
        /// </summary>
        private bool SendMeterCommand(byte command, byte[] data, out (byte[] pack, int len) _answer)
        {
            // Thirteen bytes cover the ten header bytes plus the check byte and two CRC bytes of
            // an empty payload; send adds the payload length on top.
            byte[] bBase = new byte[13];           //0x7E header position
            byte[] crc;
            byte[] buf;
            int l;
            int repeatN = 0;
            _answer = (null, 0);
            while (true)
            {
                try
                {
                    byte frameNum;
                    bBase[0] = 0x7E;
                    // The length byte counts the payload plus the check byte, so a one-byte
                    // payload gives 2.
                    bBase[1] = (byte)(data.Length + 1);
                    bBase[2] = (byte)(meterNum & 0xFF);
                    bBase[3] = (byte)(meterNum >> 8 & 0xFF);
                    bBase[4] = (byte)(meterNum >> 16 & 0xFF);
                    bBase[5] = (byte)(meterNum >> 24 & 0xFF);
                    bBase[6] = 0x00;                    // Uid
                    bBase[7] = 0x00;                    // Uid
                    // The same number goes into the relay envelope further down, which is why it
                    // is kept in frameNum.
                    bBase[8] = frameNum = PackNum++;    // FrameNum
                    bBase[9] = command;                     // request
                    // Copying the whole 13-byte base leaves zeros at offsets 10 to 12. The payload
                    // then overwrites from offset 10, and the check byte and CRC land right after
                    // it.
                    byte[] send = new byte[bBase.Length + data.Length];
                    Array.Copy(bBase, 0, send, 0, bBase.Length);
                    Array.Copy(data, 0, send, 10, data.Length);
                    // The check byte covers the payload only, not the header: payload 0C 00 00 0C
                    // 01 00 gives 0x19.
                    send[10 + data.Length] = GetControlByte(data, 0, data.Length);
                    // The range starts at the length byte and runs through the check byte
                    // (send.Length - 3 bytes from index 1), leaving out the 0x7E header and the
                    // last two bytes.
                    DlmsUtils.DLMSCrcBuf(ref send, 1, send.Length - 3);      //make CRC
                    // The two trailing bytes are swapped, so they go out in the opposite order to
                    // the one the helper left them in.
                    byte b = send[send.Length - 1];
                    send[send.Length - 1] = send[send.Length - 2];
                    send[send.Length - 2] = b;
                    // Byte stuffing: the header at index 0 is copied raw, and any later 0x7E or
                    // 0x7D becomes 7D 5E or 7D 5D, so inside the stuffed frame 0x7E appears only
                    // at index 0. The stuffed frame must fit in 255 bytes; a longer one throws and
                    // the catch returns false.
                    buf = new byte[255];
                    l = 0;
                    buf[l++] = send[0];                  //Header
                    for (int i = 1; i < send.Length; i++)
                    {
                        if (send[i] == 0x7E)
                        {
                            buf[l++] = 0x7D;
                            buf[l++] = 0x5E;
                        }
                        else if (send[i] == 0x7D)
                        {
                            buf[l++] = 0x7D;
                            buf[l++] = 0x5D;
                        }
                        else
                        {
                            buf[l++] = send[i];
                        }
                    }
                    // crc holds the finished, stuffed meter frame and is sent as it is unless one
                    // of the envelopes below applies.
                    crc = new byte[l];
                    Array.Copy(buf, crc, l);
                    byte[] request = crc;

                    // Modem path: 16 envelope bytes, the stuffed frame, then one trailing byte.
                    // Bytes 1 and 2 carry crc.Length + 13 lowest first, so a 20-byte frame gives
                    // 21 00; bytes 14 and 15 carry the low 16 bits of modemNum.
                    if (modemNum > 0)
                    {
                        request = new byte[crc.Length + 17];
                        request[0] = 0xCA;
                        request[1] = (byte)(crc.Length + 13 & 0xFF);
                        request[2] = (byte)((crc.Length + 13) >> 8 & 0xFF);
                        request[3] = 0x00;
                        request[4] = 0x60;
                        request[5] = 0x01;
                        request[6] = 0x00;
                        request[7] = 0x01;
                        //STK_10x  GSM - [0x08][0x07][0x01][RSSI][....][....]
                        //STK_10x GSM+RQ -[0x06][0x07][0x01][RSSI][....][....]
                        request[8] = 0x08;
                        request[9] = 0x07;
                        request[10] = 0x01;
                        request[11] = 0x00;                      //Заготовка байта RSSI(out)
                        request[12] = 0x00;
                        request[13] = 0x00;
                        request[14] = (byte)(modemNum & 0xFF);
                        request[15] = (byte)((modemNum >> 8) & 0xFF);
                        Array.Copy(crc, 0, request, 16, crc.Length);
                        // The trailing byte is the wrapping sum of indexes 1 to Length - 2, that
                        // is, everything between the first byte and itself.
                        request[request.Length - 1] = GetControlByte(request, 1, request.Length - 2);
                    }
                    else if (!string.IsNullOrEmpty(RFAddr))
                    {
                        // Relay path, reached only when modemNum is 0. Each entry becomes one
                        // 16-bit hop address; empty entries are dropped, and a non-numeric one
                        // throws, which the catch turns into false.
                        string[] adsrCol = RFAddr.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        uint[] address = new uint[adsrCol.Length];
                        for (int i = 0; i < address.Length; i++)
                        {
                            address[i] = uint.Parse(adsrCol[i]);
                        }
                        // Envelope size: header, control byte, two bytes per hop, frame number,
                        // inner length, a 0x08 marker, the stuffed meter frame and two CRC bytes,
                        // which totals crc.Length + 7 + 2 * hops.
                        request = new byte[crc.Length + 7 + address.Length * 2];
                        request[0] = 0x7A;
                        // The hop count minus one goes into both nibbles, so two addresses give
                        // 0x11 and one gives 0x00. ReadMeterData reads the hop count back from the
                        // high nibble of the reply's control byte.
                        request[1] = (byte)((address.Length - 1 << 4) + (address.Length - 1));          //Control Byte
                        for (int i = 0; i < address.Length; i++)
                        {
                            request[2 + i * 2] = (byte)(address[i] & 0xFF);
                            request[2 + i * 2 + 1] = (byte)((address[i] >> 8) & 0xFF);
                        }
                        // This repeats the inner frame's number. The inner length that follows is
                        // cut to one byte.
                        request[2 + address.Length * 2] = frameNum;
                        request[3 + address.Length * 2] = (byte)crc.Length;
                        request[4 + address.Length * 2] = 0x08;

                        Array.Copy(crc, 0, request, 5 + address.Length * 2, crc.Length);

                        // The same CRC helper and byte swap as for the inner frame, here covering
                        // everything from the control byte up to the CRC.
                        DlmsUtils.DLMSCrcBuf(ref request, 1, request.Length - 3);

                        byte rb = request[request.Length - 1];
                        request[request.Length - 1] = request[request.Length - 2];
                        request[request.Length - 2] = rb;

                        // Relay stuffing uses its own escape from index 2 on: 0x7A becomes 73 11
                        // and 0x73 becomes 73 22, while the header and control byte go out raw. A
                        // 0x7E or 0x7D inside the inner frame is left as it is at this level.
                        byte[] buf1 = new byte[255];
                        int l1 = 0;
                        buf1[l1++] = request[0];            //Header
                        buf1[l1++] = request[1];            //Control Byte
                        for (int i = 2; i < request.Length; i++)
                        {
                            if (request[i] == 0x7A)
                            {
                                buf1[l1++] = 0x73;
                                buf1[l1++] = 0x11;
                            }
                            else if (request[i] == 0x73)
                            {
                                buf1[l1++] = 0x73;
                                buf1[l1++] = 0x22;
                            }
                            else
                                buf1[l1++] = request[i];
                        }
                        request = new byte[l1];
                        Array.Copy(buf1, request, l1);
                    }
                    // With useDump set, the exact bytes written to the port are logged in hex.
                    if (useDump)
                        WWErrors.ToConsole("S-> " + BitConverter.ToString(request, 0, request.Length));
                    comPort.Write(false, WriteTimeout, DelayHD, request);
                    _answer.pack = null;
                    _answer.len = 0;
                    // A read that throws inside ReadMeterData yields length 0 and a null pack,
                    // which counts as a failed attempt below.
                    _answer.len = ReadMeterData(ref _answer.pack);
                    // Accepted statuses are 0 and 0x0F; 0x09 is accepted only for the 14 0C
                    // journal request, and 0x06 only for a request starting 0x1A. The loaders
                    // check pack[0] again and treat 0x0F, 0x09 and 0x06 as the end of the data.
                    if (_answer.len > 0 && (_answer.pack[0] == 0 || _answer.pack[0] == 0x0F
                        || (_answer.pack[0] == 0x09 && data[0] == 0x14 && data[1] == 0x0C)
                        || (_answer.pack[0] == 0x06 && data[0] == 0x1A)))                  //-- ok or no data
                        return true;
                    // Any other non-empty reply has its status logged as text before the retry.
                    if (_answer.len > 0)
                        MeterErrorToLog(_answer.pack[0]);
                }
                catch (Exception e)
                {
                    // An exception anywhere in the attempt returns false immediately and skips the
                    // remaining retries.
                    WWErrors.ToConsole(CommonResource.logRequestNoData, e);
                    return false;
                }
                // repeatN is compared before it is incremented, so RepeatCnt 2 allows three
                // attempts in all: the test fails at 0 and 1 and stops at 2.
                if (repeatN++ >= devCon.RepeatCnt)
                    return false;
                WWErrors.ToConsole(CommonResource.logReadRepeat);
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Writes the text for status codes 0 to 17, prefixed with the device caption, to the
        /// console; any other code is ignored without output.
        /// </summary>
        private void MeterErrorToLog(byte b)
        {
            switch (b)
            {
                case 0:
                    WWErrors.ToConsole(Capt + ": 0 - Выполнено успешно");
                    break;
                case 1:
                    WWErrors.ToConsole(Capt + ": 1 - Ошибка доступа");
                    break;
                case 2:
                    WWErrors.ToConsole(Capt + ": 2 - Команда не поддерживается");
                    break;
                case 3:
                    WWErrors.ToConsole(Capt + ": 3 - Доступ заблокирован");
                    break;
                case 4:
                    WWErrors.ToConsole(Capt + ": 4 - Ошибка данных команды");
                    break;
                case 5:
                    WWErrors.ToConsole(Capt + ": 5 - Ошибка базы параметров");
                    break;
                case 6:
                    WWErrors.ToConsole(Capt + ": 6 - ID не поддерживается");
                    break;
                case 7:
                    WWErrors.ToConsole(Capt + ": 7 - Нет прав доступа");
                    break;
                case 8:
                    WWErrors.ToConsole(Capt + ": 8 - Ошибка  пользователя (не существует такого пользователя)");
                    break;
                case 9:
                    WWErrors.ToConsole(Capt + ": 9 - Неправильный параметр команды");
                    break;
                case 10:
                    WWErrors.ToConsole(Capt + ": 10 - Ошибка номера структуры");
                    break;
                case 11:
                    WWErrors.ToConsole(Capt + ": 11 - Ошиба  индекса");
                    break;
                case 12:
                    WWErrors.ToConsole(Capt + ": 12 - Ошибка доступа к структуре");
                    break;
                case 13:
                    WWErrors.ToConsole(Capt + ": 13 - Ошибка CRC блока данных");
                    break;
                case 14:
                    WWErrors.ToConsole(Capt + ": 14 - Ошибка устройства");
                    break;
                case 15:
                    WWErrors.ToConsole(Capt + ": 15 - Нет данных");
                    break;
                case 16:
                    WWErrors.ToConsole(Capt + ": 16 - Попытка повторного пополнения дебета");
                    break;
                case 17:
                    WWErrors.ToConsole(Capt + ": 17 - Устройство занято");
                    break;
            }
        }

        /// <summary>
        /// Reads one reply through the same transport SendMeterCommand chose and undoes the
        /// envelope and the byte stuffing. It stores the inner frame's Uid bytes in meterVers and
        /// copies the bytes from inner offset 10 on into buffer. It returns the number of bytes
        /// placed in buffer, or 0 if anything throws, in which case buffer keeps whatever the
        /// caller passed.
        /// </summary>
        private int ReadMeterData(ref byte[] buffer)
        {
            byte[] buf;
            byte[] temp;
            int ptr;
            byte[] add;
            int count;
            try
            {
                //Если вышли на локальный интерфейс счетчика 
                if (modemNum > 0)
                {
                    // Modem path: the reply is read in fixed chunks. The 11 and 13 bytes are read
                    // and then replaced, and bytes 1 and 2 of the 3-byte head give the block
                    // length lowest first.
                    add = new byte[11];                         // GSM
                    comPort.Read(ReadTimeout, add, 11, true);         //AT    
                    add = new byte[13];                         //OK    
                    comPort.Read(ReadTimeout, add, 13, true);         //>     
                    add = new byte[3];                          //CA    
                    comPort.Read(ReadTimeout, add, 3, true);          //60=96 

                    // Head bytes CA 20 00 give datalen 32, so 33 more bytes are read next.
                    int datalen = (add[2] << 8) + add[1];
                    add = new byte[datalen + 1];                //0B = 11 Длина блока данных    
                    comPort.Read(ReadTimeout, add, add.Length, true); //RSSI 
                    // The meter frame is taken from offset 23 of that block up to, but not
                    // including, its last byte, so a 33-byte block gives a 9-byte frame.
                    temp = new byte[add.Length - 18 - 6];
                    Array.Copy(add, 23, temp, 0, temp.Length);
                    // This undoes 7D 5E to 7E and 7D 5D to 7D. The first byte, the frame header,
                    // is copied raw, and ptr ends as the unescaped length.
                    add = new byte[temp.Length];
                    add[0] = temp[0];
                    ptr = 1;
                    for (int i = 1; i < temp.Length; i++)
                    {
                        add[ptr] = temp[i];
                        if (add[ptr] == 0x7D)
                        {
                            if (temp[i + 1] == 0x5E)
                            {
                                add[ptr] = 0x7E;
                                i++;
                            }
                            else if (temp[i + 1] == 0x5D)
                                i++;
                        }
                        ptr++;
                    }
                    // Skipping ten bytes drops the inner header (0x7E, length, four meter-number
                    // bytes, two Uid bytes, frame number, command), matching the request layout.
                    count = ptr - 10;
                    buffer = new byte[count];
                    Array.Copy(add, 10, buffer, 0, buffer.Length);
                    // Offsets 6 and 7 are the Uid field in the request layout.
                    meterVers = BitConverter.ToUInt16(add, 6);
                }
                //Если стоит телемехаппаратура
                else if (!string.IsNullOrEmpty(RFAddr))
                {
                    // Relay path: the reply is read byte by byte because its length is only known
                    // once the inner length field has arrived. add keeps the raw bytes for the
                    // dump, and buf gets the unescaped bytes from the third byte on.
                    add = new byte[255];
                    buf = new byte[255];
                    byte[] b = new byte[1];
                    int len = 0;
                    comPort.Read(ReadTimeout, add, 2, false);
                    ptr = 2;
                    // len is the index in buf of the inner-length byte: two bytes per hop, with
                    // the hop count taken from the high nibble plus one, then the frame number.
                    // Control byte 0x11 gives (1 + 1) * 2 + 1 = 5, so buf[0..3] are addresses,
                    // buf[4] is the frame number and buf[5] is the inner length.
                    len = (((add[1] >> 4) + 1) * 2 + 1);
                    count = 0;
                    // Until the inner length arrives, dataLen stays at int.MaxValue so the loop
                    // keeps reading.
                    int dataLen = int.MaxValue;
                    do
                    {
                        comPort.Read(ReadTimeout / 2, b, 1, false);
                        add[ptr++] = b[0];
                        // 73 11 decodes to 7A and 73 22 decodes to 73; any other byte after 0x73
                        // is kept as received.
                        if (b[0] == 0x73)
                        {
                            comPort.Read(ReadTimeout / 2, b, 1, false);
                            add[ptr++] = b[0];
                            if (b[0] == 0x11)
                                b[0] = 0x7A;
                            else if (b[0] == 0x22)
                                b[0] = 0x73;
                        }
                        buf[count++] = b[0];
                        // Once buf[len] is stored, the end is fixed at inner length + len + 3.
                        // Because the loop runs while count <= dataLen, it collects inner length +
                        // len + 4 bytes, so len 5 with inner length 20 stops after 29 bytes.
                        if (count - 1 == len)
                            dataLen = (buf[count - 1]) + len + 3;
                    } while (count <= dataLen);

                    // The final byte is left out of the count used for unescaping below.
                    count--;

                    if (useDump)
                        WWErrors.ToConsole("R<- " + BitConverter.ToString(add, 0, ptr));

                    //проверка старшего бита и перепроверка АДРЕСА на НОЛЬ
                    if ((buf[len - 1] & 0x80) == 0 || (add[1] & 15) != 0)
                        return ReadMeterData(ref buffer);
                    else
                    {
                        // temp receives the inner meter frame, starting at its header in buf[len +
                        // 2] after the inner length and the 0x08 marker, with 7D 5E and 7D 5D
                        // undone as in the modem path.
                        temp = new byte[count - len - 2];
                        temp[0] = buf[len + 2];
                        ptr = 1;
                        for (int i = len + 3; i < count; i++)
                        {
                            temp[ptr] = buf[i];
                            if (temp[ptr] == 0x7D)
                            {
                                if (buf[i + 1] == 0x5E)
                                {
                                    temp[ptr] = 0x7E;
                                    i++;
                                }
                                else if (buf[i + 1] == 0x5D)
                                    i++;
                            }
                            ptr++;
                        }
                        //удаление хвоста
                        count = ptr - 12;
                        buffer = new byte[count];
                        Array.Copy(temp, 10, buffer, 0, buffer.Length);    // packNum+len+command+packNum+uid
                        meterVers = BitConverter.ToUInt16(temp, 6);        // Uid
                    }
                }

                // Если стоит просто IP или объект со встроенным GSM
                // В ReadBytes созвон - считывает часть ответа, а оставшуюся часть из потока
                // 7E 03 02 00 02 00 02  7 0 F A E6 18 ответ на включение GSM
                else
                {
                    // Plain path: the inner frame arrives without an envelope, so only 7D 5E and
                    // 7D 5D need undoing. buf holds the unescaped bytes after the header and
                    // length byte.
                    add = new byte[255];                            // Для ответа
                    buf = new byte[255];                            // Для удаления маркеров 0x7D 0x5E и0x7D 0x5E
                    byte[] b = new byte[1];                         // Для считывания одного байта
                    comPort.Read(ReadTimeout, add, 2, false);       // Читается 0x7E - заголовок и следующий байт - длина блока
                    ptr = 2;                                        // В ptr кол-во считанных байт
                    count = 0;
                    // The loop stops when buf holds the length byte's value plus 10 unescaped
                    // bytes. A length byte of 3 means 13 bytes, and buffer then gets the 3 bytes
                    // starting at buf[8].
                    do
                    {
                        comPort.Read(ReadTimeout / 2, b, 1, false); // Считывается по одному байту и определяются маркеры
                        add[ptr++] = b[0];                          // байты записываются в add
                        if (b[0] == 0x7D)                           // если байт = маркер, то считывается следующий
                        {
                            comPort.Read(ReadTimeout / 2, b, 1, false);    // Считывается следующий байт (0x5E или 0x5D)
                            add[ptr++] = b[0];                           // В add записывается следующий байт(0x5E или 0x5D)
                            if (b[0] == 0x5E)
                                b[0] = 0x7E;
                            else if (b[0] == 0x5D)
                                b[0] = 0x7D;

                        }
                        buf[count++] = b[0];                        // Байт(i) в buf
                    } while (count < (add[1] + 1 + 9));             // проверка на достижение конца пакета

                    count -= 10;                                    // Вычисяется чисто длина блока
                    buffer = new byte[count];                       // Создается массив для ответа и заполняется
                    Array.Copy(buf, 8, buffer, 0, count);           // Копируется в выходной массив данных
                    // buf leaves out the 0x7E and length bytes, so the Uid sits at buf[4] here
                    // instead of offset 6.
                    meterVers = BitConverter.ToUInt16(buf, 4);

                    if (useDump)
                        WWErrors.ToConsole("R<- " + BitConverter.ToString(add, 0, ptr));
                }
                // On each path that gets here, count equals the length of buffer.
                return count;
            }
            catch (Exception e)
            {
                // Any exception while reading or parsing lands here, and the 0 return makes
                // SendMeterCommand count the attempt as failed.
                WWErrors.ToConsole(CommonResource.logRequestNoData, e);
                return 0;
            }
        }

        /// <summary>
        /// Decodes the eight-byte clock layout that SetTime writes: hour, minute, second, a byte
        /// skipped here (SetTime puts the weekday there), day, month, then the year as two base-100
        /// digits, low first. Bytes 0E 1E 05 xx 0F 06 decode as 14:30:05 on day 15 of month 6, and
        /// year bytes 24 and 20 (decimal) give 20 * 100 + 24. Out-of-range fields make the DateTime
        /// constructor throw.
        /// </summary>
        public static DateTime BufToDate8(byte[] buf, int start)
        {
            int y = (buf[start + 7] * 100 + buf[start + 6]);
            int M = buf[start + 5];
            int d = buf[start + 4];
            int h = buf[start];
            int m = buf[start + 1];
            int s = buf[start + 2];
            return new DateTime(y, M, d, h, m, s);
        }

        /// <summary>
        /// Six-byte layout: second, minute, hour, day, month, year minus 2000. A zero day byte
        /// means an empty field and returns DateTime.MinValue, which LoadLogEventData checks for;
        /// other out-of-range bytes make the DateTime constructor throw.
        /// </summary>
        public static DateTime BufToDate6(byte[] buf, int start)
        {
            if (buf[start + 3] == 0) return DateTime.MinValue;
            int y = (buf[start + 5] + 2000);
            int M = buf[start + 4];
            int d = buf[start + 3];
            int h = buf[start + 2];
            int m = buf[start + 1];
            int s = buf[start];
            return new DateTime(y, M, d, h, m, s);
        }

        /// <summary>
        /// Unpacks 32 bits read with BitConverter: bits 25-31 hold year minus 2000, 21-24 month,
        /// 16-20 day, 11-15 hour, 5-10 minute and 0-4 seconds halved. For 14:30:10 the low half is
        /// (14 &lt;&lt; 11) + (30 &lt;&lt; 5) + 5 = 29637 = 0x73C5. A zero value means no record
        /// and gives DateTime.MinValue.
        /// </summary>
        public static DateTime BufToDate4(byte[] buf, int start)
        {
            uint tmp = BitConverter.ToUInt32(buf, start);
            if (tmp == 0) return DateTime.MinValue;
            int y = 2000 + (int)(tmp >> 25 & 0x7F);
            int M = (int)(tmp >> 21 & 0x0F);
            int d = (int)(tmp >> 16 & 0x1F);
            int h = (int)(tmp >> 11 & 0x1F);
            int m = (int)(tmp >> 5 & 0x3F);
            int s = (int)(tmp & 0x1F) * 2;

            return new DateTime(y, M, d, h, m, s);
        }

        /// <summary>
        /// Packs a time into the layout BufToDate4 reads, in the same BitConverter byte order. Only
        /// seconds / 2 fit, so 14:30:11 packs like 14:30:10, and the seven year bits hold offsets 0
        /// to 127 from 2000.
        /// </summary>
        public byte[] DateToBuf4(DateTime dt)
        {
            return BitConverter.GetBytes((uint)((0 + (dt.Second / 2) + (dt.Minute << 5) + (dt.Hour << 11) + (dt.Day << 16) + (dt.Month << 21) + ((dt.Year - 2000) << 25))));
        }

        /// <summary>
        /// Sends command 3 with payload 0x09 and needs a reply of at least 14 bytes. From it, the
        /// channel mask at pack[12..13] sets mType and chArr, pack[3] becomes releyState, and
        /// handshake is set so later calls return at once. Each of the repeat tries is a full
        /// SendMeterCommand with its own retries. If every try fails, or repeat is 0, it throws the
        /// wrapped connection error.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                if (handshake)
                    return;
                ClearInputDataExt(true, true);
                int cnt = 0;
                while (cnt < repeat)
                {
                    if (!SendMeterCommand(3, new byte[] { 0x09 }, out answer))
                    {
                        cnt++;
                        continue;
                    }
                    if (answer.len < 14)
                    {
                        cnt++;
                        continue;
                    }
                    WWErrors.ToConsole(CommonResource.cMeterVersion + meterVers.ToString());

                    // Mask 0x0007 gives a single-phase meter with channels 1 to 3 on. Any mask
                    // above 0x0F gives mType 3, but only bits 0 to 3 choose channels, so 0x0010
                    // leaves every channel off and the readings loaders send no readings requests.
                    uint stMask = BitConverter.ToUInt16(answer.pack, 12); // канальность
                    mType = ((stMask > 0x0F) ? 3 : 1);       // Тип счетчика 1 - однофазный, 3 - трехфазный
                    tarCnt = 3;
                    chArr[0] = (((stMask & 0x01) != 0) ? 1 : 0);
                    chArr[1] = (((stMask & 0x02) != 0) ? 1 : 0);
                    chArr[2] = (((stMask & 0x04) != 0) ? 1 : 0);
                    chArr[3] = (((stMask & 0x08) != 0) ? 1 : 0);

                    // pack[3] is cached for GetRelayState. MeterSerial gets the configured meter
                    // number, not one read from the reply.
                    releyState = answer.pack[3];
                    MeterSerial = meterNum;
                    handshake = true;
                    break;
                }
                // cnt reaches repeat only when no try succeeded.
                if (cnt == repeat)
                    throw new Exception("");
            }
            catch (Exception e)
            {
                String s = Capt + CommonResource.cConnectionError; // "! Проблемы со связью"
                throw WWErrors.CatchException(e, true, true, s);
            }
        }                                                                                                               // HandShake

        /// <summary>
        /// Only clears the handshake flag, so the next HandShake talks to the meter again;
        /// releyState and the channel data keep their values.
        /// </summary>
        public override void Close()
        {
            if (handshake)
                handshake = false;
        }

        /// <summary>
        /// Reads the clock with command 3 and payload 0x0B, requires at least 11 reply bytes, and
        /// decodes eight bytes from pack[2] with BufToDate8. It does not call HandShake itself. Any
        /// failure, including an impossible date, becomes a plain exception carrying the date-time
        /// error text.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                if (!SendMeterCommand(3, new byte[] { 0x0B }, out answer))
                    throw new Exception("");
                if (answer.len >= 11)
                    return BufToDate8(answer.pack, 2);
                throw new Exception("");
            }
            catch
            {
                throw new Exception(CommonResource.cReadDateTimeError); // "Ошибка времени"
            }
        }                                                                                                                // GetTime

        /// <summary>
        /// Writes the clock with command 4 in the layout GetTime decodes: hour, minute, second,
        /// weekday, day, month, then the year split into two base-100 digits, low first. A failed
        /// handshake throws from HandShake before the try, and a failed write closes the session
        /// and rethrows.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            HandShake(Repeat);
            if (!handshake)
                return;
            try
            {
                byte[] buffer = new byte[9];
                buffer[0] = 0x0B;
                buffer[1] = (byte)newTime.Hour;
                buffer[2] = (byte)newTime.Minute;
                buffer[3] = (byte)newTime.Second;
                // .NET numbers Sunday as 0 and Monday as 1, so this makes Monday 0, Saturday 5 and
                // Sunday 6.
                buffer[4] = (byte)((newTime.DayOfWeek == DayOfWeek.Sunday) ? 6 : ((byte)newTime.DayOfWeek - 1));
                buffer[5] = (byte)newTime.Day;
                buffer[6] = (byte)newTime.Month;
                buffer[7] = (byte)(newTime.Year % 100);
                buffer[8] = (byte)(newTime.Year / 100);
                if (!SendMeterCommand(4, buffer, out answer))
                    throw new Exception("");
            }
            catch (Exception e)
            {
                Close();
                throw WWErrors.CatchException(e, true, true, Capt + CommonResource.cSyncTimeError + e.Message);
            }                                               // catch
        }                                                                                                               // SetTime

        /// <summary>
        /// For each enabled channel, asks every tariff's current reading and writes one AddToData
        /// row per tariff j plus a total row with tariff 0. All rows share one timestamp taken
        /// before the first request. The 16 slots fit four channels times three tariffs plus four
        /// totals. ReadCurOK ends true whenever any channel was enabled, since each enabled channel
        /// adds a total row.
        /// </summary>
        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Capt + " " + CommonResource.logCurrentReadings);

            HandShake(Repeat);
            if (!handshake)
                return;

            try
            {
                DateTime dt = DateTime.Now;
                queryResult = new string[16];
                //Запрос показаний по тарифам
                double sL = 0.0;
                int qCol = 0;
                for (int i = 1; i <= 4; i++)
                    if (chArr[i - 1] != 0)
                    {
                        // sL restarts for each channel and sums its tariff values. The total row
                        // is written even when every tariff answered 0x0F, and its value is then
                        // 0.
                        sL = 0.0;
                        for (int j = 1; j <= tarCnt; j++)
                        {
                            // Payload: 0x0C, two zero date bytes, the channel byte (channel - 1,
                            // plus 12 on a three-phase meter, so channel 2 of a three-phase meter
                            // sends 13), the tariff index j - 1, and 0x00. LoadArchiveData sends
                            // the same request with a date and 0x01.
                            if (!SendMeterCommand(3, new byte[] { 0x0C, 0x00, 0x00, (byte)(((mType == 3) ? 12 : 0) + (i - 1)), (byte)(j - 1), 0x00 }, out answer))
                                throw new Exception("");

                            if (answer.len < 3) throw new Exception("");

                            // 0x0F means the meter has no value for this tariff; it is logged and
                            // the tariff gets no row of its own.
                            if (answer.pack[0] == 0x0F)
                                MeterErrorToLog(0x0F);
                            else
                            {
                                // The reading is an unsigned 32-bit count at pack[2] divided by
                                // 1000, so 1234567 becomes 1234.567.
                                double val = BitConverter.ToUInt32(answer.pack, 2) / 1000.0;
                                sL += val;
                                queryResult[qCol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime)
                                    + "', " + val + ", 1, 1, " + i + ", 8, " + j + ", 255, 100, 0");
                            }
                        }
                        //Запись нак,эн
                        queryResult[qCol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime)
                            + "', " + sL + ", 1, 1, " + (i) + ", 8, " + 0 + ", 255, 100, 0");
                    }
                // Every row goes to the database in one ExecSqls call after all channels are read,
                // so a failure midway writes none of them.
                ExecSqls();
                ReadCurOK = qCol > 0;
            }
            catch (Exception e)
            {
                Close();
                String s = Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, s);
            }     // catch
        }                                                                                                            // LoadCurrent

        /// <summary>
        /// Reads daily per-tariff values for each day after the last stored one, up to today, and
        /// flushes one day at a time. If the last stored day is today or later, nothing is sent.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(CommonResource.logLoadArchiveData, this);

            double? sL;

            try
            {
                HandShake(Repeat);
                if (!handshake)
                    return;
                // определяем интервал чтения
                DateTime lastDt = GetLastDataBillingV2(IdDevice, PortID);
                DateTime needRead = lastDt.AddDays(1);
                DateTime now = DateTime.Today;

                if (lastDt.Date >= now)
                {
                    WWErrors.ToConsole(Capt + " " + CommonResource.errAllDataExists);
                    return;
                }

                WWErrors.ToConsole(Capt + " " + CommonResource.logLoadArchiveDataFromDate.TrimEnd() + " " + needRead.ToString(MainVar.cDT));
                for (; needRead <= now; needRead = needRead.AddDays(1))
                {
                    // The day is packed into 16 bits: year minus 2000 from bit 9 up, month in bits
                    // 5-8, day in bits 0-4. Year offset 24, month 6, day 15 gives 24 * 512 + 6 *
                    // 32 + 15 = 12495 = 0x30CF, sent as CF 30.
                    ushort val = (ushort)(((needRead.Year - 2000) << 9) + (needRead.Month << 5) + needRead.Day);
                    // Sixteen slots fit four channels with three tariffs and a total each.
                    queryResult = new string[16];

                    int q = 0;
                    //Запрос показаний по тарифам
                    for (int i = 1; i <= 4; i++)
                    {
                        if (chArr[i - 1] == 0)
                            continue;
                        // sL stays null until some tariff answers, so a channel with no data for
                        // the day gets no total row.
                        sL = null;
                        for (int j = 1; j <= tarCnt; j++)
                        {
                            if (!SendMeterCommand(3, new byte[] { 0x0C, (byte)(val & 0xFF), (byte)(val >> 8 & 0xFF), 
                            (byte)(((mType == 3) ? 12 : 0) + (i - 1)), (byte)(j - 1), 0x01 }, out answer))
                                throw new Exception("");

                            if (answer.len < 3) throw new Exception("");

                            if (answer.pack[0] == 0x0F)
                                MeterErrorToLog(0x0F);
                            else
                            {
                                // Scaled as in LoadCurrent; the row is stamped with the requested
                                // day at midnight.
                                double tmp1 = BitConverter.ToUInt32(answer.pack, 2) / 1000.0;
                                sL = sL.GetValueOrDefault() + tmp1;
                                queryResult[q++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + needRead.ToString(MainVar.cDTime)
                                + "', " + tmp1 + ", 1, 1, " + (i) + ", 8, " + (j) + ", 255, 100, 0");
                            }
                        }
                        if (sL.HasValue)
                        {
                            //Запись нак,эн
                            queryResult[q++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + needRead.ToString(MainVar.cDTime)
                                + "', " + sL + ", 1, 1, " + (i) + ", 8, " + 0 + ", 255, 100, 0");
                        }
                    }
                    // Each day is written on its own, so days already flushed stay stored if a
                    // later day fails. GetAuOK stays true once any day produced a row.
                    ExecSqls();
                    GetAuOK = GetAuOK || (q > 0);
                }
            }
            catch (Exception e)
            {
                Close();
                String s = Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, s);
            }                                                // catch
        }                                                                                                   // LoadArchiveData

        /// <summary>
        /// Reads interval values for each enabled channel, day by day, from the day of the last
        /// stored point through the meter's current time. It asks for numbered blocks of slots
        /// until the meter answers 0x0F or the slot time reaches the next day. Each slot becomes
        /// one AddToData row carrying its slot number in the day, and rows are flushed per day.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(CommonResource.logLoadProfileData, this);
            try
            {
                HandShake(Repeat);

                if (!handshake)
                    return;

                DateTime lastProfile = GetLastPointProfilV2(IdDevice, PortID);             // берем дату чтения из базы
                DateTime nowTime = GetTimeSmart();                                             // берем текущую дату
                // Nothing is sent while the slot after the last stored point has not yet passed
                // nowTime.
                if (lastProfile.AddMinutes(meterInterval) >= nowTime)
                {
                    WWErrors.ToConsole(Capt + " " + CommonResource.errAllDataExists);
                    return;  // Обрывает чтение, если есть данные на  текущ. время 
                }
                for (DateTime needRead = lastProfile.Date; needRead <= nowTime; needRead = needRead.AddDays(1))
                {
                    // Same 16-bit day packing as in LoadArchiveData.
                    ushort date = (ushort)(((needRead.Year - 2000) << 9) + (needRead.Month << 5) + needRead.Day);
                    // One slot per interval for each of up to four channels: a 30-minute interval
                    // gives 48 * 4 = 192 entries.
                    queryResult = new string[((24 * 60) / meterInterval) * 4];

                    int qCol = 0;
                    for (int i = 1; i <= 4; i++)
                    {
                        if (chArr[i - 1] == 0)
                            continue;
                        byte blockNumber = 0;
                        // needdT advances one interval per slot, whether skipped or written, so a
                        // slot's time follows from how many slots came before it. The loop ends
                        // once needdT reaches the next day.
                        for (DateTime needdT = needRead; needdT.Date == needRead.Date;)
                        {
                            // Payload: 0x0A, the packed day, the channel byte as in LoadCurrent,
                            // and the block number, which starts at 0 for each channel and rises
                            // after each reply.
                            if (!SendMeterCommand(3, new byte[] { 0x0A, (byte)(date & 0xFF), (byte)((date >> 8) & 0xFF), 
                                (byte)(((mType == 3) ? 12 : 0) + (i - 1)), blockNumber }, out answer))
                                throw new Exception("");

                            if (answer.len < 3) throw new Exception("");

                            // 0x0F ends this channel's day; the next channel starts again from
                            // block 0.
                            if (answer.pack[0] == 0x0F)
                            {
                                MeterErrorToLog(0x0F);
                                break;
                            }
                            // pack[2] is the number of two-byte slots in the block and pack[4] is
                            // an interval code. From meterVers 100 up, the code indexes 1, 2, 3,
                            // 5, 10, 15, 30, 60 minutes, so code 6 means 30; below 100, code 0
                            // means 30 minutes and any other code means 60.
                            int len = answer.pack[2];
                            int interval = (new[] { 1, 2, 3, 5, 10, 15, 30, 60 })[answer.pack[4]];
                            if (meterVers < 100)
                                interval = (answer.pack[4] == 0) ? 30 : 60;
                            // An interval that differs from meterInterval stops the whole load.
                            // The method returns before ExecSqls, so the current day's rows are
                            // not written, while earlier days are already stored.
                            if (interval != meterInterval)
                            {
                                WWErrors.ToConsole(String.Format(CommonResource.cWrongInterval2, interval, meterInterval), this);
                                return;
                            }
                            for (int j = 0; j < len; j++)
                            {
                                // A slot is skipped, though it still advances needdT, when it lies
                                // before lastProfile or holds the empty marker: FF FF from
                                // meterVers 100 up, 00 00 below. A slot stamped exactly at
                                // lastProfile is not skipped.
                                if ((needdT < lastProfile) || ((meterVers >= 100) && (answer.pack[5 + 2 * j] == 0xFF) && (answer.pack[5 + 2 * j + 1] == 0xFF)) || 
                                    ((meterVers < 100) && (answer.pack[5 + 2 * j] == 00) && (answer.pack[5 + 2 * j + 1] == 00)))
                                {
                                    needdT = needdT.AddMinutes(meterInterval);
                                    continue;
                                }
                                // On older meters the top bit of the high byte is cleared in pack
                                // itself before reading, so 34 82 reads as 0x0234 = 564, which is
                                // stored as 0.564.
                                if (meterVers < 100)
                                    answer.pack[5 + 2 * j + 1] = (byte)(answer.pack[5 + 2 * j + 1] & 0x7F);
                                double val = BitConverter.ToUInt16(answer.pack, 5 + 2 * j) / 1000.0;
                                // Slots count from 1 at midnight: 14:30 with a 30-minute interval
                                // gives 870 / 30 + 1 = 30.
                                int b_ind = ((needdT.Hour * 60 + needdT.Minute) / meterInterval) + 1;
                                queryResult[qCol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + needdT.ToString(MainVar.cDTime)
                                    + "', " + val + ", 1, 1, " + (i)
                                    + ", 29, " + 0 + ", 255, " + 100 + " , " + b_ind);
                                needdT = needdT.AddMinutes(meterInterval);
                            }
                            blockNumber++;
                        }
                    }
                    // Rows are flushed per day, and GetGrOK stays true once any day produced a
                    // row.
                    ExecSqls();
                    GetGrOK = GetGrOK || (qCol > 0);
                }
            }
            catch (Exception e)
            {
                Close();
                String s = Capt + ": " + CommonResource.cReadGrError;
                throw WWErrors.CatchException(e, true, true, s);
            }                                                // catch
        }                                                                                                                           // LoadProfileData

        /// <summary>
        /// Takes one snapshot with command 3 and payload 03 FF FF FF and writes each value it could
        /// decode as an AddToQuality row with codes 1 to 21. pack[2] is a bit mask of which value
        /// groups are present. The groups follow one another from pack[5] for the first phase, and
        /// a three-phase meter repeats the same block for the second and third phases. On failure
        /// it rethrows without calling Close.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(CommonResource.logLoadEnergyParam, this);

            HandShake(Repeat);
            if (!handshake)
                return;
            try
            {
                // The index is the quality code written below; indexes 17 and 18 are never filled,
                // so those codes are never written.
                double?[] val = new double?[22];  // fQ

                DateTime dt = DateTime.Now;
                if (!SendMeterCommand(3, new byte[] { 0x03, 0xFF, 0xFF, 0xFF }, out answer))
                    throw new Exception("");

                if (answer.len < 3) throw new Exception("");

                int offset = 0;
                // len is the size of one phase's block: 4 bytes for each of mask bits 0 to 3 and 2
                // bytes for each of bits 4 and 5. Mask 0x3F gives len 20, so the bit 0 group sits
                // at pack[5], pack[25] and pack[45] for the three phases, and offset moves each
                // later group along inside the block.
                int len = (((answer.pack[2] & 1) > 0) ? 4 : 0) + (((answer.pack[2] & 2) > 0) ? 4 : 0) + (((answer.pack[2] & 4) > 0) ? 4 : 0) + (((answer.pack[2] & 8) > 0) ? 4 : 0) + (((answer.pack[2] & 0x10) > 0) ? 2 : 0) + (((answer.pack[2] & 0x20) > 0) ? 2 : 0);

                if ((answer.pack[2] & 1) > 0)
                {
                    // Signed 32-bit values are divided by 100 and then by 1000, so 123456 becomes
                    // 1.23456.
                    val[1] = BitConverter.ToInt32(answer.pack, 5 + offset) / 100.0 / 1000.0;
                    if (mType == 3)
                    {
                        val[2] = BitConverter.ToInt32(answer.pack, 5 + offset + len) / 100.0 / 1000.0;
                        val[3] = BitConverter.ToInt32(answer.pack, 5 + offset + (len * 2)) / 100.0 / 1000.0;
                    }
                    offset += 4;
                }

                if ((answer.pack[2] & 2) > 0)
                {
                    val[19] = BitConverter.ToInt32(answer.pack, 5 + offset) / 100.0 / 1000.0;
                    if (mType == 3)
                    {
                        val[20] = BitConverter.ToInt32(answer.pack, 5 + offset + len) / 100.0 / 1000.0;
                        val[21] = BitConverter.ToInt32(answer.pack, 5 + offset + (len * 2)) / 100.0 / 1000.0;
                    }
                    offset += 4;
                }
                // Codes 4 to 6 are sqrt(a*a + b*b) of each phase's bit 0 and bit 1 values, with a
                // missing value counting as 0, so 3 and 4 give 5. Code 4 is therefore written even
                // when neither group was sent.
                val[4] = Math.Sqrt((val[1].GetValueOrDefault() * val[1].GetValueOrDefault()) + (val[19].GetValueOrDefault() * val[19].GetValueOrDefault()));
                if (mType == 3)
                {
                    val[5] = Math.Sqrt((val[2].GetValueOrDefault() * val[2].GetValueOrDefault()) + (val[20].GetValueOrDefault() * val[20].GetValueOrDefault()));
                    val[6] = Math.Sqrt((val[3].GetValueOrDefault() * val[3].GetValueOrDefault()) + (val[21].GetValueOrDefault() * val[21].GetValueOrDefault()));
                }

                // Unsigned values divided by 100 for codes 11 to 13.
                if ((answer.pack[2] & 4) > 0)
                {
                    val[11] = BitConverter.ToUInt32(answer.pack, 5 + offset) / 100.0;
                    if (mType == 3)
                    {
                        val[12] = BitConverter.ToUInt32(answer.pack, 5 + offset + len) / 100.0;
                        val[13] = BitConverter.ToUInt32(answer.pack, 5 + offset + (len * 2)) / 100.0;
                    }
                    offset += 4;
                }
                if ((answer.pack[2] & 8) > 0)
                {
                    // Unsigned values divided by 1000 for codes 8 to 10.
                    val[8] = BitConverter.ToUInt32(answer.pack, 5 + offset) / 1_000.0;
                    if (mType == 3)
                    {
                        val[9] = BitConverter.ToUInt32(answer.pack, 5 + offset + len) / 1_000.0;
                        val[10] = BitConverter.ToUInt32(answer.pack, 5 + offset + (len * 2)) / 1_000.0;
                    }
                    offset += 4;
                }

                if ((answer.pack[2] & 16) > 0)
                {
                    // Two-byte values divided by 100; on a three-phase meter, code 7 takes the
                    // first non-zero phase in phase order.
                    double a1 = BitConverter.ToUInt16(answer.pack, 5 + offset) / 100.0;
                    if (mType == 3)
                    {
                        double a2 = BitConverter.ToUInt16(answer.pack, 5 + offset + len) / 100.0;
                        double a3 = BitConverter.ToUInt16(answer.pack, 5 + offset + (len * 2)) / 100.0;
                        val[7] = (a1 != 0) ? a1 : ((a2 != 0) ? a2 : a3);
                    }
                    else
                    {
                        val[7] = a1;
                    }
                    offset += 2;
                }

                if ((answer.pack[2] & 0x20) > 0)
                {
                    // Signed 16-bit values in units of 1/10000 become an angle in degrees through
                    // the arc cosine, so 5000 gives acos(0.5) = 60. A raw value beyond ±10000
                    // gives NaN. This is the last group, so offset is not advanced.
                    val[14] = Math.Acos(BitConverter.ToInt16(answer.pack, (5 + offset)) / 10000.0) / Math.PI * 180;
                    if (mType == 3)
                    {
                        val[15] = Math.Acos(BitConverter.ToInt16(answer.pack, (5 + offset) + len) / 10000.0) / Math.PI * 180;
                        val[16] = Math.Acos(BitConverter.ToInt16(answer.pack, (5 + offset) + (len * 2)) / 10000.0) / Math.PI * 180;
                    }
                }

                queryResult = new string[21];
                int qCol = 0;
                // One row per filled index, with the value formatted to five decimals.
                for (int i = 1; i <= 21; i++)
                    if (val[i].HasValue)
                        queryResult[qCol++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + dt.ToString(MainVar.cDTime) + "'," + i + "," + val[i].Value.ToString("F5"));
                ExecSqls();
            }
            catch (Exception ex)
            {
                String s = Capt + CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(ex, true, true, s);
            }                                               // catch
        }                                                                                                               // LoadEnergyParam

        /// <summary>
        /// Maps a journal number (0 to 15) and a record's attribute byte to an event code. Most
        /// journals split on attribute 0 versus non-zero, journals 1, 14 and 15 split on attribute
        /// 0x15, and journals 6 to 8 give one code whatever the attribute. Journal 2 gives 6 for
        /// attribute 0 and 5 for any other. Other journal numbers give -1, which LoadLogEventData
        /// skips.
        /// </summary>
        int GetSobCode(int sob, int attr)
        {
            switch (sob)
            {
                case 0: return (attr == 0) ? 1 : 2;
                case 1: return (attr != 0x15) ? 3 : 4;
                case 2: return (attr == 0) ? 6 : 5;
                case 3: return (attr == 0) ? 8 : 7;
                case 4: return (attr == 0) ? 10 : 9;
                case 5: return (attr == 0) ? 12 : 11;
                case 6: return 13;
                case 7: return 14;
                case 8: return 15;
                case 9: return (attr == 0) ? 17 : 16;
                case 10: return (attr == 0) ? 19 : 18;
                case 11: return (attr == 0) ? 21 : 20;
                case 12: return (attr == 0) ? 23 : 22;
                case 13: return (attr == 0) ? 25 : 24;
                case 14: return (attr != 0x15) ? 26 : 27;
                case 15: return (attr != 0x15) ? 28 : 29;
                default: return -1;
            }
        }

        /// <summary>
        /// Maps a record of journal 31 or 34 to a begin or end event code. Attribute bits 0-1 are a
        /// type that must be 00 or 10, and bits 6-7 a tariff from 0 to 2; odd types, tariff 3 and
        /// other journal numbers give -1. Attribute 0x40 in journal 31 means tariff 1, giving 32
        /// for the begin and 33 for the end.
        /// </summary>
        int GetSobCode2(int sob, int attr, bool isBegin)
        {
            int datType = attr & 0b11;
            int tariff = attr >> 6;

            if (datType == 0b01 || datType == 0b11)
                return -1;
            if (sob == 31)
            {
                if (tariff == 0)
                    return (isBegin) ? 30 : 31;
                if (tariff == 1)
                    return (isBegin) ? 32 : 33;
                if (tariff == 2)
                    return (isBegin) ? 34 : 35;
            }
            if (sob == 34)
            {
                if (tariff == 0)
                    return (isBegin) ? 36 : 37;
                if (tariff == 1)
                    return (isBegin) ? 38 : 39;
                if (tariff == 2)
                    return (isBegin) ? 40 : 41;
            }
            return -1;
        }

        /// <summary>
        /// Collects event rows newer than the last stored journal time from two sources: sixteen
        /// journals read record by record, and paged journals 31 and 34, whose records carry a
        /// begin and an end time. All rows go into one list and are written by a single ExecSqls at
        /// the end, so a failure anywhere writes nothing from this call.
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(CommonResource.logLoadLogEventData, this);
            try
            {
                HandShake(Repeat);
                if (!handshake)
                    return;
                DateTime lastDT = GetLastDataJurnal(IdDevice, PortID);
                WWErrors.ToConsole(Capt + ": " + CommonResource.cEventsRequest.TrimEnd() + " " + lastDT.ToString(MainVar.cDT));

                List<string> sqlList = new List<string>();
                // Records per journal: 50, or 16 on a single-phase meter. The record number sent
                // is journal * npp + record, so the journals occupy consecutive ranges.
                int recCount = 16;
                int npp = 50;
                if (mType == 1)
                    npp = 16;
                #region Журналы событий
                for (int k = 0; k < recCount; k++)
                {
                    for (int j = 0; j < npp; j++)
                    {
                        // Payload 14 0C followed by the record number, lowest byte first: journal
                        // 2, record 3 with npp 50 gives 103, sent as 67 00.
                        if (!SendMeterCommand(3, new byte[] { 0x14, 0x0C, (byte)((k * npp + j) & 0xFF), (byte)((k * npp + j) >> 8 & 0xFF) }, out answer))
                            throw new Exception("");

                        if (answer.len < 3) throw new Exception("");

                        // 0x0F or 0x09 ends the current journal and moves on to the next one.
                        if (answer.pack[0] == 0x0F || answer.pack[0] == 0x09)
                        {
                            if (answer.pack[0] == 0x0F)
                                MeterErrorToLog(0x0F);
                            else if (answer.pack[0] == 0x09)
                                MeterErrorToLog(0x09);
                            break;
                        }
                        // Each record has its attribute at pack[5] and a four-byte packed time at
                        // pack[6]; a zero time marks the end of the journal's filled records.
                        int attr = answer.pack[5];
                        DateTime st = BufToDate4(answer.pack, 6);                        // время записи
                        if (st == DateTime.MinValue)
                            break;
                        // Only records strictly newer than lastDT are kept, and GetSobCode's -1
                        // drops unmapped ones.
                        if (st > lastDT)
                        {
                            int eventCode = GetSobCode(k, attr);
                            if (eventCode > 0)
                            {
                                sqlList.Add(MainVar.MakeExecSQL("AddToLog2", idFider + ", '" + st.ToString(MainVar.cDTimeMiSec)
                                          + "', " + eventCode + ", '" + attr + "'"));
                            }
                        }
                    }
                }
                #endregion
                #region СОБ
                // Each request carries the journal number and a page counter Type starting at 0.
                // The reply gives the total record count at pack[8] and the records on this page
                // at pack[4], and paging continues while fewer records than that total have been
                // walked.
                int[] sob = new int[] { 31, 34 };
                for (int k = 0; k < 2; k++)
                {
                    byte Type = 0;
                    ushort cntrTotl = 0;
                    ushort newRecord = 0;
                    do
                    {
                        if (!SendMeterCommand(3, new byte[] { 0x1A, (byte)sob[k], (byte)(Type & 0xFF) }, out answer))
                            throw new Exception("");

                        if (answer.len < 3) throw new Exception("");

                        // 0x0F, 0x09 or 0x06 ends this journal; SendMeterCommand accepts 0x06 only
                        // for 0x1A requests.
                        if (answer.pack[0] == 0x0F || answer.pack[0] == 0x09 || answer.pack[0] == 0x06)
                        {
                            if (answer.pack[0] == 0x0F)
                                MeterErrorToLog(0x0F);
                            else if (answer.pack[0] == 0x09)
                                MeterErrorToLog(0x09);
                            else if (answer.pack[0] == 0x06)
                                MeterErrorToLog(0x06);
                            break;
                        }
                        newRecord = BitConverter.ToUInt16(answer.pack, 8);
                        int bufLen = answer.pack[4];
                        // Records are 19 bytes long starting at pack[10]: attribute, six-byte
                        // begin time, six-byte end time, and six bytes not read here. The second
                        // record's attribute is at pack[29].
                        for (int j = 0; j < bufLen; j++)
                        {
                            cntrTotl++;
                            int attr = answer.pack[10 + (j * 19)];                   // атрибут
                            DateTime startSOBtime = BufToDate6(answer.pack, (10 + (j * 19) + 1));           // время начала
                            DateTime endSOBtime = BufToDate6(answer.pack, (10 + (j * 19) + 7));             // время конца
                            // An empty begin time stops this page, but cntrTotl has already
                            // counted the record, and the next page is still requested while the
                            // total has not been reached.
                            if (startSOBtime == DateTime.MinValue)
                                break;
                            if (startSOBtime > lastDT)
                            {
                                int eventCode1 = GetSobCode2(sob[k], attr, true);
                                if (eventCode1 > 0)
                                    sqlList.Add(MainVar.MakeExecSQL("AddToLog2", idFider + ", '" + startSOBtime.ToString(MainVar.cDTimeMiSec) + "', " + eventCode1 + ", '" + attr + "'"));
                            }
                            // The end time adds a second row when it is set and newer than lastDT,
                            // even if the begin time was older.
                            if ((endSOBtime != DateTime.MinValue) && (endSOBtime > lastDT))
                            {
                                int eventCode2 = GetSobCode2(sob[k], attr, false);
                                if (eventCode2 > 0)
                                    sqlList.Add(MainVar.MakeExecSQL("AddToLog2", idFider + ", '" + endSOBtime.ToString(MainVar.cDTimeMiSec) + "', " + eventCode2 + ", '" + attr + "'"));
                            }
                        }
                        Type++;
                    } while (cntrTotl < newRecord);
                }                                                                                                            // sob
                #endregion
                if (sqlList.Count > 0)
                {
                    queryResult = sqlList.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception e)
            {
                Close();
                String s = Capt + " " + e.Message;
                throw WWErrors.CatchException(e, true, true, s);
            }
        }                                                                                                          // LoadLogEventData

        /// <summary>
        /// Scales a raw quality value by its meter code: codes up to 17 by 0.01, codes 40 to 45 by
        /// 0.0001, all others by 1/1000. Raw 23012 with code 0 gives 230.12.
        /// </summary>
        private double ConvertValueByType(int code, int val)
        {
            if (code <= 17)
                return val * 0.01;
            if (code >= 40 && code <= 45)
                return val * 0.0001;
            return val / 1000d;
        }

        /// <summary>
        /// Turns a meter parameter code and its type byte (0 to 3) into the quality code
        /// LoadQualityParams stores, with -1 meaning the pair is not stored. In each type, codes 9
        /// to 14 map to 101-103 and 110-112, and codes 58 to 61 map to 326-329. The types differ in
        /// codes 0 to 8, type 0 also maps 34 to 39, and type 3 also maps 18 to 21; type 4 and above
        /// give -1.
        /// </summary>
        public static int GetECCode(int code, int type)
        {
            switch (type)
            {
                //0x7D
                case 0:
                    // Type 0: codes 0-2 give 11-13, 3-5 give 8-10, 6-8 give 355-357, and 34-39
                    // give 1, 19, 2, 20, 3, 21 in turn.
                    switch (code)
                    {
                        case 0:
                            return 11;
                        case 1:
                            return 12;
                        case 2:
                            return 13;
                        case 3:
                            return 8;
                        case 4:
                            return 9;
                        case 5:
                            return 10;
                        case 6:
                            return 355;
                        case 7:
                            return 356;
                        case 8:
                            return 357;
                        case 9:
                            return 101;
                        case 10:
                            return 102;
                        case 11:
                            return 103;
                        case 12:
                            return 110;
                        case 13:
                            return 111;
                        case 14:
                            return 112;
                        case 15:
                            return -1;
                        case 16:
                            return -1;
                        case 17:
                            return -1;
                        case 18:
                            return -1;
                        case 19:
                            return -1;
                        case 20:
                            return -1;
                        case 21:
                            return -1;
                        case 22:
                            return -1;
                        case 23:
                            return -1;
                        case 24:
                            return -1;
                        case 25:
                            return -1;
                        case 26:
                            return -1;
                        case 27:
                            return -1;
                        case 28:
                            return -1;
                        case 29:
                            return -1;
                        case 30:
                            return -1;
                        case 31:
                            return -1;
                        case 32:
                            return -1;
                        case 33:
                            return -1;
                        case 34:
                            return 1;
                        case 35:
                            return 19;
                        case 36:
                            return 2;
                        case 37:
                            return 20;
                        case 38:
                            return 3;
                        case 39:
                            return 21;
                        case 40:
                            return -1;
                        case 41:
                            return -1;
                        case 42:
                            return -1;
                        case 43:
                            return -1;
                        case 44:
                            return -1;
                        case 45:
                            return -1;
                        case 46:
                            return -1;
                        case 47:
                            return -1;
                        case 48:
                            return -1;
                        case 49:
                            return -1;
                        case 50:
                            return -1;
                        case 51:
                            return -1;
                        case 52:
                            return -1;
                        case 53:
                            return -1;
                        case 54:
                            return -1;
                        case 55:
                            return -1;
                        case 56:
                            return -1;
                        case 57:
                            return -1;
                        case 58:
                            return 326;
                        case 59:
                            return 327;
                        case 60:
                            return 328;
                        case 61:
                            return 329;
                        default:
                            return -1;
                    }
                //0x7E
                case 1:
                    // Beyond the codes shared by all types, type 1 maps only codes 0-2, to
                    // 104-106.
                    switch (code)
                    {
                        case 0:
                            return 104;
                        case 1:
                            return 105;
                        case 2:
                            return 106;
                        case 3:
                            return -1;
                        case 4:
                            return -1;
                        case 5:
                            return -1;
                        case 6:
                            return -1;
                        case 7:
                            return -1;
                        case 8:
                            return -1;
                        case 9:
                            return 101;
                        case 10:
                            return 102;
                        case 11:
                            return 103;
                        case 12:
                            return 110;
                        case 13:
                            return 111;
                        case 14:
                            return 112;
                        case 15:
                            return -1;
                        case 16:
                            return -1;
                        case 17:
                            return -1;
                        case 18:
                            return -1;
                        case 19:
                            return -1;
                        case 20:
                            return -1;
                        case 21:
                            return -1;
                        case 22:
                            return -1;
                        case 23:
                            return -1;
                        case 24:
                            return -1;
                        case 25:
                            return -1;
                        case 26:
                            return -1;
                        case 27:
                            return -1;
                        case 28:
                            return -1;
                        case 29:
                            return -1;
                        case 30:
                            return -1;
                        case 31:
                            return -1;
                        case 32:
                            return -1;
                        case 33:
                            return -1;
                        case 34:
                            return -1;
                        case 35:
                            return -1;
                        case 36:
                            return -1;
                        case 37:
                            return -1;
                        case 38:
                            return -1;
                        case 39:
                            return -1;
                        case 40:
                            return -1;
                        case 41:
                            return -1;
                        case 42:
                            return -1;
                        case 43:
                            return -1;
                        case 44:
                            return -1;
                        case 45:
                            return -1;
                        case 46:
                            return -1;
                        case 47:
                            return -1;
                        case 48:
                            return -1;
                        case 49:
                            return -1;
                        case 50:
                            return -1;
                        case 51:
                            return -1;
                        case 52:
                            return -1;
                        case 53:
                            return -1;
                        case 54:
                            return -1;
                        case 55:
                            return -1;
                        case 56:
                            return -1;
                        case 57:
                            return -1;
                        case 58:
                            return 326;
                        case 59:
                            return 327;
                        case 60:
                            return 328;
                        case 61:
                            return 329;
                        default:
                            return -1;
                    }
                // 0x7F
                case 2:
                    // Beyond the shared codes, type 2 maps codes 0-5 to 107-109 and 113-115.
                    switch (code)
                    {
                        case 0:
                            return 107;
                        case 1:
                            return 108;
                        case 2:
                            return 109;
                        case 3:
                            return 113;
                        case 4:
                            return 114;
                        case 5:
                            return 115;
                        case 6:
                            return -1;
                        case 7:
                            return -1;
                        case 8:
                            return -1;
                        case 9:
                            return 101;
                        case 10:
                            return 102;
                        case 11:
                            return 103;
                        case 12:
                            return 110;
                        case 13:
                            return 111;
                        case 14:
                            return 112;
                        case 15:
                            return -1;
                        case 16:
                            return -1;
                        case 17:
                            return -1;
                        case 18:
                            return -1;
                        case 19:
                            return -1;
                        case 20:
                            return -1;
                        case 21:
                            return -1;
                        case 22:
                            return -1;
                        case 23:
                            return -1;
                        case 24:
                            return -1;
                        case 25:
                            return -1;
                        case 26:
                            return -1;
                        case 27:
                            return -1;
                        case 28:
                            return -1;
                        case 29:
                            return -1;
                        case 30:
                            return -1;
                        case 31:
                            return -1;
                        case 32:
                            return -1;
                        case 33:
                            return -1;
                        case 34:
                            return -1;
                        case 35:
                            return -1;
                        case 36:
                            return -1;
                        case 37:
                            return -1;
                        case 38:
                            return -1;
                        case 39:
                            return -1;
                        case 40:
                            return -1;
                        case 41:
                            return -1;
                        case 42:
                            return -1;
                        case 43:
                            return -1;
                        case 44:
                            return -1;
                        case 45:
                            return -1;
                        case 46:
                            return -1;
                        case 47:
                            return -1;
                        case 48:
                            return -1;
                        case 49:
                            return -1;
                        case 50:
                            return -1;
                        case 51:
                            return -1;
                        case 52:
                            return -1;
                        case 53:
                            return -1;
                        case 54:
                            return -1;
                        case 55:
                            return -1;
                        case 56:
                            return -1;
                        case 57:
                            return -1;
                        case 58:
                            return 326;
                        case 59:
                            return 327;
                        case 60:
                            return 328;
                        case 61:
                            return 329;
                        default:
                            return -1;
                    }
                case 3:
                    // Type 3 maps codes 0-5 to the same values as 9-14, and codes 18-21 to 312,
                    // 315, 318 and 319.
                    switch (code)
                    {
                        case 0:
                            return 101;
                        case 1:
                            return 102;
                        case 2:
                            return 103;
                        case 3:
                            return 110;
                        case 4:
                            return 111;
                        case 5:
                            return 112;
                        case 6:
                            return -1;
                        case 7:
                            return -1;
                        case 8:
                            return -1;
                        case 9:
                            return 101;
                        case 10:
                            return 102;
                        case 11:
                            return 103;
                        case 12:
                            return 110;
                        case 13:
                            return 111;
                        case 14:
                            return 112;
                        case 15:
                            return -1;
                        case 16:
                            return -1;
                        case 17:
                            return -1;
                        case 18:
                            return 312;
                        case 19:
                            return 315;
                        case 20:
                            return 318;
                        case 21:
                            return 319;
                        case 22:
                            return -1;
                        case 23:
                            return -1;
                        case 24:
                            return -1;
                        case 25:
                            return -1;
                        case 26:
                            return -1;
                        case 27:
                            return -1;
                        case 28:
                            return -1;
                        case 29:
                            return -1;
                        case 30:
                            return -1;
                        case 31:
                            return -1;
                        case 32:
                            return -1;
                        case 33:
                            return -1;
                        case 34:
                            return -1;
                        case 35:
                            return -1;
                        case 36:
                            return -1;
                        case 37:
                            return -1;
                        case 38:
                            return -1;
                        case 39:
                            return -1;
                        case 40:
                            return -1;
                        case 41:
                            return -1;
                        case 42:
                            return -1;
                        case 43:
                            return -1;
                        case 44:
                            return -1;
                        case 45:
                            return -1;
                        case 46:
                            return -1;
                        case 47:
                            return -1;
                        case 48:
                            return -1;
                        case 49:
                            return -1;
                        case 50:
                            return -1;
                        case 51:
                            return -1;
                        case 52:
                            return -1;
                        case 53:
                            return -1;
                        case 54:
                            return -1;
                        case 55:
                            return -1;
                        case 56:
                            return -1;
                        case 57:
                            return -1;
                        case 58:
                            return 326;
                        case 59:
                            return 327;
                        case 60:
                            return 328;
                        case 61:
                            return 329;
                        default:
                            return -1;
                    }
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reads stored quality records day by day, from the day of the last stored value through
        /// the meter's current time, for each k from 0 to 7. Within a day, each request asks from
        /// the time just after the last record received. Each record is scaled, mapped with
        /// GetECCode and written as an AddToQuality row, and rows are flushed per day. On failure
        /// it rethrows without calling Close.
        /// </summary>
        public override void LoadQualityParams()
        {
            WWErrors.ToConsole(CommonResource.logLoadQualityParams, this);
            try
            {
                HandShake(Repeat);

                if (!handshake)
                    return;

                DateTime lastDQ = GetLastDataQualityParam(IdDevice, PortID);             // берем дату чтения из базы
                DateTime nowTime = GetTimeSmart();                                             // берем текущую дату
                if (lastDQ.AddMinutes(meterInterval) >= nowTime)
                {
                    WWErrors.ToConsole(Capt + " " + CommonResource.errAllDataExists);
                    return;  // Обрывает чтение, если есть данные на  текущ. время 
                }
                for (DateTime dayDQ = lastDQ.Date; dayDQ <= nowTime; dayDQ = dayDQ.AddDays(1))
                {
                    // Starting capacity; the array doubles whenever it fills, so a day never runs
                    // out of room.
                    queryResult = new string[2304];

                    int qCol = 0;
                    for (int k = 0; k <= 7; k++)
                    {
                        for (DateTime timeDQ = dayDQ; timeDQ.Date == dayDQ.Date;)
                        {
                            //Формируем дату для запроса
                            byte[] buf = DateToBuf4(timeDQ);
                            // Payload: 0x1B, the packed start time from DateToBuf4, k, and 0x08.
                            // Asking again from the advanced timeDQ continues after the records
                            // already taken.
                            if (!SendMeterCommand(3, new byte[] { 0x1B, buf[0], buf[1], buf[2], buf[3], (byte)k, 0x08 }, out answer))
                                throw new Exception("");

                            if (answer.len < 3) throw new Exception("");

                            // 0x0F ends this k for the current day.
                            if (answer.pack[0] == 0x0F)
                            {
                                MeterErrorToLog(0x0F);
                                break;
                            }

                            // pack[2] is the record count and pack[4] the interval code, decoded
                            // as in LoadProfileData; here the decoded interval advances timeDQ and
                            // is not compared with meterInterval.
                            int profileLen = answer.pack[2];
                            int interval = (new[] { 1, 2, 3, 5, 10, 15, 30, 60 })[answer.pack[4]];

                            if (meterVers < 100)
                                interval = (answer.pack[4] == 0) ? 30 : 60;

                            // Records are six bytes long starting at pack[5]: code, type, then a
                            // signed 32-bit value. A value of FF FF FF 7F (int.MaxValue) marks an
                            // empty record; such a record, or any record before lastDQ, is skipped
                            // but still advances timeDQ.
                            for (int j = 0; j < profileLen; j++)
                            {
                                // Если данные некорректны, то:
                                if ((timeDQ < lastDQ) || ((answer.pack[5 + 6 * j + 2] == 0xFF) && (answer.pack[5 + 6 * j + 3] == 0xFF) && (answer.pack[5 + 6 * j + 4] == 0xFF) && (answer.pack[5 + 6 * j + 5] == 0x7F)))
                                {
                                    timeDQ = timeDQ.AddMinutes(interval);
                                    continue;
                                }
                                int code = answer.pack[5 + 6 * j];
                                int type = answer.pack[5 + 6 * j + 1];
                                // The value is scaled by the meter's own code before GetECCode
                                // replaces the code; a pair for which GetECCode returns -1 is
                                // skipped.
                                double val = ConvertValueByType(code, BitConverter.ToInt32(answer.pack, 5 + 6 * j + 2));
                                code = GetECCode(code, type);
                                if (code < 0)
                                {
                                    timeDQ = timeDQ.AddMinutes(interval);
                                    continue;
                                }
                                if (qCol == queryResult.Length)
                                    Array.Resize(ref queryResult, qCol * 2);
                                queryResult[qCol++] = MainVar.MakeExecSQL("AddToQuality", idFider + ",'" + timeDQ.ToString(MainVar.cDTime) + "'," + code + "," + val);
                                timeDQ = timeDQ.AddMinutes(interval);
                            }
                        }
                    }
                    // ExecSqls runs only when the day produced rows, and ReadQualityParamsOK stays
                    // true once any day did.
                    if (qCol > 0)
                        ExecSqls();
                    ReadQualityParamsOK = ReadQualityParamsOK || (qCol > 0);
                }
            }
            catch (Exception e)
            {
                String s = Capt + ": " + CommonResource.cQPReadError;
                throw WWErrors.CatchException(e, true, true, s);
            }                               // catch
        }

        /// <summary>
        /// Returns the relay byte cached by the last successful HandShake, or -1 if none has
        /// succeeded yet; nothing is sent to the meter.
        /// </summary>
        public override int GetRelayState()
        {
            try
            {
                if (releyState == 0xff)
                    return -1;
                return releyState;
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + " " + CommonResource.cGetRelayStateError);
            }
        }
    }
}
