using System;

using ARM.Properties;

namespace ARM
{
#pragma warning disable 618 
  public static class Func
  {
    #region Fiber params

    public static int FiderId = 0;
    public static DateTime Dt = DateTime.MinValue;
    public static int DR = 0;
    /// <summary>The type and subtype of the meter the script runs for (ecCalc sets them; null when not given).</summary>
    public static int? sType, sSubType;

    #endregion

    #region Class vars

    public static DM dm = MainVar.localDM;

    #endregion Class

    private static int LastFiderId = int.MinValue;
    private static double LastMeterSerial = double.NaN;
    private static double LastMeterTypeId = double.NaN;
    private static string LastMeterTypeName = string.Empty;
    private static DateTime LastDt = DateTime.MinValue;
    private static int LastTypeFiderId = int.MinValue;
    private static DateTime LastTypeDt = DateTime.MinValue;
    private static int LastNameFiderId = int.MinValue;
    private static DateTime LastNameDt = DateTime.MinValue;

    private static string SqlText(string value)
    {
      // Single quotes are doubled so that text spliced into a quoted SQL literal cannot end it.
      // Null becomes an empty string.
      return (value ?? string.Empty).Replace("'", "''");
    }

    /// <summary>
    /// Возвращает значение параметра для заданного фидера в заданный день
    /// </summary>
    /// <param name="idParam">Код параметра</param>
    /// <param name="n">Номер предыдущего значения (1 - предыдущее, 2 - препредыдущее и т.д.)</param>
    /// <returns>Значение параметра</returns>
    [LDescription("pQParam")]
    public static double? QParam(double idParam, double n)
    {
      // dm is re-taken from the global connection if it was not yet set at type initialisation. It
      // throws if there is still none.
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // When n > 0, each dialect returns the n-th value before Dt. PG uses dt<=Dt with an offset
        // of n, so n=1 skips the row at Dt itself. MS and Oracle use dt<Dt with row number n. With
        // n = 0 the query matches Dt exactly. A database type other than PG, MS, ORA or ORAOLD
        // gives null when n > 0.
        string sql = n > 0 ? (MainVar.cDB_TYPE == "PG" ? "select val from d_quality where idfiders={0} and dt<={1} and idparam={2} order by dt desc offset {3} limit 1" : (MainVar.cDB_TYPE == "MS" ? "WITH r AS (SELECT rowNo=ROW_NUMBER() OVER(ORDER BY Dt Desc),val FROM d_quality where idfiders={0} and dt<{1} and idparam={2}) SELECT TOP 1 val FROM r WHERE rowNo={3}" : (MainVar.cDB_TYPE == "ORA" || MainVar.cDB_TYPE == "ORAOLD" ? "select val from (select a.val, ROWNUM rnum from (select val from d_quality where idfiders={0} and dt<{1} and idparam={2} order by dt desc) a where rownum<={3}) where rnum>={3}" : null))) : "select val from d_quality where idfiders={0} and dt={1} and idparam={2}";
        if (sql == null)
          return null;
        // The arguments fill {0}..{3} in order: feeder, formatted Dt, parameter code, n. A query
        // error or a non-double value is swallowed, and the method returns null.
        object obj = dm.GetObjectEx(sql, FiderId, MainVar.DateToDateTimeFormat(Dt), idParam, n);
        if (obj != null)
          return (double)obj;
      }
      catch { }
      return null;
    }

