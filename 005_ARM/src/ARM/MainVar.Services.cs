using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// The members of MainVar that ecServicesManager (018) and the database command manager (015
    /// DBCommandsManager.cs) use: the forms' places kept in the program's Config, the command
    /// modules' sectors and the decimal separator of a thread.
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>The command modules work in sectors (t_CmdModule.sector).</summary>
        public static bool UseCmdModuleSector;

        public static object GetConfigValue(string name)
        {
            return GetConfigValue(name, null);
        }

        /// <summary>
        /// Sets the decimal separator of the calling thread's culture (a copy: the current culture
        /// may be read-only).
        /// </summary>
        public static void SetDecSeparator(string separator)
        {
            CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = separator;
            Thread.CurrentThread.CurrentCulture = ci;
        }

        /// <summary>
        /// Places a form as the program's Config keeps it: the fields name+"Size", name+"Point" and
        /// name+"FormState" (a zero size leaves the form as designed).
        /// </summary>
        public static void SetFormConfigParam(Form form, string name)
        {
            object size = GetConfigValue(name + "Size", Size.Empty);
            if (size is Size && !((Size)size).IsEmpty)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = (Point)GetConfigValue(name + "Point", form.Location);
                form.Size = (Size)size;
                form.WindowState = (FormWindowState)GetConfigValue(name + "FormState", form.WindowState);
            }
        }

        /// <summary>Keeps a form's place in the program's Config (saved with the Config).</summary>
        public static void SaveFormParamInConfig(Form form, string name)
        {
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            SetConfigValue(name + "Size", bounds.Size);
            SetConfigValue(name + "Point", bounds.Location);
            SetConfigValue(name + "FormState", form.WindowState == FormWindowState.Minimized ? FormWindowState.Normal : form.WindowState);
        }

        private static void SetConfigValue(string name, object value)
        {
            Type config = typeof(MainVar).Assembly.GetType("ARM.Config");
            FieldInfo field = config == null ? null : config.GetField(name);
            if (field != null)
                field.SetValue(config.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null, null), value);
        }
    }
}
