namespace ARM
{
    /// <summary>
    /// Values are explicit: Standard is 1 and each special kind is a distinct negative number from
    /// -2 to -8, so casts from stored integers map directly; renumbering or reusing a value changes
    /// how existing data is read.
    /// </summary>
    public enum StdChannels
        {
            /// <summary>
            /// Основные каналы конфигуратора
            /// </summary>
            Standard                = 1,
            /// <summary>
            /// Каналы телесигнализации
            /// </summary>
            Telesignalization       = -2,
            /// <summary>
            /// Каналы силы тока
            /// </summary>
            Amperage                = -3,
            /// <summary>
            /// Каналы напряжения
            /// </summary>
            Voltage                 = -4,
            /// <summary>
            /// Каналы частоты
            /// </summary>
            Frequency               = -5,        
            /// <summary>
            /// Каналы Ап
            /// </summary>
            APower                  = -6,
            /// <summary>
            /// Каналы Рп
            /// </summary>
            RPower                  = -7,
            /// <summary>
            /// Каналы Газового счетчика
            /// </summary>
            Gas                     = -8,
        };
}
