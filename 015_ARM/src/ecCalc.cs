/*
 * Runs a script through ScriptDotNet to get an integer result. Calls are serialized by one lock,
 * because the caller's context is handed over through static fields of Func and the compiled
 * script sits in a shared static field. Each run compiles the script with R preset, exposes four
 * .NET types to it, optionally copies its variables out, and reads R. The other methods read any
 * object's var_tab property, or format numbers with a dot separator.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ScriptDotNet;

namespace ARM
{
	public static class ecCalc
	{
    public static readonly bool LibLoad = false;
    public static object lockObj = new object();
    static Script Scr = null;

    static ecCalc()
    {
      MainVar.SetDecSeparator(".");
      try
      {
        LibLoad = true;
      }
      catch
      {
        LibLoad = false;
      }
    }
    
    public static bool ExecuteScript(string script,
      int fiderId, DateTime dt, int dr, out int result, out string err,
      int? type = null, int? subtype = null, Dictionary<string, object> scriptVars = null)
    {
      result = 0;
      err = string.Empty;

      if (!LibLoad || string.IsNullOrEmpty(script))
        return false;

      // Without this lock, concurrent calls would overwrite each other's Func context and Scr.
      lock (lockObj)
      {
        Func.FiderId = fiderId;
        Func.Dt = dt;
        Func.sType = type;
        Func.sSubType = subtype;
        try
        {
          // The "R=0; " prefix defines R even when the script never assigns it.
          Scr = Script.Compile("R=0; " + script, out err);
          // A compile error leaves result 0 and returns the compiler's message in err.
          if (err != string.Empty)
            return false;
          Scr.AddType("Func", typeof(Func));
          Scr.AddType("Math", typeof(Math));
          Scr.AddType("DateTime", typeof(DateTime));
          Scr.AddType("Convert", typeof(Convert));
          Scr.Execute();
          if (scriptVars != null)
          {
            // The caller's dictionary is replaced, not merged.
            scriptVars.Clear();
            foreach (KeyValuePair<string, object> kvp in ((Dictionary<string, object>)Scr.var_tab))
              scriptVars[kvp.Key] = kvp.Value;
          }
          object o;
          // R is read only when it is a double; otherwise the result stays 0.
          if (Scr.var_tab.TryGetValue("R", out o) && o is double)
          {
            // The cast truncates toward zero, so 3.9 gives 3 and -2.7 gives -2.
            int ires = (int)(double)o;
            if (ires != 0)
              result = ires;
          }
        }
        catch (Exception e)
        {
          err = e.Message;
          return false;
        }
      }
      return true;
    }

    public static Dictionary<string, object> GetScriptVariables(object scr,
      Dictionary<string, object> scriptVars = null)
    {
      Dictionary<string, object> var_tab;
      if (scriptVars == null)
        var_tab = new Dictionary<string, object>();
      else { var_tab = scriptVars; var_tab.Clear(); }
      // If no var_tab property exists, the returned dictionary is empty.
      var info = scr.GetType().GetProperty("var_tab", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
      if (info == null)
        return var_tab;
      System.Collections.IDictionary dict = info.GetValue(scr) as System.Collections.IDictionary;
      if (dict != null)
        foreach (System.Collections.DictionaryEntry kvp in dict)
          var_tab[kvp.Key.ToString()] = kvp.Value;
      return var_tab;
    }

    public static string FloatToDotStr(double val)
    {
      // This swaps a culture comma for a dot, so "1,5" becomes "1.5".
      return val.ToString().Replace(',', '.');
    }

    public static string FloatToDotStr(decimal val)
    {
      return val.ToString().Replace(',', '.');
    }
  }
}
