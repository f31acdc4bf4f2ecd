/*
 * Runs the login password dialog until a check succeeds, the allowed attempts run out or the user
 * cancels. On success it runs the update check, a critical update and a login log entry. Static
 * fields carry state between calls: SchemaPath is resolved once and then reused, showInTaskBar is
 * applied to each new dialog, and LastError receives the dialog's error text. GetResultStr turns
 * the dialog's numeric result into the message shown before a retry. UpdateKeyParams decrypts a
 * key string into MainVar.KeyParams and builds MainVar.HaspInfo, and
 * ShowMessageTemporaryKeyWillEnd later reads those same fields to warn about the key's end date.
 */
using System;
using System.Windows.Forms;
using ARM.Properties;
using System.IO;
using System.Data.OleDb;
using System.Threading;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.Security.Principal;
using ARM;

namespace ARM
{
    public static class Pwd
    {
        /// <summary>
        /// Copied onto each PasswF dialog's ShowInTaskbar before the dialog is used.
        /// </summary>
        public static bool showInTaskBar = true;
        /// <summary>
        /// Empty means CheckPwd resolves a default folder. A value starting with "." is treated as
        /// relative to the executable folder and replaced by its full path, so each resolution
        /// happens once.
        /// </summary>
        public static string SchemaPath = "";
        /// <summary>
        /// Set from PasswF.ErrStr when CheckPwd finishes. A cancel returns -2 before this
        /// assignment, so the previous value stays.
        /// </summary>
        public static string LastError = string.Empty;
        
        /// <summary>
        /// Codes 1 to 6 get specific messages. Codes 2 to 5 insert userName, and code 5 also ends
        /// with a line break. Code 0 and any unknown code fall through to the database connection
        /// error, so callers only use this on failure.
        /// </summary>
        public static string GetResultStr(int checkResult, string userName)
        {
            switch (checkResult)
            {
                case 1:
                    return CommonResource.mPasswordIncorrect;
                case 2:
                    return string.Format(CommonResource.mUserWasClosed, userName);
                case 3:
                    return string.Format(CommonResource.mUserWasBlocked, userName);
                case 4:
                    return string.Format(CommonResource.mUserNotFound, userName);
                case 5:
                    return string.Format(CommonResource.mUserAppDisabled + "\r\n", userName);
                case 6:
                    return CommonResource.errLDAPAuthent;
                default:
                    return CommonResource.mErrorConnectToDB;
            }
        }
        
