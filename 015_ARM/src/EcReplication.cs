using System;
using ARM.Properties;

namespace ARM
{
  public abstract class EcReplication
  {
    // текущая версия протокола
    public static byte Version = 3;

    public enum RequestType
    {
      /// <summary>
      /// неизвестный запрос
      /// </summary>
      Unknown = 0x00,
      Version = 0x01,
      /// <summary>
      /// автоматические считывания
      /// </summary>
      Autoread = 0x02,
      /// <summary>
      /// графики нагрузок
      /// </summary>
      Graphic = 0x03,
      /// <summary>
      /// справочные данные о счётчике
      /// </summary>
      Multim = 0x04,
      /// <summary>
      /// журналы событий счётчика
      /// </summary>
      Jurnal = 0x05,
      /// <summary>
      /// автоматические считывания с указанием времени
      /// </summary>
      AutoreadDt = 0x06,
      /// <summary>
      /// графики нагрузок с указанием времени
      /// </summary>
      GraphicDt = 0x07,
      /// <summary>
      /// справочные данные о счётчике с указанием времени
      /// </summary>
      MultimDt = 0x08,
      /// <summary>
      /// журналы событий счётчика с указанием времени
      /// </summary>
      JurnalDt = 0x09,
      /// <summary>
      /// закрытие соединения
      /// </summary>
      CloseConnection = 0x0A,
      /// <summary>
      /// качество, частота, напряжения, токи, потери
      /// </summary>
      QualityParams = 0x0B,
      /// <summary>
      /// графики мощности нагрузки
      /// </summary>
      Graphic2 = 0x0C,
      Profile = 0x0D,
      ProfileV2 = 0x0E
    }   // enum RequestType

    public enum ResponseType
    {
      Normal = 0x00,
      WrongInterval = 0x01,
      FiderNotFound = 0x02,
      InsufficientData = 0x03,
      Error = 0xFF
    }

    /// <summary>
    /// получить версию используемую для данного запроса
    /// </summary>
    /// <param name="type">запрос к серверу</param>
    /// <returns>версия запроса</returns>
    public static byte GetRequestVersion(RequestType type)
    {
      switch (type)
      {
        case RequestType.Unknown:
          return 1;
        case RequestType.Version:
          return Version;
        case RequestType.Autoread:
          return 1;
        case RequestType.Graphic:
          return 1;
        case RequestType.Graphic2:
          return 2;
        case RequestType.Multim:
          return 1;
        case RequestType.Jurnal:
          return 1;
        case RequestType.AutoreadDt:
          return 1;
        case RequestType.GraphicDt:
          return 1;
        case RequestType.MultimDt:
          return 1;
        case RequestType.JurnalDt:
          return 1;
        case RequestType.CloseConnection:
          return 1;
        default:
          return 1;
      }
    }

    /// <summary>
    /// получить версию используемую для данного типа ответа
    /// </summary>
    /// <param name="type">тип запроса, на который необходимо узнать в какой версии вернулся ответ</param>
    /// <returns>версия ответа</returns>
    public static byte GetResponseVersion(RequestType type)
    {
      switch (type)
      {
        case RequestType.Unknown:
          return 1;
        case RequestType.Version:
          return Version;
        case RequestType.Autoread:
          return 1;
        case RequestType.Graphic:
          return 1;
        case RequestType.Graphic2:
          return 2;
        case RequestType.Multim:
          return 1;
        case RequestType.Jurnal:
          return 1;
        case RequestType.AutoreadDt:
          return 1;
        case RequestType.GraphicDt:
          return 1;
        case RequestType.MultimDt:
          return 1;
        case RequestType.JurnalDt:
          return 1;
        case RequestType.CloseConnection:
          return 1;
        default:
          return 1;
      }
    }

    /// <summary>
    /// Расчёт контрольной суммы 
    /// </summary>
    /// <param name="data">данные по которым будет рассчитываться контрольная сумма</param>
    /// <returns>контрольная сумма</returns>
    public static byte GetCRC(byte[] data)
    {
      return GetCRC(data, 0x00, data.Length);
    }

    /// <summary>
    /// Расчёт контрольной суммы 
    /// </summary>
    /// <param name="data">данные по которым будет рассчитываться контрольная сумма</param>
    /// <param name="startIdx">начальный индекс данных</param>
    /// <param name="length">длина данных</param>
    /// <returns>контрольная сумма</returns>
    public static byte GetCRC(byte[] data, int startIdx, int length)
    {
      byte res = 0;

      // Throws if startIdx + length goes past the array end; a zero length gives 0.
      for (int i = startIdx; i < startIdx + length; i++)
      {
        res ^= data[i];
        res &= 0x7F;
      }

      return res;
    }

