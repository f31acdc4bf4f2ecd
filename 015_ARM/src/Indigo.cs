/*
 * Reads an electricity meter over an IEC 61107 style serial link and turns its replies into
 * AddToData queries. HandShake signs on through ConnectIndigo, which stores Id_number and SeedStr
 * for the password answer and sets the inherited handshake flag that ReadKs and ReadKsXXNN
 * require. Each read builds a frame with CodeDataByteAll, sends it through SendKscom, collects the
 * reply with ResiveKscom and splits it with DecodeIndataToSTRarr. DecodeToArrLst then fills the
 * shared DTDecList from the IndAddr template for that key, one field at a time through
 * DecodeSTRdataKS. The Load methods read DTDecList right after each decode, fill queryResult and
 * call ExecSqls, and a failed exchange sends the disconnect frame through DisconnectKs, which
 * clears handshake so the next session signs on again.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Meter driver whose reads depend on an earlier sign-on. ReadKs and ReadKsXXNN throw
    /// Err:CannotConnect while the inherited handshake flag is false. Any failure inside them sends
    /// the disconnect frame and clears that flag, so a new HandShake is needed before the next
    /// read.
    /// </summary>
    public class Indigo : MeterDevice
    {
        // Структура для обмена данными по IEC-61107
        private const char SOH = (char)0x1;

        private const char STX = (char)0x2;
        private const char ETX = (char)0x3;
        private const char ACK = (char)0x6;
        private const char NAK = (char)0x015;
        /// <summary>
        /// Register settings taken from a billing reply before register values are interpreted.
        /// A_RegWRBaseConf uses RegPointPoz for the decimal point and StrType_14Eng, two characters
        /// per energy slot. LoadArchiveData compares TimeReg with the last stored billing time to
        /// decide how many records to read.
        /// </summary>
        private struct CBnn_RegConfig
        {
            public DateTime TimeReg;
            public int RegPointPoz;
            public string StrType_14Eng;
            public int CurReg_N;
            public int Reg1_4TypeEng;
            public int Reg1_4NSeq;
            public bool Reg1_4On;
        }

        /// <summary>
        /// Working state for one load-profile read. ReadGraph_Indigo changes a single instance
        /// point by point and adds it to a list. Because this is a struct, each ArrayList.Add boxes
        /// a copy, so every stored point keeps its own time, value and h25 flag.
        /// </summary>
        private struct R_GraphStruct
        {
            public DateTime TimeSW_Mart;
            public DateTime TimeSW_Octb;
            public DateTime TimeSW_Mt02;
            public DateTime TimeSW_Oc02;
            public bool SumTimeOn;
            public DateTime CurTimeBMT;
            public DateTime TimeLstRecBase;
            public DateTime TimeRecToBase;
            public DateTime TimeBlock;
            public int NCurDay;
            public int NDayToRead;
            public int NPntInData;
            public int NCurChl;
            public int Interval;
            public string Tp_AllCnlStr;
            public string Type_CnlCosem;
            public DateTime _TimePoint;
            /// <summary>
            /// 0 or 1 for each point; set to 1 on the summer-to-winter day for points between 04:00
            /// and 05:00, and written as a column of the AddToData call.
            /// </summary>
            public int h25;
            public string _ValueCnl;
            /// <summary>
            /// When one of these equals 1, GraphRecXKtKv multiplies by 1000 for the current or the
            /// voltage side; any other value leaves that factor at 1.
            /// </summary>
            public int CT_A_kA;
            public int VT_V_kV;
            /// <summary>
            /// Transformer ratios from CTVT_Definition. ReadGraph_Indigo starts all four at 1, so
            /// an absent or NONE parameter leaves the ratio neutral and the divisor in
            /// GraphRecXKtKv non-zero.
            /// </summary>
            public int CT_primary;

            public int CT_secondary;

            public int VT_primary;

            public int VT_secondary;
        }

        /// <summary>
        /// Becomes 1 only when the INDIGO_ZONE meter parameter is the text "1". LoadCurrent and
        /// LoadArchiveData then swap tariff codes 1 and 3 before writing.
        /// </summary>
        private readonly int ZoneDirect;
        /// <summary>
        /// Holds the decoded fields of the most recent DecodeToArrLst call, and each call replaces
        /// it. Callers must read it before decoding the next reply, and A_RegWRBaseConf searches
        /// whichever reply was decoded last.
        /// </summary>
        private ArrayList DTDecList;

        /// <summary>
        /// Six characters cut from the sign-on identification reply in ConnectIndigo. CodePswIndigo
        /// XORs them into the password answer, so they must be set before the P2 frame is built.
        /// </summary>
        private string Id_number = "";
        /// <summary>
        /// Data part of the reply to the second sign-on frame. CodePswIndigo reads its first four
        /// characters as two hex bytes.
        /// </summary>
        private string SeedStr = "";
        /// <summary>
        /// Access level passed to CodePswIndigo. Level 1 and levels 2 or 3 use different seed
        /// orders; any other level makes the password step throw.
        /// </summary>
        private readonly int ClientLVL = 2;

        // Конструктор прибора индигро
        public Indigo(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // Reads the call number and password from the reader's current row. An empty password
            // is replaced by a built-in default.
            try
            {
                meterConfig.KoefTransBD = 1000;
                meterConfig.UnitBD = 30;

                // An empty call number makes ConnectIndigo send its request without an address.
                nCall = myRead["CallNum"].ToString();
                password = myRead["passw"].ToString();
                if (password == "") password = "ABCDEF";

                // int.TryParse writes 0 to ClientLVL when parsing fails, so the level is set back
                // to 2 here. A missing key keeps the field initialiser's value of 2.
                if (MeterParam.ContainsKey("INDIGO_CLIENT_LVL") && !int.TryParse(MeterParam["INDIGO_CLIENT_LVL"].ToString(), out ClientLVL))
                    ClientLVL = 2;

                if (MeterParam.ContainsKey("INDIGO_ZONE") && MeterParam["INDIGO_ZONE"].ToString() == "1")
                    ZoneDirect = 1;
            }
            catch (Exception ex)
            {
                // Any setup failure, for example a column the reader lacks, is rethrown with the
                // ErrInitDataBuf prefix. Only the inner message text is carried over.
                throw new Exception("ErrInitDataBuf _" + ex.Message);
            }
        }

        // Кодирует  массив в контролирующие разряды - как надо отправлять
        private static byte[] Convert7to8(params byte[] buf)
        {
            // For each byte, the table entries for its low and high nibble are XORed. When the
            // result is 1, bit 7 is set; otherwise the byte is copied unchanged. The output is a
            // new array of the same length, and SendKscom logs the frame text from before this
            // step.
            byte[] parity = { 1, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0, 1 };
            byte[] resBuf = new byte[buf.Length];
            for (int i = 0; i < buf.Length; i++)
            {
                if ((parity[buf[i] & 0x0F] ^ parity[buf[i] >> 4]) == 1) resBuf[i] = (byte)(buf[i] | 0x80);
                else resBuf[i] = buf[i];
            }
            return resBuf;
        }

        // ************************************* Доп функции ************************************
        private static byte ConvertByte8to7(byte b)
        {
            // Clears bit 7, which undoes the bit Convert7to8 may set. ResiveKscom compares
            // received bytes only after this, so control characters are recognised whether or not
            // that bit arrived set.
            return (byte)(b & 0x7f);
        }

        /// <summary>
        /// Applies the same bit-7 clearing to every character of a received string. The cast to
        /// byte keeps the low 8 bits, so a character 0x83 becomes 0x03.
        /// </summary>
        private static string ConvertStr8to7(string buf)
        {
            string res = "";
            for (int i = 0; i < buf.Length; i++)
                res += ((char)((byte)buf[i] & 0x7f));
            return res;
        }

        /// <summary>
        /// Makes a frame readable in the dump log: control characters become &lt;SOH&gt;,
        /// &lt;STX&gt; and similar tags, and braces are doubled. Output stops at the first NUL or
        /// after len characters, whichever comes first.
        /// </summary>
        private static string PrepareBufToLog(char[] buf, int len)
        {
            string outStr = "";
            for (int i = 0; i < len; i++)
            {
                if (buf[i] == '\0')
                    break;

                switch (buf[i])
                {
                    case SOH: outStr += "<SOH>"; break;
                    case STX: outStr += "<STX>"; break;
                    case ETX: outStr += "<ETX>"; break;
                    case NAK: outStr += "<NAK>"; break;
                    case ACK: outStr += "<ACK>"; break;
                    case '{':
                    case '}': outStr += buf[i].ToString() + buf[i]; break; 
                    default: outStr += buf[i]; break;
                }
            }
            return outStr;
        }
        //**Дальше идут функции, которые заменяют данные в буфере на нужное значение,
        //в зависимости от задачи = кодируется сообщение
        private static string CodeDataByteAll(int Ncode, string idstr1, string idstr2, string idstr3)
        {
            //Кодирование сообщений (входные данные в виде строки с char)
            byte[] data = new byte[600 + 10];
            // Builds an outgoing frame as a string whose characters are raw byte values. Ncode 1
            // builds a fixed-prefix request with a padded address, and 2 and 11 build SOH command
            // frames with an address, bracketed data, ETX and a check byte. Ncode 10 turns plain
            // text or a hex string into bytes, and any other code returns an empty string. The
            // loops cap the address at 16 and the data at 49 characters, which keeps frames inside
            // the 610-byte buffer.
            int Cnddata = 0;
            string retstr = "";
            int indpnt;
            switch (Ncode)
            {
                case 1:
                    data[0] = 0x2f;
                    data[1] = 0x3f;
                    indpnt = 2;
                    for (int i = 0; i < idstr3.Length; i++, indpnt++)
                    {
                        data[indpnt] = (byte)idstr3[i];
                    }
                    // Pads with 0x30 bytes until the address part reaches 32 characters; a
                    // 5-character address gets 27 pad bytes. With an empty address, no padding is
                    // added.
                    for (int i = indpnt - 2; i < 32 && (idstr3.Length != 0); i++, indpnt++)
                        data[indpnt] = 0x30;
                    data[indpnt] = 0x21;
                    indpnt++;
                    data[indpnt] = 0x0d;
                    indpnt++;
                    data[indpnt] = 0x0a;
                    Cnddata = indpnt + 1;
                    break;
                case 2:
                    // Frame layout: SOH and two command characters come first. Unless the command
                    // is B0, they are followed by STX, an address (left out for P1) and the data
                    // between 0x28 and 0x29.
                    data[0] = (byte)SOH;
                    data[1] = (byte)idstr1[0];
                    data[2] = (byte)idstr1[1];
                    indpnt = 3;
                    if (idstr1 != "B0")
                    {
                        data[3] = (byte)STX;
                        indpnt = 4;
                        if (idstr1 != "P1")
                        {
                            for (int i = 0; i < idstr2.Length && (i < 16); i++, indpnt++)
                            {
                                data[indpnt] = (byte)idstr2[i];
                            }
                        }
                        data[indpnt] = 0x28;
                        indpnt++;
                        if (idstr1 != "P1")
                        {
                            for (int i = 0; i < idstr3.Length && i < 49; i++, indpnt++)
                            {
                                data[indpnt] = (byte)idstr3[i];
                            }
                        }
                        else
                        {
                            for (int i = 0; i < idstr3.Length && i < 16; i++, indpnt++)
                            {
                                data[indpnt] = (byte)idstr3[i];
                            }
                            // For P1, padding starts from index Length-1, so a 6-character value
                            // gets 11 pad bytes and the data field holds 17 bytes.
                            for (int i = idstr3.Length - 1; i < 16; i++, indpnt++)
                                data[indpnt] = 0x30;
                        }
                        data[indpnt] = 0x29;
                        indpnt++;
                    }
                    data[indpnt] = (byte)ETX;
                    indpnt++;
                    // The check byte XORs everything after SOH up to and including ETX. The last
                    // slot read, data[indpnt], is still zero in the fresh buffer and does not
                    // change the result. For example, 0x52, 0x31 and 0x03 after SOH give 0x60.
                    byte Sumdata = 0;
                    for (int i = 0; i < indpnt; i++)
                        Sumdata ^= data[i + 1];
                    data[indpnt] = Sumdata;
                    Cnddata = indpnt + 1;
                    break;
                // Sends idstr1 verbatim when idstr3 is "1"; otherwise idstr2 is read as pairs of
                // hex digits, so "0A1B" becomes the bytes 0x0A and 0x1B. A trailing odd digit is
                // dropped.
                case 10:
                    indpnt = 0;
                    if (idstr3 == "1")
                        for (int j = 0; j < idstr1.Length; j++, indpnt++)
                        {
                            data[indpnt] = (byte)idstr1[j];
                        }
                    else
                        for (int j = 0; j <= idstr2.Length - 2; j += 2, indpnt++)
                        {
                            data[indpnt] = Convert.ToByte(idstr2[j].ToString() + idstr2[j + 1].ToString(), 16);
                        }
                    Cnddata = indpnt;
                    break;
                // Same as case 2 without the B0 and P1 variations: the address and bracketed data
                // are always present. Read commands and the P2 password frame use this form.
                case 11:
                    data[0] = (byte)SOH;
                    data[1] = (byte)idstr1[0];
                    data[2] = (byte)idstr1[1];
                    data[3] = (byte)STX;
                    indpnt = 4;
                    for (int i = 0; i < idstr2.Length && i < 16; i++, indpnt++)
                    {
                        data[indpnt] = (byte)idstr2[i];
                    }
                    data[indpnt] = (byte)0x28;
                    indpnt++;
                    for (int i = 0; i < idstr3.Length && i < 49; i++, indpnt++)
                    {
                        data[indpnt] = (byte)idstr3[i];
                    }
                    data[indpnt] = (byte)0x29;
                    indpnt++;
                    data[indpnt] = (byte)ETX;
                    indpnt++;
                    Sumdata = 0;
                    for (int i = 0; i < indpnt; i++)
                        Sumdata ^= data[i + 1];
                    data[indpnt] = Sumdata;
                    Cnddata = indpnt + 1;
                    break;
            }

            // Each byte becomes one char with the same value, so the string carries raw bytes.
            // SendKscom casts them back without any text encoding.
            for (int i = 0; i < Cnddata; i++)
            {
                retstr += ((char)data[i]);
            }
            return retstr;
        }



        /// <summary>
        /// Sends a frame built by CodeDataByteAll. Each char is cast to its low byte and
        /// Convert7to8 sets bit 7 where needed, while the dump log shows the frame before that
        /// step. Any write failure is replaced by ErComwrite, so the caller sees no port detail.
        /// </summary>
        private void SendKscom(string outStr)
        {
            byte[] outbuffer;
            outbuffer = new byte[outStr.Length];
            for (int i = 0; i < outStr.Length; i++)
                outbuffer[i] = (byte)outStr[i];

            outbuffer = Convert7to8(outbuffer);

            if (useDump) WWErrors.ToConsole("S-> " + PrepareBufToLog(outStr.ToCharArray(), outStr.Length));
            try { comPort.Write(false, WriteTimeout, DelayHD, outbuffer); }
            catch { throw new Exception("ErComwrite"); }
        }

        // Читает ответ из канала (из порта,сокета). Вход: время тайм-аута
        private string ResiveKscom(uint rtm)
        {
            // Начальные присваивания переменным
            byte[] inbuffer = new byte[1];
            // Reads one reply a byte at a time. The first byte, with bit 7 cleared, picks the
            // parser: a lone ACK, a line starting with '/' and ending in CR LF, an STX block ended
            // by ETX and a check byte, an SOH frame ended by ETX, a check byte and LF, or anything
            // else. OkSumm holds the state, and 10 means complete. Leaving the outer loop without
            // 10 after rtm milliseconds throws ErTOut.
            int ncnt;
            int OkSumm = 0;

            string _retStr = "";
            long tickCount;
            long tickTimeOut = SerialPort2.GetTickCount(); ;
            while ((OkSumm != 10) & (SerialPort2.GetTickCount() - tickTimeOut < (long)rtm))
            {
                try
                {
                    ncnt = 1;
                    comPort.Read(rtm, inbuffer, 1, false);
                }
                catch (Exception ex)
                {
                    // A read exception with '0' at index 8 of its message counts as no byte yet,
                    // and the outer loop retries until rtm runs out. Any other read failure
                    // becomes ErComread.
                    if (ex.Message[8] == '0') continue;
                    else throw new Exception("ErComread");
                }
                if (ncnt == 1)
                {
                    switch ((char)ConvertByte8to7(inbuffer[0]))
                    {
                        case ACK:
                            // A lone ACK returns the text "ACK" instead of the byte.
                            // DecodeIndataToSTRarr recognises that text as a complete reply.
                            _retStr = "ACK";
                            OkSumm = 10;
                            break;
                        case '/':
                            _retStr += (char)inbuffer[0];
                            while ((OkSumm != 10) & (_retStr.Length < 10000))
                            {
                                try { comPort.Read(rtm, inbuffer, 1, false); }
                                catch (Exception ex)
                                {
                                    if (ex.Message[8] == '0') throw new Exception("ErBufread");
                                    else throw new Exception("ErComread");
                                }
                                _retStr += (char)inbuffer[0];
                                // OkSumm becomes 1 at the first CR and 10 at any later LF.
                                // Reaching 10000 characters first throws ErGET_1.
                                if (ConvertByte8to7(inbuffer[0]) == 13) OkSumm = 1;
                                if ((ConvertByte8to7(inbuffer[0]) == 10) && (OkSumm == 1)) OkSumm = 10;

                            } // while timeout 
                            if (OkSumm != 10) throw new Exception("ErGET_1");
                            break;

                        case STX:
                            // stxcount marks where the check sum starts: index 1, just after the
                            // leading STX. After each partial block it moves past the next
                            // character.
                            int stxcount = 1;
                            _retStr += (char)inbuffer[0];
                            while ((OkSumm != 10) & (_retStr.Length < 10000))
                            {
                                try { comPort.Read(rtm, inbuffer, 1, false); }
                                catch (Exception ex)
                                {
                                    if (ex.Message[0] == '0') throw new Exception("ErBufread");
                                    else throw new Exception("ErComread");
                                }
                                // The check byte itself is not appended: in states 2 and -2, the
                                // incoming byte is the check byte to compare.
                                if (OkSumm != 2 && OkSumm != -2) _retStr += (char)inbuffer[0];

                                if (OkSumm == 2)
                                {
                                    // The check byte is the XOR of the 7-bit values from stxcount
                                    // to the end, which includes the ETX just appended, and a
                                    // mismatch throws ErBCC. For example, after STX the characters
                                    // 0x41, 0x42 and ETX give 0x41^0x42^0x03 = 0x00.
                                    byte summkc = 0;
                                    for (int i = stxcount; i < _retStr.Length; i++)
                                        summkc ^= ConvertByte8to7((byte)_retStr[i]);
                                    if (summkc != ConvertByte8to7(inbuffer[0])) throw new Exception("ErBCC");
                                    else OkSumm = 10;
                                }
                                // A 0x04 byte ends a block with more to follow. Its check byte is
                                // verified the same way, an ACK is sent and OkSumm returns to 0.
                                // stxcount then moves past the following character, so the data of
                                // all blocks ends up in one string.
                                if (OkSumm == -2)
                                {
                                    byte summkc = 0;
                                    for (int i = stxcount; i < _retStr.Length; i++)
                                        summkc ^= ConvertByte8to7((byte)_retStr[i]);
                                    if (summkc != ConvertByte8to7(inbuffer[0])) throw new Exception("ErBCC");
                                    else
                                    {
                                        OkSumm = 20;
                                        stxcount = _retStr.Length + 1;
                                    }
                                }
                                // These tests run after the check-byte tests, so the byte that
                                // sets state 2 or -2 is the end marker. The check byte is then
                                // handled on the next iteration.
                                if ((ConvertByte8to7(inbuffer[0]) == 0x4) & (OkSumm == 0)) OkSumm = -2;
                                if ((ConvertByte8to7(inbuffer[0]) == ETX) & (OkSumm == 0)) OkSumm = 2;
                                if (OkSumm == 20)
                                {
                                    SendKscom("" + ACK);
                                    OkSumm = 0;
                                }
                            } // while timeout 
                            if (OkSumm != 10) throw new Exception("ErGET_2");
                            break;
                        case SOH:
                            // The check covers bytes from index 1 through ETX, and a LF must still
                            // arrive after the check byte before the reply counts as complete.
                            // Bytes between the check byte and that LF are kept in the string.
                            _retStr += (char)inbuffer[0];
                            while ((OkSumm != 10) & (_retStr.Length < 10000))
                            {
                                try { comPort.Read(rtm, inbuffer, 1, false); }
                                catch (Exception ex)
                                {
                                    if (ex.Message[0] == '0') throw new Exception("ErBufread");
                                    else throw new Exception("ErComread");
                                }
                                if (OkSumm != 2) _retStr += (char)inbuffer[0];

                                if (OkSumm == 2)
                                {
                                    byte summkc = 0;
                                    for (int i = 1; i < _retStr.Length; i++)
                                        summkc ^= ConvertByte8to7((byte)_retStr[i]);
                                    if (summkc != ConvertByte8to7(inbuffer[0])) throw new Exception("ErBCC");
                                    else OkSumm = 9;
                                }

                                if ((ConvertByte8to7(inbuffer[0]) == ETX) & (OkSumm == 0)) OkSumm = 2;
                                if ((ConvertByte8to7(inbuffer[0]) == 0x0A) & (OkSumm == 9)) OkSumm = 10;
                            } // while timeout 
                            if (OkSumm != 10) throw new Exception("ErGET_3");
                            break;
                        // Any other first byte finishes the reply at once. Further bytes are then
                        // collected until ReadTimeout milliseconds have passed since the first, so
                        // such a reply takes about that long unless a read fails.
                        default:
                            OkSumm = 10;
                            _retStr += (char)inbuffer[0];

                            tickCount = SerialPort2.GetTickCount();
                            while (SerialPort2.GetTickCount() - tickCount < ReadTimeout)
                            {
                                try
                                { ncnt = 2; comPort.Read(rtm, inbuffer, 1, false); }
                                catch (Exception ex)
                                {
                                    if (ex.Message[8] == '0') continue;
                                    else throw new Exception("ErComread");
                                }
                                if (ncnt == 2)
                                {
                                    _retStr += (char)inbuffer[0];
                                    tickTimeOut = SerialPort2.GetTickCount();
                                }
                            }
                            break;
                    }
                }
            }//while OkSumm
            if (OkSumm != 10) throw new Exception("ErTOut");
            // Bit 7 is cleared before logging and decoding, so all later comparisons work on 7-bit
            // characters. Any "+++" and "ATH" text is then removed from the reply.
            _retStr = ConvertStr8to7(_retStr);
            if (useDump) WWErrors.ToConsole("R<- " + PrepareBufToLog(_retStr.ToCharArray(), _retStr.Length));

            _retStr = _retStr.Replace("+++", "");
            _retStr = _retStr.Replace("ATH", "");
            return _retStr;
        }

        // ***************************** Функции декодирования принятого со счетчика *******************
        private static string[] DecodeIndataToSTRarr(string InDatastr)
        {
            // Вход, выходные данные - в читаемом для строки С++, промежуточный формат - массив байт
            string codecstr = "nocodec";
            // Splits a reply from ResiveKscom into {code, data}. The fixed texts ACK, NAK, ERRGET
            // and ERRBCC map to two-letter codes with the text itself as data. Otherwise the frame
            // type comes from the first and last characters. The code is the text before the first
            // 0x28, and the data is the bracketed text, with several groups joined with no
            // separator. A reply matching no frame type throws Err:unknowData.
            string Rdatastr = "";
            switch (InDatastr)
            {
                case "ACK":
                    codecstr = "AA";
                    Rdatastr = "ACK";
                    break;
                case "NAK":
                    codecstr = "NN";
                    Rdatastr = "NAK";
                    break;
                case "ERRGET":
                    codecstr = "EG";
                    Rdatastr = "ERRGET";
                    break;
                case "ERRBCC":
                    codecstr = "EB";
                    Rdatastr = "ERRBCC";
                    break;
                default:
                    int stat_1 = 10;
                    int indbasa = 0;
                    // A '/' line ending in CR LF gets the code IdentStr. Its data is the line
                    // after '/', up to the first 0x29 or CR.
                    if (((byte)InDatastr[0] == '/') && ((byte)InDatastr[InDatastr.Length - 2] == 13) && ((byte)InDatastr[InDatastr.Length - 1] == 10))
                    {
                        codecstr = "IdentStr";
                        stat_1 = 2;
                        indbasa = 1;
                    }
                    // An STX frame ending in ETX is parsed from index 1, just after STX.
                    if (((byte)InDatastr[0] == STX) && ((byte)InDatastr[InDatastr.Length - 1] == ETX))
                    {
                        codecstr = "";
                        stat_1 = 1;
                        indbasa = 1;
                    }
                    // An SOH frame with STX at index 3 skips SOH, the two command characters and
                    // STX, so its code starts at index 4. If more than one test matches, the last
                    // one wins.
                    if (((byte)InDatastr[0] == (byte)SOH) && ((byte)InDatastr[3] == STX))
                    {
                        codecstr = "";
                        stat_1 = 1;
                        indbasa = 4;
                    }
                    int indpnt = indbasa;
                    // First pass: the code is collected until 0x28 (state 2) or ETX (state 4,
                    // which also skips the second pass). Example: "1F2(0005)(0010)<ETX>" after STX
                    // gives the code "1F2" and the data "00050010".
                    for (int i = indbasa; ((i < InDatastr.Length) & (stat_1 < 2)); i++)
                    {
                        if ((byte)InDatastr[i] != 0x28 & (byte)InDatastr[i] != ETX) codecstr += InDatastr[i];
                        else stat_1 = 2;
                        if ((byte)InDatastr[i] == ETX) stat_1 = 4;
                        indpnt++;
                    }
                    indbasa = indpnt;
                    // Second pass: characters are appended until 0x29 or CR (state 3). Appending
                    // resumes after the next 0x28 (state 2) and stops at ETX (state 4).
                    for (int i = indbasa; ((i < InDatastr.Length) & (stat_1 < 4)); i++)
                    {
                        if (((byte)InDatastr[i] != 0x29 & (byte)InDatastr[i] != 0x0d) & stat_1 < 3) Rdatastr += InDatastr[i];
                        else stat_1 = 3;
                        if (((byte)InDatastr[i] == 0x28) & (stat_1 == 3)) stat_1 = 2;
                        if ((byte)InDatastr[i] == ETX) stat_1 = 4;
                    }
                    // stat_1 can still be 10 only if no frame type matched, because neither loop
                    // runs from that value.
                    if (stat_1 == 10) throw new Exception("Err:unknowData");
                    break;
            } //switch
            return new[] { codecstr, Rdatastr };
        }

        //Функция декодирует принятые данные по формату, который ей задан
        private static string DecodeSTRdataKS(string InStr, string TypeData, int i_Poz, int h_Step)
        {
            // Extracts one field from a decoded data string according to TypeData. It starts at
            // character i_Poz and uses h_Step characters where the format takes a width. Most
            // formats check the length first and throw ErDataLength, and an unknown TypeData
            // returns an empty string. The result is trimmed, and any failure is rethrown with the
            // full text of the original exception as the message.
            try
            {
                string outStr = "";
                switch (TypeData)
                {
                    case "strFloat":
                        if (InStr.Length > 0)
                        {
                            // Parsed and written back with the current culture, so the accepted
                            // decimal separator depends on the machine's settings.
                            var tempNum = Convert.ToDouble(InStr);
                            outStr = tempNum.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    // Eight hex digits at i_Poz become a 32-bit float rounded to two decimals;
                    // HexFloatStrToFloat fixes the byte order.
                    case "4bDataKS":
                        if (InStr.Length >= i_Poz + 8)
                        {
                            double blockNum;
                            blockNum = HexFloatStrToFloat(InStr.Substring(i_Poz, 8), 2);
                            outStr = blockNum.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    case "StrHexKs":
                        outStr = InStr;
                        break;
                    // 24 hex digits become 12 characters, read as two-digit year, month, day,
                    // hour, minute and second, with "20" put before the year. A non-digit
                    // character or an impossible date throws.
                    case "Dt_TimeInd":
                        if (InStr.Length >= i_Poz + 24)
                        {
                            int cnl;
                            string nStr, NewStr = "";
                            nStr = InStr.Substring(i_Poz, 24);
                            for (int i = 0; i <= nStr.Length - 2; i += 2)
                            {
                                cnl = Convert.ToByte(nStr[i].ToString() + nStr[i + 1].ToString(), 16);
                                NewStr += (char)cnl;
                            }
                            string s = "", m = "", h = "", d = "", mes = "", yy = "";
                            s += NewStr[10];
                            s += NewStr[11];
                            m += NewStr[8];
                            m += NewStr[9];
                            h += NewStr[6];
                            h += NewStr[7];
                            d += NewStr[4];
                            d += NewStr[5];
                            mes += NewStr[2];
                            mes += NewStr[3];
                            yy += NewStr[0];
                            yy += NewStr[1];
                            var nDate = new DateTime(Convert.ToInt32("20" + yy), Convert.ToInt32(mes), Convert.ToInt32(d), Convert.ToInt32(h), Convert.ToInt32(m), Convert.ToInt32(s));
                            outStr = nDate.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    // Four hex digits form 16 bits, most significant first. The top 7 bits are the
                    // year after 2000, the next 4 the month and the low 5 the day, and the time is
                    // midnight. Here d holds the year and s the day. Example: "1A21" is 0001101
                    // 0001 00001, which gives year field 13, month 1 and day 1.
                    case "Dt_Time2BTInd":
                        if (InStr.Length >= i_Poz + 4)
                        {
                            string bin_nnnn = "";
                            string nStr = InStr.Substring(i_Poz, 4);
                            for (int i = 0; i <= nStr.Length - 2; i += 2)
                            {
                                bin_nnnn += ByteToBin_StrInd(nStr[i].ToString() + nStr[i + 1].ToString());
                            }
                            string s = "", m = "", h = "", d = "", mes = "", yy = "";
                            s += Convert.ToInt32(Bin_StrToByteInd(bin_nnnn.Substring(11, 5)), 16).ToString("D2");
                            m += Convert.ToInt32(Bin_StrToByteInd(bin_nnnn.Substring(7, 4)), 16).ToString("D2");
                            d += Convert.ToInt32(Bin_StrToByteInd(bin_nnnn.Substring(0, 7)), 16).ToString("D2");
                            var tempDate = new DateTime(Convert.ToInt32("20" + d), Convert.ToInt32(m), Convert.ToInt32(s), Convert.ToInt32("00"), Convert.ToInt32("00"), Convert.ToInt32("00"));
                            outStr = tempDate.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    // Eight hex digits are a number of seconds added to the Unix epoch.
                    case "Dt_Time4BTsecInd":
                        if (InStr.Length >= i_Poz + 8)
                        {
                            string nStr;
                            nStr = InStr.Substring(i_Poz, 8);
                            var myDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                            myDateTime = myDateTime.AddSeconds(Convert.ToInt32(nStr, 16));
                            outStr = myDateTime.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    // Each pair of hex digits becomes one character. If that text is an integer it
                    // is normalised, so "0042" becomes "42"; otherwise the text is kept. There is
                    // no length check, so a short input throws from Substring.
                    case "SubStrHexStringInt":
                        string Nstr;
                        Nstr = InStr.Substring(i_Poz, h_Step);
                        for (int i = 0; i <= Nstr.Length - 2; i += 2)
                        {
                            byte Nbyte = Convert.ToByte(Nstr[i].ToString() + Nstr[i + 1].ToString(), 16);
                            outStr += (char)Nbyte;
                        }
                        try
                        {
                            int readInt;
                            readInt = Convert.ToInt32(outStr);
                            outStr = readInt.ToString();
                        }
                        catch { }
                        break;
                    // Two hex digits give a value from 0 to 255; 1char_Bt16 below reads a single
                    // hex digit as 0 to 15.
                    case "2char_Bt255":
                        if (InStr.Length >= i_Poz + 2)
                        {
                            var readInt = Convert.ToByte(InStr[i_Poz].ToString() + InStr[i_Poz + 1].ToString(), 16);
                            outStr = readInt.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    case "1char_Bt16":
                        if (InStr.Length >= i_Poz + 1)
                        {
                            var readInt = Convert.ToByte("0" + InStr[i_Poz].ToString(), 16);
                            outStr = readInt.ToString();
                        }
                        else throw new Exception("ErDataLength");

                        break;
                    // Eight hex digits are read as an unsigned 32-bit number. 2XCharBt_int does
                    // the same with h_Step digits, and load-profile points are read that way, four
                    // digits at a time.
                    case "4Bt_int":
                        if (InStr.Length >= i_Poz + 8)
                        {
                            var readInt = Convert.ToUInt32((InStr.Substring(i_Poz, 8)), 16);
                            outStr = readInt.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    case "2XCharBt_int":
                        if (InStr.Length >= i_Poz + h_Step)
                        {
                            var readInt = Convert.ToUInt32((InStr.Substring(i_Poz, h_Step)), 16);
                            outStr = readInt.ToString();
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    // h_Step hex digits become an integer shown with four digits and a dot after
                    // two. So 0x04D2 (1234) gives "12.34" and 0x0005 gives "00.05". The length
                    // check assumes a width of 4.
                    case "2Bt_99P99":
                        if (InStr.Length >= i_Poz + 4)
                        {
                            int dirval;
                            dirval = Convert.ToInt32(InStr.Substring(i_Poz, h_Step), 16);
                            var dirval2 = dirval.ToString("D4");
                            outStr = dirval2.Substring(0, 2) + "." + dirval2.Substring(2, 2);
                        }
                        else throw new Exception("ErDataLength");
                        break;
                    // Reads the first two characters as a decimal number and subtracts one. 0
                    // wraps to 99 when i_Poz is 1 and to 49 otherwise, and "05" gives "4".
                    case "NRegKs":
                        int nRead;
                        nRead = Convert.ToInt32(InStr[0].ToString() + InStr[1].ToString());
                        if (nRead == 0)
                            if (i_Poz == 1) nRead = 99;
                            else nRead = 49;
                        else nRead--;
                        outStr = nRead.ToString();
                        break;
                    case "2CharKS":
                        outStr = InStr[i_Poz].ToString() + InStr[i_Poz + 1].ToString();
                        break;
                    case "StrKs":
                        outStr = InStr;
                        break;
                    case "SubStrHexKs":
                        outStr = InStr.Substring(i_Poz, h_Step);
                        break;
                    // Two hex digits at i_Poz become an 8-character bit string, most significant
                    // bit first.
                    case "ByteToBinStr":
                        if (InStr.Length >= i_Poz + 1)
                            outStr = ByteToBin_StrInd(InStr[i_Poz].ToString() + InStr[i_Poz + 1].ToString());
                        else throw new Exception("ErDataLength");
                        break;
                    // Returns one character of that bit string counted from the right, so h_Step 1
                    // gives bit 0 and h_Step 8 gives bit 7.
                    case "1BitKS":
                        outStr = GetXBitFromByte(InStr[i_Poz] + InStr[i_Poz + 1].ToString(), h_Step);
                        break;
                    // The input must be exactly 16 bit characters, as built by ReadGraph_Indigo
                    // from channels_configured. Position i_Poz counts from the right. A set bit at
                    // 0, 1, 4 or 5 yields type code 1, 2, 3 or 4, and a clear bit or any other
                    // position yields OFF. For "0000000000010011", positions 0, 1 and 4 give 1, 2
                    // and 3.
                    case "ChannelIndOnOFF":
                        outStr = "OFF";
                        if (InStr.Length != 16) throw new Exception("ErDataLength");

                        if (InStr.Substring(InStr.Length - i_Poz - 1, 1) == "1")
                            switch (i_Poz)
                            {
                                case 0: outStr = "1"; break;
                                case 1: outStr = "2"; break;
                                case 2: outStr = "OFF"; break;
                                case 3: outStr = "OFF"; break;
                                case 4: outStr = "3"; break;
                                case 5: outStr = "4"; break;
                                case 6: outStr = "OFF"; break;
                                case 7: outStr = "OFF"; break;
                                case 8: outStr = "OFF"; break;
                                case 9: outStr = "OFF"; break;
                                case 10: outStr = "OFF"; break;
                                case 11: outStr = "OFF"; break;
                                case 12: outStr = "OFF"; break;
                                case 13: outStr = "OFF"; break;
                                case 14: outStr = "OFF"; break;
                            }
                        break;
                    // h_Step hex digits become characters, two digits per character.
                    case "ASCIIstrKS":
                        if (InStr.Length >= i_Poz + h_Step)
                        {
                            var nStr = InStr.Substring(i_Poz, h_Step);
                            for (int i = 0; i <= nStr.Length - 2; i += 2)
                            {
                                var outCnl = Convert.ToByte(nStr[i].ToString() + nStr[i + 1].ToString(), 16);
                                outStr += (char)outCnl;
                            }
                        }
                        else throw new Exception("ErDataLength");
                        break;
                } // switch
                return outStr.Trim();
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        // ******************************************* Конец декодирования *************************************
        private static string GraphRecXKtKv(R_GraphStruct GrRecIn)
        {
            // декодировка грфика нагрузки для записи в БД, в зависимости от KtKv
            long MultiplyIzm = 1;
            // Scales a raw profile count to the stored value. The count is multiplied by CT
            // primary, VT primary and 60, times 1000 for each annunciator flag equal to 1. It is
            // then divided by CT secondary × VT secondary × 20 × interval × 1000 and formatted
            // with three decimals. Example: count 300, CT 100/5, VT 10000/100 and interval 30 give
            // 18,000,000,000 / 300,000,000 = 60.000.
            long MultiplyRas = 1;
            if (GrRecIn.CT_A_kA == 1) MultiplyIzm = 1000;
            if (GrRecIn.VT_V_kV == 1) MultiplyRas = 1000;
            long recValue = Convert.ToUInt32(GrRecIn._ValueCnl) * GrRecIn.CT_primary * GrRecIn.VT_primary * 60 * MultiplyIzm * MultiplyRas;
            long CountInimp = GrRecIn.CT_secondary * GrRecIn.VT_secondary * 20 * GrRecIn.Interval * 1000;

            var returnVal = ((double)recValue / CountInimp).ToString("F3");
            return returnVal;
        }

        /// <summary>
        /// Inserts a decimal point into a register value. The value is padded to 9 digits, and the
        /// first 4+Regpoint digits form the integer part. "1234567" with Regpoint 2 becomes
        /// "001234567", split after 6 digits into "1234.567". For Regpoint above 4 the value is
        /// returned unchanged, and a non-integer value throws.
        /// </summary>
        private static string RegRecPointOn(string rg_value, int Regpoint)
        {
            // Выделение значения регистра с учетом разрядности
            string retStr;
            int cnl, v_poz;
            string fullStr;
            v_poz = 0x4 + Regpoint;
            fullStr = Convert.ToInt32(rg_value).ToString("D9");
            if (Regpoint <= 4)
            {
                int h;
                string s;
                cnl = 0x4 + Regpoint;
                h = cnl;
                fullStr = Convert.ToInt32(rg_value).ToString("D9");
                s = fullStr.Substring(0, cnl);
                fullStr = fullStr.Substring(cnl, 0x9 - cnl);
                retStr = Convert.ToInt32(s).ToString() + "." + fullStr;
            }
            else
            {
                retStr = rg_value;
            }
            return retStr;
        }

        /// <summary>
        /// The 8 hex digits are taken as bytes in the order second, first, fourth, third, so
        /// "12345678" becomes 0x34, 0x12, 0x78, 0x56. BitConverter then reads them in the machine's
        /// byte order. The result is rounded half away from zero to round decimals.
        /// </summary>
        private static double HexFloatStrToFloat(string hexString, int round)
        {
            // Перевод из строки Hex-Float в float
            byte[] temp = { Convert.ToByte(hexString.Substring(2, 2), 16), Convert.ToByte(hexString.Substring(0, 2), 16), Convert.ToByte(hexString.Substring(6, 2), 16), Convert.ToByte(hexString.Substring(4, 2), 16) };
            return Math.Round(BitConverter.ToSingle(temp, 0), round, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Two hex digits become an 8-character bit string, most significant bit first, by repeated
        /// division by powers of two; "A5" gives "10100101". Characters after the first two are
        /// ignored.
        /// </summary>
        private static string ByteToBin_StrInd(string inStrByte)
        {
            int irr;
            irr = Convert.ToInt32(inStrByte[0].ToString() + inStrByte[1], 16);
            int iz;
            iz = irr;
            string B7B6B5B4B3B2B1B0;
            B7B6B5B4B3B2B1B0 = "";
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz / 128));
            iz %= 128;
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz / 64));
            iz %= 64;
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz / 32));
            iz %= 32;
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz / 16));
            iz %= 16;
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz / 8));
            iz %= 8;
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz / 4));
            iz %= 4;
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz / 2));
            iz %= 2;
            B7B6B5B4B3B2B1B0 += (0 + Convert.ToInt32(iz));
            return B7B6B5B4B3B2B1B0;
        }

        //*****
        private static string Bin_StrToByteInd(string inStrByte)
        {
            // Reverses ByteToBin_StrInd for up to 8 bits. Longer input keeps its last 8
            // characters, and shorter input is left-padded with '0'. The result is two upper-case
            // hex digits, so "1101" gives "0D".
            int retByte;
            string TStr;
            if (inStrByte.Length >= 8) TStr = inStrByte.Substring(inStrByte.Length - 8, 8) ?? "";
            else
            {
                TStr = inStrByte;
                for (int i = inStrByte.Length; i < 8; i++) TStr = '0' + TStr;
            }
            if (TStr.Length != 8) throw new Exception("ErLength");
            retByte = Convert.ToInt32(TStr[7] + "" ?? "");
            retByte += Convert.ToInt32(TStr[6] + "" ?? "") * 2;
            retByte += Convert.ToInt32(TStr[5] + "" ?? "") * 4;
            retByte += Convert.ToInt32(TStr[4] + "" ?? "") * 8;
            retByte += Convert.ToInt32(TStr[3] + "" ?? "") * 16;
            retByte += Convert.ToInt32(TStr[2] + "" ?? "") * 32;
            retByte += Convert.ToInt32(TStr[1] + "" ?? "") * 64;
            retByte += Convert.ToInt32(TStr[0] + "" ?? "") * 128;
            return retByte.ToString("X2");
        }

        private static string GetXBitFromByte(string inStrByte, int Xpoz)
        {
            // Xpoz counts from the right starting at 1: 1 gives bit 0 and 8 gives bit 7.
            return (ByteToBin_StrInd(inStrByte)[8 - Xpoz]) + "" ?? "";
        }

        // Проверяет, что значение со счетчика является числом, прежде чем подставлять его в запрос
        private static string NumericSqlValue(string value)
        {
            double d;
            // Accepts only a finite number in invariant-culture notation (dot decimal separator,
            // exponent allowed) and returns the trimmed original text. Null, other text, NaN or
            // infinity throw FormatException ErValueFormat, which stops LoadEnergyParam before
            // ExecSqls runs.
            if (value == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || double.IsNaN(d) || double.IsInfinity(d))
                throw new FormatException("ErValueFormat");
            return value.Trim();
        }
        // ************************* Конец доп функции ****************************

        //*********** Открыть порт, выполнить операции ************************
        public override void HandShake(int repeat_)
        {
            // Makes up to five sign-on attempts through ConnectIndigo and stops as soon as the
            // handshake flag is set. A false return from ConnectIndigo, after a failed password
            // step, ends the attempts without an exception. After the fifth attempt without a
            // handshake, the error text is thrown.
            try
            {
                if (handshake) return; // Выходим если рукопожатие уже получили
                for (int rpt = 0; rpt < 5; rpt++)
                {
                    //**** Устанавливаем связь со счетчиком - начинаем новое соединение
                    if (!ConnectIndigo()) return;
                    if (handshake) break;
                    if (rpt == 4) throw new Exception("Ошибка: счетчик не отвечает");
                }
            }
            catch (Exception e)
            {
                // Every failure reaches the caller through WWErrors.CatchException, with the
                // device caption and the connection-error text.
                string msg = Capt + ARM.Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(e, true, true, msg);
            }
        } // HandShake

        /// <summary>
        /// Looks for "SLb" in the identification data and takes the character after it. A digit
        /// from 0 to 5 is returned as the two hex digits of its character code, so '3' gives "33".
        /// Anything else gives "35", including no match or "SLb" at the very end, where the index
        /// error is caught. ConnectIndigo splices the result into its second frame.
        /// </summary>
        private static string StrNumToBoudRate(string strM)
        {
            // Вычисляем необходимое значение скорости порта
            string returnVal = "35";
            try
            {
                var m1 = strM.IndexOf(@"SLb");
                char M3 = '#';
                if (m1 >= 0)
                    M3 = strM[m1 + 3];
                switch (M3)
                {
                    case '0':
                        returnVal = "30";
                        return returnVal;
                    case '1':
                        returnVal = "31";
                        return returnVal;
                    case '2':
                        returnVal = "32";
                        return returnVal;
                    case '3':
                        returnVal = "33";
                        return returnVal;
                    case '4':
                        returnVal = "34";
                        return returnVal;
                    case '5':
                        returnVal = "35";
                        return returnVal;
                }
            }
            catch { returnVal = "35"; }
            return returnVal;
        }

        //***** Сделать подключение к счетчику индигро фиксированной длины ***********
        private bool ConnectIndigo()
        {
            // Runs the sign-on sequence. A request carrying the optional call number must get a
            // reply longer than 18 characters, and Id_number is taken from it. A second frame
            // carries the character from StrNumToBoudRate, and its reply data becomes SeedStr. A
            // P2 frame then carries the CodePswIndigo answer. The method returns false only when
            // the password step throws; otherwise it returns true, with handshake set only if the
            // P2 reply is ACK.
            string inStr;
            string[] decodeStr = null;
            string outStr, strCPd;
            int okStatus = 0;
            try
            {
                for (int j = 0; j < 2; j++)
                {
                    try
                    {
                        if (nCall != "")
                        {
                            outStr = "";
                            // The call number is written as three upper-case hex digits, and each
                            // digit's character code as two more. For example, 26 gives "01A" and
                            // then "303141", which is placed inside the fixed request.
                            int rr = Int32.Parse(nCall);
                            var ss = rr.ToString("X3").ToCharArray();
                            for (rr = 0; rr < ss.Length; rr++)
                            {
                                byte bb = (byte)ss[rr];
                                outStr += bb.ToString("X2");
                            }
                            outStr = CodeDataByteAll(10, "", "2F3F" + outStr + "210D0A", "0");
                        }
                        else
                            outStr = CodeDataByteAll(10, "", "2F3F210D0A", "0");
                        SendKscom(outStr);
                        // The first reply is awaited for a third of ReadTimeout. Errors are
                        // swallowed so the second pass retries, and setting j to 10 ends the loop
                        // after a usable reply.
                        inStr = ResiveKscom(ReadTimeout / (uint)3);
                        if (inStr.Length > 18)
                        {
                            decodeStr = DecodeIndataToSTRarr(inStr);
                            j = 10;
                            // Id_number is characters 10 to 15 of the identification data, the
                            // text after '/'. A shorter reply throws here and is swallowed like a
                            // timeout.
                            Id_number = decodeStr[1].Substring(10, 6);
                            okStatus = 1;
                        }
                    }
                    catch { }
                }
                // No usable reply after both passes returns true with handshake false, so
                // HandShake tries again.
                if (okStatus != 1)
                {
                    handshake = false;
                    return true;
                }
                var bM = StrNumToBoudRate(decodeStr[1]);
                outStr = CodeDataByteAll(10, "", "0630" + bM + "310D0A", "0");
                SendKscom(outStr);
                inStr = ResiveKscom(ReadTimeout);
                decodeStr = DecodeIndataToSTRarr(inStr);
                SeedStr = decodeStr[1];
                if (useDump)
                    WWErrors.ToConsole("Lvl:" + ClientLVL, this);
                try
                {
                    strCPd = CodePswIndigo(ClientLVL);
                    outStr = CodeDataByteAll(11, "P2", "", strCPd);
                    SendKscom(outStr);
                    inStr = ResiveKscom(ReadTimeout);
                    decodeStr = DecodeIndataToSTRarr(inStr);
                }
                catch (Exception)
                {
                    // A failure while building, sending or reading the password step disconnects
                    // and returns false, so HandShake does not repeat it with the same level and
                    // password.
                    DisconnectKs();
                    handshake = false;
                    WWErrors.ToConsole("Неверный пароль, либо уровень доступа к счетчику. Попробуйте ввести другие.");
                    return false;
                }
                // Any reply data other than ACK disconnects and leaves handshake false. The method
                // still returns true, so HandShake tries again.
                if (decodeStr[1] == "ACK")
                {
                    handshake = true;
                }
                else
                {
                    DisconnectKs();
                    handshake = false;
                }
            }
            catch
            {
                DisconnectKs();
                handshake = false;
            }
            return true;
        }

        public override void Close()
        {
            // Sends the disconnect frame only while signed on. DisconnectKs clears the flag, so a
            // second Close does nothing.
            if (handshake) DisconnectKs();
        }

        //**** Разрыв соединения при пробуждении - посылается B0 ********************
        private void DisconnectKs()
        {
            // handshake is cleared before sending, so even if the send throws, later reads refuse
            // with Err:CannotConnect until HandShake signs on again. A reply is awaited for half
            // of ReadTimeout and ignored, errors included. Only a send failure propagates,
            // rewrapped with its full text.
            try
            {
                handshake = false;
                string outStr = CodeDataByteAll(10, "", "0142300371", "0");
                SendKscom(outStr);
                try
                {
                    ResiveKscom(ReadTimeout / 2);
                }
                catch
                {
                }
            }
            catch (Exception ee)
            {
                throw new Exception(ee.ToString());
            }
        }

        //************Передает команду с заранее известным количеством подставляемых данных ****
        private string ReadKsXXNN(string HtIndex, int Nrazr, int NAddr)
        {
            // Отправляет команду на чтение со счетчика используя протокол IEC-61107
            // ***** ПРИЕМ-ПЕРЕДАЧА ДАННЫХ ПО ПРОТОКОЛУ IEC-61107
            string outStr, strAddr, strChar, strPS;
            // Does the same exchange as ReadKs, except for CP entries. For those, the last Nrazr
            // characters of Addr2 are replaced by NAddr in Nrazr upper-case hex digits, so an
            // address ending "00" with Nrazr 2 and NAddr 11 ends in "0B". LoadArchiveData walks
            // billing records 1, 2, 3 and so on this way.
            IndAddr.R_ConfigParamKsXml MeterCPdata;
            IndAddr.R_CommandsIndXml MeterCMind;
            string retStr = "";
            try
            {
                if (handshake)
                {
                    // The template table is keyed by HtIndex, and an unknown key leads to an
                    // exception. Like any failure here, it sends the disconnect frame before being
                    // rethrown.
                    IndAddr.R_AllStruct _alld = (IndAddr.R_AllStruct)IndAddr.R_AllDataHT[HtIndex];
                    string _IdHT = _alld.IdHT;
                    MeterCPdata = _alld.CPdata;
                    MeterCMind = _alld.CMind;
                    // CP sends a case 11 command and returns only the bracketed data of the reply.
                    // FP returns NoRead without any exchange. CMind sends a raw case 10 frame and
                    // either reads a reply or returns sendOK. Any other id returns an empty
                    // string.
                    switch (_IdHT)
                    {
                        case "CP":
                            strAddr = MeterCPdata.Addr1;
                            strChar = MeterCPdata.Addr2.Substring(0, MeterCPdata.Addr2.Length - Nrazr) + NAddr.ToString("X" + Nrazr.ToString());
                            strPS = MeterCPdata.Addr3;
                            outStr = CodeDataByteAll(11, strAddr, strChar, strPS);
                            try
                            {
                                SendKscom(outStr);
                                retStr = ResiveKscom(ReadTimeout);
                                retStr = DecodeIndataToSTRarr(retStr)[1];
                            }
                            catch (Exception errSend)
                            {
                                throw new Exception(errSend.ToString());
                            }
                            break;
                        case "FP":
                            retStr = "NoRead";
                            break;
                        case "CMind":
                            // обработка командных строк
                            {
                                strChar = MeterCMind.CharStr;
                                string strByte = MeterCMind.ByteStr;
                                string strOn = MeterCMind.OnChar;
                                // The break inside the try leaves the switch, so a command that
                                // returns data is sent once. The send-only path below runs only
                                // when Returns is false.
                                if (MeterCMind.Returns)
                                {
                                    outStr = CodeDataByteAll(10, strChar, strByte, strOn);
                                    try
                                    {
                                        SendKscom(outStr);
                                        retStr = ResiveKscom(ReadTimeout);
                                        retStr = DecodeIndataToSTRarr(retStr)[1];
                                        break;
                                    }
                                    catch (Exception errSend)
                                    {
                                        throw new Exception(errSend.ToString());
                                    }
                                }
                                outStr = CodeDataByteAll(10, strChar, strByte, strOn);
                                try
                                {
                                    SendKscom(outStr);
                                }
                                catch (Exception errSend)
                                {
                                    throw new Exception(errSend.ToString());
                                }
                                retStr = "sendOK";
                                break;
                            }
                    } // switch_IdHT
                }
                else throw new Exception("Err:CannotConnect");
            }
            catch
            {
                DisconnectKs();
                throw;
            }
            return retStr;
        } // readKsXXNN

        //**** Известный уровень доступа, список команд, без подстановки ************
        private string ReadKs(string HtIndex)
        {
            // Отправляет команду на чтение со счетчика используя протокол IEC-61107
            // ***** ПРИЕМ-ПЕРЕДАЧА ДАННЫХ ПО ПРОТОКОЛУ IEC-61107
            string outStr, strAddr, strChar, strPS;
            // Reads one template entry by name with no address substitution; the command types
            // behave as in ReadKsXXNN. Every caller in this class passes the result to
            // DecodeToArrLst under the same key.
            IndAddr.R_ConfigParamKsXml MeterCPdata;
            IndAddr.R_CommandsIndXml MeterCMind;
            string retStr = "";
            try
            {
                if (handshake)
                {
                    IndAddr.R_AllStruct _alld = (IndAddr.R_AllStruct)IndAddr.R_AllDataHT[HtIndex];
                    string _IdHT = _alld.IdHT;
                    MeterCPdata = _alld.CPdata;
                    MeterCMind = _alld.CMind;
                    switch (_IdHT)
                    {
                        case "CP":
                            strAddr = MeterCPdata.Addr1;
                            strChar = MeterCPdata.Addr2;
                            strPS = MeterCPdata.Addr3;
                            outStr = CodeDataByteAll(11, strAddr, strChar, strPS);
                            try
                            {
                                SendKscom(outStr);
                                retStr = ResiveKscom(ReadTimeout);
                                retStr = DecodeIndataToSTRarr(retStr)[1];
                            }
                            catch (Exception errSend)
                            {
                                throw new Exception(errSend.ToString());
                            }
                            break;
                        case "FP":
                            retStr = "NoRead";
                            break;
                        case "CMind":
                            // обработка командных строк
                            {
                                strChar = MeterCMind.CharStr;
                                string strByte = MeterCMind.ByteStr;
                                string strOn = MeterCMind.OnChar;
                                if (MeterCMind.Returns)
                                {
                                    outStr = CodeDataByteAll(10, strChar, strByte, strOn);
                                    try
                                    {
                                        SendKscom(outStr);
                                        retStr = ResiveKscom(ReadTimeout);
                                        retStr = DecodeIndataToSTRarr(retStr)[1];
                                        break;
                                    }
                                    catch (Exception errSend)
                                    {
                                        throw new Exception(errSend.ToString());
                                    }
                                }
                                outStr = CodeDataByteAll(10, strChar, strByte, strOn);
                                try
                                {
                                    SendKscom(outStr);
                                }
                                catch (Exception errSend)
                                {
                                    throw new Exception(errSend.ToString());
                                }
                                retStr = "sendOK";
                                break;
                            }
                    } // switch_IdHT
                }
                else throw new Exception("Err:CannotConnect");
            }
            catch
            {
                // On any failure, including a missing handshake, the disconnect frame is sent and
                // handshake is cleared. The exception that reached this point is then rethrown as
                // it is.
                DisconnectKs();
                throw;
            }
            return retStr;
        } // readKs

        // Разбирается только на основные идентификаторы
        private void DecodeToArrLst(string InSrezData, string HtIndex)
        {
            // Builds a fresh DTDecList from the entry's decode list. Each template is copied, its
            // Value is filled by DecodeSTRdataKS using the entry's TypeData, StrPoz and Step, and
            // it is appended in template order. An entry whose Decode flag is not "+" throws
            // ErNoDecodList. A field that fails to decode throws ErDecodeSTRdata and leaves
            // DTDecList partly filled.
            try
            {
                var exDecode = (IndAddr.R_AllStruct)IndAddr.R_AllDataHT[HtIndex];
                if (exDecode.Decode != "+") throw new Exception("ErNoDecodList");
                DTDecList = new ArrayList();
                IndAddr.R_DecodeListStruct DetStr;
                foreach (IndAddr.R_DecodeListStruct _detDec in exDecode.DecodeList)
                {
                    DetStr = _detDec;
                    try
                    {
                        DetStr.Value = DecodeSTRdataKS(InSrezData, _detDec.TypeData, Convert.ToInt32(_detDec.StrPoz), Convert.ToInt32(_detDec.Step));
                    }
                    catch { throw new Exception("ErDecodeSTRdata"); }
                    DTDecList.Add(DetStr);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Reads the load profile from beginTime up to the last finished interval. It first reads
        /// the metering definition, which gives the enabled channels and the interval, and stops if
        /// the interval differs from meterInterval. Then it reads the CT/VT ratios and the meter
        /// clock, requests one daily block per enabled channel, oldest day first, and writes the
        /// points in range day by day. GetGrOK is set after any day that produced points, and an
        /// error sends the disconnect frame and is rethrown with the caption.
        /// </summary>
        private void ReadGraph_Indigo(DateTime beginTime)
        {
            // Функция чтения графика нагрузки для счетчиков Индигро
            try
            {
                string READKStr, cur_tp_chstr;
                string[] _decodeStr;
                string outStr;
                string Answer_KS;
                var MutNewNum = new R_GraphStruct { CT_A_kA = 0, VT_V_kV = 0, CT_primary = 1, CT_secondary = 1, VT_primary = 1, VT_secondary = 1 }; // Структура для декодированныхзначений
                // Получение конфигурации счетчика
                READKStr = ReadKs("Metering_Definition"); // Чтение параметров со счетчика
                DecodeToArrLst(READKStr, "Metering_Definition"); // Декодировка параметров в список
                foreach (IndAddr.R_DecodeListStruct detDec in DTDecList)
                {
                    if (detDec.IdParam == "channels_configured")
                    {
                        // The first four characters of channels_configured, read as two hex bytes,
                        // become a 16-character bit string. ChannelIndOnOFF later indexes it from
                        // the right.
                        cur_tp_chstr = ByteToBin_StrInd(detDec.Value[0] + "" + (detDec.Value[1]));
                        cur_tp_chstr += ByteToBin_StrInd(detDec.Value[2] + "" + (detDec.Value[3]));
                        MutNewNum.Tp_AllCnlStr = cur_tp_chstr;
                    }
                    if (detDec.IdParam == "Integration_Period_Duration")
                    {
                        MutNewNum.Interval = Convert.ToInt32(detDec.Value);
                    }
                }
                // A mismatched interval only logs and returns without storing anything, because
                // point times and point indexes are computed from meterInterval.
                if (MutNewNum.Interval != meterInterval)
                {
                    WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.cWrongInterval2, MutNewNum.Interval, meterInterval), this);
                    return;
                }
                READKStr = ReadKs("CTVT_Definition"); // Чтение параметров
                DecodeToArrLst(READKStr, "CTVT_Definition"); // Декодировка параметров в список
                foreach (IndAddr.R_DecodeListStruct detDec in DTDecList)
                {
                    // NONE values are skipped, so their fields keep the initial ratio 1 and
                    // annunciator 0.
                    if ((detDec.Value != "NONE"))
                    {
                        if (detDec.IdParam == "CT_primary_annunciator")
                        {
                            MutNewNum.CT_A_kA = Convert.ToInt32(detDec.Value);
                        }
                        if (detDec.IdParam == "VT_primary_annunciator")
                            MutNewNum.VT_V_kV = Convert.ToInt32(detDec.Value);

                        if (detDec.IdParam == "CT_primary")
                        {
                            MutNewNum.CT_primary = Convert.ToInt32(detDec.Value);
                        }
                        if (detDec.IdParam == "CT_secondary")
                        {
                            MutNewNum.CT_secondary = Convert.ToInt32(detDec.Value);
                        }
                        if (detDec.IdParam == "VT_primary")
                        {
                            MutNewNum.VT_primary = Convert.ToInt32(detDec.Value);
                        }
                        if (detDec.IdParam == "VT_secondary")
                        {
                            MutNewNum.VT_secondary = Convert.ToInt32(detDec.Value);
                            // временно для 3Ф4Ф PCB.01 на 5(100)А передаем 100В
                            if (MutNewNum.VT_secondary == 575)
                                MutNewNum.VT_secondary = 100;
                        }
                    }
                }
                if (useDump)
                {
                    WWErrors.ToConsole("CT_primary=" + MutNewNum.CT_primary);
                    WWErrors.ToConsole("CT_secondary=" + MutNewNum.CT_secondary);
                    WWErrors.ToConsole("VT_primary=" + MutNewNum.VT_primary);
                    WWErrors.ToConsole("VT_secondary=" + MutNewNum.VT_secondary);
                }
                meterConfig.KoefTransLP = 1;
                meterConfig.LpLen = meterInterval;
                meterConfig.UnitLP = 30;

                MutNewNum.TimeLstRecBase = beginTime;
                READKStr = ReadKs("Date_TimeLocal"); // Чтение параметров

                DecodeToArrLst(READKStr, "Date_TimeLocal"); // Декодировка параметров в список
                foreach (IndAddr.R_DecodeListStruct detDec in DTDecList)
                {
                    if (detDec.IdParam == "Dt_TimeLocal")
                    {
                        MutNewNum.CurTimeBMT = Convert.ToDateTime(detDec.Value);
                    }
                }
                DateTime tempDate = MutNewNum.CurTimeBMT;
                // The meter time is rounded down to an interval boundary, so 10:47:23 with a
                // 30-minute interval becomes 10:30:00. TimeRecToBase is one interval earlier,
                // 10:00, the start of the last interval that has finished.
                tempDate = tempDate.AddMinutes(-(tempDate.Minute % meterInterval));
                tempDate = tempDate.AddSeconds(-tempDate.Second);
                MutNewNum.CurTimeBMT = tempDate;

                MutNewNum.TimeRecToBase = tempDate.AddMinutes(-meterInterval);

                // Counts how many days to step back from the meter's midnight until it is not
                // later than the last stored point, capped at 200. That point is taken one hour
                // earlier if it falls in daylight saving time. A last point yesterday at 15:00
                // needs one step, so blocks 1 and 0 are read. The count stays -1 when
                // TimeRecToBase is before the last stored point, which skips the day loop.
                DateTime MutNewtest = new DateTime(MutNewNum.CurTimeBMT.Year, MutNewNum.CurTimeBMT.Month, MutNewNum.CurTimeBMT.Day, 0, 0, 0);
                DateTime MutNewTestMonth = MutNewNum.TimeLstRecBase;
                if (MutNewTestMonth.IsDaylightSavingTime()) MutNewTestMonth = MutNewTestMonth.AddHours(-1);
                int MutNewReadDay = -1;
                if (MutNewNum.TimeRecToBase >= MutNewNum.TimeLstRecBase)
                {
                    MutNewReadDay = 0;
                    for (int ii = 0; ((MutNewTestMonth < MutNewtest) & (ii < 200)); ii++)
                    {
                        MutNewtest = MutNewtest.AddDays(-1);
                        MutNewReadDay++;
                    }
                }
                MutNewNum.NDayToRead = MutNewReadDay;
                // Blocks are requested from NDayToRead down to 0, the same day count computed
                // above, so older days are written first.
                for (int NCurBlock = MutNewNum.NDayToRead; NCurBlock >= 0; NCurBlock--)
                {
                    // Начинаем считывать суточные блоки
                    // Количество суточных блоков должно задавать этот цикл согласовано с CurTimeBMT

                    // Здесь считываем CurBlock, в Block такая структура:  4 байта - GTime
                    // + зависимо от числа каналов N-байт тип каналов  (Tp_AllCnlStr), слеюующие
                    // 2*NPntInData - байт сами данные - три байта данные - четырехй байт - дополнительная информация
                    var arrRecGr = new ArrayList();
                    // All 14 channel positions are tried. Only those that ChannelIndOnOFF maps to
                    // a type code are requested, and that code becomes the channel column in the
                    // inserts.
                    for (MutNewNum.NCurChl = 0; MutNewNum.NCurChl < 14; MutNewNum.NCurChl++)
                    {
                        //  Задача состоит в том, чтобы получить все разрешенные каналы данных, начинающиеся с нулевого
                        // Из них нам нужны только включенные по тарифу каналы
                        MutNewNum.Type_CnlCosem = DecodeSTRdataKS(MutNewNum.Tp_AllCnlStr, "ChannelIndOnOFF", MutNewNum.NCurChl, 0);
                        if (MutNewNum.Type_CnlCosem != "OFF")
                        {
                            // Для включенных каналов читаем графики на каждый день
                            outStr = CodeDataByteAll(11, "R3", NCurBlock.ToString("X3") + MutNewNum.NCurChl.ToString("X1"), "0001");
                            SendKscom(outStr);
                            _decodeStr = DecodeIndataToSTRarr(ResiveKscom(ReadTimeout));
                            if (!string.IsNullOrEmpty(_decodeStr[1]))
                            {
                                // Стадия декодирования начального времени блока данных
                                Answer_KS = _decodeStr[1].Substring(0, 4);

                                // The first four hex digits are the block's date in the packed
                                // 16-bit form of Dt_Time2BTInd. The rest is four hex digits per
                                // interval point.
                                MutNewNum.TimeBlock = Convert.ToDateTime(DecodeSTRdataKS(Answer_KS, "Dt_Time2BTInd", 0, 4));
                                var SummerToWinter = MainVar.SummerToWinter(MutNewNum.TimeBlock);
                                var WinterToSummer = MainVar.WinterToSummer(MutNewNum.TimeBlock);
                                // When the block date falls in daylight saving time on this
                                // machine, the block start moves one hour later.
                                if (MutNewNum.TimeBlock.IsDaylightSavingTime()) MutNewNum.TimeBlock = MutNewNum.TimeBlock.AddHours(1);

                                // Стадия декодирования данных
                                Answer_KS = _decodeStr[1].Substring(4, _decodeStr[1].Length - 4);
                                MutNewNum.NPntInData = Answer_KS.Length / 4;
                                // A length that is not a multiple of 4 throws before any point of
                                // this block is added.
                                if ((Answer_KS.Length % 4) != 0) throw new Exception("DataBlok_length_err");
                                int h25 = 0; // В счетчике Индигро флаг зимнего времени записывается в каждую запись
                                int m25 = 0;
                                for (int i = 1; i <= MutNewNum.NPntInData; i++)
                                {
                                    // Point i starts m25 intervals after the block start, before
                                    // the corrections below.
                                    MutNewNum._TimePoint = MutNewNum.TimeBlock.AddMinutes((meterInterval * m25));
                                    if (SummerToWinter)
                                    {
                                        // On a day MainVar.SummerToWinter reports, points in
                                        // (04:00, 05:00] get h25 = 1, tested before the shift.
                                        // Points from 04:00 plus one interval onward then move one
                                        // hour earlier. On a WinterToSummer day, points from 03:00
                                        // onward move one hour later.
                                        if ((MutNewNum._TimePoint.TimeOfDay > new TimeSpan(4, 0, 0)) && (MutNewNum._TimePoint.TimeOfDay <= new TimeSpan(5, 0, 0)))
                                            h25 = 1;
                                        else
                                            h25 = 0; // WinterFlag

                                        if (MutNewNum._TimePoint >= MutNewNum.TimeBlock.Date.AddHours(4).AddMinutes(meterInterval))
                                            MutNewNum._TimePoint = MutNewNum._TimePoint.AddHours(-1);
                                    }
                                    if(WinterToSummer)
                                    {
                                        if (MutNewNum._TimePoint >= MutNewNum.TimeBlock.Date.AddHours(3))
                                            MutNewNum._TimePoint = MutNewNum._TimePoint.AddHours(1);
                                    }
                                    MutNewNum.h25 = h25;
                                    // Each point is the four hex digits at (i-1)*4, converted to
                                    // an integer and then scaled by GraphRecXKtKv.
                                    MutNewNum._ValueCnl = DecodeSTRdataKS(Answer_KS, "2XCharBt_int", ((i - 1) * 4), 4);
                                    // Стадия пересчета грфика нагрузки согласно KtKv
                                    MutNewNum._ValueCnl = GraphRecXKtKv(MutNewNum);
                                    // Only points between the last stored point and the last
                                    // finished interval, both inclusive, are kept. Each Add boxes
                                    // a copy of the struct.
                                    if ((MutNewNum._TimePoint >= MutNewNum.TimeLstRecBase) && (MutNewNum._TimePoint <= MutNewNum.TimeRecToBase))
                                        arrRecGr.Add(MutNewNum);
                                    m25++;
                                } // for_i_NpntInData
                            }
                        }//if_NCurChl
                    }//for_NchlReadygtn
                    if (arrRecGr.Count > 0)
                    {
                        // queryResult is replaced for each day, so ExecSqls writes that day's
                        // points before the next day is read.
                        queryResult = new string[arrRecGr.Count];

                        int ncurrecq = 0;
                        foreach (R_GraphStruct EnMutNewNum in arrRecGr)
                        {
                            // The point index within the day is minutes since midnight divided by
                            // the interval, plus one, so 10:30 with 30 minutes gives 22.
                            int Indpoint = ((EnMutNewNum._TimePoint.Hour * 60 + EnMutNewNum._TimePoint.Minute) / meterInterval) + 1;
                            // The value, channel type code and h25 are spliced into the AddToData
                            // call text; the other numbers are fixed columns.
                            queryResult[ncurrecq++] = MainVar.MakeExecSQL("AddToData", idFider + ",'" + EnMutNewNum._TimePoint.ToString(MainVar.cDTime) + "'," +
                                EnMutNewNum._ValueCnl + ",1,1," + EnMutNewNum.Type_CnlCosem + ",29," + EnMutNewNum.h25 + ",255," + 100 + "," +
                                Indpoint);
                        } // по CurRecListGr TP_graph_15 profil
                        ExecSqls(); // Выполняем внутри цикла
                        GetGrOK = true;
                    }
                }//for_NCurBlock
            }
            catch (Exception e)
            {
                DisconnectKs();
                string msg = Capt + ": Ошибка чтения профиля нагрузки";
                throw WWErrors.CatchException(e, true, true, msg);
            }
        }

        /// <summary>
        /// Builds the password answer from three inputs. The first is the password rotated by three
        /// characters, so "123456" becomes "456123". The second is the two seed characters from
        /// SeedStr repeated three times, in the order first, second for level 1 and second, first
        /// for levels 2 and 3. The third is Id_number. Byte i is id[i] XOR pattern[i] XOR
        /// password[i] in two hex digits, and then the two digits of each byte are swapped, so
        /// "1A2B" becomes "A1B2".
        /// </summary>
        private string CodePswIndigo(int LevelX)
        {
            string MutNewNumStr = "";
            string Retstr = "";
            try
            {
                string NumPSW = password;
                string NIDS = Id_number;
                byte OtvRazr;
                string perPSW = "";
                if (((SeedStr.Length != 4) && (NumPSW.Length != 6)) && (NIDS.Length != 6)) throw new Exception("ErrorCodePsw");
                switch (LevelX)
                {
                    case 1:
                        perPSW += NumPSW.Substring(3, 1);
                        perPSW += NumPSW.Substring(4, 1);
                        perPSW += NumPSW.Substring(5, 1);
                        perPSW += NumPSW.Substring(0, 1);
                        perPSW += NumPSW.Substring(1, 1);
                        perPSW += NumPSW.Substring(2, 1);
                        {
                            string chh = Convert.ToString((char)(Convert.ToByte(SeedStr[0] + "" + (SeedStr[1]), 16))) ?? "";
                            string clls = Convert.ToString((char)(Convert.ToByte(SeedStr[2] + "" + (SeedStr[3]), 16))) ?? "";
                            string CpStr1 = chh + clls + chh + clls + chh + clls;
                            string inCpsStr = NIDS;
                            for (int i = 0; i < 6; i++)
                            {
                                OtvRazr = (byte)inCpsStr[i];
                                OtvRazr ^= (byte)CpStr1[i];
                                OtvRazr ^= (byte)perPSW[i];
                                MutNewNumStr += OtvRazr.ToString("X2");
                            } // построчный ответ в кодах
                        }
                        break;
                    case 2:
                    case 3:
                        perPSW += NumPSW.Substring(3, 1);
                        perPSW += NumPSW.Substring(4, 1);
                        perPSW += NumPSW.Substring(5, 1);
                        perPSW += NumPSW.Substring(0, 1);
                        perPSW += NumPSW.Substring(1, 1);
                        perPSW += NumPSW.Substring(2, 1);
                        {
                            string NNIDS2 = Convert.ToString((char)(Convert.ToByte(SeedStr[0] + "" + (SeedStr[1]), 16))) ?? "";
                            string NNIDS66 = Convert.ToString((char)(Convert.ToByte(SeedStr[2] + "" + (SeedStr[3]), 16))) ?? "";
                            string CpStr1 = NNIDS66 + NNIDS2 + NNIDS66 + NNIDS2 + NNIDS66 + NNIDS2;
                            string inCpsStr = NIDS;
                            for (int i = 0; i < 6; i++)
                            {
                                OtvRazr = (byte)inCpsStr[i];
                                OtvRazr ^= (byte)CpStr1[i];
                                OtvRazr ^= (byte)perPSW[i];
                                MutNewNumStr += OtvRazr.ToString("X2");
                            } // построчный ответ в кодах
                        }
                        break;
                }
                // For an access level outside 1 to 3 the code string is empty and this loop
                // throws. ConnectIndigo treats that as a failed password step.
                for (int i = 0; i <= 10; i += 2) // конечный ответ в перевернутом виде
                {
                    Retstr += MutNewNumStr[i + 1];
                    Retstr += MutNewNumStr[i];
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
            return Retstr;
        }

        // Функция чтения регистра
        private string[] A_RegWRBaseConf(string Par_IDName, CBnn_RegConfig RegConfa, string TpEnrgRead)
        {
            // Последний аргумент - тип считываемой энергии - прямая или обратная
            // Преобразует ключ Par_IDName к окончательному виду для конкретного регистра
            int tariffClass = 0; // Выход - флаг учета регистра или нет
            // Interprets one register of the last decoded reply. It finds the DTDecList entry
            // whose IdParam equals Par_IDName and returns {store flag, C code, E code, value with
            // decimal point}. -10 in either code means not set, and if no entry matches the result
            // is {0, -10, -10, "0"}. Keys starting "tota" carry the register number in characters
            // 5-6 and the tariff in character 8. Keys starting "Enrg" carry a 1-based slot in
            // character 4 and the tariff in the last character.
            int _Tp_CCCosem = -10, _Tp_DDCosem = -10;
            string Data_KS_SRez = "0";
            try
            {
                foreach (IndAddr.R_DecodeListStruct detDec in DTDecList)
                {
                    if (detDec.IdParam == Par_IDName)
                    {
                        string strTemp = Par_IDName.Substring(0, 4); // забираем имя ключа
                        if (strTemp == "tota")
                        {
                            // Example: "total04.1" gives register 4 and tariff 1. Register 4 maps
                            // to C code 3, and with TpEnrgRead "D", the only value the callers
                            // pass, the flag becomes 1.
                            int lp_n = Convert.ToInt32(Par_IDName.Substring(5, 2));
                            int lp_t = Convert.ToInt32(Par_IDName.Substring(8, 1));
                            tariffClass = 0;
                            Data_KS_SRez = RegRecPointOn(detDec.Value, RegConfa.RegPointPoz); // значения из регистров с учетом разрядности
                            switch (lp_n)
                            {
                                case 0:
                                    _Tp_CCCosem = 1;
                                    // The flag is set only for the energy letters listed for each
                                    // register. Registers 2, 3 and 6 and tariff 4 leave it 0, so
                                    // the callers skip those values.
                                    if (TpEnrgRead == "A" | TpEnrgRead == "B" | TpEnrgRead == "C" | TpEnrgRead == "D") tariffClass = 1;
                                    break;
                                case 1:
                                    _Tp_CCCosem = 2;
                                    if (TpEnrgRead == "B" | TpEnrgRead == "D") tariffClass = 1;
                                    break;
                                case 2:
                                    _Tp_CCCosem = 9;
                                    if (TpEnrgRead == "C" | TpEnrgRead == "D") tariffClass = 0;
                                    break;
                                case 3:
                                    _Tp_CCCosem = 10;
                                    if (TpEnrgRead == "D") tariffClass = 0;
                                    break;
                                case 4:
                                    _Tp_CCCosem = 3;
                                    if (TpEnrgRead == "C" | TpEnrgRead == "D") tariffClass = 1;
                                    break;
                                case 5:
                                    _Tp_CCCosem = 4;
                                    if (TpEnrgRead == "D") tariffClass = 1;
                                    break;
                                case 6:
                                    _Tp_CCCosem = 1;
                                    tariffClass = 0;
                                    break;
                                case 7:
                                    _Tp_CCCosem = -1;
                                    if (TpEnrgRead == "C" | TpEnrgRead == "D") tariffClass = 1;
                                    break;
                                case 8:
                                    _Tp_CCCosem = -2;
                                    if (TpEnrgRead == "D") tariffClass = 1;
                                    break;
                                case 9:
                                    _Tp_CCCosem = -3;
                                    if (TpEnrgRead == "D") tariffClass = 1;
                                    break;
                                case 10:
                                    _Tp_CCCosem = -4;
                                    if (TpEnrgRead == "C" | TpEnrgRead == "D") tariffClass = 1;
                                    break;
                            } // switch
                            switch (lp_t)
                            {
                                case 0:
                                    _Tp_DDCosem = 0;
                                    break;
                                case 1:
                                    _Tp_DDCosem = 1;
                                    if (_Tp_CCCosem == 9 | _Tp_CCCosem == 10) tariffClass = 0;
                                    break;
                                case 2:
                                    _Tp_DDCosem = 2;
                                    if (_Tp_CCCosem == 9 | _Tp_CCCosem == 10) tariffClass = 0;
                                    break;
                                case 3:
                                    _Tp_DDCosem = 3;
                                    if (_Tp_CCCosem == 9 | _Tp_CCCosem == 10) tariffClass = 0;
                                    break;
                                case 4:
                                    _Tp_DDCosem = 1;
                                    tariffClass = 0;
                                    break;
                            } // switch
                        } // if_totalXX.Xx
                        // функция присваивает свойства для электричекской энергии A+
                        if (strTemp == "Enrg")
                        {
                            int lp_n = Convert.ToInt32(Par_IDName.Substring(4, 1));
                            int lp_t = Convert.ToInt32(Par_IDName.Substring(Par_IDName.Length - 1, 1));
                            // Example: with StrType_14Eng "0104FF05" and a key whose character 4
                            // is '2', slot 2 holds "04", and its second digit 4 selects C code 3.
                            // Slot 3 holds "FF", which means the register is not stored.
                            string _Str = RegConfa.StrType_14Eng.Substring((lp_n - 1) * 2, 2); // определяем регистр, который стоит на месте lp_n
                            // если значение XX=FF то регистр не считываем - запрещен формированием профиля нагрузки
                            if (_Str != "FF")
                            {
                                // Only the second character of the slot is used. Digits 2 and 3
                                // select codes 9 and 10 and clear the flag, and tariff 4 clears it
                                // as well.
                                int lp2_n = Convert.ToInt32(_Str.Substring(1, 1));
                                tariffClass = 1;
                                Data_KS_SRez = RegRecPointOn(detDec.Value, RegConfa.RegPointPoz); // значения из регистров с учетом разрядности
                                switch (lp2_n)
                                {
                                    case 0:
                                        _Tp_CCCosem = 1;
                                        break;
                                    case 1:
                                        _Tp_CCCosem = 2;
                                        break;
                                    case 2:
                                        _Tp_CCCosem = 9;
                                        tariffClass = 0;
                                        break;
                                    case 3:
                                        _Tp_CCCosem = 10;
                                        tariffClass = 0;
                                        break;
                                    case 4:
                                        _Tp_CCCosem = 3;
                                        break;
                                    case 5:
                                        _Tp_CCCosem = 4;
                                        break;
                                    case 6:
                                        _Tp_CCCosem = 1;
                                        break;
                                } // switch
                                switch (lp_t)
                                {
                                    case 1:
                                        _Tp_DDCosem = 1;
                                        break;
                                    case 2:
                                        _Tp_DDCosem = 2;
                                        break;
                                    case 3:
                                        _Tp_DDCosem = 3;
                                        break;
                                    case 4:
                                        _Tp_DDCosem = 1;
                                        tariffClass = 0;
                                        break;
                                } // switch
                            } // if_
                            else tariffClass = 0; // такой регистр не используется
                        } // if_Enrg1_t1+
                    }
                } // for_
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
            var tempStr = new string[4];
            tempStr[0] = tariffClass.ToString();
            tempStr[1] = _Tp_CCCosem.ToString();
            tempStr[2] = _Tp_DDCosem.ToString();
            tempStr[3] = Data_KS_SRez;
            return tempStr;
        }

        // ************** Конец функции прочтения регистра

        // Получение времени и даты со счетчика
        public override DateTime GetTime()
        {
            // Returns the first decoded field of the Date_TimeLocal reply, chosen by position
            // rather than by IdParam, parsed with the current culture. It needs an earlier
            // handshake like any ReadKs call.
            string Answer_KS = ReadKs("Date_TimeLocal"); // Чтение параметров
            DecodeToArrLst(Answer_KS, "Date_TimeLocal"); // Декодировка параметров в список
            return DateTime.Parse(((IndAddr.R_DecodeListStruct)DTDecList[0]).Value);
        }

        // Установка даты и времени
        public override void SetTime(DateTime newTime)
        {
            // The meter clock is not changed; the call only logs a message.
            WWErrors.ToConsole("Функция корректировки времени не поддерживается!", this);
        }

        // Чтение графика нагрузки.
        public override void LoadProfileData()
        {
            // The start point is the time of the last stored profile point for this device and
            // port. Errors from ReadGraph_Indigo are wrapped here a second time with the same
            // caption.
            DateTime lastProfilTime = GetLastPointProfilV2(IdDevice, PortID);
            WWErrors.ToConsole("Чтение данных графика нагрузки со счетчика c " + lastProfilTime, this);
            try
            {
                ReadGraph_Indigo(lastProfilTime);
            }
            catch (Exception e)
            {
                string msg = Capt + ": Ошибка чтения профиля нагрузки";
                throw WWErrors.CatchException(e, true, true, msg);
            }
        }

        // Чтение показаний на текущую дату.
        public override void LoadCurrent()
        {
            // Reads the current billing registers. The GetCurBilling template gives the settings
            // reply key (decimal position, slot table, timestamp) and the list of addresses. Each
            // address flagged "1" is read and decoded, and each day-0 parameter is interpreted by
            // A_RegWRBaseConf against that reply. Values flagged for storage are written with the
            // local time of the call.
            WWErrors.ToConsole("Чтение показаний на текущее время со счетчика", this);
            string Answer_KS;
            IndAddr.R_TPGetStruct _idHTvar;
            IndAddr.R_ArrParamStruct _detPar;
            DateTime cur_tmS = DateTime.Now;
            ArrayList arrCurADDtw = new ArrayList();
            _idHTvar = (IndAddr.R_TPGetStruct)IndAddr.R_InternalDataHTKs["GetCurBilling"];
            //*** Чтение данных о текущем регистре в расчетном периоде
            //***Отправка запроса
            Answer_KS = ReadKs(_idHTvar.DataType);
            //Декодиование ответа на запросы
            DecodeToArrLst(Answer_KS, _idHTvar.DataType);
            // confreg starts from defaults, so a missing Register_significant_figures gives 0,
            // which means four integer digits in RegRecPointOn.
            CBnn_RegConfig confreg = default(CBnn_RegConfig);
            //***Определение корректированного времени
            foreach (IndAddr.R_DecodeListStruct detDec in DTDecList)
            {
                if (detDec.IdParam == "Register_significant_figures")
                {
                    confreg.RegPointPoz = Convert.ToInt32(detDec.Value);
                }
                if (detDec.IdParam == "TariffRegister_All")
                {
                    confreg.StrType_14Eng = detDec.Value;
                }
                if (detDec.IdParam == "billing_period_event_timestamp")
                {
                    confreg.TimeReg = Convert.ToDateTime(detDec.Value);
                }
            }
            // Ответ на запрос с помощью параметра unsigned int32
            foreach (IndAddr.R_ArrADDRStruct _adrV in _idHTvar.ArrADDRList)  // чтение по ADDR
            {
                if (_adrV.A1 == "1") //Запрос
                {
                    Answer_KS = ReadKs(_adrV.IdADDR);
                    DecodeToArrLst(Answer_KS, _adrV.IdADDR);
                    foreach (IndAddr.R_ArrParamStruct _parx in _idHTvar.ArrParamList)    // по отделам параметров
                    {
                        _detPar = _parx;
                        if (_parx.Day == 0) // Это значит, что осуществляем расчетный период
                        {
                            // DTDecList here holds the address reply just decoded, not the
                            // settings reply read above, so A_RegWRBaseConf looks up the register
                            // in it.
                            var paramList = A_RegWRBaseConf(_detPar.DataId, confreg, "D");
                            if (paramList[0] == "1")
                            {
                                _detPar._Value = paramList[3];
                                _detPar._Timeget = cur_tmS;
                                if (paramList[1] != "-10")
                                    _detPar.CSID_C = paramList[1];
                                if (paramList[2] != "-10")
                                    _detPar.CSID_E = paramList[2];
                                arrCurADDtw.Add(_detPar);
                            }
                        }
                    } // По g/adr
                }
            }
            queryResult = new string[arrCurADDtw.Count];
            int ncurrec = 0;
            foreach (IndAddr.R_ArrParamStruct r in arrCurADDtw)
            {
                string tariff = r.CSID_E;
                // ZoneDirect swaps tariff codes 1 and 3; other codes pass through unchanged.
                if (ZoneDirect == 1)
                {
                    if (tariff == "1")
                        tariff = "3";
                    else if (tariff == "3")
                        tariff = "1";
                }
                queryResult[ncurrec++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + r._Timeget.ToString(MainVar.cDTime) + "', " + r._Value + ", " + r.CSID_A + ", " + r.CSID_B + ", " + r.CSID_C + ", " + r.CSID_D + ", " + tariff + ", " + r.CSID_F + ", 100, 0");
            } // по CurRecList
            ExecSqls();
        }

        // Чтение запросов на начало расчетного периода
        public override void LoadArchiveData()
        {
            // Reads billing records 1, 2 and onward from the newest, until a record's timestamp is
            // not later than the last stored billing time, and stores the register values of newer
            // records. The record count starts as the number of months from that time to now,
            // inclusive. It can grow by one for each record whose timestamp is not at midnight,
            // while it is below 15. Each record is read with ReadKsXXNN using its number as two
            // hex digits: first the settings reply, then every address flagged "nn".
            string Answer_KS;
            IndAddr.R_TPGetStruct _idHTvar;
            IndAddr.R_ArrParamStruct _detPar;
            DateTime _timeReg;
            DateTime beginTime = GetLastDataBillingV2(idDevice, PortID);
            int num;
            // Example: a last stored time in March with now in May of the same year gives 3. The
            // count is 0 only when the stored time is one month ahead of now, and then the method
            // returns at once.
            int okLDP = (DateTime.Now.Year - beginTime.Year) * 12 + DateTime.Now.Month - beginTime.Month + 1;
            if (okLDP == 0) return;
            WWErrors.ToConsole("Чтение данных на начало суток c " + beginTime.ToString(), this);
            num = okLDP;
            ArrayList curList_Cnl = new ArrayList();
            _idHTvar = (IndAddr.R_TPGetStruct)IndAddr.R_InternalDataHTKs["GetArhivBilling"];
            CBnn_RegConfig confreg;
            for (int i = 1; i <= num; i++)
            {
                confreg = default(CBnn_RegConfig);
                Answer_KS = ReadKsXXNN(_idHTvar.DataType, 2, i);
                DecodeToArrLst(Answer_KS, _idHTvar.DataType);

                foreach (IndAddr.R_DecodeListStruct detDec in DTDecList)
                {
                    if (detDec.IdParam == "Register_significant_figures")
                    {
                        confreg.RegPointPoz = Convert.ToInt32(detDec.Value);
                    }
                    if (detDec.IdParam == "TariffRegister_All")
                    {
                        confreg.StrType_14Eng = detDec.Value;
                    }
                    if (detDec.IdParam == "billing_period_event_timestamp")
                    {
                        confreg.TimeReg = Convert.ToDateTime(detDec.Value);
                        // A record stamped at a time other than midnight and newer than beginTime
                        // adds room for one more record, up to a total of 15.
                        if (((confreg.TimeReg.Hour != 0) | (confreg.TimeReg.Minute != 0) | (confreg.TimeReg.Second != 0)) & (confreg.TimeReg > beginTime) & (num < 15)) num++;
                        // Once a record is not newer than beginTime, num becomes i-1, so the loop
                        // ends after this record. Its values timed with the record's timestamp are
                        // dropped below by the _Timeget check.
                        if (confreg.TimeReg <= beginTime)
                        {
                            num = i - 1;
                        }
                    }
                }
                foreach (IndAddr.R_ArrADDRStruct adrx in _idHTvar.ArrADDRList)
                    if (adrx.A1 == "nn")
                    {
                        Answer_KS = ReadKsXXNN(adrx.IdADDR, 2, i);
                        DecodeToArrLst(Answer_KS, adrx.IdADDR);
                        foreach (IndAddr.R_ArrParamStruct _parx in _idHTvar.ArrParamList)
                        {
                            _detPar = _parx;
                            if (_parx.Day == 0)
                            {
                                // Parameters whose TimeId is TimeNow are timed with the current
                                // clock; all others take the record's billing timestamp.
                                if (_parx.TimeId == "TimeNow")
                                {
                                    _timeReg = DateTime.Now;
                                }
                                else
                                {
                                    _timeReg = confreg.TimeReg;
                                }
                                var asv = A_RegWRBaseConf(_detPar.DataId, confreg, "D");
                                if (asv[0] == "1")
                                {
                                    _detPar._Value = asv[3];
                                    _detPar._Timeget = _timeReg;
                                    if (asv[1] != "-10")
                                    {
                                        _detPar.CSID_C = asv[1];
                                    }
                                    if (asv[2] != "-10")
                                        _detPar.CSID_E = asv[2];
                                    curList_Cnl.Add(_detPar);
                                }
                            }
                        }
                    }
            }
            queryResult = new string[curList_Cnl.Count];
            int ncq = 0;
            foreach (IndAddr.R_ArrParamStruct _arp in curList_Cnl)
            {
                if (_arp._Timeget > beginTime)
                {
                    string tariff = _arp.CSID_E;
                    // Некоторые счетчики показывают зону с точностью до наоборот.
                    if (ZoneDirect == 1)
                    {
                        if (tariff == "1")
                            tariff = "3";
                        else if (tariff == "3")
                            tariff = "1";
                    }
                    queryResult[ncq++] = MainVar.MakeExecSQL("AddToData",
                      idFider + ", '" + _arp._Timeget.ToString(MainVar.cDTime) + "', " + _arp._Value + ", " +
                      _arp.CSID_A + ", " + _arp.CSID_B + ", " + _arp.CSID_C + ", " + _arp.CSID_D + ", " + tariff + ", " +
                      _arp.CSID_F + ", 100, 0"
                      );
                }
            } // по CurRecList
            ExecSqls();
            GetAuOK = true;
        }

        /// <summary>
        /// Reads instantaneous network parameters from the GetSetevParamVA template. One reply is
        /// decoded, and each template parameter takes the value of the decoded field with the same
        /// id. Currents are divided by 1000 and shown with five decimals, so "1234" becomes
        /// "1.23400". Phase current angles are made relative to the voltage angle of the same
        /// phase, and the phase 1 voltage angle serves only for that and is not stored. Every value
        /// must pass NumericSqlValue before it enters the query text.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadQualityParams, this);
            string Answer_KS;
            IndAddr.R_TPGetStruct _idHTvar;
            IndAddr.R_ArrParamStruct _detPar;
            var cur_tmS = DateTime.Now;
            var arrCurADDtw = new ArrayList();
            _idHTvar = (IndAddr.R_TPGetStruct)IndAddr.R_InternalDataHTKs["GetSetevParamVA"];

            Answer_KS = ReadKs(_idHTvar.DataType);
            DecodeToArrLst(Answer_KS, _idHTvar.DataType);
            // Shifts are picked up in list order, so a current angle that appears in ArrParamList
            // before its voltage angle is corrected with a shift of 0.
            int Shift1Ph = 0; // Сдвиг фазы первого канала напряжения - все остальные фазы сдвигаются относительно этой
            int Shift2Ph = 0;
            int Shift3Ph = 0;
            foreach (IndAddr.R_ArrParamStruct _parx in _idHTvar.ArrParamList)
            {
                _detPar = _parx;
                // If several decoded fields share the id, the last one wins; if none matches, the
                // value copied from the template is kept.
                foreach (IndAddr.R_DecodeListStruct _DecLST in DTDecList)
                {
                    if (_DecLST.IdParam == _detPar.DataId)
                    {
                        _detPar._Value = _DecLST.Value;
                        _detPar._Timeget = cur_tmS;
                        // 07.08.13 Пересчет тока из размерности счетчика
                        if (_detPar.DataId.Contains("_current"))
                        {
                            double k = double.Parse(_detPar._Value) / 1000.0;
                            _detPar._Value = k.ToString("F5");
                        }
                    }
                }
                if (_detPar.DataId == "Phase1_V_angle")
                    Shift1Ph = int.Parse(_detPar._Value);
                else
                {
                    if (_detPar.DataId == "Phase2_V_angle")
                        Shift2Ph = int.Parse(_detPar._Value);
                    if (_detPar.DataId == "Phase3_V_angle")
                        Shift3Ph = int.Parse(_detPar._Value);

                    // 07.08.13 Для остальных фаз пересчитываем угол напряжения относительно первого
                    if (_detPar.DataId == "Phase1_A_angle")
                        _detPar._Value = (int.Parse(_detPar._Value) - Shift1Ph).ToString();
                    if (_detPar.DataId == "Phase2_A_angle")
                        _detPar._Value = (int.Parse(_detPar._Value) - Shift2Ph).ToString();
                    if (_detPar.DataId == "Phase3_A_angle")
                        _detPar._Value = (int.Parse(_detPar._Value) - Shift3Ph).ToString();

                    arrCurADDtw.Add(_detPar);
                }
            }
            queryResult = new string[arrCurADDtw.Count];
            int ncurrecqs = 0;
            foreach (IndAddr.R_ArrParamStruct r in arrCurADDtw)
            {
                queryResult[ncurrecqs++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + r._Timeget.ToString(MainVar.cDTime) + "', " + NumericSqlValue(r._Value) + ", " + r.CSID_A + ", " + r.CSID_B + ", " +
                     r.CSID_C + ", " + r.CSID_D + ", " + r.CSID_E + ", " + r.CSID_F + ", 100, 0");
            } // по CurRecList
            ExecSqls();
        }

        public override void LoadLogEventData()
        {

        }
    }
}
