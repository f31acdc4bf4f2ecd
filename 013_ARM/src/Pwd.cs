/*
 * Drives user sign-in through the PasswF form and turns its numeric result into text, then reads a
 * licence key string into display text. CheckPwd resolves and caches the schema folder in
 * SchemaPath, builds one form and loops through automatic, LDAP or dialog attempts until one
 * succeeds, the attempt limit is reached or the user cancels. After a successful sign-in it runs
 * MainVar.CriticalUpdate and writes a login record. UpdateKeyParams fills MainVar.KeyParams and
 * MainVar.HaspInfo from a key and ignores any failure.
 */
using System;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    public static class Pwd
    {
        //Приймає код результату виконання авторизації користувача
        //Формує і повертає текст помилки
        public static string GetResultStr(int checkResult, String userName)
        {
            // Codes 1 to 6 come from PasswF.CheckResult; any other value, including 0 and the -2
            // cancel code, falls to the database connection error text.
            switch (checkResult)
            {
                case 1: //Невірний пароль на користувача
                    return CommonResource.mPasswordIncorrect;
                case 2: //Обліковий запис закритий
                    return String.Format(CommonResource.mUserWasClosed, userName);
                case 3: //Обліковий запис заблоковано
                    return String.Format(CommonResource.mUserWasBlocked, userName);
                case 4: //Користувача не знайдено
                    return String.Format(CommonResource.mUserNotFound, userName);
                case 5: //Обліковий запис недоступний у системі
                    // Only this message gets a trailing CRLF, appended to the format string before
                    // the user name is inserted.
                    return String.Format(CommonResource.mUserAppDisabled + "\r\n", userName);
                case 6:
                    return CommonResource.errLDAPAuthent;
                default:
                    return CommonResource.mErrorConnectToDB;
            }
        }

        /// <summary>
        /// Copied onto each new sign-in form before it is shown.
        /// </summary>
        public static bool showInTaskBar = true;
        /// <summary>
        /// Cached across calls: once resolved to an absolute folder with a trailing separator,
        /// later calls use it unchanged.
        /// </summary>
        public static string SchemaPath = "";
        /// <summary>
        /// Set from PasswF.ErrStr at the end of CheckPwd, but not when the user cancels with -2.
        /// </summary>
        public static string LastError = string.Empty;

        /// <summary>
        /// Перевіряє авторизацію користувача у БД.
        /// Параметри служать для налаштування вікна авторизації.
        /// Число повинно бути більше 0 - задається кількість спроб авторизації,
        /// після якої ми припинимо ввід паролю користувача.
        /// </summary>
        /// <returns></returns>
        public static int CheckPwd(string title, string Un, bool useUn, byte _count, bool isDB, int autoConnectTimeout, object selItem = null, ecLogger ecLog = null)
        {
            //якщо виста логів, то пишемо
            if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                ((ecLogger)MainVar.Logger).ToLog("Початок авторизації користувача", MsgType.TRACE);

            int counter = 0;
            // A timeout of -1 means no automatic attempt; any other value is the delay in
            // milliseconds before the first automatic submit.
            bool needAutoConnect = autoConnectTimeout != -1;

            // With no path set, the folder is the user profile in multi-user mode and the
            // executable's folder otherwise.
            if (SchemaPath == "")
            {
                if (GlobalConfig.Instance.MultiUser == true)
                {
                    SchemaPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + System.IO.Path.DirectorySeparatorChar;
                } else
                {
                    SchemaPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + System.IO.Path.DirectorySeparatorChar;
                }
            }
            else if (SchemaPath.StartsWith("."))
            {
                // A relative path is resolved against the executable folder and given exactly one
                // trailing separator, e.g. exe in C:\App with ".\schemas\" gives C:\App\schemas\.
                SchemaPath = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + System.IO.Path.DirectorySeparatorChar + SchemaPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            }

                PasswF workForm = new PasswF(title, Un, useUn, isDB, SchemaPath, needAutoConnect, ecLog);
                workForm.ShowInTaskbar = showInTaskBar;

                if (selItem != null)
                {
                    try
                    {
                        // Preselects the schema from the caller's item; any failure while setting
                        // it is ignored and the form keeps its default.
                        workForm.cbSchema.Text = selItem.ToString();
                    }
                    catch { }
                }


                int hr;
                do
                {
                    // Automatic and LDAP attempts submit the form in code through btOk_Click
                    // without showing it.
                    if (needAutoConnect || workForm.useLDAP)
                    {
                        if (needAutoConnect)
                            System.Threading.Thread.Sleep(autoConnectTimeout);

                        if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                            ((ecLogger)MainVar.Logger).ToLog("Спроба автоматичного входу", MsgType.TRACE);

                    workForm.btOk_Click(null, null);
                }
                    else
                    {
                        if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                            ((ecLogger)MainVar.Logger).ToLog("Запит даних авторизації користувача", MsgType.TRACE);
                    }
                    // Only a manual attempt shows the dialog; anything but OK ends the call at
                    // once with -2, skipping the login record and LastError.
                    if (!needAutoConnect && !workForm.useLDAP && workForm.ShowDialog(MainVar.mainForm) != DialogResult.OK)
                    {
                        return -2;
                    }
                    // Auto-connect carries into the next pass only while LDAP is still on, and the
                    // checkbox is cleared so a failed attempt moves to manual entry.
                    needAutoConnect = (needAutoConnect && workForm.useLDAP);
                    workForm.cbUseLDAP.Checked = false;

                    // Zeroed so any later automatic pass does not wait again.
                    autoConnectTimeout = 0;
                    hr = workForm.CheckResult;
                    if (hr == 0) break;

                    // Counts failures, e.g. with _count 3 the first two failures report 2 and then
                    // 1 tries left and the third exits with its code; with _count 0 the first
                    // failure exits.
                    if (++counter >= _count) break;

                    string s = Pwd.GetResultStr(hr, MainVar.UserInfo.userName);

                    if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                        ((ecLogger)MainVar.Logger).ToLog("Невдала спроба авторизації: " + s + " " + PasswF.ErrStr, MsgType.TRACE);


                    // A failed LDAP attempt with code 6 shows no error box; the loop falls back to
                    // the dialog because useLDAP is cleared below.
                    if (hr != 6 || !workForm.useLDAP)
                    {
                        Err.ShowError(CommonResource.cError,
                        String.Format(CommonResource.mTryOnesMore, s, _count - counter),
                        PasswF.ErrStr);
                    }
                    
                    workForm.useLDAP = false;
                }
                while (!MainVar.isService);

                // The "ecrole" account skips the update and the login record.
                if (hr == 0 && MainVar.UserInfo.userName != "ecrole")
                {
                    try
                    {
                        MainVar.CriticalUpdate();
                    }
                    catch (Exception e)
                    {
                        // An update failure does not fail the sign-in; its message goes into
                        // ErrStr only when no earlier error text is there.
                        if (String.IsNullOrEmpty(PasswF.ErrStr))
                            PasswF.ErrStr = e.Message;
                    }

                    MainVar.ToDbLog(MainVar.DbLogMessageType.UserInfo, MainVar.UserInfo.userId, string.Format(CommonResource.logUserLogin, MainVar.CurrentAppName, MainVar.UserInfo.userName));
                }
                LastError = PasswF.ErrStr;
            
            return hr;
        }

        public static int CheckPwd(string title, string Un, bool useUn, byte _count, bool isDB, ecLogger ecLog=null)
        {
            // Passes -1, so this overload never auto-connects and preselects no schema.
            return Pwd.CheckPwd(title, Un, useUn, _count, isDB, -1, null, ecLog);
        }


        /// <summary>
        /// Розбираємо ключі для подальшого виводу користувачам
        /// </summary>
        /// <param name="key"></param>
        public static void UpdateKeyParams(string key)
        {
            try
            {
                //1. Перетворюємо літеральний рядок ключа на зрозумілий
                if (!String.IsNullOrEmpty(key))
                {
                    // The decrypted key is split on '#'; KeyParams is assigned before any parsing,
                    // so it stays set even if a later step throws.
                    MainVar.KeyParams = Cryptor_AES.Dec(key).Split('#');
                    System.Globalization.CultureInfo invc = System.Globalization.CultureInfo.InvariantCulture;
                    // Field 4 is a date in MainVar.cDT format under the invariant culture; a parse
                    // failure ends the method through the empty catch, leaving HaspInfo as it was.
                    DateTime tmpDate = DateTime.ParseExact(MainVar.KeyParams[4], MainVar.cDT, invc);
                    //Для старих ключів, міняємо поле 8, маючи дату публікації ключа це можливо
                    if (MainVar.KeyParams.Length == 9)
                    {
                        // Keys with exactly nine fields get a type derived from field 4, e.g. a
                        // year of 2100 or later gives "2" and any earlier year gives "3".
                        if (tmpDate.Year > 2099) MainVar.KeyParams[8] = "2"; //робочиий
                        else MainVar.KeyParams[8] = "3"; //тимчасовий
                    }

                    //Формуємо людяний текст
                    string ss = "";

                    // Working types (2, 5, 7, 9, 11) show the date in field 6, and temporary types
                    // (3, 6, 8, 10, 12) show the field 4 date; a key with fewer than nine fields
                    // throws here and is ignored.
                    switch (MainVar.KeyParams[8])
                    {
                        case "2":   //робочий
                            ss = CommonResource.cWorkKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invc).ToString(MainVar.cDT);
                            break;
                        case "3":   //тимчасовий
                            ss = CommonResource.cKeyTempUntil + " " + tmpDate.ToString(MainVar.cDT);
                            break;
                        case "5":   //резервний робочий
                            ss = CommonResource.cReserveKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invc).ToString(MainVar.cDT);
                            break;
                        case "6":   //резервний тимчасовий
                            ss = CommonResource.cTmpReserveKey + " " + CommonResource.cSeasonTo.ToLower() + " " + tmpDate.ToString(MainVar.cDT);
                            break;
                        case "7":   //відомчий робочий
                            ss = CommonResource.cVedomKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invc).ToString(MainVar.cDT);
                            break;
                        case "8":   //відомчий тимчасовий
                            ss = CommonResource.cTmpVedomKey + " " + CommonResource.cSeasonTo.ToLower() + " " + tmpDate.ToString(MainVar.cDT);
                            break;
                        case "9":   //бюджетний робочий
                            ss = CommonResource.cBytKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invc).ToString(MainVar.cDT);
                            break;
                        case "10":  //бюджетний тимчасовий
                            ss = CommonResource.cTmpBytKey + " " + CommonResource.cSeasonTo.ToLower() + " " + tmpDate.ToString(MainVar.cDT);
                            break;
                        case "11":  //тестовий робочий
                            ss = CommonResource.cTestKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invc).ToString(MainVar.cDT);
                            break;
                        case "12":  //тестовий тимчасовий
                            ss = CommonResource.cTmpTestKey + " " + CommonResource.cSeasonTo.ToLower() + " " + tmpDate.ToString(MainVar.cDT);
                            break;
                        default:
                            ss = "Unknown type=" + MainVar.KeyParams[8];
                            break;
                    }

                    // A tenth field equal to "FileLic" adds the file label in brackets.
                    if (MainVar.KeyParams.Length > 9 && MainVar.KeyParams[9] == "FileLic")
                        ss += " [" + CommonResource.colFile + "]";

                    // Display text is field 1, then field 5 in parentheses, then the type text.
                    MainVar.HaspInfo = MainVar.KeyParams[1] + "(" + MainVar.KeyParams[5] + ") " + ss;
                }
            }
            catch { }
        }

        public static void ShowMessageTemporaryKeyWillEnd(IWin32Window owner)
        {
        }
    }
}
