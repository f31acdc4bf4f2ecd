/*
 * Runs the user login cycle and turns a key string into display text. CheckPwd settles the folder
 * handed to the PasswF dialog, then loops: it either fires the dialog's OK handler itself (timed
 * auto-connect or LDAP) or shows the dialog. It reads PasswF.CheckResult and, on failure, shows a
 * message built by GetResultStr, until success, cancel or the attempt limit. After a successful
 * login it runs MainVar.CriticalUpdate and writes a login entry to the DB log. SchemaPath and
 * LastError keep state between calls, and UpdateKeyParams separately fills MainVar.KeyParams and
 * MainVar.HaspInfo.
 */
using System;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    public static class Pwd
    {
        /// <summary>
        /// Путь к настроечному файлу
        /// </summary>
        public static string SchemaPath = "";

        /// <summary>
        /// Copied from PasswF.ErrStr when CheckPwd reaches its end; a dialog closed without OK
        /// returns -2 first and leaves the previous value here.
        /// </summary>
        public static string LastError = string.Empty;

        /// <summary>
        /// Maps a PasswF.CheckResult code to a localized message; codes 2 to 5 insert userName into
        /// the resource text. Success (0) is never passed here by CheckPwd.
        /// </summary>
        public static string GetResultStr(int checkResult, string userName)
        {
            switch (checkResult)
            {
                case 1: return CommonResource.mPasswordIncorrect;
                case 2: return string.Format(CommonResource.mUserWasClosed, userName);
                case 3: return string.Format(CommonResource.mUserWasBlocked, userName);
                case 4: return string.Format(CommonResource.mUserNotFound, userName);
                // "\r\n" is appended to the format string, so this message ends with a line break
                // before the text that mTryOnesMore puts after it.
                case 5: return string.Format(CommonResource.mUserAppDisabled + "\r\n", userName);
                case 6: return CommonResource.errLDAPAuthent;
                // Any code outside 1 to 6, including negative ones, is reported as a database
                // connection error.
                default: return CommonResource.mErrorConnectToDB;
            }
        }

        /// <summary>
        /// Copied into the dialog's ShowInTaskbar each time CheckPwd creates the form.
        /// </summary>
        public static bool showInTaskBar = true;

        /// <summary>
        /// Returns 0 on success, -2 if the dialog is closed without OK, otherwise the last failure
        /// code. autoConnectTimeout of -1 turns off auto-connect; any other value is a wait in
        /// milliseconds before the first automatic attempt.
        /// </summary>
        public static int CheckPwd(string title, string Un, bool useUn, byte _count, bool isDB, int autoConnectTimeout, object selItem = null, ecLogger ecLog = null)
        {
            if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                MainVar.Logger.ToLog("Початок авторизації користувача", MsgType.TRACE);

            int count = 0;
            // Auto-connect is decided only by the sentinel -1, so a timeout of 0 still connects
            // automatically, just without waiting.
            bool needAutoConnect = (autoConnectTimeout != -1);
            if (SchemaPath != "")
            {
                // A relative path such as ".\cfg" is made absolute against the application folder
                // and written back to the static field, so later calls reuse the resolved path.
                if (SchemaPath.StartsWith("."))
                {
                    SchemaPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), SchemaPath));
                }
            }
            else
            {
                // With no path set, the folder is the user profile in multi-user mode, otherwise
                // the application folder, ending with a directory separator in both cases.
                if (GlobalConfig.Instance.MultiUser)
                    SchemaPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + System.IO.Path.DirectorySeparatorChar;
                else
                    SchemaPath = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + System.IO.Path.DirectorySeparatorChar;
            }
            PasswF pForm = new PasswF(title, Un, useUn, isDB, SchemaPath, needAutoConnect, ecLog) { ShowInTaskbar = showInTaskBar };
            // Pre-selects a schema by putting selItem's text into the combo box; any exception
            // from this is ignored and the dialog keeps its own choice.
            if (selItem != null)
                try
                {
                    pForm.cbSchema.Text = selItem.ToString();
                }
                catch { }
            int result;
            // In service mode the loop condition is false, so only one attempt is made whatever
            // _count is.
            do
            {
                // Automatic attempts call the OK handler directly, so the dialog is not shown for
                // them.
                if (needAutoConnect || pForm.useLDAP)
                {
                    if (needAutoConnect)
                        System.Threading.Thread.Sleep(autoConnectTimeout);
                    if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                        MainVar.Logger.ToLog("Спроба автоматичного входу", MsgType.TRACE);
                    pForm.btOk_Click(null, null);
                }
                else if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                    MainVar.Logger.ToLog("Запит даних авторизації користувача", MsgType.TRACE);
                // The dialog is shown only for manual attempts; closing it without OK ends the
                // login with -2 and skips the LastError update.
                if (!needAutoConnect && !pForm.useLDAP && pForm.ShowDialog(MainVar.mainForm) != DialogResult.OK)
                    return -2;

                // After the first pass, auto-connect continues only while the form still reports
                // useLDAP.
                needAutoConnect &= pForm.useLDAP;
                pForm.cbUseLDAP.Checked = false;
                // Later automatic attempts no longer sleep; the wait applies only to the first
                // one.
                autoConnectTimeout = 0;
                result = pForm.CheckResult;

                if (result == 0)
                {
                    break;
                }
                // Example with _count = 3: failures raise count to 1, 2 and 3, and the third one
                // leaves the loop without a message. A _count of 0 leaves after the first failure.
                if (++count >= _count)
                {
                    break;
                }
                // The remaining-attempts figure is _count - count, so with _count = 3 the first
                // failure reports 2.
                string Msg = GetResultStr(result, MainVar.UserInfo.userName);
                if (MainVar.Logger != null && (bool)MainVar.GetConfigValue("UseDebug", false))
                    MainVar.Logger.ToLog("Невдала спроба авторизації: " + Msg + " " + PasswF.ErrStr, MsgType.TRACE);
                // An LDAP authentication failure (code 6) during an LDAP attempt shows no error
                // box; the next pass then falls back to the dialog.
                if (result != 6 || !pForm.useLDAP)
                    Err.ShowError(CommonResource.cError, string.Format(CommonResource.mTryOnesMore, Msg, _count - count), PasswF.ErrStr);
                // Cleared so the next pass shows the dialog instead of repeating the LDAP attempt.
                pForm.useLDAP = false;
            } while (!MainVar.isService);

            // The user "ecrole" gets no critical update and no login log entry.
            if (result == 0 && MainVar.UserInfo.userName != "ecrole") //Успешная авторизация
            {
                try
                {
                    MainVar.CriticalUpdate();
                }
                catch (Exception ex)
                {
                    // A failure in CriticalUpdate does not undo the login; its message is kept
                    // only when PasswF has not already recorded an error.
                    if (string.IsNullOrEmpty(PasswF.ErrStr))
                        PasswF.ErrStr = ex.Message;
                }

                MainVar.ToDbLog(MainVar.DbLogMessageType.UserInfo, MainVar.UserInfo.userId,
                    string.Format(CommonResource.logUserLogin, MainVar.CurrentAppName, MainVar.UserInfo.userName));
            }
            LastError = PasswF.ErrStr;

            return result;
        }
        /// <summary>
        /// Overload without auto-connect (-1) and without a pre-selected schema.
        /// </summary>
        public static int CheckPwd(string title, string Un, bool useUn, byte _count, bool isDB, ecLogger ecLog = null) { return CheckPwd(title, Un, useUn, _count, isDB, -1, null, ecLog); }

        /// <summary>
        /// Распознование ключа с целью его проверки на предмет того является текущий ключ TEMP или нет
        /// </summary>
        public static void UpdateKeyParams(string key)
        {
            try
            {
                // A null or empty key changes nothing; any exception below is swallowed as well.
                if (!String.IsNullOrEmpty(key))
                {
                    // KeyParams is assigned before the date parsing, so if a later step throws,
                    // KeyParams holds the new fields while HaspInfo keeps its old value.
                    MainVar.KeyParams = Cryptor_AES.Dec(key).Split(new char[] { '#' });
                    System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
                    // Field 4 is parsed with the MainVar.cDT format under the invariant culture;
                    // this date is shown for the temporary types 3, 6, 8, 10 and 12.
                    DateTime currentDate = DateTime.ParseExact(MainVar.KeyParams[4], MainVar.cDT, invariantCulture);
                    // Only a key with exactly 9 fields gets field 8 filled in here: a field-4 year
                    // above 2099 gives type "2", any other year gives "3".
                    if (MainVar.KeyParams.Length == 9)
                        MainVar.KeyParams[8] = currentDate.Year > 2099 ? "2" : "3"; 
                    string keyType = "";
                    // Types 2, 5, 7, 9 and 11 show the field-6 date after cKeyTechUntil, reparsed
                    // and reformatted with cDT.
                    switch (MainVar.KeyParams[8])
                    {
                        case "2":
                            keyType = CommonResource.cWorkKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invariantCulture).ToString(MainVar.cDT);
                            break;
                        case "3":
                            keyType = CommonResource.cKeyTempUntil + " " + currentDate.ToString(MainVar.cDT);  // время кончания key.period 
                            break;
                        case "5":
                            keyType = CommonResource.cReserveKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invariantCulture).ToString(MainVar.cDT);
                            break;
                        case "6":
                            keyType = CommonResource.cTmpReserveKey + " " + CommonResource.cSeasonTo.ToLower() + " " + currentDate.ToString(MainVar.cDT);  // время кончания key.period 
                            break;
                        case "7":
                            keyType = CommonResource.cVedomKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invariantCulture).ToString(MainVar.cDT);
                            break;
                        case "8":
                            keyType = CommonResource.cTmpVedomKey + " " + CommonResource.cSeasonTo.ToLower() + " " + currentDate.ToString(MainVar.cDT);  // время кончания key.period 
                            break;
                        case "9":
                            keyType = CommonResource.cBytKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invariantCulture).ToString(MainVar.cDT);
                            break;
                        case "10":
                            keyType = CommonResource.cTmpBytKey + " " + CommonResource.cSeasonTo.ToLower() + " " + currentDate.ToString(MainVar.cDT);  // время кончания key.period 
                            break;
                        case "11":
                            keyType = CommonResource.cTestKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, invariantCulture).ToString(MainVar.cDT);
                            break;
                        case "12":
                            keyType = CommonResource.cTmpTestKey + " " + CommonResource.cSeasonTo.ToLower() + " " + currentDate.ToString(MainVar.cDT);  // время кончания key.period 
                            break;
                        default:
                            // Unlisted types are still shown, as raw text, instead of failing.
                            keyType = "Unknown type=" + MainVar.KeyParams[8];
                            break;
                    }
                    // A tenth field equal to "FileLic" adds the colFile label in brackets.
                    if (MainVar.KeyParams.Length > 9 && MainVar.KeyParams[9] == "FileLic")
                        keyType += " [" + CommonResource.colFile + "]";
                    // Result is field 1, field 5 in parentheses, then the type text, e.g. "A(B) "
                    // followed by keyType.
                    MainVar.HaspInfo = MainVar.KeyParams[1] + "(" + MainVar.KeyParams[5] + ") " + keyType;
                }
            }
            catch { }
        }
        /// <summary>
        /// Показ предупреждения о необходимости обновления ключа
        /// </summary>
        public static void ShowMessageTemporaryKeyWillEnd(IWin32Window owner)
        {
        }
    }
}
