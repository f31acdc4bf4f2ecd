/*
 * Enumerates the kinds of field format: date, time, EDRPOU, purpose and sum.
 */
namespace MailServer.Parser
{
    public enum FormatType : byte { Date, Time, EDRPOU, Purpose, Sum };
}
