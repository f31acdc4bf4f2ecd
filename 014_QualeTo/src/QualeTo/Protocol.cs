/*
 * Client for a framed TCP request/response protocol with a data concentrator. It connects,
 * negotiates a protocol version, logs in, and then exchanges messages whose payloads are
 * BinaryFormatter objects, zipped when the negotiated version is 2. Request methods serialize
 * their argument, send it through SendRequest, wait for one framed answer in WaitResponse, and
 * decode it in GetResponseObject. The decoded value is an error code byte, a bare response type or
 * a deserialized object. Most failures come back as null, false or a ResponseType, with the text
 * left in ErrMessage. The Version field, the stored login level and the static timeouts are state
 * every request reads, so Connect must run first, and editing calls depend on the level Login
 * stored.
 */
using System;
using System.IO;
using System.Net.Sockets;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Core;
using ARM;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace QualeTo
{
    /// <summary>
    /// Reads only the types the messages carry: this library's own, the plain values and the lists
    /// and nullables of them; any other type is refused.
    /// </summary>
    class MessageBinder : SerializationBinder
    {
        /// <summary>
        /// BinaryFormatter calls this for each type named in the stream. It resolves the type as
        /// "typeName, assemblyName" and throws SerializationException, failing the whole
        /// deserialization, when the type can't be loaded or Admits rejects it.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type t = Type.GetType(typeName + ", " + assemblyName);
            if (t == null || !Admits(t))
                throw new SerializationException("Type not allowed: " + typeName);
            return t;
        }

        /// <summary>
        /// A generic type passes only as List&lt;&gt; or Nullable&lt;&gt;, and only when every type
        /// argument passes the same test recursively. List&lt;int?&gt; passes (List, then Nullable,
        /// then primitive int), while Dictionary&lt;string,int&gt; fails at the generic definition
        /// test. A non-generic type passes when it is declared in this assembly, is primitive, or
        /// is DateTime or string.
        /// </summary>
        static bool Admits(Type t)
        {
            if (t.IsGenericType)
                return (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Nullable<>)) && Array.TrueForAll(t.GetGenericArguments(), Admits);
            return t.Assembly == typeof(MessageBinder).Assembly || t.IsPrimitive || t == typeof(DateTime) || t == typeof(string);
        }
    }

    public class Protocol
    {
        private static DateTime EmptyDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Day-first format strings. DTimeF2 puts an underscore instead of the space; SendFWImage
        /// writes a meter's DateTime value in this form ahead of the other semicolon-separated
        /// fields.
        /// </summary>
        public static string DTF = "dd.MM.yyyy";
        public static string DTimeF = "dd.MM.yyyy HH:mm:ss";
        public static string DTimeF2 = "dd.MM.yyyy_HH:mm:ss";

        /// <summary>
        /// A request header is type, version and a 4-byte length. A response header is type and
        /// length, with no version byte. Both frames end in the single check byte from GetCRC.
        /// </summary>
        public const byte RequestHeaderSize = 6;
        public const byte ResponseHeaderSize = 5;
        public const byte CRCSize = 1;

        /// <summary>
        /// Version is written into every request header and also selects the payload encoding: 1 is
        /// plain, 2 is zipped. It can change mid-session when the server answers a version request
        /// or a zipped decode falls back to plain. tryVersion is what Connect asks for, and it
        /// keeps the last accepted value across reconnects.
        /// </summary>
        public byte Version = 1;
        public byte tryVersion = 1; 
        /// <summary>
        /// время ожидания ответа от сервера (мс)
        /// </summary>
        private static int _waitResponseTimeout = 10000;

        /// <summary>
        /// Negative values are ignored and the previous timeout is kept. Zero is accepted, which
        /// makes WaitResponse give up at its first loop check.
        /// </summary>
        public int WaitResponseTimeout
        {
            get
            {
                return _waitResponseTimeout;
            }
            set
            {
                if (value >= 0)
                {
                    _waitResponseTimeout = value;
                }
            }
        }

        /// <summary>
        /// Longer wait used for requests that reach a meter. It is static like the plain timeout
        /// and follows the same rule for negative values.
        /// </summary>
        private static int _waitResponseMeterTimeout = 60000;
        public int WaitResponseMeterTimeout
        {
            get
            {
                return _waitResponseMeterTimeout;
            }
            set
            {
                if (value >= 0)
                {
                    _waitResponseMeterTimeout = value;
                }
            }
        }
        
        /// <summary>
        /// Holds the most recent failure: an exception message, or a ResponseError or ResponseType
        /// name. It is not cleared on success, so it is meaningful only after a failing return.
        /// </summary>
        public string ErrMessage = "";

        /// <summary>
        /// client and ns are replaced together on each reconnect. userName and userLevel are set by
        /// a successful Login and reset by Logout. dcVers caches the server software version string
        /// that Connect fetches.
        /// </summary>
        TcpClient client;
        NetworkStream ns;
        string userName;
        eUserLevel userLevel;
        string dcVers;

        /// <summary>
        /// Socket.Connected stays true after the peer closes, so a readable socket is peeked. A
        /// zero-byte peek means an orderly close and gives false; pending data or a non-readable
        /// socket gives true. Any exception also counts as disconnected.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if ((client != null) && (client.Client != null) && (client.Client.Connected))
                {
                    if (client.Client.Poll(0, SelectMode.SelectRead))
                    {                        
                        byte[] buff = new byte[1];
                        if (client.Client.Receive(buff, SocketFlags.Peek) == 0)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Connects without version negotiation or login. A live connection is kept as it is.
        /// Otherwise the login is cleared, a previously used client is replaced, and the stream
        /// gets the current WaitResponseTimeout for reads and writes. On failure client and ns
        /// become null and ErrMessage holds the exception text.
        /// </summary>
        public bool Connect(string addr, int port)
        {
            bool mustInitClient = (client == null);
            if (mustInitClient)
            {
                client = new TcpClient();
            }
            if (IsConnected())
                return true;

            Logout();

            try
            {
                // A closed TcpClient can't be reconnected, so a new one is built. Errors while
                // closing the old one are ignored so the connect attempt still runs.
                if (!mustInitClient)
                {
                    try
                    {
                        client.Client.Close();
                        client.Close();
                        client = new TcpClient();
                    }
                    catch
                    {

                    }
                }
                client.Connect(addr, port);
                ns = client.GetStream();
                ns.ReadTimeout = WaitResponseTimeout;
                ns.WriteTimeout = WaitResponseTimeout;
                return true;
            }
            catch (Exception ex)
            {
                client = null;
                ns = null;
                ErrMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Full session setup: connect like the plain overload, negotiate the protocol version,
        /// then log in. Returns true when Login reports true, and also for a server older than
        /// 1.0.15 whose login gave no usable answer; that user is marked OldVersion. A false login,
        /// or an unanswered login from a newer server, closes the connection and returns false.
        /// </summary>
        public bool Connect(string addr, int port, cUserData user)
        {
            bool mustInitClient = (client == null);
            if (mustInitClient)
            {
                client = new TcpClient();
            }
            if (IsConnected())
                return true;

            Logout();

            try
            {
                if (!mustInitClient)
                {
                    try
                    {
                        client.Client.Close();
                        client.Close();
                        client = new TcpClient();
                    }
                    catch
                    {

                    }
                }
                client.Connect(addr, port);
                ns = client.GetStream();
                ns.ReadTimeout = WaitResponseTimeout;
                ns.WriteTimeout = WaitResponseTimeout;
                //try to work with the new protocol version     

                tryVersion = SetProtocolVersion(tryVersion);
                // The negotiated value is 1 whenever SetProtocolVersion failed. Login below is
                // encoded with this Version, which is why negotiation has to come first.
                Version = tryVersion;

                // Each of Login's three results leads somewhere different. False closes the
                // connection. True may upgrade a version-1 session. Null (no answer, an error code
                // or an unexpected object) is judged by the server's software version.
                var res = Login(user);
                //Version 1.0.18 imports protocol version 2.0
                //Version 2 introduced compression 
                if (res.HasValue && res == false)
                {
                    Close();
                } else if (res.HasValue && res == true) {                    
                    // A session still on version 1 asks for the server version. At "1.0.18" or
                    // later it requests version 2, so every later payload is zipped.
                    if (tryVersion == 1)
                    {
                        dcVers = GetDcSwVersion();
                        if (Utils.CompareVersion(dcVers, "1.0.18") >= 0)
                        {
                            tryVersion = SetProtocolVersion(2);
                            Version = tryVersion;
                        }
                    }
                }
                else if (!res.HasValue)
                {                       
                    // The version string is fetched only when no earlier call on this instance has
                    // cached it.
                    if (string.IsNullOrEmpty(dcVers))//not checked DC version
                    {
                        dcVers = GetDcSwVersion();
                    }                    
                    // Below 1.0.15 the session is kept without a real login: the caller's object
                    // gets Ulvl "OldVersion" and the method returns at once. userLevel stays as
                    // Logout left it, so CanEdit follows that value.
                    if (Utils.CompareVersion(dcVers, "1.0.15") < 0)
                    {
                        user.Ulvl = eUserLevel.OldVersion.ToString();
                        return true;
                    }
                    else
                    {
                        Close();
                    }
                }

                // Reached after a true login, or after Close in the false and newer-server cases,
                // so only a confirmed login returns true here.
                return ((res.HasValue) && (res == true));
                
            }
            catch (Exception ex)
            {
                // Any exception drops the login and both handles, so the next Connect builds a new
                // client.
                Logout();
                client = null;
                ns = null;
                ErrMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Does nothing when there is no client. Otherwise it closes socket and client, ignoring
        /// errors, then clears the login. ns is left as it was.
        /// </summary>
        public void Close()
        {
            if (client == null)
            {
                return;
            }
            try
            {
                client.Client.Close();
                client.Close();
            }
            catch
            {

            }
            Logout();
            client = null;
        }

        /// <summary>
        /// Every request that changes data checks this before sending anything. It tests whether
        /// the stored level's numeric value is above zero.
        /// </summary>
        bool CanEdit
        {
            get
            {
                return (int)userLevel > 0;
            }
        }

        /// <summary>
        /// Standard timeout for the wait. SendRequestMeter below uses the longer meter timeout with
        /// the same framing.
        /// </summary>
        public byte[] SendRequest(RequestType tp, byte[] data)
        {
            return SendRequest(tp, data, WaitResponseTimeout);
        }

        public byte[] SendRequestMeter(RequestType tp, byte[] data)
        {
            return SendRequest(tp, data, WaitResponseMeterTimeout);
        }

        /// <summary>
        /// Sends one framed request and returns the whole response frame, header and check byte
        /// included. On failure it returns null and sets ErrMessage: "LostConnection" when the link
        /// is down, otherwise the exception text.
        /// </summary>
        public byte[] SendRequest(RequestType tp, byte[] data, int waitDataTimeout)
        {
            if (!IsConnected())
            {
                ErrMessage = "LostConnection";
                return null;
            }
            try
            {
                byte[] fmsg = CreateRequest(tp, data);
                byte[] buff = new byte[4096];
                // Bytes still pending from an earlier or late response are read and discarded
                // first. Otherwise WaitResponse would take them as this request's header.
                while (ns.DataAvailable)
                {
                    ns.Read(buff, 0, buff.Length);
                }
                ns.Write(fmsg, 0, fmsg.Length);
                WriteTestLog(false, fmsg);

                // WaitResponse catches its own errors and returns null, so the catch below sees
                // framing and write errors only.
                byte[] response = WaitResponse(waitDataTimeout);
                return response; 
            }
            catch (Exception ex)
            {
                ErrMessage = ex.Message;
                WriteTestLogErr(false, ErrMessage);
                return null;
            }            
        }

        /// <summary>
        /// Polls every 20 ms, up to waitTimeout ms, for one response frame. The length in header
        /// bytes 1–4, plus the check byte, tells how many bytes follow: a length of 10 means 11
        /// more bytes and a 16-byte frame. The frame is returned only if GetCRC over all but the
        /// last byte equals that last byte. Timeout, a dropped link or a check mismatch gives null;
        /// the dropped link returns without setting ErrMessage.
        /// </summary>
        public byte[] WaitResponse(int waitTimeout)
        {
            try
            {
                byte[] responseHeader = new byte[ResponseHeaderSize];
                byte[] response = null;
                DateTime dtStart = DateTime.Now;
                bool timeout = true;
                int needCount; int cnt; int gotCount; int countForMsg;
                while ((DateTime.Now - dtStart).TotalMilliseconds < waitTimeout)
                {
                    if (!IsConnected())
                        return null;
                    if (ns.DataAvailable)
                    {
                        int hdrRead = 0;
                        // A stream read can return fewer bytes than asked, so the 5-byte header is
                        // collected in a loop. A zero-byte read is reported as a read timeout.
                        while (hdrRead < ResponseHeaderSize)
                        {
                            int n = ns.Read(responseHeader, hdrRead, ResponseHeaderSize - hdrRead);
                            if (n <= 0)
                                throw new Exception("Read timeout");
                            hdrRead += n;
                        }
                        timeout = false;
                        // The frame size comes entirely from the 4-byte length field in the
                        // header, plus one byte for the check byte.
                        needCount = BitConverter.ToInt32(responseHeader, 1) + CRCSize;
                        response = new byte[ResponseHeaderSize + needCount];
                        cnt = ResponseHeaderSize;
                        gotCount = 0;
                        countForMsg = needCount;
                        // The body is read into the frame after the header slot. It shares the
                        // same deadline as the header wait, which started before any data arrived.
                        // Each pass moves the write position forward and shrinks the remaining
                        // count.
                        while ((DateTime.Now - dtStart).TotalMilliseconds < waitTimeout)
                        {
                            if (ns.DataAvailable)
                            {
                                int readCnt = ns.Read(response, cnt, needCount);
                                gotCount += readCnt;
                                if (readCnt >= needCount)
                                    break;
                                cnt += readCnt;
                                needCount -= readCnt;
                            }
                            else
                                Thread.Sleep(20);
                        }
                        // Getting fewer bytes than length plus check byte before the deadline is
                        // reported as a read timeout.
                        if (gotCount < countForMsg)
                            throw new Exception("Read timeout");
                        // The header was read into its own buffer. It is copied to the front of
                        // the frame before the check because the check byte covers the header too.
                        Array.Copy(responseHeader, response, ResponseHeaderSize);
                        if (IsCorrectCrc(response, response[response.Length - 1], 0, response.Length - 1))
                            break;
                        else
                        {
                            WriteTestLog(true, response);
                            throw new Exception("CRC error");
                        }
                    }
                    else
                        Thread.Sleep(20);
                }
                // response stays null only when nothing arrived before the deadline; timeout is
                // then still true and raises the timeout error.
                if (response != null)
                    WriteTestLog(true, response);
                else if (timeout)
                    throw new Exception("Read timeout");
                return response;
            }
            catch (Exception ex)
            {
                ErrMessage = ex.Message;
                WriteTestLogErr(true, ErrMessage);
                return null;
            }            
        }

        /// <summary>
        /// Sends an empty payload, so CreateRequest writes a zero length and the frame is 7 bytes.
        /// </summary>
        object ReqWithoutData(RequestType rt)
        {
            byte[] response;
            response = SendRequest(rt, new byte[0]);
            if (response == null)
                return null;
            return GetResponseObject(response);
        }

        /// <summary>
        /// Rewrites a direction code above 4 as 4 minus the code: 5 becomes -1 and 6 becomes -2,
        /// while values up to 4 pass unchanged. The caller's cGetData is changed in place, so the
        /// same object sent again is left as it is.
        /// </summary>
        void updateQDirection(cGetData getdata)
        {
            if (getdata.dr > 4)
            {
                getdata.dr = (sbyte)(getdata.dr * -1 + 4);
            }
        }

        /// <summary>
        /// Only the cGetData overloads apply the direction rewrite. waitMeter picks the meter
        /// timeout instead of the standard one.
        /// </summary>
        object ReqWithData(RequestType rt, cGetData getdata, bool waitMeter)
        {
            updateQDirection(getdata);
            byte[] cnt = ClassToByteArray(getdata);
            byte[] response;
            response = (waitMeter) ? SendRequestMeter(rt, cnt) : SendRequest(rt, cnt);
            if (response == null)
                return null;
            return GetResponseObject(response);
        }

        /// <summary>
        /// Same path for set requests, with no direction rewrite.
        /// </summary>
        object ReqWithData(RequestType rt, cSetData getdata, bool waitMeter)
        {
            byte[] cnt = ClassToByteArray(getdata);
            byte[] response;
            response = (waitMeter) ? SendRequestMeter(rt, cnt) : SendRequest(rt, cnt);
            if (response == null)
                return null;
            return GetResponseObject(response);
        }

        /// <summary>
        /// A byte[] is sent as it is, which is how file and image uploads travel. Anything else,
        /// including a boxed byte, int or string, is encoded by ClassToByteArray. Always uses the
        /// standard timeout.
        /// </summary>
        object ReqWithData(RequestType rt, object data)
        {
            byte[] bytes;
            if (data is byte[])
                bytes = data as byte[];
            else
                bytes = ClassToByteArray(data);

            byte[] response;
            response = SendRequest(rt, bytes);
            if (response == null)
                return null;
            return GetResponseObject(response);            
        }

        object ReqWithData(RequestType rt, cGetData getdata)
        {
            return ReqWithData(rt, getdata, false);
        }        
        
        /// <summary>
        /// Encodes a payload according to the current Version. Version 1 is the raw BinaryFormatter
        /// stream. Version 2 stores that stream as the single zip entry "data" at compression level
        /// 5. Any other version returns null.
        /// </summary>
        public byte[] ClassToByteArray(object sObj)
        {
            if (Version == 1)
            {
                MemoryStream myStream = new MemoryStream();
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(myStream, sObj);
                return myStream.ToArray();
            }
            else if (Version == 2)
            {
                byte[] memStreamBytes;
                using (MemoryStream outputMemStream = new MemoryStream())
                {
                    using (ZipOutputStream zipStream = new ZipOutputStream(outputMemStream))
                    {
                        zipStream.SetLevel(5);

                        ZipEntry newEntry = new ZipEntry("data");
                        newEntry.DateTime = DateTime.Now;

                        zipStream.PutNextEntry(newEntry);

                        MemoryStream serializedInput = new MemoryStream();
                        BinaryFormatter serializer = new BinaryFormatter();
                        serializer.Serialize(serializedInput, sObj);

                        MemoryStream inMemStream = new MemoryStream(serializedInput.ToArray());
                        StreamUtils.Copy(inMemStream, zipStream, new byte[4096]);
                        inMemStream.Close();
                        zipStream.CloseEntry();

                        // Closing the zip stream writes the archive's trailing records.
                        // IsStreamOwner false leaves outputMemStream open for the reads that
                        // follow.
                        zipStream.IsStreamOwner = false;    
                        zipStream.Close();
                    }
                    outputMemStream.Position = 0;
                    memStreamBytes = outputMemStream.ToArray();
                }
                return memStreamBytes;
            }
            else
                return null;
        }

        /// <summary>
        /// Decodes a payload according to the current Version, always through MessageBinder so only
        /// admitted types come back. A version-2 payload that fails as a zip is retried as a plain
        /// stream. If that works, Version drops to 1 for the rest of the session; if not, the zip
        /// error is thrown.
        /// </summary>
        public object ByteArrayToClass(byte[] arr)
        {
            if (Version == 1)
            {
                MemoryStream myStream = new MemoryStream(arr);
                BinaryFormatter deserializer = new BinaryFormatter { Binder = new MessageBinder() };
                return deserializer.Deserialize(myStream);
            }
            else if (Version == 2)
            {
                try
                {
                    var sourceMemStream = new ZipInputStream(new MemoryStream(arr));
                    sourceMemStream.GetNextEntry();
                    var buf = new byte[4096];
                    MemoryStream serializedInput = new MemoryStream();
                    StreamUtils.Copy(sourceMemStream, serializedInput, buf);
                    serializedInput.Position = 0;

                    BinaryFormatter deserializer = new BinaryFormatter { Binder = new MessageBinder() };
                    object ret = deserializer.Deserialize(serializedInput);
                    serializedInput.Close();
                    sourceMemStream.CloseEntry();
                    return ret;
                }
                catch (Exception ex)
                {
                    try
                    {
                        var sourceMemStream = new MemoryStream(arr);
                        BinaryFormatter deserializer = new BinaryFormatter { Binder = new MessageBinder() };
                        var ret = deserializer.Deserialize(sourceMemStream);
                        // The server answered unzipped, so later requests from this instance are
                        // encoded without zip as well.
                        Version = 1;
                        return ret;
                    }
                    catch
                    {
                        throw ex;
                    }
                }
            }          
            else
                return null;
        }

        /// <summary>
        /// Copies a slice and decodes it. For a 20-byte response, GetResponseObject passes start 5
        /// and len 14, which copies bytes 5–18 and leaves out the check byte. When len equals the
        /// whole array length, len - start bytes are taken instead.
        /// </summary>
        public object ByteArrayToClass(byte[] arr, int start, int len)
        {
            byte[] tmp = new byte[(arr.Length == len) ? (len - start) : len];
            Array.Copy(arr, start, tmp, 0, tmp.Length);
            return ByteArrayToClass(tmp);
        }

        public static string Base64Encode(byte[] plainTextBytes)
        {
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static byte[] Base64Decode(string base64EncodedData)
        {
            return System.Convert.FromBase64String(base64EncodedData);
        }

        /// <summary>
        /// Check byte placed at the end of every frame: the XOR of all covered bytes, kept to 7
        /// bits.
        /// </summary>
        public static byte GetCRC(byte[] data)
        {
            return GetCRC(data, 0, data.Length);
        }

        /// <summary>
        /// Covers startIdx up to but not including startIdx + length; an empty range gives 0.
        /// Example: bytes 0x81, 0x02 give 0x81 &amp; 0x7F = 0x01, then 0x01 ^ 0x02 = 0x03.
        /// </summary>
        public static byte GetCRC(byte[] data, int startIdx, int length)
        {
            byte tmp = 0;
            for (int i = startIdx; i < startIdx + length; i++)
            {
                tmp = (byte)(tmp ^ data[i]);
                tmp &= 0x7f;
            }
            return tmp;
        }

        public static bool IsCorrectCrc(byte[] data, byte needCRC, int startIdx, int length)
        {
            return (needCRC == GetCRC(data, startIdx, length));
        }

        public static bool IsCorrectCrc(byte[] data, byte needCRC)
        {
            return IsCorrectCrc(data, needCRC, 0, data.Length);
        }

        /// <summary>
        /// Frames the whole array, so data must be non-null here because its Length is read.
        /// </summary>
        public byte[] CreateRequest(RequestType tp, byte[] data)
        {
            return CreateRequest(tp, data, 0, data.Length);
        }

        /// <summary>
        /// Example: a type byte with 2 data bytes gives 9 bytes: type, Version, the 4 length bytes
        /// in BitConverter's machine order, d0, d1, check. The check covers every byte before it.
        /// Null data with a positive datalen leaves that many zero bytes in the data section.
        /// </summary>
        public byte[] CreateRequest(RequestType tp, byte[] data, int start, int datalen)
        {            
            int size = RequestHeaderSize + datalen + CRCSize;// RequestType(1 byte) + Version(1 byte) + DataLength(4 byte) + CRC(1 byte)
            byte[] ret;
            ret = new byte[size];
            int idx = 0;
            ret[idx++] = (byte)tp; //request type (1 byte)
            ret[idx++] = Version;
            BitConverter.GetBytes(datalen).CopyTo(ret, idx); //data length (4 byte)
            idx += 4;
            if ((datalen > 0) && (data != null))
            {
                Array.Copy(data, start, ret, idx, datalen); //request data
            }
            ret[size - 1] = GetCRC(ret, 0, size - 1); //CRC
            return ret;
        }

        /// <summary>
        /// Server-side response framing: the same layout without the version byte. Null data gives
        /// a 6-byte frame with length 0, which GetResponseObject reads as a bare ResponseType.
        /// </summary>
        public static byte[] CreateResponse(ResponseType tp, byte[] data)
        {
            return CreateResponse(tp, data, 0, (data != null) ? (data.Length) : (0));
        }

        public static byte[] CreateResponse(ResponseType tp, byte[] data, int start, int datalen)
        {
            int size = ResponseHeaderSize + datalen + CRCSize;// ResponseType(1 byte) + DataLength(4 byte) + CRC(1 byte)
            byte[] ret;
            ret = new byte[size];
            int idx = 0;
            ret[idx++] = (byte)tp; //response type (1 byte)
            BitConverter.GetBytes(datalen).CopyTo(ret, idx); //data length (4 byte)
            idx += 4;
            if ((datalen > 0)&&(data != null))
            {
                Array.Copy(data, start, ret, idx, datalen); //response data
            }
            ret[size - 1] = GetCRC(ret, 0, size - 1); //CRC
            return ret;
        }

        /// <summary>
        /// Turns a checked response frame into the value the request methods test. An Error frame
        /// yields its first payload byte, which callers cast to ResponseError. A frame with no
        /// payload yields its type as a ResponseType. The four file types are parsed by their own
        /// FromBytes starting at offset 5. Any other frame is deserialized from the bytes between
        /// header and check byte.
        /// </summary>
        public object GetResponseObject(byte[] responseData)
        {
            if (responseData[0] == (byte)ResponseType.Error)
                return responseData[ResponseHeaderSize];
            else if (responseData.Length == ResponseHeaderSize + 1)//only response type without data + CRC
                return (ResponseType)responseData[0];
            else if (responseData[0] == (byte)ResponseType.autoreadFileToDC)
            {
                cMeterAutoreadList ret = new cMeterAutoreadList();
                ret.FromBytes(responseData, ResponseHeaderSize);
                return ret;
            }
            else if (responseData[0] == (byte)ResponseType.profileFileToDC)
            {
                cMeterProfileList ret = new cMeterProfileList();
                ret.FromBytes(responseData, ResponseHeaderSize);
                return ret;
            }
            else if (responseData[0] == (byte)ResponseType.journalFileToDC)
            {
                cMeterEventsList ret = new cMeterEventsList();
                ret.FromBytes(responseData, ResponseHeaderSize);
                return ret;
            }
            else if (responseData[0] == (byte)ResponseType.multimetrFileToDC)
            {
                cMeterQualityParamsList ret = new cMeterQualityParamsList();
                ret.FromBytes(responseData, ResponseHeaderSize);
                return ret;
            }
            else
                return ByteArrayToClass(responseData, ResponseHeaderSize, responseData.Length - ResponseHeaderSize - CRCSize);
        }

        /// <summary>
        /// Server-side counterpart: decodes the bytes between the 6-byte request header and the
        /// check byte.
        /// </summary>
        public object GetRequestObject(byte[] requestData)
        {
            return ByteArrayToClass(requestData, RequestHeaderSize, requestData.Length - RequestHeaderSize - CRCSize);
        }

        /// <summary>
        /// Sends the wanted version as a boxed byte, encoded with the current Version. A ushort
        /// reply sets Version to its low byte and returns it, so 0x0102 gives 2. Any other outcome
        /// returns 1 without touching Version, and Connect then copies that 1 into Version. An
        /// error code also fills ErrMessage.
        /// </summary>
        public byte SetProtocolVersion(byte tryVers)
        {
            object res = ReqWithData(RequestType.Version, tryVers);
            if (res == null)
                return 1;
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return 1;
            }
            else if (res is ushort)
            {
                Version = (byte)((ushort)res & 0xFF);
                return Version;
            }
            else
                return 1;
        }

        /// <summary>
        /// Returns true when the server sends back a cUserData whose Ulvl is non-null, and false
        /// when that Ulvl is null. Returns null for no answer, an error code or any other type. A
        /// cUserData reply also stores name and level for CanEdit and copies Ulvl into the caller's
        /// object.
        /// </summary>
        public bool? Login(cUserData data)
        {
            object res = ReqWithData(RequestType.Login, data);            
            if (res == null)
                return null;
            if (res is byte)
            {                
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            else if (res is cUserData)
            {
                var dt = res as cUserData;
                userName = dt.Uname;
                userLevel = dt.Level;
                data.Ulvl = dt.Ulvl;
                return dt.Ulvl!=null;
            }
            else
                return null;
        }

        /// <summary>
        /// Clears the login only and leaves the connection open. Connect calls it before
        /// reconnecting, and Close calls it on shutdown.
        /// </summary>
        public void Logout()
        {
            userName = null;
            userLevel = eUserLevel.None;
        }

        /// <summary>
        /// Single-meter read using the meter timeout. An error code fills ErrMessage and gives
        /// null; a missing or differently typed reply gives null through the as cast.
        /// </summary>
        public cAutoreadList GetMeterReadings(cGetData getdata)
        {
            object res = ReqWithData(RequestType.ReadAutoread, getdata, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cAutoreadList;
        }

        /// <summary>
        /// Reads every meter over the last deep days: dr is 0, and the range runs from midnight
        /// deep days ago to today's midnight, so deep 3 starts three days before today.
        /// GetResponseObject builds the cMeterAutoreadList from an autoreadFileToDC frame or by
        /// deserializing it.
        /// </summary>
        public cMeterAutoreadList GetAllMetersReadings(int deep)
        {
            var request = new cGetData
            {
                dr = 0,
                dtStart = DateTime.Today.AddDays(-deep),
                dtEnd = DateTime.Today
            };
            object res = ReqWithData(RequestType.AllMetersAutoread, request, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cMeterAutoreadList;
        }

        /// <summary>
        /// Profile counterpart of GetMeterReadings, with the same meter timeout and error handling.
        /// </summary>
        public cProfileList GetMeterProfile(cGetData getdata)
        {
            object res = ReqWithData(RequestType.ReadProfile, getdata, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cProfileList;
        }

        /// <summary>
        /// All-meter profile read over the same deep-day window. A profileFileToDC frame is parsed
        /// by cMeterProfileList.FromBytes.
        /// </summary>
        public cMeterProfileList GetAllMeterProfiles(int deep)
        {
            var request = new cGetData
            {
                dr = 0,
                dtStart = DateTime.Today.AddDays(-deep),
                dtEnd = DateTime.Today
            };
            object res = ReqWithData(RequestType.AllMetersProfiles, request, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cMeterProfileList;
        }
        
        /// <summary>
        /// Quality-parameter read for one meter, with the same meter timeout and error handling as
        /// the other per-meter reads.
        /// </summary>
        public cQualityParamsList GetMeterQualityParams(cGetData getdata)
        {
            object res = ReqWithData(RequestType.ReadQualityParams, getdata, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cQualityParamsList;
        }

        /// <summary>
        /// All-meter quality-parameter read over the deep-day window. A multimetrFileToDC frame is
        /// parsed by cMeterQualityParamsList.FromBytes.
        /// </summary>
        public cMeterQualityParamsList GetAllMeterQualityParams(int deep)
        {
            var request = new cGetData
            {
                dr = 0,
                dtStart = DateTime.Today.AddDays(-deep),
                dtEnd = DateTime.Today
            };
            object res = ReqWithData(RequestType.AllMetersQualityParams, request, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cMeterQualityParamsList;
        }


        /// <summary>
        /// Event-journal read for one meter. An error code gives null with ErrMessage set.
        /// </summary>
        public cEventsList GetMeterJournal(cGetData getdata)
        {
            object res = ReqWithData(RequestType.ReadJournal, getdata, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cEventsList;
        }

        /// <summary>
        /// All-meter journal read over the deep-day window. A journalFileToDC frame is parsed by
        /// cMeterEventsList.FromBytes.
        /// </summary>
        public cMeterEventsList GetAllMeterJournals(int deep)
        {
            var request = new cGetData
            {
                dr = 0,
                dtStart = DateTime.Today.AddDays(-deep),
                dtEnd = DateTime.Today
            };
            object res = ReqWithData(RequestType.AllMetersEvents, request, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as cMeterEventsList;
        }

        /// <summary>
        /// Returns the meter's user string, or null for an error code or a non-string reply.
        /// </summary>
        public string GetMeterUserString(cGetData getdata)
        {
            object res = ReqWithData(RequestType.GetMeterUserString, getdata, true);
            if (res is byte)
                {
                    ErrMessage = ((ResponseError)((byte)res)).ToString();
                    return null;
                }
                return res as string;
        }

        /// <summary>
        /// Needs edit rights; without them ErrMessage is set to NoAccess and nothing is sent.
        /// </summary>
        public string SetMeterUserString(cSetData setdata)
        {
            if (!(CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return null;
            }

            object res = ReqWithData(RequestType.SetMeterUserString, setdata, true);
            if (res is byte)
                {
                    ErrMessage = ((ResponseError)((byte)res)).ToString();
                    return null;
                }
                return res as string;
        }

        /// <summary>
        /// These list calls use the standard timeout and don't touch ErrMessage. An error code
        /// byte, or any other type, becomes null through the as cast. They still apply the
        /// direction rewrite to getdata.
        /// </summary>
        public cAutoreadList GetAutoreadList(cGetData getdata)
        {
            return ReqWithData(RequestType.Autoread, getdata) as cAutoreadList;
        }

        public cMeterAutoreadList GetAllMetersAutoreadList(cGetData getdata)
        {
            return ReqWithData(RequestType.AllMetersAutoread, getdata) as cMeterAutoreadList;
        }

        public cProfileList GetProfileList(cGetData getdata)
        {
            return ReqWithData(RequestType.Profile, getdata) as cProfileList;            
        }

        public cMeterProfileList GetAllMetersProfileList(cGetData getdata)
        {
            return ReqWithData(RequestType.AllMetersProfiles, getdata) as cMeterProfileList;
        }

        public cEventsList GetEventsList(cGetData getdata)
        {
            return ReqWithData(RequestType.Events, getdata) as cEventsList;
        }

        public cMeterEventsList GetAllMetersEventsList(cGetData getdata)
        {
            return ReqWithData(RequestType.AllMetersEvents, getdata) as cMeterEventsList;
        }

        public cQualityParamsList GetQualityParamsList(cGetData getdata)
        {
            return ReqWithData(RequestType.QualityParams, getdata) as cQualityParamsList;
        }

        public cMeterQualityParamsList GetAllMetersQualityParamsList(cGetData getdata)
        {
            return ReqWithData(RequestType.AllMetersQualityParams, getdata) as cMeterQualityParamsList;
        }

        /// <summary>
        /// Meter list returned as a serialized List&lt;cMeter&gt;; any failure gives null.
        /// </summary>
        public List<cMeter> GetMetersList()
        {
            return ReqWithoutData(RequestType.Meters) as List<cMeter>;
        }

        /// <summary>
        /// Alternative listing that arrives as a JSON string. JavaScriptSerializer returns DateTime
        /// values in UTC, so each DtStart is converted to local time.
        /// </summary>
        public List<cMeter> GetMetersList2()
        {
            string jsonList = ReqWithoutData(RequestType.Meters2) as String;
            if (jsonList != null)
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                List<cMeter> res = jsonSerializer.Deserialize<List<cMeter>>(jsonList);
                for (int i = 0; i < res.Count; i++)
                {
                    res[i].DtStart = res[i].DtStart.ToLocalTime();                    
                }
                return res;
            }
            else
                return null;
        }

        public List<cNodeInfo> GetMetersTable()
        {
            return ReqWithoutData(RequestType.ReadMetersTableReq) as List<cNodeInfo>;
        }

        /// <summary>
        /// Returns the decoded reply unchanged: an error code byte, a ResponseType or an object. It
        /// performs no edit check.
        /// </summary>
        public object AutoAddingNewMeters(cSetData setdata)
        {
            return ReqWithData(RequestType.AutoAddingNewMeters, setdata);
        }

        public List<cController> GetControllersList()
        {
            return ReqWithoutData(RequestType.Controllers) as List<cController>;
        }

        public List<cPort> GetPortsList()
        {
            return ReqWithoutData(RequestType.Ports) as List<cPort>;
        }

        /// <summary>
        /// Returns the response frame's first byte as a ResponseType, so an Error frame yields
        /// ResponseType.Error rather than its error code. A lost answer gives Unknown, and missing
        /// edit rights give NoAccess without sending.
        /// </summary>
        public ResponseType ExecMeters(List<cMeter> meters)
        {
            if (CanEdit == false)
            {
                return ResponseType.NoAccess;
            }
            else
            {
                byte[] data = ClassToByteArray(meters);
                byte[] response;
                response = SendRequest(RequestType.MetersExec, data);
                if (response == null)
                    return ResponseType.Unknown;
                return (ResponseType)response[0];
            }
        }

        /// <summary>
        /// Same pattern as ExecMeters, for the port list.
        /// </summary>
        public ResponseType ExecPorts(List<cPort> ports)
        {
            if (CanEdit == false)
            {
                return ResponseType.NoAccess;
            }
            else
            {
                byte[] data = ClassToByteArray(ports);
                byte[] response;
                response = SendRequest(RequestType.PortsExec, data);
                if (response == null)
                    return ResponseType.Unknown;
                return (ResponseType)response[0];
            }
        }

        /// <summary>
        /// Same pattern as ExecMeters, for the controller list.
        /// </summary>
        public ResponseType ExecControllers(List<cController> controller)
        {
            if (CanEdit == false)
            {
                return ResponseType.NoAccess;
            }
            else
            {
                byte[] data = ClassToByteArray(controller);
                byte[] response;
                response = SendRequest(RequestType.ControllersExec, data);
                if (response == null)
                    return ResponseType.Unknown;
                return (ResponseType)response[0];
            }
        }

        //Get counter time
        public DateTime? GetMeterTime(cGetData meter)
        {
            // A reply that is neither an error code nor a DateTime becomes null through the
            // nullable cast.
            object res = ReqWithData(RequestType.GetMeterTime, meter, true);
            if (res == null)
                return null;
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as DateTime?;
        }
        
        /// <summary>
        /// Without edit rights the NoAccess name is returned as the result string itself, and
        /// ErrMessage is left alone.
        /// </summary>
        public string GetDirectOutput(cGetData meter)
        {
            if ((!CanEdit))
            {
                return ResponseType.NoAccess.ToString();
            }
            object res = ReqWithData(RequestType.GetDirectOutput, meter, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return (string)res;
        }

        /// <summary>
        /// Returns the DateTime the server replies with, or null for missing rights, an error code
        /// or another reply type.
        /// </summary>
        public DateTime? SetMeterTime(cSetData meter)
        {
            if ((!CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return null;
            }
            object res = ReqWithData(RequestType.SetMeterTime, meter, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as DateTime?;
        }

        /// <summary>
        /// Tariffs arrive as a Base64 string of a serialized cMeterTariffs. It is decoded with the
        /// current Version's rules, so it is unzipped under version 2 and still filtered by
        /// MessageBinder.
        /// </summary>
        public cMeterTariffs GetMeterTariffs(cGetData meter)
        {
            object res = ReqWithData(RequestType.LoadMeterTariffs, meter, true);
            if (res == null)
                return null;
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            else
                return ByteArrayToClass(Base64Decode(res.ToString())) as cMeterTariffs;            
        }

        /// <summary>
        /// Null covers missing rights, no answer and an error code. Otherwise the reply is unboxed
        /// as a bool.
        /// </summary>
        public bool? SetMeterTariffs(cSetData data)
        {
            if ((!CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return null;
            }
            object res = ReqWithData(RequestType.WriteMeterTariffs, data, true);
            if (res == null)
                return null;
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return (bool)res;
        }

        /// <summary>
        /// Two steps. First the XML bytes are uploaded, and the server answers with an id string.
        /// Then every meter is sent with value "id;xmlName" under a timeout of at least 30 s,
        /// restored afterwards. Returns false for missing rights or failure, otherwise the returned
        /// cSetData list. Because the timeout is static, other instances also see the raised value
        /// during the call.
        /// </summary>
        public object WriteXMLTemplate(List<cSetData> meters, byte[] xmlData, string xmlName)
        {
            if ((!CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return false;
            }
            object res = ReqWithData(RequestType.SendXMLTemplateFile, xmlData);
            if (res == null)
                return false;
            string tempID = res as string;
            for (int i = 0; i < meters.Count; i++)
            {
                meters[i].value = tempID + ";" + xmlName;
            }
            int oldTimeout = WaitResponseTimeout;
            if (oldTimeout < 30000)
                WaitResponseTimeout = 30000;
            res = ReqWithData(RequestType.WriteXMLTemplate, meters);
            WaitResponseTimeout = oldTimeout;
            if ((res == null) || (res is byte))
            {
                return false;
            }
            return res as List<cSetData>;
        }

        /// <summary>
        /// Connect uses this to choose the protocol version. Returns null for an error code or no
        /// answer.
        /// </summary>
        public string GetDcSwVersion()
        {
            object res = ReqWithoutData(RequestType.GetDcSwVersion);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return (string)res;            
        }
        /// <summary>
        /// Returns the serial port names, or null with ErrMessage set for an error code.
        /// </summary>
        public List<string> GetDcSerialPorts()
        {
            object res = ReqWithoutData(RequestType.GetDcSerialPorts);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return (List<string>)res;
        }
        /// <summary>
        /// Needs edit rights. An error code gives Error with ErrMessage set.
        /// </summary>
        public ResponseType SetDcSerialPorts(List<string> list)
        {
            if (CanEdit == false)
                return ResponseType.NoAccess;
            object res = ReqWithData(RequestType.SetDcSerialPorts, list);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return ResponseType.Error;
            }
            return ResponseType.Normal;
        }
        /// <summary>
        /// param travels as a serialized string. An error code gives null.
        /// </summary>
        public cDCSettings GetDcSettings(string param)
        {
            object res = ReqWithData(RequestType.GetDcSettings, param);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return (cDCSettings)res;
        }
        /// <summary>
        /// Needs edit rights. An error code gives Error with ErrMessage set.
        /// </summary>
        public ResponseType SetDcSettings(cDCSettings settings)
        {
            if (CanEdit == false)
                return ResponseType.NoAccess;
            object res = ReqWithData(RequestType.SetDcSettings, settings);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return ResponseType.Error;
            }
            return ResponseType.Normal;
        }

        /// <summary>
        /// Returns the decoded reply as it is, or null for an error code.
        /// </summary>
        public object GetDcStatus()
        {
            object res = ReqWithoutData(RequestType.GetDcStatus);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res;
        }
        /// <summary>
        /// Any reply that isn't a DateTime makes the unboxing throw, and the catch turns that into
        /// null.
        /// </summary>
        public DateTime? GetDcTime()
        {
            try
            {
                object res = ReqWithoutData(RequestType.GetDCTime);
                if (res is byte)
                {
                    ErrMessage = ((ResponseError)((byte)res)).ToString();
                    return null;
                }
                return (DateTime)res;
            }
            catch
            {
                return null;
            }                       
        }

        /// <summary>
        /// newTime is sent as a serialized DateTime. Returns Unknown for no answer, Error with
        /// ErrMessage for an error code, and otherwise the bare response type the server sent.
        /// </summary>
        public ResponseType SetDcTime(DateTime newTime)
        {
            if (CanEdit == false)
                return ResponseType.NoAccess;
            object res = ReqWithData(RequestType.SetDCTime, newTime);
            if (res == null)
                return ResponseType.Unknown;
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return ResponseType.Error;
            }
            return (ResponseType)res;
        }

        /// <summary>
        /// paramType is sent as a boxed int. An error code gives null with ErrMessage set.
        /// </summary>
        public List<cParameter> GetDcParameters(int paramType)
        {
            object res = ReqWithData(RequestType.GetDCParameters, paramType);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as List<cParameter>;
        }

        /// <summary>
        /// Same result rules as SetDcTime, for the parameter list.
        /// </summary>
        public ResponseType SetDcParameters(List<cParameter> p)
        {
            if (CanEdit == false)
                return ResponseType.NoAccess;
            object res = ReqWithData(RequestType.SetDCParameters, p);
            if (res == null)
                return ResponseType.Unknown;
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return ResponseType.Error;
            }
            return (ResponseType)res;
        }

        /// <summary>
        /// Uses the meter timeout. Returns the relay state string, or null for an error code.
        /// </summary>
        public string GetMeterRelayState(cGetData meter)
        {
            object res = ReqWithData(RequestType.GetRelayState, meter, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return (string)res;
        }

        /// <summary>
        /// Needs edit rights. Returns the bool the server sends, or null for missing rights, an
        /// error code or no answer.
        /// </summary>
        public bool? SetMeterRelayState(cSetData meter)
        {
            if ((!CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return null;
            }
            object res = ReqWithData(RequestType.SetRelayState, meter, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            if (res == null)
                return null;
            return (bool)res;
        }

        /// <summary>
        /// Uses the meter timeout. Returns the controller's parameters, or null for an error code.
        /// </summary>
        public List<cParameter> GetControllerParams(cGetData controller)
        {
            object res = ReqWithData(RequestType.GetControllerParams, controller, true);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res as List<cParameter>;
        }
        
        /// <summary>
        /// Serializes the request and sends it directly with the meter timeout. Returns the decoded
        /// reply, or null with ErrMessage set for missing rights or an error code.
        /// </summary>
        public object SetControllerParamsOrCmd(cSetData setRequest)
        {
            if ((!CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return null;
            }
            byte[] data = ClassToByteArray(setRequest);
            byte[] response;
            response = SendRequestMeter(RequestType.SetControllerParamsOrCmd, data);
            if (response == null)
                return null;
            object ret = GetResponseObject(response);
            if (ret is byte)
            {
                ErrMessage = ((ResponseError)((byte)ret)).ToString();
                return null;
            }
            else
                return ret;
        }

        /// <summary>
        /// Puts the raw bytes into meter.value, which changes the caller's object. The reply is
        /// returned only if it decodes to a byte[]; an error code byte becomes null.
        /// </summary>
        public byte[] SendDLMSData(cGetData meter, byte[] data)
        {
            if (!(CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return null;
            }
            meter.value = data;
            byte[] mdata = ClassToByteArray(meter);
            byte[] response;
            response = SendRequest(RequestType.DLMSData, mdata);
            if (response == null)
                return null;
            return GetResponseObject(response) as byte[];
        }

        /// <summary>
        /// Same two steps as WriteXMLTemplate. The image is uploaded first, and the returned id is
        /// built into each meter's value as "when;id;fwName;911". "when" is the meter's existing
        /// DateTime value in DTimeF2 form, or empty. broadcastMode chooses the request type for the
        /// list, and the timeout is raised to at least 30 s for that call.
        /// </summary>
        public object SendFWImage(List<cSetData> meters, byte[] imageData, string fwName, bool broadcastMode)
        {
            if ((!CanEdit))
            {
                ErrMessage = ResponseType.NoAccess.ToString();
                return false;
            }
            object res = ReqWithData(RequestType.SetFWUpdateImage, imageData);
            if (res == null)
                return false;
            string tempID = res as string;
            for (int i = 0; i < meters.Count; i++)
            {
                if (!(meters[i].value is DateTime))
                {
                    meters[i].value = ";" + tempID + ";" + fwName + ";" + 911;
                }
                else
                {
                    meters[i].value = (((DateTime)meters[i].value).ToString(DTimeF2) + ";" + tempID + ";" + fwName + ";" + 911);
                }
            }
            int oldTimeout = WaitResponseTimeout;
            if (oldTimeout < 30000)
                WaitResponseTimeout = 30000;
            if (broadcastMode)
                res = ReqWithData(RequestType.SetBroadcastFWUpdateList, meters);
            else
                res = ReqWithData(RequestType.SetFWUpdateList, meters);
            WaitResponseTimeout = oldTimeout;
            if ((res == null) || (res is byte))
            {
                return false;
            }
            return res as List<cSetData>;
        }

        /// <summary>
        /// Raises the timeout to 120 s only when more than 10 meters are asked and the current
        /// timeout is at most 30 s. The old value is restored afterwards.
        /// </summary>
        public List<cSetData> GetFWStates(List<cSetData> meters)
        {
            int oldTimeout = WaitResponseTimeout;
            if ((meters != null) && (oldTimeout <= 30000) && (meters.Count > 10))
                WaitResponseTimeout = 120000;
            object res = ReqWithData(RequestType.GetFWUpdateStatus, meters);
            WaitResponseTimeout = oldTimeout;
            if (res == null)
                return null;
            else
                return res as List<cSetData>;
        }

        /// <summary>
        /// Returns the meter list for param, or null when there is no answer or the reply isn't a
        /// string list.
        /// </summary>
        public List<string> GetBWList(cSetData param)
        {
            object res = ReqWithData(RequestType.GetBWMeterList, param);
            if (res == null)
                return null;
            else
                return res as List<string>;
        }

        /// <summary>
        /// Needs edit rights. No answer gives Unknown; otherwise the reply is unboxed as a
        /// ResponseType.
        /// </summary>
        public ResponseType SetBlackList(cSetData param)
        {
            if ((!CanEdit))
            {
                return ResponseType.NoAccess;
            }
            object res = ReqWithData(RequestType.SetBlackMeterList, param);
            if (res == null)
                return ResponseType.Unknown;
            return (ResponseType)res;
        }

        /// <summary>
        /// Same result rules as SetBlackList.
        /// </summary>
        public ResponseType SetWhiteList(cSetData param)
        {
            if ((!CanEdit))
            {
                return ResponseType.NoAccess;
            }
            object res = ReqWithData(RequestType.SetWhiteMeterList, param);
            if (res == null)
                return ResponseType.Unknown;
            return (ResponseType)res;
        }

        /// <summary>
        /// The caller picks the request type. Only a string reply is passed back; anything else
        /// becomes "Error".
        /// </summary>
        public string SendDCImage(byte[] imageData, RequestType rt)
        {
            if ((!CanEdit))
            {
                return ResponseType.NoAccess.ToString();
            }
            object res = ReqWithData(rt, imageData);
            if (res is string)
                return res as string;
            else
                return "Error";
        }

        /// <summary>
        /// Same result rules as SetBlackList.
        /// </summary>
        public ResponseType DeleteMeterFromModemList(cSetData param)
        {
            if ((!CanEdit))
            {
                return ResponseType.NoAccess;
            }
            object res = ReqWithData(RequestType.DeleteMeterFromModemList, param);
            if (res == null)
                return ResponseType.Unknown;
            return (ResponseType)res;
        }

        /// <summary>
        /// Missing rights return a boxed ResponseType.NoAccess, not null. An error code gives null
        /// with ErrMessage set.
        /// </summary>
        public object GetFileFromDCU(cGetFile param)
        {
            if ((!CanEdit))
            {
                return ResponseType.NoAccess;
            }
            object res = ReqWithData(RequestType.GetFileFromDCU, param);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res;
        }

        /// <summary>
        /// Same rules as GetFileFromDCU: NoAccess boxed for missing rights, null for an error code.
        /// </summary>
        public object UpdateDCUConfig(cSetData param)
        {
            if ((!CanEdit))
            {
                return ResponseType.NoAccess;
            }
            object res = ReqWithData(RequestType.UpdateDCUConfig, param);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res;
        }

        /// <summary>
        /// Same rules as GetFileFromDCU, with an empty request payload.
        /// </summary>
        public object RebootDCU()
        {
            if ((!CanEdit))
                return ResponseType.NoAccess;
            object res = ReqWithoutData(RequestType.RebootDCU);
            if (res is byte)
            {
                ErrMessage = ((ResponseError)((byte)res)).ToString();
                return null;
            }
            return res;
        }

        private void WriteTestLog(bool isRead, byte[] data)
        {
        }

        private void WriteTestLogErr(bool isRead, string err)
        {
        }

        /// <summary>
        /// Static language switch for the text helpers below: "uk" and "ru" pick those texts, and
        /// any other value gives English.
        /// </summary>
        public static string LangId = "en";

        /// <summary>
        /// Labels for quality-parameter ids 1–18. Any other id gives an unknown-code text with the
        /// number, for example 25 gives "Unknown code=25" in English.
        /// </summary>
        public static string QualityParamToStr(int paramId)
        {            
            switch (paramId)
            {
                case 1:
                    if (LangId == "uk")
                        return "WA (кВт)";                    
                    if (LangId == "ru")
                        return "WA (кВт)";                    
                    return "WA (kW)";                    
                case 2:
                    if (LangId == "uk")
                        return "WB (кВт)";                    
                    if (LangId == "ru")
                        return "WB (кВт)";                    
                    return "WB (kW)";                    
                case 3:
                    if (LangId == "uk")
                        return "WC (кВт)";                    
                    if (LangId == "ru")
                        return "WC (кВт)";                    
                    return "WC (kW)";                    
                case 4:
                    if (LangId == "uk")
                        return "VAA (кВA)";                    
                    if (LangId == "ru")
                        return "VAA (кВA)";                    
                    return "VAA (kVA)";                    
                case 5:
                    if (LangId == "uk")
                        return "VAB (кВA)";                    
                    if (LangId == "ru")
                        return "VAB (кВA)";                    
                    return "VAB (kVA)";                    
                case 6:
                    if (LangId == "uk")
                        return "VAC (кВA)";                    
                    if (LangId == "ru")
                        return "VAC (кВA)";                    
                    return "VAC (kVA)";                    
                case 7:
                    if (LangId == "uk")
                        return "Частота(Гц)";                    
                    if (LangId == "ru")
                        return "Частота (Гц)";                    
                    return "Frequency (Hz)";                    
                case 8:
                    if (LangId == "uk")
                        return "Струм (фаза A)(A)";                    
                    if (LangId == "ru")
                        return "Ток (фаза A)(A)";                    
                    return "Current (Phase A)(A)";                    
                case 9:
                    if (LangId == "uk")
                        return "Струм (фаза В)(A)";                    
                    if (LangId == "ru")
                        return "Ток (фаза В)(A)";                    
                    return "Current (Phase B)(A)";                    
                case 10:
                    if (LangId == "uk")
                        return "Струм (фаза С)(A)";                    
                    if (LangId == "ru")
                        return "Ток (фаза С)(A)";                    
                    return "Current (Phase C)(A)";                    
                case 11:
                    if (LangId == "uk")
                        return "Напруга (фаза A)(В)";                    
                    if (LangId == "ru")
                        return "Напряжение (фаза A)(В)";                    
                    return "Voltage (Phase A)(V)";                    
                case 12:
                    if (LangId == "uk")
                        return "Напруга (фаза В)(В)";                    
                    if (LangId == "ru")
                        return "Напряжение (фаза В)(В)";                    
                    return "Voltage (Phase B)(V)";                    
                case 13:
                    if (LangId == "uk")
                        return "Напруга (фаза С)(В)";                    
                    if (LangId == "ru")
                        return "Напряжение (фаза С)(В)";                    
                    return "Voltage (Phase C)(V)";                    
                case 14:
                    if (LangId == "uk")
                        return "Кут (Ia, Ua)";                    
                    if (LangId == "ru")
                        return "Угол (Ia, Ua)";                    
                    return "Angle (Ia, Ua)";                    
                case 15:
                    if (LangId == "uk")
                        return "Кут (Ib, Ub)";                    
                    if (LangId == "ru")
                        return "Угол (Ib, Ub)";                    
                    return "Angle (Ib, Ub)";                    
                case 16:
                    if (LangId == "uk")
                        return "Кут (Ic, Uc)";                    
                    if (LangId == "ru")
                        return "Угол (Ic, Uc)";                    
                    return "Angle (Ic, Uc)";                    
                case 17:
                    if (LangId == "uk")
                        return "Кут (Ua, Ub)";                    
                    if (LangId == "ru")
                        return "Угол (Ua, Ub)";                    
                    return "Angle (Ua, Ub)";                    
                case 18:
                    if (LangId == "uk")
                        return "Кут (Ua, Uc)";                    
                    if (LangId == "ru")
                        return "Угол (Ua, Uc)";                    
                    return "Angle (Ua, Uc)";                    
                default:
                    if (LangId == "uk")
                        return "Невідомий код=" + paramId;
                    if (LangId == "ru")
                        return "Неизвестный код=" + paramId;
                    return "Unknown code=" + paramId;
                    
            }
        }

        /// <summary>
        /// Describes a settings key. Localized texts return directly, while English sets res and
        /// breaks to the shared return. An unrecognised key gives an empty string.
        /// </summary>
        public static string GetParamDescription(string param)
        {
            string res = string.Empty;

            switch (param)
            {
                case "DEFAULT_CONECT_CNT":
                    if (LangId == "uk")
                        return "Кількість спроб встановити з`єднання з лічильником";
                    if (LangId == "ru")
                        return "Количество попыток установить соединение со счетчиком";
                    res = "The number of attempts to establish a connection with the meter";
                    break;

                case "DEFAULT_REQUEST_DEEP":
                    if (LangId == "uk")
                        return "Глибина опитування за замовчуванням (діб)";
                    if (LangId == "ru")
                        return "Глубина опроса по умолчанию (дней)";
                    res = "The depth of the default poll (days)";
                    break;

                case "REQUSTER_LOGS_DEEP":
                    if (LangId == "uk")
                        return "Глибина зберігання лог-файлів опитувача (діб)";
                    if (LangId == "ru")
                        return "Глубина хранения лог-файлов опросчика (дней)";
                    res = "Depth requestor storage of log files (days)";
                    break;

                case "DEEP_JURNAL":
                    if (LangId == "uk")
                        return "Глибина зберігання журналів подій (діб)";
                    if (LangId == "ru")
                        return "Глубина хранения журналов событий (дней)";
                    res = "Event log storage depth (days)";
                    break;

                case "RECALC_POKAZ_GR":
                    if (LangId == "uk")
                        return "Розраховувати графік показань";
                    if (LangId == "ru")
                        return "Расчитывать график показаний";
                    res = "Calculate graph readings";
                    break;

                case "DEEP_LOG":
                    if (LangId == "uk")
                        return "Глибина зберігання лог-записів у базі даних (діб)";
                    if (LangId == "ru")
                        return "Глубина хранения лог-записей в базе данных (дней)";
                    res = "Depth log storage in database (days)";
                    break;

                case "DEEP_MULTIM":
                    if (LangId == "uk")
                        return "Глибина зберігання параметрів якості (діб)";
                    if (LangId == "ru")
                        return "Глубина хранения параметров качества (дней)";
                    res = "Depth of storage quality parameters (days)";
                    break;

                case "DEEP_AUTOREAD":
                    if (LangId == "uk")
                        return "Глибина зберігання показань на початок доби (діб)";
                    if (LangId == "ru")
                        return "Глубина хранения показаний на начало суток (дней)";
                    res = "Depth of storage billing profile (days)";
                    break;

                case "SAVE_BILLING":
                    if (LangId == "uk")
                        return "Не видаляти поточні показники";
                    if (LangId == "ru")
                        return "Не удалять текущие показания";
                    res = "Do not delete the current reading";
                    break;

                case "DEEP_GR_QUAL":
                    if (LangId == "uk")
                        return "Глибина зберігання графіка параметрів якості (діб)";
                    if (LangId == "ru")
                        return "Глубина хранения графика параметров качества (дней)";
                    res = "Depth of the graph storage quality parameters (days)";
                    break;

                case "DEEP_GR_TECH":
                    if (LangId == "uk")
                        return "Глибина зберігання графіка навантаження (діб)";
                    if (LangId == "ru")
                        return "Глубина хранения графика нагрузки (дней)";
                    res = "Depth of storage load profile (days)";
                    break;

            }
            return res;
        }
    }
}
