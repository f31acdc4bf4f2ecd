/*
 * Two modes, Loss as 0 and CalculatedData as 1, with the same member names as FormulaTemplateType.
 */
namespace ARM
{
    public enum FormulaEditorMode { Loss, CalculatedData };
}
