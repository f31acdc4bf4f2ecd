namespace Common
{
    /// <summary>
    /// Tag, attribute, group and type names used in report templates. These strings must match the
    /// templates exactly, including letter case.
    /// </summary>
    public static class Tags
    {
        /// <summary>
        /// Имя тега вставляемой картинки
        /// </summary>
        public const string TAG_IMG = "img";
        /// <summary>
        /// Имя тега тела макета
        /// </summary>
        public const string TAG_BODY = "body";
        /// <summary>
        /// Имя тега заголовка макета
        /// </summary>
        public const string TAG_HEADER = "header";
        /// <summary>
        /// Имя тега подвала макета
        /// </summary>
        public const string TAG_FOOTER = "footer";
        /// <summary>
        /// Имя тега групповой секции в подвале
        /// </summary>
        public const string TAG_C_GROUP = "C_GROUP";
        /// <summary>
        /// Дата время для отчета
        /// </summary>
        public const string TAG_REPORT_DATATIME = "ReportDataTime";
        /// <summary>
        /// This tag is spelled DateTime, while the one above is spelled DataTime. They are separate
        /// strings and are not interchangeable.
        /// </summary>
        public const string TAG_REPORT_DATETIME = "ReportDateTime";
        /// <summary>
        /// Дата время текущее
        /// </summary>
        public const string TAG_CURRENT_DATETIME = "CurrentDateTime";
        /// <summary>
        /// Дата время для отчета где передается время профиля независимо от учета часового пояса
        /// </summary>
        public const string TAG_REPORT_DATATIME_UNCONTROLLED = "ReportDataTimeUnctrl";
        /// <summary>
        /// Дата время для отчета где передается дата-время профиля независимо от учета часового пояса(с датой)
        /// </summary>
        public const string TAG_REPORT_DATETIME_UNCONTROLLED = "ReportDateTimeUnctrl";
        /// <summary>
        /// Имя тега даты-времени данных
        /// </summary>
        public const string TAG_DATA_DATETIME = "DataDateTime";
        /// <summary>
        /// Имя тега авторычита
        /// </summary>
        public const string TAG_AUTOREAD = "Autoread";
        /// <summary>
        /// Имя тега авторычита суммы по всем зонам 
        /// </summary>
        public const string TAG_AUTOREAD_ALL = "Autoread_all";
        /// <summary>
        /// Имя тега авторычита зоны 1
        /// </summary>
        public const string TAG_AUTOREAD_ZN1 = "Autoread_zn1";
        /// <summary>
        /// Имя тега авторычита зоны 2
        /// </summary>
        public const string TAG_AUTOREAD_ZN2 = "Autoread_zn2";
        /// <summary>
        /// Имя тега авторычита зоны 3
        /// </summary>
        public const string TAG_AUTOREAD_ZN3 = "Autoread_zn3";
        /// <summary>
        /// Имя тега авторычита difference
        /// </summary>
        public const string TAG_AUTOREAD_DIFF = "Autoread_diff";
        /// <summary>
        /// Имя тега суммы графика нагрузки фидера или группы для переденного в макет диапазона
        /// </summary>
        public const string TAG_SUMGR = "SumGR";
        /// <summary>
        /// Имя тега графика нагрузки фидера или группы для 50-ти получаса
        /// </summary>
        public const string TAG_GR1_50 = "GR1_50";
        /// <summary>
        /// Имя тега суммы графика нагрузки фидера или группы для первых 125 получасовок 
        /// </summary>
        public const string TAG_SUMGR125 = "SumGR125";
        /// <summary>
        /// Имя тега графика нагрузки фидера или группы для 25-ти получаса
        /// </summary>
        public const string TAG_GR1_25 = "GR1_25";
        /// <summary>
        /// Имя тега максимального графика нагрузки фидера или группы для переденного в макет диапазона
        /// </summary>
        public const string TAG_MAXGR = "MaxGR";
        /// <summary>
        /// Имя тега максимального графика нагрузки фидера или группы для первых 125 получасовок
        /// </summary>
        public const string TAG_MAXGR125 = "MaxGR125";
        /// <summary>
        /// Имя тега минимального графика нагрузки фидера или группы для переденного в макет диапазона
        /// </summary>
        public const string TAG_MINGR = "MinGR";
        /// <summary>
        /// Имя тега cреднего графика нагрузки фидера или группы для переденного в макет диапазона
        /// </summary>
        public const string TAG_AVGGR = "AvgGR";
        /// <summary>
        /// Имя тега графика нагрузки фидера или группы для 99-й получаса
        /// </summary>
        public const string TAG_GR1_100 = "GR1_100";
        /// <summary>
        /// Имя тега суммы графика нагрузки фидера или группы для первых 1100 получасовок
        /// </summary>
        public const string TAG_SUMGR1100 = "SumGR1100";
        /// <summary>
        /// Sum of the load graph for the whole range.
        /// </summary>
        public const string TAG_SUMGRALL = "SumGRAll";
        /// <summary>
        /// Имя тега графика нагрузки фидера или группы по необходимым часам
        /// </summary>
        public const string TAG_TECH_GR = "TechGR";
        /// <summary>
        /// Имя тега графика для получасовок суток после часовок в данном формате
        /// </summary>
        public const string TAG_VAL60ALL = "Val60All";
        /// <summary>
        /// Имя тега показаний графика
        /// </summary>
        public const string TAG_GR_VAL = "GRVal";
        /// <summary>
        /// Имя тега показаний 
        /// </summary>
        public const string TAG_READ_VAL = "ReadingVal";
        /// <summary>
        /// Имя тега показаний первых 25-ти часовок
        /// </summary>
        public const string TAG_READ_25 = "Readings25";
        /// <summary>
        /// Имя тега показаний первых 50-ти часовок
        /// </summary>
        public const string TAG_READ_50 = "Readings50";
        /// <summary>
        /// Имя тега максимального значения
        /// </summary>
        public const string TAG_MAX_VAL = "MaxVal";
        /// <summary>
        /// Имя тега минимального значения
        /// </summary>
        public const string TAG_MIN_VAL = "MinVal";
        /// <summary>
        /// Имя тега среднего значения
        /// </summary>
        public const string TAG_AVG_VAL = "AvgVal";
        /// <summary>
        /// Имя тега суммы значений
        /// </summary>
        public const string TAG_SUM_VAL = "SumVal";
        /// <summary>
        /// Имя тега суммы значений по входному направлению
        /// </summary>
        public const string TAG_SUM_VAL0 = "SumVal0";
        /// <summary>
        /// Имя тега суммы значений по выходному направлению
        /// </summary>
        public const string TAG_SUM_VAL1 = "SumVal1";
        /// <summary>
        /// Имя тега сальдо значений
        /// </summary>
        public const string TAG_SALDO = "Saldo";
        /// <summary>
        /// Имя тега идентификатора объекта
        /// </summary>        
        public const string TAG_OBJECTID = "ObjectID";
        /// <summary>
        /// Имя тега номера строки сортировки
        /// </summary>
        public const string TAG_SORTNUM = "SortNum";
        /// <summary>
        /// Имя тега переноса строки
        /// </summary>
        public const string TAG_CRLF = "CRLF";
        /// <summary>
        /// Имя тега идентификатора фидерной группы
        /// </summary>
        public const string TAG_FIDER_GROUP_ID = "FiderGroupID";
        /// <summary>
        /// Имя тега направления
        /// </summary>
        public const string TAG_DR = "Dr";
        /// <summary>
        /// Имя тега наименования направления
        /// </summary>
        public const string TAG_DR_NAME = "DrName";
        /// <summary>
        /// Combined tag for the feeder group identifier and direction.
        /// </summary>
        public const string TAG_FIDER_GROUP_ID_DR = "FiderGroupID_Dr";
        /// <summary>
        /// Имя тега серийного номера фидера
        /// </summary>
        public const string TAG_SERIAL_NUM = "SerialNum";
        /// <summary>
        /// Имя тега серийного номера фидера из билинга
        /// </summary>
        public const string TAG_SERIAL_NUM_BIL = "SerialNum_bil";
        /// <summary>
        /// Имя тега типа фидера
        /// </summary>
        public const string TAG_METER_TYPE = "Meter_Type";        
        /// <summary>
        /// Имя тега номера фидера (объекта)
        /// </summary>
        public const string TAG_FIDER_NAME = "Fider_Name";
        /// <summary>
        /// Имя тега номера EIC фидера (объекта)
        /// </summary>
        public const string TAG_EIC = "EIC";
        /// <summary>
        /// Имя тега константы
        /// </summary>
        public const string TAG_KOEF = "Koef";
        /// <summary>
        /// Имя тега названия организации
        /// </summary>
        public const string TAG_FIRMA_NAME = "Firma_Name";
        /// <summary>
        /// Имя тега ревизии макета
        /// </summary>
        public const string TAG_MAKET_REVISION = "MaketRevision";
        /// <summary>
        /// Имя тега единицы измерения
        /// </summary>
        public const string TAG_UNIT = "Unit";
        /// <summary>
        /// Имя тега ошибки
        /// </summary>
        public const string TAG_RCODE = "Rcode";
        /// <summary>
        /// Имя тега сдвига по UTC
        /// </summary>
        public const string TAG_UTCOFFSET = "UTCoffset";
        /// <summary>
        /// Имя тега типа фидера
        /// </summary>
        public const string TAG_FIDER_TYPE = "FiderType";
        /// <summary>
        /// Имя тега глубины/интервала параметра качества
        /// </summary>
        public const string TAG_NODE_PARAM = "Node_Param";
        /// <summary>
        /// Имя тега параметра качества
        /// </summary>
        public const string TAG_QUAL_PARAM = "Qual_Param";
        /// <summary>
        /// Имя тега информации о узле учета (комментарий)
        /// </summary>
        public const string TAG_NODE_INFORM = "Node_Inform";
        /// <summary>
        /// Имя тега журнала событий
        /// </summary>
        public const string TAG_JOURNAL = "Journal";
        /// <summary>
        /// Имя тега результата выполнения скрипта
        /// </summary>
        public const string TAG_SCRIPT_RESULT = "ScriptResult";
        /// <summary>
        /// Имя тега для расчетной мощности (для аварийщиков)
        /// </summary>
        public const string TAG_CAPACITY1_50 = "Capacity1_50";
        /// <summary>
        /// Имя тега информации о пополнении в графиках для аварийщиков
        /// </summary>
        public const string TAG_DATA_FULLNESS = "DataFullness";
        /// <summary>
        /// Имя тега информации о проанализированных данных в таблице для аварийщиков
        /// </summary>
        public const string TAG_DATA_ANALYSIS = "DataAnalysis";
        /// <summary>
        /// Имя тега информации о фидерах без данных в табличке для аварийщиков
        /// </summary>
        public const string TAG_LIST_FIDERS_UNREAD = "ListFidersUnread";
        /// <summary>
        /// Имя тега информации о потреблении\листании по зонам
        /// </summary>
        public const string TAG_DATA_UNBALANCE = "DataUnbalance";
        /// <summary>
        /// Имя тега типа энергии
        /// </summary>
        public const string TAG_ENERGYTYPE="EnergyType";
        // тег информации о том, какие реквезиты ппкО по каждому из фидера
        public const string TAG_POSTACH = "Postach";
        /// <summary>
        /// Tag for NEK input and output data.
        /// </summary>
        public const string TAG_NEK_IN_OUT = "NEK_InOut";
        // тег информации об узле учета
        public const string TAG_COMPANY_INFO = "CompanyInfo";
        /// <summary>
        /// ИД потребителя ЕИСЖКУ
        /// </summary>
        public const string TAG_CUSTOMER_IDL = "EC_CustomerIDL";
        /// <summary>
        /// ИД потребителя ПВТЕ
        /// </summary>
        public const string TAG_CUSTOMER_IDP = "EC_CustomerIDP";

        /// <summary>
        /// Имя атрибута разделителя
        /// </summary>
        public const string ATTR_DEVIDER = "devider";
        /// <summary>
        /// Имя атрибута типа тега
        /// </summary>
        public const string ATTR_TYPE = "type";
        /// <summary>
        /// Имя атрибута сортировки
        /// </summary>
        public const string ATTR_SORT = "sort";
        /// <summary>
        /// Attributes that suppress empty rows, empty feeders and empty summer hours.
        /// </summary>
        public const string ATTR_SUPPRESS_EMPTY_ROWS = "suppressemptyrows";
        public const string ATTR_SUPPRESS_EMPTY_FIDERS = "suppressemptyfiders";
        public const string ATTR_SUPPRESS_EMPTY_SUMMER_HOUR = "suppressemptysummerhour";
        /// <summary>
        /// Признак того, что группа TAG_Group "data" может быть пустой.
        /// Например, учет после суток 23:59.
        /// </summary>
        public const string ATTR_DATA_DAYS_SHIFT = "datadayshift";
        /// <summary>
        /// Имя атрибута формата выводимых данных
        /// </summary>
        public const string ATTR_FORMAT = "format";
        /// <summary>
        /// Имя атрибута имени параметра для тега качества или узла учета
        /// </summary>
        public const string ATTR_PARAM_NAME = "paramname";
        /// <summary>
        /// Имя атрибута делителя для страницы тег качества или атрибут деления
        /// </summary>
        public const string ATTR_NODE_DENOM = "nodedenom";
        /// <summary>
        /// Имя атрибута вывода не только значения, но и стандартов и нормативов для тега качества или атрибут интегрирования
        /// </summary>
        public const string ATTR_INTEGRATION = "integration";
        /// <summary>
        /// Имя атрибута сдвига по дням
        /// </summary>
        public const string ATTR_SHIFT_DAYS = "shift_days";
        /// <summary>
        /// Имя атрибута сдвига по минутам
        /// </summary>
        public const string ATTR_SHIFT_MINUTES = "shift_minutes";
        /// <summary>
        /// Имя атрибута сдвига по месяцам
        /// </summary>
        public const string ATTR_SHIFT_MONTHS = "shift_months";
        /// <summary>
        /// Имя атрибута сдвига по часам
        /// </summary>
        public const string ATTR_SHIFT_HOURS = "shift_hours";
        /// <summary>
        /// Имя атрибута USE_HALFHOUR
        /// </summary>
        public const string ATTR_USE_HALFHOUR = "use_halfhour";
        /// <summary>
        /// Имя атрибута Последний час
        /// </summary>
        public const string ATTR_LAST_HOUR = "last_hour";
        /// <summary>
        /// Имя атрибута индекса для таблицы качества
        /// </summary>
        public const string ATTR_IND = "ind";
        /// <summary>
        /// Имя атрибута кода параметра качества в БД
        /// </summary>
        public const string ATTR_ID_PARAM = "idparam";
        /// <summary>
        /// Имя атрибута текста до
        /// </summary>
        public const string ATTR_TEXT_BEFORE = "textbefore";
        /// <summary>
        /// Имя атрибута текста после
        /// </summary>
        public const string ATTR_TEXT_AFTER = "textafter";
        /// <summary>
        /// Признак того использовать коэффициент домножения при выдаче или нет
        /// </summary>
        public const string ATTR_USEKOEF = "usekoef";
        /// <summary>
        /// Имя атрибута сдвига по чтению графика
        /// </summary>
        public const string ATTR_INDSHIFT = "indshift";
        /// <summary>
        /// Имя атрибута названия узла учета
        /// </summary>
        public const string ATTR_GR_NODE = "node";
        /// <summary>
        /// Имя атрибута функции
        /// </summary>
        public const string ATTR_FUNC = "func";
        /// <summary>
        /// Имя атрибута канала
        /// </summary>
        public const string ATTR_CHANNEL = "channel";
        /// <summary>
        /// Имя атрибута начала интервала даты
        /// </summary>
        public const string ATTR_DT_BEGIN = "dt_begin";
        /// <summary>
        /// Имя атрибута окончания интервала даты
        /// </summary>
        public const string ATTR_DT_END = "dt_end";
        /// <summary>
        /// Имя атрибута текущей даты
        /// </summary>
        public const string ATTR_CURRENT = "current";
        /// <summary>
        /// Attribute that extends the range to the end of the day.
        /// </summary>
        public const string ATTR_TO_DAY_END = "to_day_end";
        /// <summary>
        /// Атрибут отображается ли сдвиг по UTC в отчете
        /// </summary>
        public const string ATTR_UTC = "UTC";
        /// <summary>
        /// Для Восьмичасовки: инвертировать направления.
        /// </summary>
        public const string ATTR_IN = "In";
        /// <summary>
        /// Для Восьмичасовки: инвертировать направления.
        /// </summary>
        public const string ATTR_OUT = "Out";
        /// <summary>
        /// Имя атрибута определяющий выводить или нет нулевые выбросы
        /// </summary>
        public const string ATTR_DEFAULT = "default";
        /// <summary>
        /// Имя атрибута определяющий выбирать данные по дате изменения или внесения в БД
        /// </summary>
        public const string ATTR_ISFORECAST = "isforecast";
        // Имя атрибута определяющий архивируется макет в Maket_208 или нет
        public const string ATTR_GENERATE_MMSOUT = "generate_mmsout";
        // Имя атрибута устанавливать признак по имени параметра OUT
        public const string ATTR_DR_FROM_SIGN = "drfromsign";
        // Имя атрибута добавления символа переноса строки для тега RCode
        public const string ATTR_NEW_LINE = "newline";
        // Имя атрибута отображения даты-времени вставки записи в БД при считывании данных
        public const string ATTR_DT_FROM_DB = "dt_from_db";
        // Имя атрибута полных данных
        public const string ATTR_FULL_DATA = "full";
        // Имя атрибута неполных данных
        public const string ATTR_NOTFULL_DATA = "notfull";
        // Имя атрибута отсутствующих данных
        public const string ATTR_ABSENT_DATA = "absent";
        /// <summary>
        /// ИД события в БД
        /// </summary>
        public const string ATTR_ID_EVENT = "idevent";
        /// <summary>
        /// Наименование события
        /// </summary>
        public const string ATTR_EVENT_NAME = "eventname";
        /// <summary>
        /// Признак действия (возникло или нет)
        /// </summary>
        public const string ATTR_ON_OFF = "onoff";
        /// <summary>
        /// Признак Использовать расчетные данные
        /// </summary>
        public const string ATTR_USE_LOSS = "useloss";
        /// <summary>
        /// Имя атрибута задания фильтра на тип фидера
        /// </summary>
        public const string ATTR_FILTER_FIDERTYPE = "filter_fidertype";
        /// <summary>
        /// Имя атрибута задания фильтра на ошибку
        /// </summary>
        public const string ATTR_FILTER_RCODE = "filter_rcode";
        /// <summary>
        /// Имя атрибута начала диапазона месяца
        /// </summary>
        public const string ATTR_MONTH_BEGIN = "month_begin";
        /// <summary>
        /// Имя атрибута окончания диапазона месяца
        /// </summary>
        public const string ATTR_MONTH_END = "month_end";
        /// <summary>
        /// Имя атрибута кодов ошибок (RCODEs) для расширений
        /// </summary>
        public const string ATTR_ERROR_CODES = "error_codes";
        /// <summary>
        /// Имя атрибута описания ошибок (RDESCRs) для расширений
        /// </summary>
        public const string ATTR_ERROR_DESCR = "error_descr";
        /// <summary>
        /// Имя атрибута, возвращающее имя скрипта (используется для расширений в задаче).
        /// </summary>
        public const string ATTR_SCRIPT_NAME = "script_name";
        /// <summary>
        /// Имя атрибута, возвращающее приоритет скрипта (используется для расширений в задаче).
        /// </summary>
        public const string ATTR_PRIORITY = "priority";
        /// <summary>
        /// Имя атрибута, возвращающее текстовое имя приоритета (используется для расширений в задаче).
        /// </summary>
        public const string ATTR_PRIORITY_NAME = "priority_name";
        /// <summary>
        /// Имя атрибута, возвращающее количество элементов в элементе (используется для расширений в задаче).
        /// </summary>
        public const string ATTR_COUNT = "count";

        /// <summary>
        /// Attribute holding a name.
        /// </summary>
        public const string ATTR_NAME = "name";

        /// <summary>
        /// Attribute that turns on transliteration.
        /// </summary>
        public const string ATTR_TRANSLITERATE = "transliterate";




        /// <summary>
        /// Атрибут убраны лишние текстовые строки в параметре FromFiderGroupIdDr
        /// </summary>
        public const string ATTR_FROM_FIDER_GROUP_ID_DR = "FromFiderGroupIdDr";

        /// <summary>
        /// Имя группы с описанием
        /// </summary>
        public const string GRP_DENOM = "GROUPING";
        /// <summary>
        /// Имя группы с телом макета
        /// </summary>
        public const string GRP_BODY = "body";
        /// <summary>
        /// Имя группы с описанием объекта
        /// </summary>
        public const string GRP_FIDER = "FIDER";
        /// <summary>
        /// Имя группы с описанием направления
        /// </summary>
        public const string GRP_DR = "Dr";
        /// <summary>
        /// Имя группы с описанием даты
        /// </summary>
        public const string GRP_DATE = "Dt";
        /// <summary>
        /// Имя группы с описанием индекса
        /// </summary>
        public const string GRP_IND = "Ind";
        /// <summary>
        /// Имя группы с описанием EIC 
        /// </summary>
        public const string GRP_EIC = "EIC";
        /// <summary>
        /// Имя группы с описанием графика нагрузки
        /// </summary>
        public const string GRP_GR = "Gr";
        /// <summary>
        /// Имя группы с описанием графика нагрузки получасового
        /// </summary>
        public const string GRP_GR30 = "Gr30";
        /// <summary>
        /// Имя группы с описанием графика нагрузки часового
        /// </summary>
        public const string GRP_GR60 = "Gr60";
        /// <summary>
        /// Group for the 15-minute graph, alongside Gr30 and Gr60.
        /// </summary>
        public const string GRP_GR15 = "Gr15";
        /// <summary>
        /// Имя группы с описанием чтения получасового
        /// </summary>
        public const string GRP_READ30 = "Read30";
        /// <summary>
        /// Имя группы с описанием чтения часового
        /// </summary>
        public const string GRP_READ60 = "Read60";
        /// <summary>
        /// Имя группы с описанием типа фидера
        /// </summary>
        public const string GRP_FIDERTYPE = "FiderType";
        /// <summary>
        /// Имя группы с описанием типа энергии
        /// </summary>
        public const string GRP_ENERGYTYPE = "EnergyType";
        /// <summary>
        /// Group names. These share some strings with tag names, such as "CompanyInfo", so where a
        /// name is looked up decides which one it means.
        /// </summary>
        public const string GRP_POSTACH = "POSTACH";
        public const string GRP_NEK_IN = "NEK_IN";
        public const string GRP_NEK_OUT = "NEK_OUT";
        public const string GRP_NEK_DR = "NEK_Dr";
        public const string GRP_COMPANY_INFO = "CompanyInfo";

        // Значения атрибутов

        /// <summary>
        /// Имя типа день
        /// </summary>
        public const string TYPE_DAY = "day";
        /// <summary>
        /// Имя типа месяц
        /// </summary>
        public const string TYPE_MONTH = "month";
        /// <summary>
        /// Имя типа год
        /// </summary>
        public const string TYPE_YEAR = "year";
        /// <summary>
        /// Имя типа полное  время расчета показателя качества
        /// </summary>
        public const string TYPE_FULL_TIME = "full_time";
        /// <summary>
        /// Имя типа абсолютное  время расчета показателя качества
        /// </summary>
        public const string TYPE_DIFF_TIME = "diff_time";
        /// <summary>
        /// Имя типа процентное  время расчета показателя качества
        /// </summary>
        public const string TYPE_DIFF_PERCENT = "diff_percent";
        /// <summary>
        /// Имя типа повышенное напряжение (абс) показателя качества 
        /// </summary>
        public const string TYPE_HIGH_TIME = "high_time";
        /// <summary>
        /// Имя типа повышенное напряжение (цифровое) показателя качества 
        /// </summary>
        public const string TYPE_HIGH_PERCENT = "high_percent";
        /// <summary>
        /// Имя типа Пониженное напряжение(абс) показателя качества 
        /// </summary>
        public const string TYPE_LOW_TIME = "low_time";
        /// <summary>
        /// Имя типа Пониженное напряжение(в процентах) показателя качества 
        /// </summary>
        public const string TYPE_LOW_PERCENT = "low_percent";
        /// <summary>
        /// Values for the company-info type attribute.
        /// </summary>
        public const string TYPE_COMPANY_ID = "idcomp";
        public const string TYPE_COMPANY_NAME = "namecomp";
        public const string TYPE_COMPANY_DESCR = "descr";
        public const string TYPE_COMPANY_XEIC = "xeic";
        public const string TYPE_COMPANY_CODPPKO = "codppko";
        public const string TYPE_COMPANY_EMAIL = "email";

        /// <summary>
        /// Tag for the act number.
        /// </summary>
        public const string TAG_NUMACT = "NumAct";
        //тег информации о биллинге
        public const string TAG_BILL_INFORM = "Bill_Inform";

        /// <summary>
        /// Attribute holding a class.
        /// </summary>
        public const string ATTR_CLASS = "class";
    }
}
