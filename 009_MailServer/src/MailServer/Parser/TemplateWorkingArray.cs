namespace MailServer.Parser
{
  using System.Collections.Generic;
  using System.Linq;
  using Common;
  using Newtonsoft.Json;
  using WPTemplateType = Common.ETemplateType;

  /// <summary>
  /// Класс с информацией о теге
  /// </summary>
  public struct TagInfo
  {
    public string Key;
    public Dictionary<string, string> Options;
    public TemplateWorkingArray Grouping;

    /// <summary>
    /// Options and Grouping stay null, so readers of a TagInfo must check them before use.
    /// </summary>
    public TagInfo(string key)
    {
      Key = key;
      Options = null;
      Grouping = null;
    }

    public TagInfo(string key, Dictionary<string, string> options)
    {
      Key = key;
      Options = options;
      Grouping = null;
    }

    /// <summary>
    /// The text of the tag for a value: the value between the tag's options "textbefore" and
    /// "textafter"; a missing value gives the option "default" (or nothing).
    /// </summary>
    public string Value(string value)
    {
      var opts = Options ?? new Dictionary<string, string>();
      string s;
      if (string.IsNullOrEmpty(value))
        return opts.TryGetValue("default", out s) ? s : string.Empty;
      return (opts.TryGetValue("textbefore", out s) ? s : string.Empty) + value + (opts.TryGetValue("textafter", out s) ? s : string.Empty);
    }
  }

  /// <summary>
  /// Класс для хранения структуры шаблона
  /// </summary>
  public class TemplateWorkingArray
  {
    // текст шаблона
    public string Template;
    // тип шаблона
    public WPTemplateType TemplateType;
    // тип группировки
    public string GroupingType;
    // родительская запись
    public TemplateWorkingArray Parent;

    // список тегов (ключ + доп.опции)
    public List<TagInfo> ArgList;

    // метод сортировки для блока
    public string Sort;


    public TemplateWorkingArray(WPTemplateType templateType, string groupingType = null, TemplateWorkingArray parent = null)
    {
      Template = string.Empty;
      TemplateType = templateType;
      // A null grouping type is stored as an empty string, so GroupingType is never null after
      // construction.
      GroupingType = groupingType ?? string.Empty;
      Parent = parent;

      ArgList = new List<TagInfo>();
    }
  }

  public static class MethodExtensions
  {
    /// <summary>
    /// Вернуть элемент списка по условию
    /// </summary>
    public static TemplateWorkingArray GetWorkingElem(this List<TemplateWorkingArray> wa, WPTemplateType type, string group = null)
    {
      // For C_Group elements are matched by GroupingType only; for any other type by TemplateType
      // only, and the group argument is ignored. Returns null when nothing matches.
      return wa.FirstOrDefault(w => (type != WPTemplateType.C_Group && w.TemplateType == type) || (type == WPTemplateType.C_Group && w.GroupingType == group));
    }



    /// <summary>
    /// Возвращает значение поля и увеличивает его на inc
    /// Если значения нет - возвращает -1 и не создает запись
    /// </summary>
    public static int GetCount(this Dictionary<string, int> dic, string group, int inc)
    {
      // -1 marks a missing key; no entry is added, so inc is lost for unknown groups.
      int result = -1;

      if (dic.ContainsKey(group))
      {
        // The value before the increment is returned: with 3 stored and inc 2, the call returns 3
        // and leaves 5.
        result = dic[group];
        dic[group] += inc;
      }
      return result;
    }

    /// <summary>
    /// Возвращает значение поля без изменения
    /// Если значения нет - возвращает -1
    /// </summary>
    public static int GetCount(this Dictionary<string, int> dic, string group)
    {
      // An increment of zero reads the value without changing it.
      return GetCount(dic, group, 0);
    }
  }
}
