/*
 * Runs the app: loads the config, applies the configured UI language, shows the main form only if
 * the database connects, then saves the config.
 */
using System;
using System.Windows.Forms;

namespace ARM
{
    internal static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainVar.CurrentAppName = AppList.MNEMOSCHEMES;
            Config.Reload();
            ILanguageTemplate lt = Languages.List.Find(delegate (ILanguageTemplate element) { return element.ISOCode == Config.Instance.activeLanguage; });
            // An unknown language code is replaced by "en", and that replacement is kept by the
            // save at exit.
            if (lt == null)
            {
                Config.Instance.activeLanguage = "en";
                lt = Languages.List.Find(delegate (ILanguageTemplate element) { return element.ISOCode == "en"; });
            }
            MainVar.SetLanguage(lt);
            if (SchemeDataModule.ConnectToDB())
            {
                Application.Run(new MainForm());
           }
            // Runs whether or not the main form was shown.
            Config.Instance.Save();
        }
    }
}
