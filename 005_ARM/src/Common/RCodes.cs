namespace Common
{
    /// <summary>
    /// Both members share the value 100, so they cannot be told apart once stored, and converting
    /// 100 back to a name gives only one of them.
    /// </summary>
    public enum RCodes
    {
        WrongEmptyDataFider = 100, // Пустой или не корректный профиль фидера
        WrongEmptyDataGroup = 100 // Пустой или не корректный профиль группы
    };

}
