/*
 * Starts the Windows Forms app: it reloads the configuration, lets command-line arguments override
 * the interface language and a database language value, falls back to English when the chosen code
 * is not in the language list, and then runs the main form.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime;

namespace ARM
{
    static class Program
    {
        /// <summary>
        /// Stays "no" unless a fourth command-line element is given.
        /// </summary>
        public static string setDbLang = "no";
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainVar.CurrentAppName = AppList.NONE;
            Config.Reload();
            var args = Environment.GetCommandLineArgs();
            // Element 0 is the executable path, so the language code is the third element and
            // needs at least two user arguments.
            if (args.Length > 2)
            {
                Config.Instance.activeLanguage = args[2];
                // If the save fails, the error is ignored and the override still applies for this
                // run.
                try
                {
                    Config.Instance.Save();
                }
                catch { }

                if (args.Length > 3)
                {
                    setDbLang = args[3];
                }
            }
            ILanguageTemplate activeLanguage = Languages.List.Find((element) => { return element.ISOCode == Config.Instance.activeLanguage; });
            // An unlisted code, such as "xx", resets the stored setting to "en".
            if (activeLanguage == null)
            {
                Config.Instance.activeLanguage = "en";
                activeLanguage = Languages.List.Find((element) => { return element.ISOCode == "en"; });
            }
            MainVar.SetLanguage(activeLanguage);

            Application.Run(new MForm());

        }
    }
}
