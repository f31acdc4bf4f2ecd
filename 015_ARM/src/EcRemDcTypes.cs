/*
 * Declares the byte codes of a remote request protocol as three enums nested in ecRemote: request
 * kinds, response error codes and response kinds. DLMSData is 0x7E in both the request and
 * response enums. Error is 0xFF in both the error and response enums.
 */
namespace ARM
{
	public abstract class ecRemote
  {
    public enum RequestType
    {
      Unknown = 0x00,
      GetMeterTime = 0x13,
      GetRelayState = 0x14,
      SetRelayState = 0x15,
      SetMeterTime = 0x17,
      GetMeterUserString = 0x1D,
      SetMeterUserString = 0x1E,
      GetMeterParams = 0x1F,
      SetMeterParams = 0x20,
      ExecAlarm = 0x21,
      GetEnergyParam = 0x22,
      SetTU = 0x23,
      DLMSData = 0x7E
    }

    public enum ResponseError
    {
      None = 0x00,
      WrongInterval = 0x01,
      FiderNotFound = 0x02,
      Exception = 0x03,
      ReadMeterError = 0x04,
      ReadMeterHandshakeError = 0x05,
      ReadMeterUnknownCommand = 0x06,
      IncorrectCommandParameters = 0x07,
      PortIsBusy = 0x08,
      UnsupportedVersion = 0xFD,
      UnknownCommand = 0xFE,
      Error = 0xFF
    }

    public enum ResponseType
    {
      Unknown = 0x00,
      Normal = 0x06,
      MeterTime = 0x07,
      RelayState = 0x08,
      CloseConnection = 0x0A,
      MeterUserString = 0x10,
      DLMSData = 0x7E,
      Error = 0xFF
    }
  }
}
