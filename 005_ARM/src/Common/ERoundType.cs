namespace Common
{
    /// <summary>
    /// Тип округления
    /// </summary>
    public enum ERoundType 
    { 
        /// <summary>
        /// не производить округления
        /// </summary>
        NOTHING, 
        /// <summary>
        /// математическое округление
        /// </summary>
        MATH, 
        /// <summary>
        /// обрезка
        /// </summary>
        TRUNC, 
        /// <summary>
        /// округление c хвостиком
        /// </summary>
        TAILED_TRUNC, 
        /// <summary>
        /// математическое округление c хвостиком
        /// </summary>
        TAILED_MATH, 
        /// <summary>
        /// математическое округление c хвостиком передано от транзита
        /// </summary>
        TAILED_MATH_TRANSIT, 
        /// <summary>
        /// обратное округление в пользу юр. лица
        /// </summary>
        INVERTED_TMT, 
        /// <summary>
        /// добавление остатка к наибольшей получассовке до 48 получассовок
        /// </summary>
        TAILED_MT_DAY
    }
}
