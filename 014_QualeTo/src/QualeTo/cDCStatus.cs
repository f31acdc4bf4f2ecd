namespace QualeTo {
    /// <summary>
    /// Статус ДЦ
    /// </summary>
    public class cDCStatus {
    }
}