    /// <summary>
    /// Возвращает дату значения параметра для заданного фидера в заданный день
    /// </summary>
    /// <param name="idParam">Код параметра</param>
    /// <param name="n">Номер предыдущего значения (1 - предыдущее, 2 - препредыдущее и т.д.)</param>
    /// <returns>Дата значения параметра</returns>
    [LDescription("pQParamD")]
    public static DateTime QParamD(double idParam, double n)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // This uses the same row selection as QParam but returns dt, so the date matches the value
        // QParam returns for the same idParam and n.
        string sql = n > 0 ? (MainVar.cDB_TYPE == "PG" ? "select dt from d_quality where idfiders={0} and dt<={1} and idparam={2} order by dt desc offset {3} limit 1" : (MainVar.cDB_TYPE == "MS" ? "WITH r AS (SELECT rowNo=ROW_NUMBER() OVER(ORDER BY Dt Desc),dt FROM d_quality where idfiders={0} and dt<{1} and idparam={2}) SELECT TOP 1 dt FROM r WHERE rowNo={3}" : (MainVar.cDB_TYPE == "ORA" || MainVar.cDB_TYPE == "ORAOLD" ? "select dt from (select a.dt, ROWNUM rnum from (select dt from d_quality where idfiders={0} and dt<{1} and idparam={2} order by dt desc) a where rownum<={3}) where rnum>={3}" : null))) : "select dt from d_quality where idfiders={0} and dt={1} and idparam={2}";
        if (sql == null)
          return DateTime.MinValue;
        object obj = dm.GetObjectEx(sql, FiderId, MainVar.DateToDateTimeFormat(Dt), idParam, n);
        if (obj != null)
          return (DateTime)obj;
      }
      catch { }
      // DateTime.MinValue means no row, an unsupported database type, or a failed query.
      return DateTime.MinValue;
    }

    /// <summary>
    /// Возвращает количество элементов учета для заданного фидера
    /// </summary>
    /// <returns>Количество элементов учета для заданного фидера</returns>
    [LDescription("pElemCount")]
    public static double ElemCount()
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      // PHASE_CNT is stored as text. A missing or empty value gives 3. A non-numeric value makes
      // int.Parse throw out of this method, because there is no catch here.
      string sql = dm.GetString(false, "select val from t_fidersparam where idfiders={0} and paramname='PHASE_CNT'", FiderId);
      if (string.IsNullOrEmpty(sql))
        return 3;
      else
        return int.Parse(sql);
    }

    #region Current & Voltage

    /// <summary>
    /// Возвращает значение напряжения U фазы A за последнее считывание
    /// </summary>
    /// <returns>Значение напряжения U фазы A за последнее считывание</returns>
    [LDescription("pUa")]
    public static double? Ua()
    {
      return QParam(11, 0);
    }
    /// <summary>
    /// Возвращает значение напряжения U фазы A за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Значение напряжения U фазы A за заданное считывание</returns>
    [LDescription("pUa")]
    public static double? Ua(double n)
    {
      return QParam(11, n);
    }

    /// <summary>
    /// Возвращает значение напряжения U фазы B за последнее считывание
    /// </summary>
    /// <returns>Значение напряжения U фазы B за последнее считывание</returns>
    [LDescription("pUb")]
    public static double? Ub()
    {
      return QParam(12, 0);
    }
    /// <summary>
    /// Возвращает значение напряжения U фазы B за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Значение напряжения U фазы B за заданное считывание</returns>
    [LDescription("pUb")]
    public static double? Ub(double n)
    {
      return QParam(12, n);
    }

    /// <summary>
    /// Возвращает значение напряжения U фазы C за последнее считывание
    /// </summary>
    /// <returns>Значение напряжения U фазы C за последнее считывание</returns>
    [LDescription("pUc")]
    public static double? Uc()
    {
      return QParam(13, 0);
    }
    /// <summary>
    /// Возвращает значение напряжения U фазы C за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Значение напряжения U фазы C за заданное считывание</returns>
    [LDescription("pUc")]
    public static double? Uc(double n)
    {
      return QParam(13, n);
    }

    /// <summary>
    /// Возвращает значение тока I фазы A за последнее считывание
    /// </summary>
    /// <returns>Значение тока I фазы A за последнее считывание</returns>
    [LDescription("pIa")]
    public static double? Ia()
    {
      return QParam(8, 0);
    }
    /// <summary>
    /// Возвращает значение тока I фазы A за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Значение тока I фазы A за заданное считывание</returns>
    [LDescription("pIa")]
    public static double? Ia(double n)
    {
      return QParam(8, n);
    }

    /// <summary>
    /// Возвращает значение тока I фазы B за последнее считывание
    /// </summary>
    /// <returns>Значение тока I фазы B за последнее считывание</returns>
    [LDescription("pIb")]
    public static double? Ib()
    {
      return QParam(9, 0);
    }
    /// <summary>
    /// Возвращает значение тока I фазы B за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Значение тока I фазы B за заданное считывание</returns>
    [LDescription("pIb")]
    public static double? Ib(double n)
    {
      return QParam(9, n);
    }

    /// <summary>
    /// Возвращает значение тока I фазы C за последнее считывание
    /// </summary>
    /// <returns>Значение тока I фазы C за последнее считывание</returns>
    [LDescription("pIc")]
    public static double? Ic()
    {
      return QParam(10, 0);
    }
    /// <summary>
    /// Возвращает значение тока I фазы C за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Значение тока I фазы C за заданное считывание</returns>
    [LDescription("pIc")]
    public static double? Ic(double n)
    {
      return QParam(10, n);
    }

    /// <summary>
    /// Возвращает косинус угла между переменными компонентами тока и напряжения фазы А за последнее считывание
    /// </summary>
    /// <returns>Косинус угла между переменными компонентами тока и напряжения фазы А за последнее считывание</returns>
    [LDescription("pfiA")]
    public static double? fiA()
    {
      // Code 14 holds an angle in degrees. The result is its cosine. Example: 60 becomes cos(60 *
      // π/180) = 0.5. A missing reading stays null.
      double? qp = QParam(14, 0);
      if (qp != null)
        return Math.Cos((double)qp * Gr2Rad);
      else
        return null;
    }
    /// <summary>
    /// Возвращает косинус угла между переменными компонентами тока и напряжения фазы А за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Косинус угла между переменными компонентами тока и напряжения фазы А за заданное считывание</returns>
    [LDescription("pfiA")]
    public static double? fiA(double n)
    {
      double? qp = QParam(14, n);
      if (qp != null)
        return Math.Cos((double)qp * Gr2Rad);
      else
        return null;
    }

    /// <summary>
    /// Возвращает косинус угла между переменными компонентами тока и напряжения фазы В за последнее считывание
    /// </summary>
    [LDescription("pfiB")]
    public static double? fiB()
    {
      double? qp = QParam(15, 0);
      if (qp != null)
        return Math.Cos((double)qp * Gr2Rad);
      else
        return null;
    }
    /// <summary>
    /// Возвращает косинус угла между переменными компонентами тока и напряжения фазы В за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Косинус угла между переменными компонентами тока и напряжения фазы В за заданное считывание</returns>
    [LDescription("pfiB")]
    public static double? fiB(double n)
    {
      double? qp = QParam(15, n);
      if (qp != null)
        return Math.Cos((double)qp * Gr2Rad);
      else
        return null;
    }

    /// <summary>
    /// Возвращает косинус угла между переменными компонентами тока и напряжения фазы С за последнее считывание
    /// </summary>
    /// <returns>Косинус угла между переменными компонентами тока и напряжения фазы С за последнее считывание</returns>
    [LDescription("pfiC")]
    public static double? fiC()
    {
      double? qp = QParam(16, 0);
      if (qp != null)
        return Math.Cos((double)qp * Gr2Rad);
      else
        return null;
    }
    /// <summary>
    /// Возвращает косинус угла между переменными компонентами тока и напряжения фазы С за заданное считывание
    /// </summary>
    /// <param name="n">Номер считывания (0 - последнее, 1 - предыдущее, 2 - препердудущее и т.д.)</param>
    /// <returns>Косинус угла между переменными компонентами тока и напряжения фазы С за заданное считывание</returns>
    [LDescription("pfiC")]
    public static double? fiC(double n)
    {
      double? qp = QParam(16, n);
      if (qp != null)
        return Math.Cos((double)qp * Gr2Rad);
      else
        return null;
    }

    /// <summary>
    /// This is π/180, which converts degrees to radians for Math.Cos.
    /// </summary>
    private const double Gr2Rad = 0.017453292519943295;

    #endregion Current & Voltage

    #region Voltage & Current koefi

    /// <summary>
    /// Возвращает коэффициент трансформации по току для данного присоединения
    /// </summary>
    /// <returns>Коэффициент трансформации по току для данного присоединения</returns>
    [LDescription("pKT")]
    public static double KT()
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // The stored function receives "feeder,datetime" as a single argument string.
        double? ret = dm.GetDoubleNE(MainVar.MakeFuncSQL("fgetfiderkoefi", FiderId.ToString() + "," + MainVar.DateToDateTimeFormatNoZone(Dt)));
        // A zero ratio is treated as 1 so that scaled values do not collapse to zero. A null from
        // the query makes the cast below throw, and the catch also returns 1.
        if (ret == 0) ret = 1;
        return (double)ret;
      }
      catch { return 1; }
    }
    /// <summary>
    /// Возвращает коэффициент трансформации по напряжению для данного присоединения
    /// </summary>
    /// <returns>Коэффициент трансформации по напряжению для данного присоединения</returns>
    [LDescription("pKU")]
    public static double KU()
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        double? ret = dm.GetDoubleNE(MainVar.MakeFuncSQL("fgetfiderkoefu", FiderId.ToString() + "," + MainVar.DateToDateTimeFormatNoZone(Dt)));
        if (ret == 0) ret = 1;
        return (double)ret;
      }
      catch { return 1; }
    }
    #endregion Voltage

    #region Counter

    /// <summary>
    /// Возвращает id типа счетчика
    /// </summary>
    /// <returns>id типа счетчика</returns>
    [LDescription("meterType")]
    public static double MeterType()
    {
      return MeterType(Dt);
    }
    /// <summary>
    /// Возвращает id типа счетчика
    /// </summary>
    /// <param name="dt">Дата</param>
    /// <returns>id типа счетчика</returns>
    [LDescription("meterTypeDt")]
    public static double MeterType(DateTime dt)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      // This returns the cached value only when both the feeder and the date match the last
      // lookup. MeterType keeps its own key, so a lookup by MeterTypeName or MeterSerial does not
      // mark the type id as cached.
      if (LastTypeFiderId == FiderId && LastTypeDt == dt) return LastMeterTypeId;
      string st = dm.GetString(false, "select idtypeschet from t_schet where idschet={0}fgetidschet({1},'{2}')", MainVar.FuncPrefix, FiderId, dt.ToString(MainVar.cDTime));
      LastTypeFiderId = FiderId;
      // The cache key is updated before int.Parse. A null or non-numeric type id makes int.Parse
      // throw out of the method after the key has already moved.
      LastMeterTypeId = int.Parse(st);
      LastTypeDt = dt;
      return LastMeterTypeId;
    }

    /// <summary>
    /// Возвращает наименование типа счетчика
    /// </summary>
    /// <returns>Наименование типа счетчика</returns>
    [LDescription("meterTypeName")]
    public static string MeterTypeName()
    {
      return MeterTypeName(Dt);
    }
    /// <summary>
    /// Возвращает наименование типа счетчика
    /// </summary>
    /// <param name="dt">Дата</param>
    /// <returns>Наименование типа счетчика</returns>
    [LDescription("meterTypeNameDt")]
    public static string MeterTypeName(DateTime dt)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      if (LastNameFiderId == FiderId && LastNameDt == dt) return LastMeterTypeName;
      string st = dm.GetString(false, "select nametypeschet from sp_typeschet where idtypeschet=(select idtypeschet from t_schet where idschet={0}fgetidschet({1},'{2}'))", MainVar.FuncPrefix, FiderId, dt.ToString(MainVar.cDTime));
      LastNameFiderId = FiderId;
      LastNameDt = dt;
      LastMeterTypeName = st;
      return st;
    }

    /// <summary>
    /// Возвращает серийный номер счетчика
    /// </summary>
    /// <returns>Серийный номер счетчика</returns>
    [LDescription("meterSerial")]
    public static double MeterSerial()
    {
      return MeterSerial(Dt);
    }
    /// <summary>
    /// Возвращает серийный номер счетчика
    /// </summary>
    /// <param name="dt">Дата</param>
    /// <returns>Серийный номер счетчика</returns>
    [LDescription("meterSerialDt")]
    public static double MeterSerial(DateTime dt)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      if (LastFiderId == FiderId && LastDt == dt) return LastMeterSerial;
      string st = dm.GetString(false, "select serial from t_schet where idschet={0}fgetidschet({1},'{2}')", MainVar.FuncPrefix, FiderId, dt.ToString(MainVar.cDTime));
      long ret;
      // The cache is updated only for a numeric serial. Otherwise NaN is returned and the key is
      // left unchanged.
      if (long.TryParse(st, out ret))
      {
        LastFiderId = FiderId;
        LastDt = dt;
        LastMeterSerial = ret;
        return ret;
      }
      else
        return double.NaN;
    }
    #endregion

    #region Autoread

    /// <summary>
    /// Возвращает показание одного из каналов последних суток (или за указанное количество прошедших дней)
    /// </summary>
    /// <param name="dr">Код направления</param>
    /// <param name="day">Количество прошедших дней</param>
    /// <returns>Показание</returns>
    [Obsolete]
    public static double? Autoread(double dr, double day)
    {
      return Autoread(dr, day, 0);
    }

    /// <summary>
    /// Возвращает показание одного из каналов последних суток (или за указанное количество прошедших дней)
    /// </summary>
    /// <param name="dr">Код направления</param>
    /// <param name="day">Количество прошедших дней</param>
    /// <param name="tar">Номер тарифа</param>
    /// <returns>Показание</returns>
    [LDescription("pAutoread")]
    public static double? Autoread(double dr, double day, double tar = 0)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      // Only tariffs 0 to 3 are read. They map to columns zn1 to zn4. Any other tariff gives null
      // without a query.
      if (tar >= 0 && tar <= 3)
      {
        object obj;
        try
        {
          // Each day back counts from midnight of Dt. Example: day=1 with Dt on the 10th reads the
          // row dated the 9th.
          obj = dm.GetObjectEx("select zn{3} from d_autoread where idfiders={0} and dt={1} and dr={2}", FiderId, MainVar.DateToDateFormat(Dt.Date.AddDays(-day)), dr, tar + 1);
          if (obj != null)
            return (double)obj;
        }
        catch { }
      }
      return null;
    }
    #endregion Autoread

    #region Calculation

    #region Gr30

    /// <summary>
    /// Возвращает получасовое значение с указанного канала за предыдущие сутки (если расчётный режим выходит на за пределы одних суток)
    /// </summary>
    /// <param name="dr">Код направления</param>
    [LDescription("pPrevPower")]
    public static double? PrevPower(double dr)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // Dt is floored to its half-hour start. Example: 14:47 becomes 14:30, and the row read is
        // 14:00.
        DateTime dt = new DateTime(Dt.Year, Dt.Month, Dt.Day, Dt.Hour, Dt.Minute / 30 * 30, 0, 0);
        DateTime dt2 = dt.AddMinutes(-30);
        object o = dm.GetObjectEx("select real_val from d_gr30 where idfiders={0} and dt={1} and dr={2}", FiderId, MainVar.DateToDateTimeFormat(dt2), dr);
        if (o != null)
          return (double)o;
      }
      catch { }
      return null;
    }
    /// <summary>
    /// Возвращает получасовое значение за текущие сутки с указанного канала
    /// </summary>
    /// <param name="dr">Код направления</param>
    /// <returns>Получасовое значение</returns>
    [Obsolete]
    public static double? Power(double dr)
    {
      return Power(dr, 0);
    }

    /// <summary>
    /// Возвращает получасовое значение с указанного канала за заданные получасовки назад за текущие сутки
    /// </summary>
    /// <param name="dr">Код направления</param>
    /// <param name="n">Количество получасовок назад</param>
    /// <returns>Получасовое значение с указанного канала за заданные получасовки назад за текущие сутки</returns>
    [LDescription("pPower")]
    public static double? Power(double dr, double n = 0)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // The half-hour energy is doubled to give an average hourly power. Example: 5 over 30
        // minutes gives 10. n steps back 30 minutes per unit from Dt itself, with no rounding.
        object o = dm.GetObjectEx("select real_val*2 from d_gr30 where idfiders={0} and dt={1} and dr={2}", FiderId, MainVar.DateToDateTimeFormat(Dt.AddMinutes(-30 * n)), dr);
        if (o != null)
          return (double)o;
      }
      catch { }
      return null;
    }

    /// <summary>
    /// Возвращает значение за один интервал
    /// </summary>
    /// <param name="dr">Код направления</param>
    /// <param name="n">Количество интервалов назад</param>
    [LDescription("pConsumption")]
    public static double? Consumption(double dr, double n = 0)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // The row selection follows the same dialect rules as QParam: the n-th interval before Dt
        // for n > 0, and exactly Dt for n = 0.
        string sql = n > 0 ? (MainVar.cDB_TYPE == "PG" ? "select real_val from d_gr30 where idfiders={0} and dt<={1} and dr={2} order by dt desc offset {3} limit 1" : (MainVar.cDB_TYPE == "MS" ? "WITH r AS (SELECT rowNo=ROW_NUMBER() OVER(ORDER BY Dt Desc),real_val FROM d_gr30 where idfiders={0} and dt<{1} and dr={2}) SELECT TOP 1 real_val FROM r WHERE rowNo={3}" : (MainVar.cDB_TYPE == "ORA" || MainVar.cDB_TYPE == "ORAOLD" ? "select real_val from (select a.real_val, ROWNUM rnum from (select real_val from d_gr30 where idfiders={0} and dt<{1} and dr={2} order by dt desc) a where rownum<={3}) where rnum>={3}" : null))) : "select real_val from d_gr30 where idfiders={0} and dt={1} and dr={2}";
        if (sql == null)
          return null;
        object obj = dm.GetObjectEx(sql, FiderId, MainVar.DateToDateTimeFormat(Dt), dr, n);
        if (obj != null)
          return (double)obj;
      }
      catch { }
      return null;
    }
    #endregion Gr30

    #region Gr30

    /// <summary>
    /// Возвращает получасовое знаечние
    /// </summary>
    /// <param name="dr">Код направления</param>
    /// <returns>Получасовое значение</returns>
    [Obsolete]
    public static double? Consumption(double dr)
    {
      return Consumption(dr, 0);
    }
    #endregion Gr30

    #region Gr60

    /// <summary>
    /// Возвращает часовое значение с указанного канала за явно заданный или текущий час
    /// </summary>
    /// <param name="dr">Код направления</param>
    /// <returns>Часовое значение</returns>
    [Obsolete]
    public static double? Consumption60(double dr)
    {
      return Consumption60(dr, 0);
    }

    /// <summary>
    /// Get 60min consumption
    /// </summary>
    [LDescription("pConsumption60")]
    public static double? Consumption60(double dr, double n = 0)
    {
      // An hourly value exists only for Dt on a whole hour. -1 means no hour value: the minute is
      // not zero, fewer than two halves were found, or the query failed.
      if (Dt.Minute != 0)
        return -1;
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        DateTime dt = Dt;
        if (n > 0)
          dt = dt.AddMinutes(-60 * n);
        // The hour is the sum of the halves at dt and dt+30min. Both must be present (cnt = 2),
        // otherwise the result is -1.
        string s =
          "select CASE WHEN (a.cnt = 2) THEN a.val ELSE -1 END from (select sum(real_val) as val, count(*) as cnt from d_gr30 d where d.idfiders={0} and dt in ({1},{2}) and dr={3}) a";
        object o = dm.GetObjectEx(s, FiderId, MainVar.DateToDateTimeFormat(dt), MainVar.DateToDateTimeFormat(dt.AddMinutes(30)), dr);
        if (o != null)
          return (double)o;
      }
      catch
      {
        
      }
      return -1;
    }
    #endregion Gr60

    #endregion Calculation

    #region Counter events
    #region Power limit

    /// <summary>
    /// Возвращает лимит потребления мощности
    /// </summary>
    /// <param name="season">Код сезона (1-лето, 2-зима)</param>
    /// <returns>Лимит потребления мощности</returns>
    [LDescription("pPowerLimit")]
    public static double? PowerLimit(double season)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        object obj;
        // Databases newer than version 3.0.6 take the tree node of the feeder. Older ones take the
        // feeder id with a null second argument.
        if (MainVar.CompareVersion(MainVar.DB_VERS, "3.0.6") > 0)
          obj = dm.GetObjectEx("SELECT {0}fgetlimit((SELECT idnode FROM v_view_tree WHERE objref = {1} AND typedenom = 'FIDER'), {2}, 1, {3}){4}", MainVar.FuncPrefix, FiderId, season, MainVar.DateToDateTimeFormatNoZone(Dt), MainVar.OraDual);
        else
          obj = dm.GetObjectEx("select {0}fgetlimit({1},null,1,{2},{3})", MainVar.FuncPrefix, FiderId, season, MainVar.DateToDateTimeFormatNoZone(Dt));
        if (obj != null)
          return (double)obj;
      }
      catch { }
      return null;
    }
    #endregion Power limit

    #region Jurnal

    /// <summary>
    /// Возвращает количество событий заданного кода ГОСТ за текущие сутки (до конца суток)
    /// </summary>
    /// <param name="code">Код ГОСТ</param>
    /// <returns>Количество событий заданного кода ГОСТ за текущие сутки (до конца суток)</returns>
    [LDescription("pEventsCount")]
    public static double? EventsCount(double code)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // This counts events from Dt onward with no upper bound, so "until end of day" holds only
        // if later days have no events yet.
        object obj = dm.GetObjectEx("select count(*) from d_jurnal where idfiders={0} and dt>={1} and {2}fgetsobgostcode(idfiders, idsob, dt) = {3}", FiderId, MainVar.DateToDateTimeFormat(Dt), MainVar.FuncPrefix, code);
        if (obj != null)
          return Convert.ToInt32(obj);
      }
      catch { }
      return null;
    }

    /// <summary>
    /// Возвращает код ГОСТ последнего события в заданный день
    /// </summary>
    /// <returns>Код ГОСТ последнего события в заданный день</returns>
    [LDescription("pEventGostCode")]
    public static double? EventGostCode()
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // This reads the event exactly at Dt. If several rows share that moment, which one is
        // returned depends on GetObjectEx.
        object obj = dm.GetObjectEx("select {2}fgetsobgostcode(idfiders, idsob, dt) from d_jurnal where idfiders={0} and dt={1}", FiderId, MainVar.DateToDateTimeFormat(Dt), MainVar.FuncPrefix);
        if (obj != null)
          return Convert.ToInt32(obj);
      }
      catch { }
      return null;
    }

    /// <summary>
    /// Определяет наличие в списке событий для последнего события в заданный день
    /// </summary>
    /// <param name="EvList">Список кодов ГОСТ через запятую</param>
    /// <returns>Наличие в списке событий для последнего события в заданный день</returns>
    [LDescription("pEventInList")]
    public static bool EventInList(string EvList)
    {
      double? cGostCode = EventGostCode();
      if (cGostCode != null)
      {
        try
        {
          // The code is compared as text, so list items must match its plain integer form exactly.
          // Surrounding spaces are not trimmed, so " 5" does not match "5".
          string st = cGostCode.ToString();
          foreach (string s in EvList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            if (s == st)
              return true;
        }
        catch { }
      }
      return false;
    }

    #endregion Jurnal

    #region Counter Info

    /// <summary>
    /// Возвращает дату следующей поверки для данного счиетчика
    /// </summary>
    /// <returns>Дата следующей поверки для данного счетчика</returns>
    [LDescription("pMeterNextCheckDate")]
    public static DateTime MeterNextCheckDate()
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        string sy = MeterParam("CHECK_YEAR");
        string sq = MeterParam("CHECK_QUARTER");
        string si = MeterParam("CHECK_INTERVAL");
        DateTime dt = new DateTime(int.Parse(sy), 1, 1);
        // The quarter number is multiplied by 3 months, and the result is then moved on by the
        // interval in years. Example: year 2020, quarter 1, interval 8 gives 2028-04-01 00:00:01.
        // A missing or non-numeric parameter gives DateTime.MinValue.
        dt = dt.AddMonths(int.Parse(sq) * 3);
        dt = dt.AddYears(int.Parse(si));
        dt = dt.AddSeconds(1); // Следующая поверка идет со следующей секунды после поверки
        return dt;
      }
      catch
      {
        return DateTime.MinValue;
      }
    }
    #endregion Counter Info
    #endregion Counter events

    #region Params

    #region Meter/Node

    /// <summary>
    /// Возвращает значение для параметра счётчика
    /// </summary>
    /// <param name="paramName">Код параметра</param>
    /// <returns>Значение параметра счётчика</returns>
    [LDescription("pMeterParam")]
    public static string MeterParam(string paramName)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // The parameter name is quoted through SqlText, which doubles single quotes. The meter is
        // resolved by the stored function for the feeder at Dt.
        return dm.GetString(false, "select val from t_schetparam where idschet={0}fgetidschet({1},'{2}') and paramname='{3}'", MainVar.FuncPrefix, FiderId, Dt.ToString(MainVar.cDTime), SqlText(paramName));
      }
      catch { return null; }
    }
    /// <summary>
    /// Возвращает значение для параметра объекта учёта
    /// </summary>
    /// <param name="typeDenom">Код объекта учёта</param>
    /// <param name="paramDenom">Код параметра</param>
    /// <returns>Значение параметра объекта учёта</returns>
    [LDescription("pNodeParam")]
    public static string NodeParam(string typeDenom, string paramDenom)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        // An empty string or "FIDER" reads the feeder's own node. "METER" reads the meter node
        // current at Dt. Any other type searches nodes of that type linked to the feeder.
        if (typeDenom == "" || typeDenom == "FIDER")
          return dm.GetString(false, "select paramval from t_nodeparam where idnode in (select idnode from t_conftree where objref={0} and typedenom='FIDER') and paramdenom='{1}'", FiderId, SqlText(paramDenom));
        else if (typeDenom == "METER")
          return dm.GetString(false, "select paramval from t_nodeparam where idnode in (select idnode from t_conftree where objref={0}fgetidschet({1},'{2}') and typedenom='METER') and paramdenom='{3}'", MainVar.FuncPrefix, FiderId, Dt.ToString(MainVar.cDTime), SqlText(paramDenom));
        else
          return dm.GetString(false, "select paramval from t_nodeparam where paramdenom='{0}' and idnode in (select idnode from t_conftree where typedenom='{1}' and {2} in (select {3}fgetnodefidersid(idnode){4}))", SqlText(paramDenom), SqlText(typeDenom), FiderId, MainVar.FuncPrefix, MainVar.OraDual);
      }
      catch { return null; }
    }
    #endregion Meter/Node

    #region Other

    /// <summary>
    /// Возвращает время с последней посылки
    /// </summary>
    [LDescription("pSecFromLastPool")]
    public static double SecFromLastPool()
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        object o = dm.GetObject("select max(dt) from d_log where dt>={0} and idports in (select idports from t_portdescr where idfiders={1})" +
          "and idtypemes=4 and val=0", MainVar.DateToDateFormat(Dt.Date.AddDays(-1)), FiderId);
        // val=0 with idtypemes=4 marks a direct send on the feeder's ports. The fallback looks at
        // the master feeders' ports for idtypemes=17 with val equal to this feeder.
        if (o == null || o is DBNull)  // Не нашли непосредственную посылку, проверяем счётчики - входящие в смарт точку
          o = dm.GetObject("select max(dt) from d_log where dt>={0} and idports in (select idports from t_portdescr where idfiders in (select idmaster from t_fiderlink where idslave={1}))" +
            " and idtypemes=17 and val={1}", MainVar.DateToDateFormat(Dt.Date.AddDays(-1)), FiderId);
        // int.MaxValue means no send in the last day or so. -1 means the query failed. Elapsed
        // time is counted against the current clock, not against Dt.
        if (o == null || o is DBNull)
          return int.MaxValue;
        else
          return (int)(DateTime.Now - (DateTime)o).TotalSeconds;
      }
      catch { return -1; }
    }
    /// <summary>
    /// Возвращает дату для получасового канала
    /// </summary>
    /// <param name="n">Количество получасовок назад</param>
    [LDescription("pGetDate")]
    public static DateTime? GetDate(double n)
    {
      if (dm == null) dm = MainVar.localDM;
      if (dm == null) throw new Exception(CommonResource.exDMisnull);
      try
      {
        string sql;
        if (n > 0)
          sql = MainVar.cDB_TYPE == "PG" ? "select dt from d_gr30 where idfiders={0} and dt<={1} and dr={2} order by dt desc offset {3} limit 1" :
            (MainVar.cDB_TYPE == "MS" ? "WITH r AS (SELECT rowNo=ROW_NUMBER() OVER(ORDER BY Dt Desc),dt FROM d_gr30 where idfiders={0} and dt<{1} and dr={2}) SELECT TOP 1 dt FROM r WHERE rowNo={3}" :
            (MainVar.cDB_TYPE == "ORA" || MainVar.cDB_TYPE == "ORAOLD" ? "select dt from (select a.dt, ROWNUM rnum from (select dt from d_gr30 where idfiders={0} and dt<{1} and dr={2} order by dt desc) a where rownum<={3}) where rnum>={3}" : null));
        else
          return Dt;
        if (sql == null)
          return null;
        // The channel is always 1 here, so dates come from that channel only. With n <= 0, Dt is
        // returned unchanged without a query.
        object obj = dm.GetObjectEx(sql, FiderId, MainVar.DateToDateTimeFormat(Dt), 1, n);
        if (obj != null)
          return (DateTime)obj;
      }
      catch { }
      return null;
    }
    #endregion Other

    #region DateTime
    /// <summary>
    /// Возвращает локальную дату и время в данный момент
    /// </summary>
    [LDescription("pNow")]
    public static DateTime Now()
    {
      return DateTime.Now;
    }

    /// <summary>
    /// Возвращает локальную дату и время в данный момент с точностью до дней
    /// </summary>
    [LDescription("pToday")]
    public static DateTime Today()
    {
      return DateTime.Today;
    }

    #endregion DateTime

    #region Remote Write

    /// <summary>
    /// Записывает данные в регистры указанного устройства
    /// </summary>
    /// <param name="ConnectParams">Параметры порта для соединения</param>
    /// <param name="SlaveAddr">Адрес устройства</param>
    /// <param name="StartRegister">Стартовый адрес регистра для записи</param>
    /// <param name="HexData">Записываемые данные</param>
    /// <returns>Результат операции</returns>
    [LDescription("pModbusWrite")]
    public static bool ModbusWrite(string ConnectParams, double SlaveAddr, double StartRegister, string HexData)
    {
      try
      {
        ScriptModbus mb = new ScriptModbus();
        try
        {
          if (mb.ScriptModbusOpen(ConnectParams))
          {
            // Register count is the hex length divided by 4, rounded up; each register holds four
            // hex digits. Example: "ABCDE" has 5 digits, so it needs 2 registers.
            ushort[] data = new ushort[(HexData.Length / 4) + ((HexData.Length % 4 == 0) ? 0 : 1)];
            // Left-padding with zeros aligns the string to whole registers, so a short first group
            // is taken as its low digits. Example: "ABCDE" becomes "000ABCDE", which gives
            // registers 0x000A and 0xBCDE. An empty HexData gives zero registers and takes the
            // multi-register branch with a count of 0.
            HexData = HexData.PadLeft(data.Length * 4, '0');
            for (int i = 0; i < data.Length; i++)
              data[i] = ushort.Parse(HexData.Substring(i * 4, 4), System.Globalization.NumberStyles.HexNumber);
            byte[] ret;
            // One register goes out with function code 6 and several with function code 16.
            // SlaveAddr and StartRegister are cast to byte and ushort, so the value written for
            // the slave address is SlaveAddr cast to byte.
            if (data.Length == 1)
              ret = mb.WriteSingleRegister(6, (byte)SlaveAddr, (ushort)StartRegister, data[0]);
            else
              ret = mb.WriteMultiRegisters(16, (byte)SlaveAddr, (ushort)StartRegister, (ushort)data.Length, data);
            // Success here means only that the device returned a non-empty response. The response
            // content is not checked.
            return ret != null && ret.Length > 0;
          }
          return false;
        }
        finally
        {
          // Close runs whether or not the open succeeded and whether or not the write threw.
          mb.Close();
        }
      }
      catch
      {
        return false;
      }
    }
    #endregion Remote Write

    #endregion
  }
}
