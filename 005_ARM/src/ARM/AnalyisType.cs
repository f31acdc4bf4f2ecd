/*
 * Declares AnalyisType with two values, Analysis as 0 and Details as 1.
 */
namespace ARM
{
    public enum AnalyisType { Analysis = 0, Details = 1 };
}
