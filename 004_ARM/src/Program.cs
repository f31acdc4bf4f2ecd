/*
 * Starts a Windows Forms program that does one of two things, chosen by its command-line
 * arguments. Given "setlang", it rewrites the activeLanguage tag in every .cfg file under a folder
 * and exits without opening a window. Given anything else, it runs the main form's message loop.
 * Before either branch it registers the UI-thread and app-domain exception handlers, which show a
 * message box and then close the application.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using System.IO;

namespace ARM
{
    class Program
    {
        ///
        ///Устанавливает язык во всех Config-файлах (*.cfg)
        ///в указанной папке и её подпапках.
        ///Меняет только значение тега activeLanguage.
        ///
        private static void SetLangToAllConfig(
            string startDir, string lang)
        {
            try
            {
                // Only a two-character code is accepted, and the folder must exist; otherwise the
                // method returns without touching any file.
                if (lang == null || lang.Length != 2
                    || !System.IO.Directory.Exists(startDir))
                {
                    return;
                }

                // AllDirectories makes the search recursive, so .cfg files in every nested
                // subfolder are included.
                string[] cfgs = System.IO.Directory.GetFiles(
                    startDir, "*.cfg",
                    System.IO.SearchOption.AllDirectories);

                foreach (string path in cfgs)
                {
                    try
                    {
                        // Files are read and written back with code page 1251, so Cyrillic text
                        // elsewhere in the file round-trips unchanged.
                        string[] lines = System.IO.File.ReadAllLines(
                            path,
                            System.Text.Encoding.GetEncoding(1251));
                        bool changed = false;
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string line = lines[i];
                            if (line.Contains("<activeLanguage>"))
                            {
                                // Takes the first '>' in the line, so the tag must be the first
                                // markup on it. In "  <activeLanguage>ru</activeLanguage>", open
                                // is 17, close is 20 and current is "ru".
                                int open = line.IndexOf('>');
                                int close = line.IndexOf('<', open + 1);
                                // This skips lines that have no '>' or no '<' after it, which
                                // would otherwise give a negative Substring length.
                                if (open > 0 && close > open)
                                {
                                    string current =
                                        line.Substring(
                                            open + 1, close - open - 1);
                                    // Only the first activeLanguage line in each file is looked
                                    // at. If it already holds the requested code, the loop stops
                                    // and the file stays unmodified.
                                    if (current == lang) break;
                                    // With lang "en", the example line becomes "
                                    // <activeLanguage>en</activeLanguage>", and everything outside
                                    // the value is kept.
                                    lines[i] =
                                        line.Substring(0, open + 1)
                                        + lang
                                        + line.Substring(close);
                                    changed = true;
                                    break;
                                }
                            }
                        }
                        // Files are rewritten only when a value changed, so files already on the
                        // right language are left alone.
                        if (changed)
                        {
                            System.IO.File.WriteAllLines(
                                path, lines,
                                System.Text.Encoding.GetEncoding(1251));
                        }
                    }
                    catch
                    {
                        // конкретная проблема с этим .cfg-файлом
                        // (заблокирован и т.п.)
                    }
                }
            }
            catch
            {
                // ошибки при обходе папки игнорируются
            }
        }

        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool legacyRuntime = RuntimePolicyHelper.LegacyV2RuntimeEnabledSuccessfully;

            // Режим командной строки: setlang <lang> <startDir>
            // устанавливает язык во всех Config-файлах папки.

            Application.EnableVisualStyles();
            // This must run before any window is created in the process.
            Application.SetCompatibleTextRenderingDefault(false);

            MainVar.CurrentAppName = AppList.NONE;
            try
            {
                // Add the event handler for handling UI thread exceptions to the event.
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(UIThreadException);

                // Set the unhandled exception mode to force all Windows Forms errors to go through
                // our handler.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                // Add the event handler for handling non-UI thread exceptions to the event. 
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                // The expected form is "setlang <lang> <startDir>", and the call passes the two
                // values in swapped order. For example, setlang en 'C:\Games' yields startDir
                // C:\Games and lang en, because single quotes are trimmed from both ends.
                if (args.Length > 2 && args[0] == "setlang")
                {
                    SetLangToAllConfig(
                        args[2].TrimStart('\'').TrimEnd('\''),
                        args[1]);
                }
                else
                {
                    // This blocks until the form's message loop ends.
                    Application.Run(new CheckUpdate.mainF());
                }

            }
            catch
            {
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // If the thrown object is not an Exception, this cast fails and the catch below
                // shows the fatal message and exits.
                Exception ex = (Exception)e.ExceptionObject;
                MessageBox.Show("Unhadled domain exception:\n\n" + ex.Message);
            }
            catch(Exception ex)
            {
                try
                {
                    MessageBox.Show("Fatal exception happend inside UnhadledExceptionHandler: \n\n" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                finally
                {
                    // Exit is placed in finally, so it runs even if the second message box itself
                    // throws.
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Handles UI thread exceptions.
        /// </summary>
        static void UIThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
        {
            try
            {
                // The message is shown for any UI-thread exception, and the application then
                // closes at the final Exit.
                MessageBox.Show("Unhandled exception catched.\n Application is going to close now.");
            }
            catch
            {
                try
                {
                    MessageBox.Show("Fatal exception happend inside UIThreadException handler",
                        "Fatal Windows Forms Error",
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
                }
                finally
                {
                    Application.Exit();
                }
            }

            // This is reached after the first message box succeeds and also after the fallback
            // path, so Exit can be called twice.
            Application.Exit();
        }
    }
}
