using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// MainVar: the configuration tree and its editors (the tree images and modes, the data sources,
    /// the channels' integration, the EIC code).
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>The images of the object trees, by node type (DM.LoadTreeImg fills them at login).</summary>
        public static ImageList ilConfTree = new ImageList();

        /// <summary>The trees read level by level (PostgreSQL, Config UseSpeedTree).</summary>
        public static bool UseSpeedTree
        {
            get { return cDB_TYPE == "PG" && (bool)GetConfigValue("UseSpeedTree", false); }
        }

        /// <summary>The trees show the parameter filter (Config UseFilterTree).</summary>
        public static bool UseFilterTree
        {
            get { return (bool)GetConfigValue("UseFilterTree", false); }
        }

        /// <summary>The older finder panel stays beside the filter (Config UseOldTreeFinder).</summary>
        public static bool UseOldTreeFinder
        {
            get { return (bool)GetConfigValue("UseOldTreeFinder", true); }
        }

        /// <summary>
        /// The connected database is at least minDbVersion, and this program at least the version the
        /// database asks of it (t_sysparam paramName, when set); else the reason is shown.
        /// </summary>
        public static bool CheckVersion(string paramName, string minDbVersion)
        {
            if (string.IsNullOrEmpty(DB_VERS))
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cErrReadVersDB);
                return false;
            }
            if (CompareVersion(DB_VERS, minDbVersion) < 0)
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cCurVers + " " + DB_VERS + " < " + minDbVersion);
                return false;
            }
            string minApp = GetParamStr(paramName, false);
            if (!string.IsNullOrEmpty(minApp) && CompareVersion(Application.ProductVersion, minApp) < 0)
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cAppVers + " " + Application.ProductVersion + " < " + minApp);
                return false;
            }
            return true;
        }

        /// <summary>A text (a script) as the inside of a quoted SQL literal: its quotes doubled.</summary>
        public static string FormatValueV3(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>The user may look at the configuration but not change it.</summary>
        public static bool ConfReadOnly;

        /// <summary>The feeder a meter was added to last.</summary>
        public static int IdFiderLastMeterAdded;

        /// <summary>How a channel's values are joined over an interval (t_channels.integration).</summary>
        public enum Integration { Sum = 0, Average = 1 }

        public static string Integration2String(Integration integration)
        {
            return integration == Integration.Sum ? Properties.CommonResource.lblSum : Properties.CommonResource.mGridAvg;
        }

        /// <summary>
        /// An EIC code: empty, or 16 characters of digits, capital letters and '-', the last one the
        /// check character of the first 15 (weights 16 down to 2, modulo 37).
        /// </summary>
        public static bool IsEICCodeOK(string code)
        {
            if (string.IsNullOrEmpty(code))
                return true;
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-";
            if (code.Length != 16 || code.Any(c => chars.IndexOf(c) < 0))
                return false;
            int sum = 0;
            for (int i = 0; i < 15; i++)
                sum += chars.IndexOf(code[i]) * (16 - i);
            return code[15] == chars[36 - (sum - 1) % 37];
        }

        /// <summary>The colour a data row of this code is shown in (none for the meter's own data).</summary>
        public static System.Drawing.Color Rcode2Color(Rcode rcode)
        {
            switch (rcode)
            {
                case Rcode.AutoData: return System.Drawing.Color.Empty;
                case Rcode.BypassFiderData: return System.Drawing.Color.LightSkyBlue;
                case Rcode.FromMaketData: return System.Drawing.Color.Violet;
                case Rcode.Manual: return System.Drawing.Color.Khaki;
                case Rcode.ManualFixed: return System.Drawing.Color.Gold;
                case Rcode.CalculatedData: return System.Drawing.Color.LightGreen;
                case Rcode.CalculatedDataNotFull: return System.Drawing.Color.YellowGreen;
                case Rcode.FillData: return System.Drawing.Color.Wheat;
                case Rcode.CompensationData: return System.Drawing.Color.Orange;
                case Rcode.NotFull: return System.Drawing.Color.LightPink;
                default: return System.Drawing.Color.Silver;
            }
        }

        /// <summary>Which data sources a list offers.</summary>
        public enum SourceGroup { All, MaketSources }

        /// <summary>The database keeps data of several sources (sp_list TYPESOURCE); set by LoadSourceTypes.</summary>
        public static bool UseSourceTypes;

        /// <summary>
        /// Fills a data-source list (a DataSourcesListControl or a combo box) with the main source (0)
        /// and those of sp_list TYPESOURCE (their dr offsets), "all" (-1) first when asked. With no
        /// other sources the given controls are hidden when hideIfNone.
        /// </summary>
        public static void LoadSourceTypes(bool withAll, Control list, SourceGroup group = SourceGroup.All, bool hideIfNone = false, params Control[] controls)
        {
            var sources = new List<KeyValuePair<int, string>>();
            if (withAll)
                sources.Add(new KeyValuePair<int, string>(-1, Properties.CommonResource.txtDataSourceAll2));
            sources.Add(new KeyValuePair<int, string>(0, Properties.CommonResource.cMeter));
            DataTable table = localDM == null ? null : localDM.ExecQryNE("SELECT cast(val as int) as val, name_param FROM sp_list WHERE denom = 'TYPESOURCE' ORDER BY 1");
            if (table != null)
                foreach (DataRow r in table.Rows)
                    if (Convert.ToInt32(r["val"]) != 0)
                        sources.Add(new KeyValuePair<int, string>(Convert.ToInt32(r["val"]), r["name_param"].ToString()));
            UseSourceTypes = table != null && table.Rows.Count > 0;

            if (list is DataSourcesListControl)
                ((DataSourcesListControl)list).SetSources(sources);
            else if (list is ComboBox)
            {
                var cb = (ComboBox)list;
                cb.DisplayMember = "Value";
                cb.ValueMember = "Key";
                cb.DataSource = sources;
            }
            if (hideIfNone && !UseSourceTypes)
                foreach (Control c in controls.Concat(new[] { list }))
                    c.Visible = false;
        }
    }
}
