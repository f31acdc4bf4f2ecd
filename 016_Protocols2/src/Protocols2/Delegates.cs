using System;
using System.Collections.Generic;
using Protocols2.IEC10x;

namespace Protocols2
{
    /// <summary>
    /// The params array is used with message as a format string, and addTimeToMessage chooses
    /// whether a timestamp is prefixed.
    /// </summary>
    public delegate void MessageShowMethod(bool addTimeToMessage, string message, params object[] args);

    /// <summary>
    /// Функция обладает тем же протипом, чтов ней ? что и метод the_protocol.NextData(...)
    /// В тело функции вставляется обработка принятых  от устройства данных
    /// </summary>
    /// <param name="ioa"></param>
    /// <param name="value"></param>
    /// <param name="valueIndex"></param>
    /// <param name="uc"></param>
    /// <param name="dt"></param>
    /// <param name="dataUnit"></param>
    /// <returns></returns>
    public delegate bool NextDataMethod(string ioa, object value, int valueIndex, UserClass uc,  
                                        DateTime dt, ASDU dataUnit);

    /// <summary>
    /// Функция вызывается из thr_P101_104 при непосретственном запуске протокола,
    /// пред тем как производится Next_Data
    /// Назначение функции сформировать выходной список запросов данных соответствующих устройству с которым идет опрос
    /// </summary>
    /// <param name="uc"></param>
    /// <param name="asdu"></param>
    /// <param name="requestIoa"></param>
    /// <param name="logger"></param>
    /// <returns></returns>
    public delegate GetIoaListMethodObject[] GetIoaListMethod(UserClass uc, string asdu, string requestIoa, ARM.ecLogger logger = null);

    /// <summary>
    /// The manual flag lets a caller tell a user-started request apart from a scheduled one when
    /// building the list.
    /// </summary>
    public delegate List<GetIoaListMethodObject> GetNextDataMethodV2(string asdu, bool manual);

    /// <summary>
    /// dt is passed by ref so the callee can replace the array with one timestamp per returned row
    /// of values.
    /// </summary>
    public delegate object[][] GetNextDataMethod(string asdu, GetIoaListMethodObject ioa, UserClass uc, ref DateTime[] dt);

    public delegate bool SetTimeMethod(DateTime dt);
}
