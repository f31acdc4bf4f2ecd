/*
 * Nine parse outcomes numbered 0 to 8, with FormatNotFull first and BillId last.
 */
namespace Common
{
    public enum ParseResult
    {
        FormatNotFull,
        EmptyRow,
        ColumnsCount,
        Date,
        Time,
        Sum,
        Purpose,
        CompanyId,
        BillId
    }
}
