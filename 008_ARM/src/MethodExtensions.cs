namespace ARM
{
    /// <summary> Расширяющие методы </summary>
    static internal class MethodExtensions
    {
        /// <summary> Обрамление строки кавычками </summary>
		public static string Qt(this string str)
		{
			// Null yields two quotes, the empty literal; embedded quotes are doubled, so O'Neil
			// becomes 'O''Neil'.
			return "'"+(str == null ? null : str.Replace("'", "''"))+"'";
		}

    }
}