        /// <summary>
        /// Диалог для прерывки пароля
        /// </summary>
        /// <param name="title">Имя окна</param>
        /// <param name="Un">Входное имя</param>
        /// <param name="useUn">В диалог пароля</param>
        /// <param name="_count">Количество попыток</param>
        /// <param name="isDB">База или конфигурация</param>
        /// <param name="autoConnectTimeout">автоматический вход для LDAP юзера с таймаутом в мс</param>
        /// <returns>0 - пароль верен; -2 - пользователь отказался от входа; иначе код ошибки</returns>
        public static int CheckPwd(string title, string Un, bool useUn, byte _count, bool isDB, int autoConnectTimeout)
        {
            // Counts failed attempts across loop passes and is compared with _count after each
            // failure.
            int extIter = 0;
            // -1 is what the shorter overload passes to mean no automatic attempt; any other
            // value, including 0, makes the first pass automatic.
            bool start_auto_connect = autoConnectTimeout != -1;

            if (!string.IsNullOrEmpty(SchemaPath) && SchemaPath.StartsWith("."))
            {
                SchemaPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), SchemaPath));
            }

            if (string.IsNullOrEmpty(SchemaPath))
            {
                // MultiUser selects the user profile folder, otherwise the executable's folder.
                // The trailing separator lets the dialog append file names directly.
                string path = GlobalConfig.Instance.MultiUser? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : Path.GetDirectoryName(Application.ExecutablePath);
                SchemaPath = path + Path.DirectorySeparatorChar;
            }

            PasswF m_inst = new PasswF(title, Un, useUn, isDB, SchemaPath, start_auto_connect);
            m_inst.ShowInTaskbar = showInTaskBar;
            
            int checkResult;
            do
            {
                // In automatic or LDAP mode the OK handler is called directly without showing the
                // dialog. In automatic mode it first waits autoConnectTimeout milliseconds.
                if (start_auto_connect || m_inst.useLDAP)
                {
                    if (start_auto_connect)
                        System.Threading.Thread.Sleep(autoConnectTimeout);

                    m_inst.btOk_Click(null, null);
                }

                // After an automatic attempt the dialog is not shown. Otherwise the modal dialog
                // is shown, and any result other than OK is treated as a refusal and returns -2.
                if((start_auto_connect || m_inst.useLDAP) 
                    || m_inst.ShowDialog(MainVar.mainForm) == DialogResult.OK)
                {
                    // Automatic mode continues only while the dialog still wants LDAP. The LDAP
                    // box is unchecked and the wait is zeroed, so a repeated automatic pass does
                    // not sleep again.
                    start_auto_connect &= m_inst.useLDAP;
                    m_inst.cbUseLDAP.Checked = false;
                    autoConnectTimeout = 0;
                    
                    checkResult = m_inst.CheckResult;

                    if (checkResult == 0)
                    {
                        break;
                    }
                    else
                    {
                        extIter++;
                        // Example: with _count 3, the third failure leaves the loop with its
                        // nonzero code and shows no message for that last attempt.
                        if (extIter >= _count)
                        {
                            break;
                        }

                        string error = Pwd.GetResultStr(checkResult, m_inst.edUser.Text);
                        // An LDAP authentication failure (6) during an LDAP attempt is not shown.
                        // Clearing useLDAP below makes the next pass show the visible dialog
                        // instead.
                        if (checkResult != 6 || !m_inst.useLDAP)
                            Err.ShowError(CommonResource.cError, string.Format(CommonResource.mTryOnesMore, error, _count - extIter), PasswF.ErrStr);

                        m_inst.useLDAP = false;
                    }
                }
                else
                {
                    return -2;// пользователь отказался от входа
                }
            } while (!MainVar.isService);

            if (checkResult == 0)
            {
                // The update check runs before the critical update and the login log entry.
                Updater.Check();

                // For this one user name, the critical update and the login log entry are skipped.
                if (MainVar.UserInfo.userName != "ecrole")
                {
                    try
                    {
                        MainVar.CriticalUpdate();
                    }
                    catch (Exception e)
                    {
                        // A failing critical update does not fail the login. Its message becomes
                        // the error text only if the dialog has not already set one.
                        if (string.IsNullOrEmpty(PasswF.ErrStr))
                            PasswF.ErrStr = e.Message;
                    }
                    MainVar.ToDbLog(MainVar.DbLogMessageType.UserInfo, MainVar.UserInfo.userId, string.Format(CommonResource.logUserLogin, MainVar.CurrentAppName, MainVar.UserInfo.userName));
                }
            }

            LastError = PasswF.ErrStr;
            return checkResult;
        }
        
        /// <summary>
        /// Диалог для прерывки пароля
        /// </summary>
        /// <param name="title">Имя окна</param>
        /// <param name="Un">Входное имя</param>
        /// <param name="useUn">В диалог пароля</param>
        /// <param name="_count">Количество попыток</param>
        /// <param name="isDB">База или конфигурация</param>		
        /// <returns>0 - пароль верен; -2 - пользователь отказался от входа; иначе код ошибки</returns>
        public static int CheckPwd(string title, string Un, bool useUn, byte _count, bool isDB)
        {
            // -1 turns off the automatic first attempt.
            return CheckPwd(title, Un, useUn, _count, isDB, -1);
        }

        /// <summary>
        /// The decrypted key is split on '#'. Fields 1 and 5 form the start of HaspInfo, field 4 is
        /// the end date, field 6 is the date shown after cKeyTechUntil for types 2, 5, 7, 9 and 11,
        /// and field 8 is the type code. An empty or null key does nothing. Any decrypt, index or
        /// parse failure is swallowed, which leaves HaspInfo unchanged even if KeyParams was
        /// already replaced.
        /// </summary>
        public static void UpdateKeyParams(string key)
        {
            try
            {
                if (!string.IsNullOrEmpty(key))
                {
                    MainVar.KeyParams = Cryptor_AES.Dec(key).Split('#');

                    System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
                    DateTime bad_date = DateTime.ParseExact(MainVar.KeyParams[4], MainVar.cDT, provider);
                    string typeStr = "";
                    switch (MainVar.KeyParams[8])
                    {
                        case "2": //work
                            typeStr = CommonResource.cWorkKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, provider).ToString(MainVar.cDT); break;
                        case "3": //work temp
                            typeStr = CommonResource.cKeyTempUntil + " " + bad_date.ToString(MainVar.cDT); break;
                        case "5": //work reserve
                            typeStr = CommonResource.cReserveKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, provider).ToString(MainVar.cDT); break;
                        case "6": //work reserve temp
                            typeStr = CommonResource.cTmpReserveKey + " " + CommonResource.cSeasonTo.ToLower() + " " + bad_date.ToString(MainVar.cDT); break;
                        case "7": //vedom
                            typeStr = CommonResource.cVedomKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, provider).ToString(MainVar.cDT); break;
                        case "8": //vedom temp
                            typeStr = CommonResource.cTmpVedomKey + " " + CommonResource.cSeasonTo.ToLower() + " " + bad_date.ToString(MainVar.cDT); break;
                        case "9": //byt
                            typeStr = CommonResource.cBytKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, provider).ToString(MainVar.cDT); break;
                        case "10": //byt temp
                            typeStr = CommonResource.cTmpBytKey + " " + CommonResource.cSeasonTo.ToLower() + " " + bad_date.ToString(MainVar.cDT); break;
                        case "11": //test
                            typeStr = CommonResource.cTestKey + ", " + CommonResource.cKeyTechUntil + " " + DateTime.ParseExact(MainVar.KeyParams[6], MainVar.cDT, provider).ToString(MainVar.cDT); break;
                        case "12": //test temp
                            typeStr = CommonResource.cTmpTestKey + " " + CommonResource.cSeasonTo.ToLower() + " " + bad_date.ToString(MainVar.cDT); break;
                        // Unknown type codes still produce a summary, containing the raw code.
                        default:
                            typeStr = "Unknown type=" + MainVar.KeyParams[8]; break;
                    }

                    MainVar.HaspInfo = "" + MainVar.KeyParams[1] + "(" + MainVar.KeyParams[5] + ") " + typeStr;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Warns when the end date in field 4 is up to 30 days ahead or already past. Example: an
        /// end date 10 days after today gives days = 10 and the first warning; 5 days before today
        /// gives -5 and the second warning, which shows 5.
        /// </summary>
        public static void ShowMessageTemporaryKeyWillEnd(IWin32Window owner)
        {
            if (MainVar.KeyParams != null && MainVar.KeyParams.Length >= 9)
            {
                // Key types 2, 5 and 1 never get a warning.
                if (MainVar.KeyParams[8] == "2" || MainVar.KeyParams[8] == "5" || MainVar.KeyParams[8] == "1")
                    return;

                DateTime end;
                if (DateTime.TryParseExact(MainVar.KeyParams[4], MainVar.cDT, null, System.Globalization.DateTimeStyles.None, out end))
                {
                    // DateTime.MinValue as the end date is treated as having no end.
                    if (end == DateTime.MinValue)
                        return;

                    int days = (int)(end - DateTime.Today).TotalDays;
                    if (days <= 30 && days >= 0)
                        MessageBox.Show(owner, string.Format(CommonResource.wKeyIsTemp30, MainVar.KeyParams[1], days), CommonResource.logCheckHaspStart,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else if (days < 0)
                        MessageBox.Show(owner, string.Format(CommonResource.wTempKeyIsLeft, MainVar.KeyParams[1], Math.Abs(days)), CommonResource.logCheckHaspStart,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
