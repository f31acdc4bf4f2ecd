using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using ARM;

namespace Solar
{
    /// <summary>
    /// The forecast of a solar plant's generation for a day from the weather of a weather point: the
    /// cloud cover (parameter 8605, %) and visibility (8611, km) that the weather driver keeps, as a
    /// forecast (d_forecast) or, with the option UseFactData, as observed (d_gr30, dr = the parameter).
    /// The clear-sky irradiance of the sun's height at the plant's place (COORD "lat,lon", Kyiv when
    /// unset) is lessened by the clouds and haze; the plant gives its power (SOLAR_PMAX, kW) at
    /// 1000 W/m2. Each value is the energy (kWh) of one interval of the day.
    /// </summary>
    public class SolarGeneration
    {
        public const int ParamClouds = 8605;
        public const int ParamVisibility = 8611;

        /// <summary>0: made; 1: no weather for the day; 2: the plant's power is not set.</summary>
        public int CreateForecast(DM dm, int idFider, int idMeteo, DateTime day, int period, ref List<ForecastData> forecast, ref List<CloudsData> clouds, Dictionary<string, string> options)
        {
            forecast = new List<ForecastData>();
            clouds = new List<CloudsData>();
            day = day.Date;
            double pMax;
            if (!double.TryParse((dm.GetStringNE("SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = 'SOLAR_PMAX'", idFider) ?? "").Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out pMax) || pMax <= 0)
                return 2;
            double lat = 50.45, lon = 30.52;
            string coord = dm.GetStringNE("SELECT val FROM t_fidersparam WHERE idfiders IN ({0}, {1}) AND paramname = 'COORD' ORDER BY CASE WHEN idfiders = {0} THEN 0 ELSE 1 END", idFider, idMeteo);
            if (!string.IsNullOrEmpty(coord))
            {
                string[] p = coord.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 2)
                {
                    double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat);
                    double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
                }
            }

            string useFact;
            bool fact = options != null && options.TryGetValue("UseFactData", out useFact) && useFact.Equals("true", StringComparison.OrdinalIgnoreCase);
            string sql = fact
                ? "SELECT ind, dr AS idparam, val FROM d_gr30 WHERE idfiders = {0} AND dt = {1} AND dr IN ({2}, {3}) AND h25 = 0"
                : "SELECT ind, idparam, val FROM d_forecast WHERE idfiders = {0} AND dt = {1} AND idparam IN ({2}, {3}) AND h25 = 0";
            DataTable weather = dm.ExecQryNE(sql, idMeteo, MainVar.DateToDateFormat(day), ParamClouds, ParamVisibility);
            int count = 1440 / period;
            var cloud = new double?[count];
            var vis = new double?[count];
            if (weather != null)
                foreach (DataRow r in weather.Rows)
                {
                    int i = Convert.ToInt32(r["ind"]) - 1;
                    if (i < 0 || i >= count || r["val"] is DBNull) continue;
                    if (Convert.ToInt32(r["idparam"]) == ParamClouds) cloud[i] = Convert.ToDouble(r["val"]);
                    else vis[i] = Convert.ToDouble(r["val"]);
                }
            if (Array.TrueForAll(cloud, c => c == null))
                return 1;

            double lastCloud = Array.Find(cloud, c => c != null).Value, lastVis = 10;
            for (int i = 0; i < count; i++)
            {
                lastCloud = cloud[i] ?? lastCloud;
                lastVis = vis[i] ?? lastVis;
                DateTime start = day.AddMinutes(i * period);
                clouds.Add(new CloudsData { dt = start, clouds = lastCloud, vis = lastVis });
                double ghi = ClearSky(lat, lon, start.AddMinutes(period / 2.0)) * (1 - 0.75 * Math.Pow(Math.Min(Math.Max(lastCloud, 0), 100) / 100, 3.4))
                    * Math.Min(1, 0.5 + 0.05 * Math.Max(lastVis, 0));
                forecast.Add(new ForecastData { dt = start, val = pMax * ghi / 1000 * period / 60, is25 = 0 });
            }
            return 0;
        }

        /// <summary>The clear-sky global irradiance (W/m2) at a local moment: the sun's height by the
        /// day's declination and the equation of time, through the air mass of that height.</summary>
        private static double ClearSky(double lat, double lon, DateTime local)
        {
            double utcHours = (local - TimeZoneInfo.Local.GetUtcOffset(local)).TimeOfDay.TotalHours;
            double g = 2 * Math.PI / 365 * (local.DayOfYear - 1 + (utcHours - 12) / 24);
            double decl = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g) + 0.000907 * Math.Sin(2 * g);
            double eqTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
            double solarMinutes = utcHours * 60 + eqTime + 4 * lon;
            double hourAngle = (solarMinutes / 4 - 180) * Math.PI / 180;
            double phi = lat * Math.PI / 180;
            double cosZ = Math.Sin(phi) * Math.Sin(decl) + Math.Cos(phi) * Math.Cos(decl) * Math.Cos(hourAngle);
            return cosZ <= 0 ? 0 : 1098 * cosZ * Math.Exp(-0.057 / cosZ);
        }
    }
}
