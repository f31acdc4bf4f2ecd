/*
 * Client side of a framed TCP request/response protocol. Request objects are serialized with
 * BinaryFormatter, and CreateRequest wraps them in a header (request type, protocol version,
 * payload length) followed by a 7-bit XOR checksum before they are written to the stream opened by
 * Connect. WaitResponse polls that stream, reassembles one response frame and checks its checksum.
 * GetResponseObject then turns the frame into an error code, a bare response type or a
 * deserialized object whose types MessageBinder restricts. Connect must succeed before any
 * request; the public request methods report failure by returning null or a fallback value, and
 * most leave the reason in ErrMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TelnoVik
{
  #region ENUMS
  public enum Operation
  {
    None = 0,
    Create = 1,
    Update = 2,
    Delete = 3
  }

  /// <summary>
  /// Each value is written as the first byte of a request frame by CreateRequest, so values must
  /// stay within 0..255.
  /// </summary>
  public enum RequestType
  {
    Unknown = 0,
    Version = 1,
    Autoread = 2, // показания на начало суток
    Profile = 3,
    Multim = 4,
    Events = 5,
    CloseConnection = 10,
    QualityParams = 11, //Параметры качества
    Meters = 12,
    Ports = 13,
    MetersExec = 14,
    PortsExec = 15,
    Controllers = 17,
    ControllersExec = 18,
    
    GetMeterTime = 19,
    GetRelayState = 20,
    SetRelayState = 21,
    GetDCTime = 22,
    SetMeterTime = 23,
    SetDCTime = 24,

    ReadAutoread = 25,
    ReadProfile = 26,
    ReadQualityParams = 27,
    ReadJournal = 28,
    GetMeterUserString = 29,
    SetMeterUserString = 30,

    GetDCParameters = 31,
    SetDCParameters = 32,

    GetControllerParams = 33,
    SetControllerParamsOrCmd = 34,
    GetDcSwVersion = 35,
    GetDcSettings = 36,
    SetDcSettings = 37,
    PlcPing = 38,

    DLMSData = 126
  }

  /// <summary>
  /// The first byte of a response frame is read as this type. OK and Normal both equal 6, so either
  /// name matches a success response. Error (255) makes GetResponseObject return the first payload
  /// byte as a code instead of deserializing.
  /// </summary>
  public enum ResponseType
  {
    Unknown = 0,
    Version = 1,
    Autoread = 2, // показания на начало суток
    Profile = 3,
    Multim = 4,
    Events = 5,
    OK = 6,
    Normal = 6, //возвращается команда успешного выполнения запроса
    MeterTime = 7,
    RelayState = 8,
    CloseConnection = 10,    
    QualityParams = 11, // возвращается список параметров качества
    Meters = 12,
    Ports = 13,
    Controllers = 14,
    DCTime = 15,
    MeterUserString = 16,
    DCParameters = 17,
    ControllerParams = 18,
    DcSwVersion = 19,
    DcSettings = 20,

    DLMSData = 126,
    Error = 255
  }

  /// <summary>
  /// Values arrive as the first payload byte of an Error response. The typed request methods cast
  /// that byte to this enum and store its name in ErrMessage, so a byte with no member here shows
  /// up as its plain number.
  /// </summary>
  public enum ResponseError
  {
    None = 0, //Нет ошибки
    WrongInterval = 1, //неправильно задан интервал
    FiderNotFound = 2,//указанный граф не найден
    Exception = 3,
    ReadMeterError = 4,
    ReadMeterHandshakeError = 5,
    ReadMeterUnknownCommand = 6,
    IncorrectCommandParameters = 7,
    PortIsBusy = 8,
    ReadMetersCntError = 9,
    ReadMetersListError = 10,
    AutoAddMetersError = 11,
    ER_DEVICE_NOT_BUSORDER = 12,

    UnsupportedVersion = 253,
    UnknownCommand = 254,
    Error = 255  //шибка выполнения запроса
  }

  //типы параметров качества
  public enum eQualityParamType
  {
    /// <summary>
    /// Instant through Maximums take the implicit values 0 to 3; All is set apart at 0xff.
    /// </summary>
    Instant, // моментальное значение параметра
    Minimums, // минимум
    Averages, // среднее
    Maximums, // максимум
    All = 0xff
  }

  //Список доступных параметров качества
  public enum eQualityParam
  {
    /// <summary>
    /// Codes 1 to 18 match the cases in QualityParamToStr, which gives each one a display label and
    /// unit.
    /// </summary>
    Unknown = 0,
    WA = 1,
    WB = 2,
    WC = 3,
    VAA = 4,
    VAB = 5,
    VAC = 6,
    Frequency = 7,
    CurrentPhaseA = 8,
    CurrentPhaseB = 9,
    CurrentPhaseC = 10,
    VoltagePhaseA = 11,
    VoltagePhaseB = 12,
    VoltagePhaseC = 13,
    AngleIAUA = 14,
    AngleIBUB = 15,
    AngleICUC = 16,
    AngleUAUB = 17,
    AngleUAUC = 18
  }

  /// <summary>
  /// Members carry ASCII character codes. METER_EC_1F and METER_EC_3F share the values of
  /// ECO_Torgrids and ECO_LEB, and METER_EC_H1 is 'H', i.e. 72.
  /// </summary>
  public enum eMeterType
  {
    ECO_UNKNOWN = 0,
    ECO_Torgrids = 'C', // = 67
    ECO_LEB = 'D', //68
    METER_EC_1F = ECO_Torgrids,
    METER_EC_3F = ECO_LEB,
    METER_EC_H1 = 'H',
  }

  public enum eControllerType
  {
    PLC_Controller = '=', // = 61
  }

  /// <summary>
  /// Only PLC_ClearTable has an explicit value; the rest follow in order, so PLC_LeaveNetwork is 2
  /// and StartAutoNewMetersAdding is 5.
  /// </summary>
  public enum eControllerCommand {
    PLC_ClearTable = 1,
    PLC_LeaveNetwork,
    PLC_ClearTableAndLeaveNetwork,

    ReadMetersTable,
    StartAutoNewMetersAdding
  }
  #endregion

  /// <summary>
  /// Reads only the types the messages carry: this library's own, the plain values and the lists
  /// and nullables of them; any other type is refused.
  /// </summary>
  class MessageBinder : SerializationBinder
  {
    /// <summary>
    /// The formatter passes the assembly and type names found in the stream. The type is resolved
    /// through Type.GetType and refused with a SerializationException when it cannot be found or
    /// Admits rejects it, which aborts the whole deserialization.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName)
    {
      Type t = Type.GetType(typeName + ", " + assemblyName);
      if (t == null || !Admits(t))
        throw new SerializationException("Type not allowed: " + typeName);
      return t;
    }

    static bool Admits(Type t)
    {
      // Generic types pass only if they are List<> or Nullable<> and every type argument passes in
      // turn. For example, List<DateTime?> is admitted, while a Dictionary is refused even when
      // its arguments would pass.
      if (t.IsGenericType)
        return (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Nullable<>)) && t.GetGenericArguments().All(Admits);
      // Non-generic types pass when they are declared in the same assembly as this binder, or when
      // they are primitive, DateTime or string; that assembly check is what lets this library's
      // enums and message classes through.
      return t.Assembly == typeof(MessageBinder).Assembly || t.IsPrimitive || t == typeof(DateTime) || t == typeof(string);
    }
  }

  public class Protocol
  {
    #region CONSTANTS
    /// <summary>
    /// Request header: type byte, protocol version byte and a four-byte payload length. The
    /// trailing checksum byte is not counted here.
    /// </summary>
    public const byte RequestHeaderSize = 6;  // замено на 6, так как добавилась версия протокола
    /// <summary>
    /// The response header has no version byte: just the type byte and the four-byte payload
    /// length.
    /// </summary>
    public const byte ResponseHeaderSize = 5;
    #endregion

    #region STATIC FIELDS
    /// <summary>
    /// Written as the second byte of every request. Because it is a public static field, a change
    /// applies to every connection at once.
    /// </summary>
    public static byte Version = 100;
    private static DateTime EmptyDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
    /// <summary>
    /// Both timeouts are in milliseconds and static but exposed through instance properties, so
    /// setting them on one Protocol changes them for every instance.
    /// </summary>
    private static int _waitResponseTimeout = 10000;
    private static int _waitResponseMeterTimeout = 60000;
    #endregion

    #region NON-STATIC FIELDS
    /// <summary>
    /// Set by Connect and cleared on a failed Connect or on Close. ns is the stream taken from it;
    /// requests are written to it and responses read from it.
    /// </summary>
    private TcpClient client = null;
    private NetworkStream ns = null;

    /// <summary>
    /// Holds the message of the last failure. Calls that succeed leave it unchanged, so it may
    /// describe an earlier call.
    /// </summary>
    public string ErrMessage = "";
    #endregion

    #region PROPERTIES
    public int WaitResponseTimeout
    {
      get { return _waitResponseTimeout; }
      // Negative values are ignored and the previous timeout kept. Zero is accepted and makes
      // WaitResponse give up without waiting.
      set { if (value >= 0) _waitResponseTimeout = value; }
    }

    public int WaitResponseMeterTimeout
    {
      get { return _waitResponseMeterTimeout; }
      // Same rule as WaitResponseTimeout; this limit is the one SendRequestMeter passes to
      // WaitResponse.
      set { if (value >= 0) _waitResponseMeterTimeout = value; }
    }
    #endregion

    #region CTOR/DTOR
    #endregion

    #region METHODS

    /// <summary>
    /// Socket.Connected only reflects the last operation, so a zero-byte send in non-blocking mode
    /// probes the link. Success or WSAEWOULDBLOCK counts as connected; any other error, or a
    /// missing client or socket, returns false. The original blocking mode is restored in finally
    /// so later reads and writes on ns block as before.
    /// </summary>
    public bool IsConnected()
    {
      try
      {
        if ((client != null) && (client.Client != null) && client.Client.Connected)
        {
          bool blockingState = client.Client.Blocking;
          try
          {
            byte [] tmp = new byte[1];

            client.Client.Blocking = false;
            client.Client.Send(tmp, 0, SocketFlags.None);            
          }
          catch (SocketException e)
          {
            // 10035 == WSAEWOULDBLOCK
            if (!e.NativeErrorCode.Equals(10035))            
                throw;            
          }
          finally
          {
            client.Client.Blocking = blockingState;
          }

          return true;
        }
        else
          return false;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Returns true at once when the current client still passes IsConnected. Otherwise a
    /// previously used client is closed and replaced, because a closed TcpClient cannot connect
    /// again, and a new connection is made. On failure client and ns are set to null and the
    /// exception message goes to ErrMessage.
    /// </summary>
    public bool Connect(string addr, int port)
    {
      bool useExistingTcpClient = (client != null);

      // A fresh client is not connected, so IsConnected below returns false and the connect path
      // runs.
      if (!useExistingTcpClient)
        client = new TcpClient();

      if (IsConnected())
        return true;
      else
      {
        try
        {
          if (useExistingTcpClient)
          {
            try
            {
              client.Client.Close();
              client.Close();
              client = new TcpClient();
            }
            catch   {
            }
          }

          client.Connect(addr, port);
          ns = client.GetStream();
          // Both stream timeouts take the general response limit. This bounds each blocking Read
          // and Write even for meter requests, whose overall wait in WaitResponse is longer.
          ns.ReadTimeout = WaitResponseTimeout;
          ns.WriteTimeout = WaitResponseTimeout;
          return true;
        }
        catch (Exception e)
        {
          client = null;
          ns = null;
          ErrMessage = e.Message;
          return false;
        }
      }
    }

    /// <summary>
    /// Closes the socket and the client, ignoring errors, and drops the reference so the next
    /// Connect builds a new client.
    /// </summary>
    public void Close()
    {
      if (client == null)
        return;

      try
      {
        client.Client.Close();
        client.Close();
      }
      catch { }

      client = null;
    }

    #region Send requests
    public byte[] SendRequest(RequestType tp, byte[] data)
    {
      return SendRequest(tp, data, WaitResponseTimeout);
    }

    /// <summary>
    /// Same as SendRequest, but waits up to WaitResponseMeterTimeout for the answer.
    /// </summary>
    public byte[] SendRequestMeter(RequestType tp, byte[] data)
    {
      return SendRequest(tp, data, WaitResponseMeterTimeout);
    }

    /// <summary>
    /// Frames data with CreateRequest, writes it and waits for one response frame. Returns the
    /// complete frame (header, payload, checksum) or null. A missing connection returns null
    /// without touching ErrMessage; a write failure stores its message there.
    /// </summary>
    public byte[] SendRequest(RequestType tp, byte[] data, int waitDataTimeout)
    {
      if (!IsConnected())
        return null;

      try
      {
        byte[] request = CreateRequest(tp, data);
        ns.Write(request, 0, request.Length);
        WriteTestLog(false, request);

        byte[] result = WaitResponse(waitDataTimeout);

        return result;
      }
      catch (Exception e)
      {
        ErrMessage = e.Message;
        WriteTestLogErr(false, ErrMessage);
        return null;
      }
    }

    /// <summary>
    /// Polls the stream every 20 ms until data arrives or waitTimeout milliseconds pass, then reads
    /// one frame. One start time bounds both the wait for data and the body read, so a slow body
    /// uses up the same budget. Returns the whole frame, or null on timeout, lost connection or
    /// checksum mismatch; ErrMessage is set in every case except a lost connection.
    /// </summary>
    public byte[] WaitResponse(int waitTimeout)
    {
      try
      {
        byte[] header = new byte[ResponseHeaderSize];
        byte[] rslt = null;
        DateTime start = DateTime.Now;
        bool hadTimeout = true;
        while ((DateTime.Now - start).TotalMilliseconds < waitTimeout)
        {
          if (!IsConnected())
            return null;

          if (ns.DataAvailable)
          {
            int hdrRead = 0;
            // The header is read in a loop because one Read may return fewer bytes than asked for.
            // A zero-byte read means the peer closed the stream and is reported as a timeout.
            while (hdrRead < ResponseHeaderSize)
            {
              int n = ns.Read(header, hdrRead, ResponseHeaderSize - hdrRead);
              if (n <= 0)
                throw new Exception("Read timeout");
              hdrRead += n;
            }
            hadTimeout = false;
            // Bytes 1..4 hold the payload length in BitConverter byte order, and one is added for
            // the checksum byte. Example: a length field of 20 gives datalen 21 and a buffer of 5
            // + 21 = 26 bytes.
            int datalen = BitConverter.ToInt32(header, 1) + 1;
            rslt = new byte[ResponseHeaderSize + datalen];
            // The body is read into the frame buffer after the header slot; that slot stays empty
            // until the Array.Copy below.
            int start_Data_Idx = ResponseHeaderSize;
            int totalReceived = 0;
            int leftDataLen = datalen;
            while ((DateTime.Now - start).TotalMilliseconds < waitTimeout)
            {
              if (ns.DataAvailable)
              {
                int curReceived = ns.Read(rslt, start_Data_Idx, leftDataLen);
                totalReceived += curReceived;
                // Reads never return more than the count asked for, so covering what is left means
                // the frame is complete. Otherwise the write offset moves forward and the
                // remaining count shrinks by the bytes received.
                if (curReceived >= leftDataLen)
                {
                  break;
                }
                else
                {
                   start_Data_Idx += curReceived;
                   leftDataLen -= curReceived;
                }
              }
              else
                System.Threading.Thread.Sleep(20);
            }
            // If the shared deadline passed mid-body, the partial frame is discarded and reported
            // as a timeout.
            if (totalReceived < datalen)
            {
              throw new Exception("Read timeout");
            }
            // The header was read into its own buffer, so it is copied to the front of the frame
            // before the checksum check, which covers header and payload.
            Array.Copy(header, rslt, ResponseHeaderSize);
            // The last byte is the checksum and is compared with GetCRC over every byte before it.
            bool correct = IsCorrectCrc(rslt, rslt[rslt.Length - 1], 0, rslt.Length - 1);
            if (!correct)
            {
              WriteTestLog(true, rslt);
              throw new Exception("CRC error");
            }
            break;
          }
          else
            System.Threading.Thread.Sleep(20);
        }

        // With no frame and hadTimeout still true, the loop ran out of time before any data became
        // available.
        if (rslt != null)
          WriteTestLog(true, rslt);
        else if (hadTimeout)
          throw new Exception("Read timeout");

        return rslt;
      }
      catch (Exception e)
      {
        ErrMessage = e.Message;
        WriteTestLogErr(true, ErrMessage);
        return null;
      }
    }
    #endregion


    /// <summary>
    /// Sends an empty payload, so the frame is just header plus checksum, and decodes any reply
    /// with GetResponseObject. Null means no frame came back.
    /// </summary>
    private object ReqWithoutData(RequestType rt)
    {
      byte[] responseData = SendRequest(rt, new byte[] { });
      if (responseData == null)
        return null;

      return GetResponseObject(responseData);
    }

    /// <summary>
    /// Values of dr above 4 are lowered by 6 before sending: 7 becomes 1 and 5 becomes -1, while 4
    /// and below pass unchanged. The object is changed in place, so the caller's object keeps the
    /// lowered value after the call.
    /// </summary>
    private void updateQDirection(cGetData getdata)
    {
      if (getdata.dr > 4)
        getdata.dr -= 6;
    }

    /// <summary>
    /// The dr adjustment runs before serialization, and waitMeter selects the meter timeout. The
    /// result is whatever GetResponseObject gives: a byte error code, a bare ResponseType, a
    /// deserialized object, or null when no frame came back.
    /// </summary>
    private object ReqWithData(RequestType rt, cGetData getdata, bool waitMeter)
    {
      updateQDirection(getdata);
      byte[] reqData = ClassToByteArray(getdata);
      byte[] responseData;
      if (waitMeter)
        responseData = SendRequestMeter(rt, reqData);
      else
        responseData = SendRequest(rt, reqData);

      if (responseData == null)
        return null;

      return GetResponseObject(responseData);
    }

    /// <summary>
    /// Same path for cSetData, but without the dr adjustment applied to cGetData.
    /// </summary>
    private object ReqWithData(RequestType rt, cSetData getdata, bool waitMeter)
    {
      byte[] reqData = ClassToByteArray(getdata);
      byte[] responseData;
      if (waitMeter)
        responseData = SendRequestMeter(rt, reqData);
      else
        responseData = SendRequest(rt, reqData);

      if (responseData == null)
        return null;

      return GetResponseObject(responseData);
    }

    /// <summary>
    /// Serializes any object, such as a DateTime, string or list, and always uses the general
    /// timeout.
    /// </summary>
    private object ReqWithData(RequestType rt, object data)
    {
      byte[] reqData = ClassToByteArray(data);
      byte[] responseData = SendRequest(rt, reqData);
      if (responseData == null)
        return null;

      return GetResponseObject(responseData);
    }

    private object ReqWithData(RequestType rt, cGetData getdata)
    {
      return ReqWithData(rt, getdata, false);
    }

    /// <summary>
    /// Serializes with no binder. The receiving side resolves the types by the assembly and type
    /// names written into the stream.
    /// </summary>
    public static byte[] ClassToByteArray(object sObj)
    {
      MemoryStream ms = new MemoryStream();
      BinaryFormatter bf = new BinaryFormatter();

      bf.Serialize(ms, sObj);

      return ms.ToArray();
    }

    /// <summary>
    /// Deserializes with MessageBinder attached, so a payload naming a refused type throws
    /// SerializationException. ReqWithData does not catch it, so it reaches the caller of the
    /// request method.
    /// </summary>
    public static object ByteArrayToClass(byte[] arr)
    {
      MemoryStream ms = new MemoryStream(arr);
      BinaryFormatter bf = new BinaryFormatter { Binder = new MessageBinder() };

      return bf.Deserialize(ms);
    }

    /// <summary>
    /// Copies the len bytes starting at start; callers use this to strip the frame header and the
    /// trailing checksum before deserializing.
    /// </summary>
    public static object ByteArrayToClass(byte[] arr, int start, int len)
    {
      byte[] resArr = new byte[len];
      Array.Copy(arr, start, resArr, 0, len);
      return ByteArrayToClass(resArr);
    }

    public static string Base64Encode(byte[] plainTextBytes) 
    {
        return System.Convert.ToBase64String(plainTextBytes);
    }

    public static byte[] Base64Decode(string base64EncodedData) 
    {
        return System.Convert.FromBase64String(base64EncodedData);
    }
    #endregion

    #region STATIC METHODS
    public static byte GetCRC(byte[] data)
    {
      return GetCRC(data, 0, data.Length);
    }

    /// <summary>
    /// XORs the bytes and clears the top bit after each step, so the result is always 0..127.
    /// Example: bytes 0x81 then 0x03 give 0x81 &amp; 0x7F = 0x01, then 0x01 ^ 0x03 = 0x02. An empty
    /// range gives 0.
    /// </summary>
    public static byte GetCRC(byte[] data, int startIdx, int length)
    {
      byte res = 0;
      for (int i = startIdx; i < startIdx + length; i++)
      {
        res ^= data[i];
        res &= 0x7F;
      }
      return res;
    }

    /// <summary>
    /// A needCRC above 127 can never match, because GetCRC always clears the top bit.
    /// </summary>
    public static bool IsCorrectCrc(byte[] data, byte needCRC, int startIdx, int length)
    {
      return (needCRC == GetCRC(data, startIdx, length));
    }

    public static bool IsCorrectCrc(byte[] data, byte needCRC)
    {
      return IsCorrectCrc(data, needCRC, 0, data.Length);
    }

    /// <summary>
    /// Reads data.Length, so data must not be null here, unlike CreateResponse.
    /// </summary>
    public static byte[] CreateRequest(RequestType tp, byte[] data)
    {
      return CreateRequest(tp, data, 0, data.Length);
    }

    /// <summary>
    /// Builds the type byte, Version, the four-byte length, the payload, and a checksum over every
    /// byte before it. Example: three payload bytes give 6 + 3 + 1 = 10 bytes with the checksum at
    /// index 9. A zero datalen leaves the payload empty.
    /// </summary>
    public static byte[] CreateRequest(RequestType tp, byte[] data, int start, int datalen)
    {      
      int reqLen = RequestHeaderSize + datalen + 1;
      byte[] request = new byte[reqLen];

      int cur = 0;
      request[cur++] = (byte)tp;
      request[cur++] = Version;
      BitConverter.GetBytes((Int32)datalen).CopyTo(request, cur); cur += 4;
      if (datalen > 0 && data != null)
        Array.Copy(data, start, request, cur, datalen);
      request[reqLen - 1] = GetCRC(request, 0, reqLen - 1);

      return request;
    }

    /// <summary>
    /// A null data array gives a frame with no payload.
    /// </summary>
    public static byte[] CreateResponse(ResponseType tp, byte[] data)
    {
      return CreateResponse(tp, data, 0, data != null ? data.Length : 0);
    }

    /// <summary>
    /// Same layout as a request minus the version byte, so the length sits at bytes 1..4, where
    /// WaitResponse reads it. Example: an empty payload gives a six-byte frame.
    /// </summary>
    public static byte[] CreateResponse(ResponseType tp, byte[] data, int start, int datalen)
    {      
      int reqLen = ResponseHeaderSize + datalen + 1;
      byte[] request = new byte[reqLen];      

      int cur = 0;
      request[cur++] = (byte)tp;
      BitConverter.GetBytes((Int32)datalen).CopyTo(request, cur); cur += 4;
      if (datalen > 0 && data != null)
        Array.Copy(data, start, request, cur, datalen);
      request[reqLen - 1] = GetCRC(request, 0, reqLen - 1);

      return request;
    }

    /// <summary>
    /// Error frames yield their first payload byte boxed as byte, which callers test with 'is byte'
    /// and read as ResponseError. A frame of exactly header plus checksum has no payload and yields
    /// its type as a boxed ResponseType. Any other frame is deserialized from the bytes between
    /// header and checksum.
    /// </summary>
    public static object GetResponseObject(byte[] responseData)
    {
      if (responseData[0] == (byte)ResponseType.Error)
        return responseData[ResponseHeaderSize];

      if (responseData.Length == ResponseHeaderSize + 1)
        return (ResponseType)responseData[0];

      return ByteArrayToClass(responseData, ResponseHeaderSize, responseData.Length - ResponseHeaderSize - 1);
    }

    /// <summary>
    /// Strips the six-byte request header and the checksum byte, then deserializes the rest.
    /// </summary>
    public static object GetRequestObject(byte[] requestData)
    {
      return ByteArrayToClass(requestData, RequestHeaderSize, requestData.Length - RequestHeaderSize - 1);
    }

    /// <summary>
    /// The getters below share one pattern: a byte result is an error code whose enum name goes
    /// into ErrMessage, and null is returned. Any other result is cast with 'as', so a bare
    /// ResponseType or an unexpected type also gives null.
    /// </summary>
    public cAutoreadList GetMeterReadings(cGetData getdata)
    {
      object rslt = ReqWithData(RequestType.ReadAutoread, getdata, true);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as cAutoreadList;
    }

    public cProfileList GetMeterProfile(cGetData getdata)
    {
      object rslt = ReqWithData(RequestType.ReadProfile, getdata, true);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as cProfileList;
    }

    public cQualityParamsList GetMeterQualityParams(cGetData getdata)
    {
      object rslt = ReqWithData(RequestType.ReadQualityParams, getdata, true);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as cQualityParamsList;
    }

    public cEventsList GetMeterJournal(cGetData getdata)
    {
        object rslt = ReqWithData(RequestType.ReadJournal, getdata, true);
        if (rslt is byte)
        {
            ErrMessage = ((ResponseError)(byte)rslt).ToString();
            return null;
        }
        return rslt as cEventsList;
    }

    public string GetMeterUserString(cGetData getdata)
    {
    	// The meter user string calls use the meter timeout, like the meter reads above.
    	object rslt = ReqWithData(RequestType.GetMeterUserString, getdata, true);
    	if (rslt is byte) {
    		ErrMessage = ((ResponseError)(byte)rslt).ToString();
    		return null;
    	}
    	return rslt as string;
    }

    public string SetMeterUserString(cSetData setdata)
    {
    	object rslt = ReqWithData(RequestType.SetMeterUserString, setdata, true);
    	if (rslt is byte) {
    		ErrMessage = ((ResponseError)(byte)rslt).ToString();
    		return null;
    	}
    	return rslt as string;
    }

    /// <summary>
    /// The list getters from here on use the general timeout rather than the meter one.
    /// </summary>
    public cAutoreadList GetAutoreadList(cGetData getdata)
    {
      object rslt = ReqWithData(RequestType.Autoread, getdata);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as cAutoreadList;
    }

    public cProfileList GetProfileList(cGetData getdata)
    {
      object rslt = ReqWithData(RequestType.Profile, getdata);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as cProfileList;
    }

    public cEventsList GetEventsList(cGetData getdata)
    {
      object rslt = ReqWithData(RequestType.Events, getdata);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as cEventsList;
    }

    public cQualityParamsList GetQualityParamsList(cGetData getdata)
    {
      object rslt = ReqWithData(RequestType.QualityParams, getdata);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as cQualityParamsList;
    }

    /// <summary>
    /// Error codes are not reported here: a byte result fails the 'as' cast and gives null with
    /// ErrMessage unchanged.
    /// </summary>
    public List<cMeter> GetMetersList()
    {
      return ReqWithoutData(RequestType.Meters) as List<cMeter>;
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
    /// Returns the response frame's type byte, so an Error response comes back as
    /// ResponseType.Error without its code. A failed exchange gives Unknown.
    /// </summary>
    public ResponseType ExecMeters(List<cMeter> meters)
    {
      byte[] reqData = ClassToByteArray(meters);
      byte[] responseData = SendRequest(RequestType.MetersExec, reqData);
      if (responseData == null)
        return ResponseType.Unknown;
      return (ResponseType)responseData[0];
    }

    public ResponseType ExecPorts(List<cPort> ports)
    {
      byte[] reqData = ClassToByteArray(ports);
      byte[] responseData = SendRequest(RequestType.PortsExec, reqData);
      if (responseData == null)
        return ResponseType.Unknown;
      return (ResponseType)responseData[0];
    }

    public ResponseType ExecControllers(List<cController> controller)
    {
      byte[] reqData = ClassToByteArray(controller);
      byte[] responseData = SendRequest(RequestType.ControllersExec, reqData);
      if (responseData == null)
        return ResponseType.Unknown;
      return (ResponseType)responseData[0];
    }

    public DateTime? GetMeterTime(cGetData meter)
    {
	  object rslt = ReqWithData(RequestType.GetMeterTime, meter, true);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      // 'as DateTime?' turns a bare OK response, or any payload that is not a DateTime, into null.
      return rslt as DateTime?;
    }

    public DateTime? SetMeterTime(cSetData meter)
    {
      object rslt = ReqWithData(RequestType.SetMeterTime, meter, true);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as DateTime?;
    }

    public string GetDcSwVersion()
    {
      object rslt = ReqWithoutData(RequestType.GetDcSwVersion);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      // A hard cast: a payload of another type throws InvalidCastException, while a null result
      // passes through as null.
      return (string)rslt;
    }

    public cDCSettings GetDcSettings(string param)
    {
      object rslt = ReqWithData(RequestType.GetDcSettings, param);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      // Hard cast, as in GetDcSwVersion.
      return (cDCSettings)rslt;
    }

    /// <summary>
    /// Any result that is not a byte, whatever its content, is reported as Normal.
    /// </summary>
    public ResponseType SetDcSettings(cDCSettings settings)
    {
      object rslt = ReqWithData(RequestType.SetDcSettings, settings);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return ResponseType.Error;
      }
      return ResponseType.Normal;
    }

    public DateTime? GetDcTime()
    {
      object rslt = ReqWithoutData(RequestType.GetDCTime);
      if (rslt == null)
        return null;
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;        
      }
      return rslt as DateTime?;
    }

    public ResponseType SetDcTime(DateTime newTime)
    {
      // A payload-less reply arrives from GetResponseObject as a boxed ResponseType, which the
      // final cast returns. Null means no frame arrived.
      object rslt = ReqWithData(RequestType.SetDCTime, newTime);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return ResponseType.Error;
      }
      if (rslt == null)
        return ResponseType.Unknown;
      return (ResponseType)rslt;
    }

    public List<cParameter> GetDcParameters()
    {
      object rslt = ReqWithoutData(RequestType.GetDCParameters);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return rslt as List<cParameter>;
    }

    public ResponseType SetDcParameters(List<cParameter> p)
    {
      object rslt = ReqWithData(RequestType.SetDCParameters, p);
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return ResponseType.Error;
      }
      if (rslt == null)
        return ResponseType.Unknown;
      return (ResponseType)rslt;
    }

    /// <summary>
    /// Null is checked before the byte test. Unboxing to bool needs a bool payload; any other
    /// object, including a bare ResponseType, throws InvalidCastException.
    /// </summary>
    public bool? GetMeterRelayState(cGetData meter)
    {
      object rslt = ReqWithData(RequestType.GetRelayState, meter, true);
      if (rslt == null)
        return null;
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return (bool)rslt;
    }

    public bool? SetMeterRelayState(cSetData meter)
    {
      object rslt = ReqWithData(RequestType.SetRelayState, meter, true);
      if (rslt == null)
        return null;
      if (rslt is byte)
      {
        ErrMessage = ((ResponseError)(byte)rslt).ToString();
        return null;
      }
      return (bool)rslt;
    }

    public List<cParameter> GetControllerParams(cGetData controller)
    {
      object res = ReqWithData(RequestType.GetControllerParams, controller, true);
      if (res is byte)
      {
        ErrMessage = ((ResponseError)(byte)res).ToString();
        return null;
      }
      return res as List<cParameter>;
    }

    /// <summary>
    /// Uses the meter timeout and returns the decoded object as is, which may be a ResponseType for
    /// a payload-less answer. Error codes go to ErrMessage and give null.
    /// </summary>
    public object SetControllerParamsOrCmd(cSetData setRequest)
    {
      byte[] reqData = ClassToByteArray(setRequest);
      byte[] responseData = SendRequestMeter(RequestType.SetControllerParamsOrCmd, reqData);  
      if (responseData == null)
        return null;

      object res = GetResponseObject(responseData);
      if (res is byte)
      {
        ErrMessage = ((ResponseError)(byte)res).ToString();
        return null;
      }
      return res;
    }

    /// <summary>
    /// Serializes the meter object as the payload of a DLMSData request. The reply is returned when
    /// its payload deserializes to a byte array; otherwise the result is null, including for error
    /// responses, since a boxed byte is not a byte[].
    /// </summary>
    public byte[] SendDLMSData(cGetData meter, byte[] data) 
    {
      byte[] reqData = ClassToByteArray(meter);
      byte[] responseData = SendRequest(RequestType.DLMSData, reqData);
      if (responseData == null)
        return null;
      return GetResponseObject(responseData) as byte[];
    }

    private void WriteTestLog(bool isRead, byte[] data) {
    }

    private void WriteTestLogErr(bool isRead, string err) {
    }

    /// <summary>
    /// Gives labels with units for the eQualityParam codes. Any other code, including 0, gives
    /// "Unknown code=" followed by the number.
    /// </summary>
    public static string QualityParamToStr(int paramId)
    {
      switch(paramId)
      {
        case 1:
          return "WA (kW)";
        case 2:
          return "WB (kW)";
        case 3:
          return "WC (kW)";
        case 4:
          return "VAA (kVA)";
        case 5:
          return "VAB (kVA)";
        case 6:
          return "VAC (kVA)";
        case 7:
          return "Frequency (Hz)";
        case 8:
          return "Current (Phase A) (A)";
        case 9:
          return "Current (Phase B) (A)";
        case 10:
          return "Current (Phase C) (A)";
        case 11:
          return "Voltage (Phase A) (V)";
        case 12:
          return "Voltage (Phase B) (V)";
        case 13:
          return "Voltage (Phase C) (V)";
        case 14:
          return "Angle (Ia, Ua)";
        case 15:
          return "Angle (Ib, Ub)";
        case 16:
          return "Angle (Ic, Uc)";
        case 17:
          return "Angle (Ua, Ub)";
        case 18:
          return "Angle (Ua, Uc)";
        default:
          return "Unknown code=" + paramId;
      }
    }

    /// <summary>
    /// Maps a settings key to its Russian description. An unknown key or null returns an empty
    /// string.
    /// </summary>
    public static string GetParamDescription(string param)
    {
      string res = string.Empty;
      switch (param)
      {
        case "DEFAULT_CONECT_CNT":
          res = "Количество попыток установить связь со счетчиком";
          break;
        case "DEFAULT_REQUEST_DEEP":
          res = "Глубина опроса по умолчанию";
          break;
        case "REQUSTER_LOGS_DEEP":
          res = "Глубина хранения лог-файлов опросчика";
          break;
        case "DEEP_JURNAL":
          res = "Глубина хранения журнала событий (дни)";
          break;
        case "RECALC_POKAZ_GR":
          res = "Расчитывать график показаний";
          break;
        case "DEEP_LOG":
          res = "Глубина хранения лога работы системы (дни)";
          break;
        case "DEEP_MULTIM":
          res = "Глубина хранения параметров качества (дни)";
          break;
        case "DEEP_AUTOREAD":
          res = "Глубина хранения показаний на начало суток (дни)";
          break;
        case "SAVE_BILLING":
          res = "Не удалять текущие показания";
          break;
        case "DEEP_GR_QUAL":
          res = "Глубина хранения графика параметров качества (дни)";
          break;
        case "DEEP_GR_TECH":
          res = "Глубина хранения технического графика (дни)";
          break;         
      }

      return res;
    }

    #endregion    
  }
}
