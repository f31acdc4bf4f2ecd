using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>MainVar: the members of the mail code (the mail server and Conf's Mailer windows).</summary>
    public static partial class MainVar
    {
        /// <summary>The integration periods of the layouts, in minutes.</summary>
        public const int IntegrPeriodQuarterHour = 15, IntegrPeriodHalfHour = 30, IntegrPeriodHour = 60;

        /// <summary>The kind of a feeder (t_fiders.idtypefider, sp_typefiders).</summary>
        public enum FiderAccTypes { Calculated = -2, NotDefined = 0, Commercial = 10, Technical = 20, Subabonent = 30, Correction = 40, Generation = 50, Reception = 60 }

        /// <summary>The kind of calculation of a feeder (t_fiders.idtypecalc, sp_typecalc).</summary>
        public enum FiderAccCalcTypes { NotDefined = 0, Generation = 10, Selling = 20, CableControl = 40, Calculated = 60 }

        /// <summary>The connection security options of a mail transport (STransportInfo.EmailPOP3/SMTPSecureOptions).</summary>
        public static readonly Dictionary<int, string> SecureOptionsList = new Dictionary<int, string>
        {
            { 0, "Auto" }, { 1, "SSLv2" }, { 2, "SSLv3" }, { 3, "TLSv1" }, { 4, "SSL / -" }, { 5, "TLS / -" }
        };

        /// <summary>The folder of the program, with a trailing separator.</summary>
        public static string APP_Path => AppDomain.CurrentDomain.BaseDirectory;

        public static FiderAccTypes ToFiderAccTypes(int type)
        {
            return Enum.IsDefined(typeof(FiderAccTypes), type) ? (FiderAccTypes)type : FiderAccTypes.NotDefined;
        }

        public static FiderAccCalcTypes ToFiderAccCalcTypes(int type)
        {
            return Enum.IsDefined(typeof(FiderAccCalcTypes), type) ? (FiderAccCalcTypes)type : FiderAccCalcTypes.NotDefined;
        }

        /// <summary>The value cut (not rounded) to the places given: 2.679 to 2 places is 2.67.</summary>
        public static double TruncTo(double value, int places)
        {
            double k = Math.Pow(10, places);
            return Math.Truncate(Math.Round(value * k, 6)) / k;
        }

        /// <summary>The name of a direction: 1..4 A+, A-, R+, R-; -1..-4 the quadrants.</summary>
        public static string DirectionToStr(int dr)
        {
            switch (dr)
            {
                case 1: return "A+";
                case 2: return "A-";
                case 3: return "R+";
                case 4: return "R-";
                case -1: return "Q1";
                case -2: return "Q2";
                case -3: return "Q3";
                case -4: return "Q4";
                default: return dr.ToString();
            }
        }

        /// <summary>
        /// Whether the mail server of a sector runs: its status line (t_sysparam MAILERSTATE, of
        /// sector 2 and up MAILERSTATE&lt;n&gt;) was written within the last five minutes.
        /// </summary>
        public static bool MailerWorking(int sector)
        {
            string state = localDM.GetStringNE("SELECT val FROM t_sysparam WHERE paramtype = 15 AND paramname = '{0}'", "MAILERSTATE" + (sector <= 1 ? string.Empty : sector.ToString()));
            DateTime dt;
            if (string.IsNullOrEmpty(state) || !DateTime.TryParseExact(state.Split('|')[0], cDTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return false;
            return Math.Abs((localDM.GetDBDateTime() - dt).TotalMinutes) < 5;
        }

        /// <summary>Widens a combo box's list to its longest item (the member shown, or the item's text).</summary>
        public static void AdjustDropDownWidth(ComboBox cb, string displayMember)
        {
            int width = cb.Width;
            using (var g = cb.CreateGraphics())
                foreach (object item in cb.Items)
                {
                    string text = cb.GetItemText(item);
                    width = Math.Max(width, (int)g.MeasureString(text, cb.Font).Width + SystemInformation.VerticalScrollBarWidth);
                }
            cb.DropDownWidth = width;
        }
    }
}
