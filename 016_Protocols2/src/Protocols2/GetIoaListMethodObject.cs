namespace Protocols2
{
    using System;
    using System.Linq;
    /// <summary>
    /// Структура для записи данных, полученных в результате запроса
    /// </summary>
    public struct GetIoaListMethodObject
    {
        /// <summary>
        /// Строчное представление Information Object Address
        /// </summary>
        public string ioa;
        /// <summary>
        /// Номер фидера
        /// </summary>
        public int? idfiders;
        /// <summary>
        /// Адрес
        /// </summary>
        public int? addr;
        /// <summary>
        /// Тип запроса
        /// </summary>
        public int? asdu_type;

        public object[] val;
        /// <summary>
        /// Дата полученного значения
        /// </summary>
        public DateTime? val_date;

        public int? idparam;

        public int? packet;

        public override string ToString()
        {
            // An empty or null value array falls back to the short form, so records without a
            // reading print only address, feeder and addr.
            if (val != null && val.Any())
            {
                // Multiple values are joined with commas; a null element prints as empty text
                // between the commas.
                return string.Format(
                    "[ioa={0},fider={1},addr={2},value={3},value_date={4}]",
                    ioa,
                    idfiders,
                    addr,
                    string.Join(
                        ",",
                        val?.Select(v => v?.ToString())
                        ),
                    val_date
                    );
            }
            else
            {
                return string.Format("[ioa={0},fider={1},addr={2}]", ioa, idfiders, addr);
            }
        }
    }
}
