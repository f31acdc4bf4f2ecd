/*
 * Starts the report application: it sets up logging, loads the configuration and language,
 * connects to the database and checks its version, then either runs one report from command-line
 * arguments or opens the interactive tree form. The connection and version check come before
 * RunFromCommandLine, because the -id check queries rep_report. RunFromCommandLine reads key/value
 * argument pairs into a period type, a date range, a target folder and a file name, expanding any
 * name mask through GetFileNameByMask, and hands them to FormExfensaVel. When it returns true,
 * Main ends without the tree form. The static Logger serves both paths.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Common;
using ARM.Properties;

namespace ARM
{
    static class Program
    {
        /// <summary>
        /// RunFromCommandLine picks these keys by index (0 id, 1 period, 2 deep, 3 dir, 4 time), so
        /// reordering the array changes which branch handles each key.
        /// </summary>
        static readonly string[] ExecKeys = { "-id", "-period", "-deep", "-dir", "-time" };

        /// <summary>
        /// Shared log writer, assigned early in Main; any code that reads it before that assignment
        /// gets null.
        /// </summary>
        public static ecLogger Logger;
        public const string MIN_DB_VERSION = "5.0.0";

        [STAThread]
        static void Main()
        {
            MainVar.CurrentAppName = AppList.GEN_REPORT;
            // файл конфигурации
            MainVar.cConfFileName = "fensaVel.cfg";

            // The log level becomes TRACE when ShowReportSQL is set in the configuration, and
            // stays MSG otherwise.
            MsgType traceType = MsgType.MSG;
            if (Config.Instance.ShowReportSQL)
            {
                traceType = MsgType.TRACE;
            }

            Logger = new ecLogger(Application.StartupPath + System.IO.Path.DirectorySeparatorChar + "log", "fensaVel.log", traceType, IntPtr.Zero, null);
            Logger.ToLog("----------------------------------------------------------", MsgType.MSG);
            Logger.ToLog(CommonResource.logRunProgramVersion + " " + Application.ProductVersion, MsgType.MSG);

            // загружаем параметры из конфигурации
            Logger.ToLog(CommonResource.cLoadConfig, MsgType.MSG);

            // устанавливаем визуальный стиль
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Config.Reload();

            Logger.ToLog($"UseNewExcelDLL={Config.Instance.isNewExcelDLL}", MsgType.MSG);

            // Falls back to English when the configured code is not in Languages.List, and writes
            // "en" back into the configuration so later reads agree.
            var language = Languages.List.Find(element => element.ISOCode == Config.Instance.activeLanguage);
            if (language == null)
            {
                Config.Instance.activeLanguage = "en";
                language = Languages.List.Find(element => element.ISOCode == "en");
            }
            MainVar.SetLanguage(language);

            Logger.ToLog(CommonResource.cConnectDB + "..", MsgType.MSG);
            // Without a connection the error is logged and the program exits, so the command-line
            // path never runs either.
            if (!DataModule.ConnectToDB())
            {
                Logger.ToLog(CommonResource.cErrConnect, MsgType.ERROR);
                return;
            }
            else
            {
                Logger.ToLog(CommonResource.cOkConnect, MsgType.MSG);
            }

            // If CheckVersion rejects the database against MIN_DB_VERSION, Main exits without
            // opening any window.
            if (!MainVar.CheckVersion("MIN_VERS_REPORT", MIN_DB_VERSION))
            {
                return;
            }

            Config.Instance.ShowGroup = MainVar.GetShowGroup();

            try
            {
                Logger.ToLog(CommonResource.cMainFormOpen, MsgType.MSG);
                // проверим на запуск из командной строки
                if (RunFromCommandLine())
                {
                    // A command-line run replaces the interactive form entirely.
                    return;
                }

                Application.Run(new TreeForm());
            }
            catch (Exception e)
            {
                // Exceptions from the command-line run or the form loop are logged, not rethrown,
                // so the closing message below is still written.
                Logger.ToLog(CommonResource.cAppErr, e);
            }
            Logger.ToLog(CommonResource.cCloseProgram, MsgType.MSG);
        }

        /// <summary>
        /// Запуск формирования отчетов из командной строки.
        /// Параметры:
        /// -id 47 - Id отчета
        /// -period 0 - тип периода (поддерживаются: 0 - сутки, 1 - месяц, 2 - час, 3 - диапазон, 4 - конкретная дата от и до)
        /// -deep сдвиг времени. Если 0, то сегодня. 1 - вчерашний день. Для периода 4 - даты от и до, напр.: "01.01.2012 05.01.2012"
        /// -dir ссылка на каталог. Если параметр не задан, то каталог программы. Может заканчиваться маской имени файла
        /// -time 10:00:00 добавляется к диапазону дат
        /// Пример:
        /// -id 51 -period 0 -deep 3 -dir "C:\Reports\май\DayReport_<:HH_mm_ss dd MMMM:>"
        /// -id 51 -period 0 -deep 2 -dir "C:\Reports\май\Report_<:HH_mm_ss dd MMMM:>"
        /// </summary>
        /// <returns>Выполнен запуск из командной строки</returns>
        static bool RunFromCommandLine()
        {
            // Defaults apply when a key is absent: report id 1, period type 0, today for both
            // dates and the program folder for output. isDeep stays true while every pair parses
            // and ends the loop at the first failure.
            int pType = 0;
            bool isDeep = true;
            var Mode = FormMode.fmNew;
            string curDir = Application.StartupPath;
            string Mask = string.Empty;
            string FileName = string.Empty;
            DateTime dtStart = DateTime.Today;
            DateTime dtEnd = DateTime.Today;
            int id_Action = 1; // по-умолчанию id=1
            int deep = 0; // на сегодня

            var vars = Environment.GetCommandLineArgs();
            if (vars.Length > 1)
            {
                // Any argument at all selects exec mode here, before parsing, so the report form
                // is created even if a later pair fails.
                Mode = FormMode.fmExec;
                // Arguments are read as key/value pairs after the program path; an unknown key is
                // skipped together with its value.
                for (int i = 1; i < vars.Length && isDeep; i+=2)
                {
                    // параметров всегда 2 или больше
                    if (vars.Length < i + 2)
                    {
                        // A trailing key without a value ends parsing; with three arguments after
                        // the path, only the first pair is read.
                        break;
                    }
                    string curValue = vars[i + 1];
                    if (vars[i] == ExecKeys[0])
                    {
                        id_Action = 0;
                        // A non-numeric id leaves id_Action at 0 and stops parsing; a numeric id
                        // must exist in rep_report.
                        isDeep = int.TryParse(curValue, out id_Action);
                        if (isDeep)
                        {
                            // проверим, есть ли такой Id m.r_id=id_Action
                            isDeep = DataModule.localDM.GetNumber("select count(*) from rep_report where r_id = {0}", id_Action) > 0;
                        }
                    }
                    else if (vars[i] == ExecKeys[1])
                    {
                        // A non-numeric period stops parsing: the continue only jumps to the loop
                        // test, which then sees isDeep false.
                        isDeep = int.TryParse(curValue, out pType);
                        if (!isDeep)
                        {
                            continue;
                        }
                        DateTime dt = DateTime.Today;
                        DateTime month = new DateTime(dt.Year, dt.Month, 1);

                        // The deep value passed to the report form is this period type, not the
                        // -deep shift, which is applied to the dates instead.
                        deep = pType; // по-умолчанию deep равен pType, исключение для диапазона
                        switch (pType)
                        {
                            case (int)ReportPeriodType.dateFromTo:
                                // dateFromTo leaves both dates at today until -deep supplies
                                // explicit dates.
                                continue; // в этом случае 2 надо трактовать как даты от и до
                            case (int)ReportPeriodType.Day: // День
                                dtStart = dt;
                                dtEnd = dt;
                                break;
                            case (int)ReportPeriodType.Month: // Месяц
                                dtStart = month;
                                // Month spans the 1st through the 1st of next month minus one day,
                                // i.e. the month's last day.
                                dtEnd = month.AddMonths(1).AddDays(-1);
                                break;
                            case (int)ReportPeriodType.Hour: // Час
                                dtStart = dt;
                                dtEnd = dt;
                                break;
                            case (int)ReportPeriodType.Period: // Диапазон
                                // Range runs from the 1st of the current month through today.
                                dtStart = month;
                                dtEnd = dt;
                                break;
                            default:
                                // An unknown period type stops parsing.
                                isDeep = false;
                                break;
                        }
                    }
                    else if (vars[i] == ExecKeys[2])
                    {
                        // -deep works on the pType and dates left by -period, so it must come
                        // after -period to shift that period.
                        if (pType == (int) ReportPeriodType.dateFromTo)
                        {
                            // Expects two dd.MM.yyyy dates starting at positions 0 and 11, so
                            // separated by one character; if either fails to parse, parsing stops.
                            isDeep = DateTime.TryParseExact(curValue.Substring(0, 10), "dd.MM.yyyy",
                                           System.Globalization.CultureInfo.InvariantCulture,
                                           System.Globalization.DateTimeStyles.None, out dtStart)
                                     && DateTime.TryParseExact(curValue.Substring(11, 10), "dd.MM.yyyy",
                                           System.Globalization.CultureInfo.InvariantCulture,
                                           System.Globalization.DateTimeStyles.None, out dtEnd);
                        }
                        else
                        {
                            int id_d;
                            // The number is subtracted, so a negative value shifts forward in
                            // time.
                            isDeep = int.TryParse(curValue, out id_d);
                            if (isDeep)
                            {
                                if (pType == (int) ReportPeriodType.Day)
                                {
                                    // Day shifts both ends back by whole days, e.g. 1 gives
                                    // yesterday.
                                    dtStart = dtStart.AddDays(-id_d);
                                    dtEnd = dtEnd.AddDays(-id_d);
                                }
                                else if (pType == (int) ReportPeriodType.Month)
                                {
                                    // Month moves the start back whole months and recomputes the
                                    // end as that month's last day, e.g. 1 gives the whole
                                    // previous month.
                                    dtStart = dtStart.AddMonths(-id_d);
                                    dtEnd = dtStart.AddMonths(1).AddDays(-1);
                                }
                                else if (pType == (int) ReportPeriodType.Hour)
                                {
                                    // Hour moves only the start; dtEnd keeps the date set by
                                    // -period.
                                    dtStart = dtStart.AddDays(-id_d);
                                }
                                else if (pType == (int)ReportPeriodType.Period)
                                {
                                    // Range moves the end back by days and restarts from the 1st
                                    // of the end's month, so 5 days when today is the 3rd yields a
                                    // range inside the previous month.
                                    dtEnd = dtEnd.AddDays(-id_d);
                                    dtStart = new DateTime(dtEnd.Year, dtEnd.Month, 1);
                                }
                            }
                        }
                    }
                    else if (vars[i] == ExecKeys[3])
                    {
                        // A "<" marks a file-name mask, which must follow the last backslash (or
                        // slash); a mask without a folder fails the run.
                        if (curValue.Contains("<"))
                        {
                            int ind = curValue.LastIndexOfAny(new[] { '\\', '/' });
                            if (ind > -1)
                            {
                                // The folder keeps its trailing separator and the mask is
                                // everything after it, e.g. C:\Reports\Report_<:HH_mm:> splits
                                // into C:\Reports\ and Report_<:HH_mm:>.
                                curDir = curValue.Substring(0, ind + 1);
                                Mask = curValue.Substring(ind + 1, curValue.Length - ind - 1);
                            }
                            else
                            {
                                // With no separator, curDir stays the program folder and parsing
                                // stops.
                                isDeep = false;
                            }
                        }
                        else
                        {
                            // Drops trailing double quotes left in the value.
                            curDir = curValue.TrimEnd('"');
                        }
                        try
                        {
                            // The output folder is created if missing; any failure while checking
                            // or creating it stops parsing.
                            if (!System.IO.Directory.Exists(curDir))
                            {
                                System.IO.Directory.CreateDirectory(curDir);
                            }
                        }
                        catch
                        {
                            isDeep = false;
                        }
                    }
                    else if (vars[i] == ExecKeys[4])
                    {
                        try
                        {
                            // The parsed time of day, e.g. 10:00:00, is added to both ends; a
                            // -period placed after -time overwrites both dates and drops it.
                            TimeSpan timeSpan = TimeSpan.Parse(curValue);
                            dtStart += timeSpan;
                            dtEnd += timeSpan;
                        }
                        catch
                        {
                            isDeep = false;
                        }
                    }
                }
                if (isDeep && !string.IsNullOrEmpty(Mask))
                {
                    DateTime dt = dtStart;
                    // The components are never negative, so a zero sum means dtStart is exactly
                    // midnight. The current hour and minute are then used for the name only, e.g.
                    // a 14:30 run expands <:HH_mm:> to 14_30; the dates passed to the form are
                    // unchanged.
                    if (dtStart.Hour + dtStart.Minute + dtStart.Second + dtStart.Millisecond == 0)
                    {
                        dt = dtStart.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute);
                    }
                    FileName = GetFileNameByMask(Mask, dt);
                    // The name is accepted only if expansion produced text containing no
                    // characters invalid in a file name, such as a colon.
                    isDeep = !string.IsNullOrEmpty(FileName) && FileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) == -1;
                }
                if (isDeep)
                {
                    Mode = FormMode.fmExec;
                }
            }
            if (Mode == FormMode.fmExec)
            {
                // The full command line, program path included, is logged before the report runs.
                string curCmd = string.Join(" ", vars);
                Logger.ToLog(curCmd, MsgType.MSG);

                // The form instance is not kept; the method returns true right after constructing
                // it, and Main then exits.
                new FormExfensaVel(Mode, id_Action, deep, dtStart, dtEnd, curDir, FileName);
            }
            return Mode == FormMode.fmExec;
        }
        /// <summary>
        /// Маска отчета
        /// </summary>
        /// <param name="mask">маска имя фйла</param>
        /// <param name="dt">время</param>
        /// <returns>Имя файла или пустая строка при ошибке</returns>
        private static string GetFileNameByMask(string mask, DateTime dt)
        {
            // Null or empty masks are returned unchanged.
            if (string.IsNullOrEmpty(mask))
            {
                return mask;
            }

            try
            {
                // Each pass expands the first <...> group and replaces every identical copy, until
                // no '<' remains.
                while (true)
                {
                    int start = mask.IndexOf("<");
                    if (start < 0)
                    {
                        break;
                    }
                    // ищем окончание >
                    int end = start + 2;
                    while (mask[end] != '>')
                    {
                        end++;
                    }
                    string sDate = mask.Substring(start, end - start + 1);
                    // просто отбросим буквы в начале и конце формата ("<:" и ":>")
                    string newDate = dt.ToString(sDate.Substring(1, sDate.Length - 2).Trim(':'));
                    mask = mask.Replace(sDate, newDate);
                }
            }
            catch
            {
                // Any format or index error yields an empty string, which the caller treats as
                // failure.
                return string.Empty;
            }
            return mask;
        }

        /// <summary>
        /// STA-main for COM Server
        /// </summary>
        [STAThread]
        static void rttMain()
        {
        }
    }
}
