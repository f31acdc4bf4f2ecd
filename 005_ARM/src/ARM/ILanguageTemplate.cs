/*
 * Describes a language through four read-write string properties, and also lists Equals and
 * GetHashCode as interface members.
 */
namespace ARM
{
    public interface ILanguageTemplate
    {
        string Name { get; set; }
        string NativeName { get; set; }
        string ISOCode { get; set; }
        string Culture { get; set; }

        bool Equals(object obj);
        int GetHashCode();
    }
}
