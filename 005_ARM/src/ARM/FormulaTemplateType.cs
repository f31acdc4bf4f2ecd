/*
 * Has the same members and values as FormulaEditorMode, but it is a distinct type, so converting
 * between them needs a cast.
 */
namespace ARM
{
    public enum FormulaTemplateType { Loss, CalculatedData };
}
