/*
 * Holds the fixed list of three interface languages as LanguageTemplate objects. Two templates
 * count as the same language when their ISO codes match, and hashing uses that same code. Each
 * template displays as its native name, so a list bound to these objects shows that name.
 */
using System.Collections.Generic;

namespace ARM
{
    /// <summary>
    /// The interface languages of the suite: Ukrainian, English and Russian.
    /// </summary>
    public static class Languages
    {
        public static readonly List<ILanguageTemplate> List = new List<ILanguageTemplate>
        {
            new LanguageTemplate("Ukrainian", "Українська", "uk", "uk-UA"),
            new LanguageTemplate("English", "English", "en", "en-US"),
            new LanguageTemplate("Russian", "Русский", "ru", "ru-RU")
        };
    }

    public class LanguageTemplate : ILanguageTemplate
    {
        public string Name { get; set; }
        public string NativeName { get; set; }
        public string ISOCode { get; set; }
        public string Culture { get; set; }

        public LanguageTemplate(string name, string nativeName, string isoCode, string culture)
        {
            Name = name;
            NativeName = nativeName;
            ISOCode = isoCode;
            Culture = culture;
        }

        public override bool Equals(object obj)
        {
            // Only ISOCode is compared, so a template with code "en" equals the English entry
            // whatever its other fields hold.
            return obj is ILanguageTemplate && ((ILanguageTemplate)obj).ISOCode == ISOCode;
        }

        public override int GetHashCode()
        {
            // This hashes the same field that Equals compares, so equal templates always share a
            // hash code.
            return ISOCode.GetHashCode();
        }

        public override string ToString()
        {
            return NativeName;
        }
    }
}