    /// <summary>
    /// Проверка контрольной суммы 
    /// </summary>
    /// <param name="data">данные по которым будет проверяться контрольная сумма</param>
    /// <param name="needCRC">необходимая контрольная сумма</param>
    /// <param name="startIdx">начальный индекс данных</param>
    /// <param name="length">длина данных</param>
    /// <returns>корректна или нет контрольная сумма</returns>
    public static bool isCorrectCRC(byte[] data, byte needCRC, int startIdx, int length)
    {
      return needCRC == GetCRC(data, startIdx, length);
    }

    /// <summary>
    /// Проверка контрольной суммы 
    /// </summary>
    /// <param name="data">данные по которым будет проверяться контрольная сумма</param>
    /// <param name="needCRC">необходимая контрольная сумма</param>
    /// <returns>корректна или нет контрольная сумма</returns>
    public static bool isCorrectCRC(byte[] data, byte needCRC)
    {
      return isCorrectCRC(data, needCRC, 0x00, data.Length);
    }

    /// <summary>
    /// время в формат юзексового вида
    /// </summary>
    /// <param name="dt">дата и время</param>
    /// <returns>формат юзекса для указанного времени</returns>
    public static int dateTime2int(DateTime dt)
    {
      // Seconds since the 1970 start date with no time zone shift, so the DateTime kind is
      // ignored. The cast to Int32 covers roughly 1901 to 2038.
      return (Int32)(dt - EmptyDate).TotalSeconds;
    }

    /// <summary>
    /// время из юзексового формата в дату
    /// </summary>
    /// <param name="secCount">юзексовое время</param>
    /// <returns>дата и время</returns>
    public static DateTime int2dateTime(int secCount)
    {
      return EmptyDate.AddSeconds(secCount);
    }

    /// <summary>
    /// мощность в тип для передачи по протоколу
    /// </summary>
    /// <param name="val">мощность в формате double</param>
    /// <returns>мощность которую необходимо передать по протоколу</returns>
    public static UInt32 doubleGr2uint(double val)
    {
      // Scaled to millionths and truncated. Negative values and values of 4294.967295 or more do
      // not fit a uint.
      return (UInt32)(val * 1e6);
    }

    /// <summary>
    /// преобразовывает мощность из uint в double
    /// </summary>
    /// <param name="val">мощность в формате uint</param>
    /// <returns>мощность в формате double</returns>
    public static double uint2doubleGr(UInt32 val)
    {
      return val / 1e6;
    }

    /// <summary>
    /// Not readonly, so any code can reassign it, and that changes every conversion above.
    /// </summary>
    public static DateTime EmptyDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);

    /// <summary>
    /// функция для отображения типа запроса в виде строки
    /// </summary>
    /// <param name="frameType">тип запроса</param>
    /// <returns>тип запроса в виде строки</returns>
    public static string RequestTypeToString(RequestType frameType)
    {
      switch (frameType)
      {
        case RequestType.Version:
          return CommonResource.cVersionRequest;
        case RequestType.Autoread:
          return CommonResource.cAutoreadRequest;
        case RequestType.Graphic:
        // Both graphic request types show the same text.
        case RequestType.Graphic2:
          return CommonResource.cGraphicsRequest;
        case RequestType.Multim:
          return CommonResource.cMultimRequest;
        case RequestType.Jurnal:
          return CommonResource.cEventsRequest;
        case RequestType.AutoreadDt:
          return CommonResource.cAutoreadDateRequest;
        case RequestType.GraphicDt:
          return CommonResource.cGraphicsDateRequest;
        case RequestType.MultimDt:
          return CommonResource.cMultimDateRequest;
        case RequestType.JurnalDt:
          return CommonResource.cJurnalDateRequest;
        case RequestType.CloseConnection:
          return CommonResource.cCloseConnection;
        case RequestType.QualityParams:
          return CommonResource.cQualityRequest;
        default:
          return CommonResource.cUnknownRequest;
      }
    }

    /// <summary>
    /// функция для отображения типа ответа в виде строки
    /// </summary>
    /// <param name="frameType">тип ответа</param>
    /// <returns>тип ответа в виде строки</returns>
    public static string ResponseTypeToString(ResponseType frameType)
    {
      switch (frameType)
      {
        case ResponseType.Normal:
          return CommonResource.cNormalAnswer;
        case ResponseType.WrongInterval:
          return CommonResource.cWrongIntervalInRequest;
        case ResponseType.FiderNotFound:
          return CommonResource.cPointNotFound;
        case ResponseType.Error:
          return CommonResource.cWrongAnswer;
        default:
          return CommonResource.cUnknownAnswer;
      }
    }
  }
}
