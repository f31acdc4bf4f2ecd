/*
 * Handles text tables parsed by the IzodromMeters base for a gas meter. The constructor routes
 * each new table to OnNewTableData_Gas, which sends interval tables to OnNewGrTable, table 48 to
 * OnNewCurrentTable and journal tables to OnNewEventTable, and ignores the rest. Each handler
 * turns rows into SQL calls in queryResult and runs ExecSqls.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
	public class GasMeter : IzodromMeters
	{
		public GasMeter(IDataReader myRead, Connect con) : base(myRead, con)
		{
			base.OnNewTableData = new OnNewTableDataFunc(OnNewTableData_Gas);
		}
		
		protected void OnNewTableData_Gas(string[] table, int tablenum, DateTime lastDt)
		{
			switch (tablenum) {
				case tbPointData:
				case tbGrHOur:
				case tbGr24:
				case  tbGrSpecial:
				case tbCurrentGrHour:
					OnNewGrTable(table, lastDt);
					break;
				case tbGr48: //Current index and counter
					OnNewCurrentTable(table);
					break;
				case tbGr45TUGrHours:
				case  tbGr46TUGr24:
				case  tbGr47TUGrSpeial:
				case  tbGr52TUByOtherEvents:
				case  tbGr58UPCorrectGr:
				case tbOtherEvents:
					break;
				case tbJurnalEvents:
				case tbJurnalHarakter:
				case  tbJurnalIshod:
				case  tbWorkJurnal:
					OnNewEventTable(table, lastDt);
					break;
			}
		}
		
		
		public void OnNewGrTable(string[] table, DateTime lastDt)
		{
			List<string> query = new List<string>();
			DateTime prevDt = DateTime.MinValue;
			DateTime hourDt = DateTime.MinValue;
			int begIndex;
			double curGrCount = 0;
			int colCnt = 5;
			bool isgr6 = Array.Exists(table,  (s1) => s1.Contains("перепад давл."));
            DateTime dtStroki = lastDt;
			for (begIndex = 11; begIndex < table.Length; begIndex++) {
				string s = table[begIndex];
				if (s[0] == ' ')
					break;
				if (s[0] == '*')
					continue;
				
				hourDt = ParseDateTime(s, -1, false, hourDt);
				if (prevDt == DateTime.MinValue)
					prevDt = hourDt;

				bool isOld = hourDt < lastDt;
				if (!isOld)
					dtStroki = hourDt;

				// Default column codes. A 6-column row gets an extra 0 code when no table line
				// contains the searched label, and HoursColumns overrides both.
				int[] points = new int[]{3101, 3106, 0, 3124, 3114};
				colCnt = GetColumnCount(2, s);
				if (colCnt == 6 && !isgr6){
					points = new int[]{3101, 3106, 0, 3124, 0, 3114};
				}
				if (HoursColumns != null)
					points = HoursColumns.ToArray();
				colCnt = points.Length;
				double[] d = ParseDoubleValues(2, colCnt, s);
				if (!isOld)
					MakeSql_InsertInQuality(query, hourDt, d, points);
				// gr comes from grColumnIndex if set, otherwise from index 4, or 5 for six
				// columns. grSecondDev stores six second-device values and adds its sixth;
				// otherwise grColumnsSum replaces gr by the sum of the listed columns.
				double gr = grColumnIndex > -1 ? ParseDoubleValues(grColumnIndex, 1, s)[0] : d[colCnt == 6 ? 5 : 4];
				if (grSecondDev > -1)
				{
					var d2 = ParseDoubleValues(7, 8, s);
					if (!isOld)
						MakeSql_InsertInQuality(query, dtStroki, d2, new int[]{3107, 3108, 3109, 3110, 3111, 3112});
					gr += d2[5];
				} else if (grColumnsSum != null) {
					gr = 0;
					foreach(var col in grColumnsSum) 
						gr += ParseDoubleValues(col, 1, s)[0];
				}
				if (!isOld)
					MakeSql_InsertInGr(query, dtStroki, gr);
				if (prevDt.Date == hourDt.Date)
					curGrCount += gr;
			}
			// With readAu, the start reading is stored at the first row's time, and again at the
			// next midnight plus curGrCount when the last stored row falls on a later date, e.g.
			// 1000 plus 50 gives 1050. The end reading is stored only if the last row time plus
			// meterInterval lands exactly on midnight.
			while (readAu && begIndex < table.Length) {
				if (table[begIndex].IndexOf("начальное показание счетчика") > 0){
					var d = ParseDoubleValues(colCnt, 1, table[begIndex])[0];
					MakeSql_InsertInAu(query, prevDt, d);
					if (prevDt.Date < dtStroki.Date)
						MakeSql_InsertInAu(query, prevDt.Date.AddDays(1), d + curGrCount);
				}
				else if (table[begIndex].IndexOf("конечное  показание счетчика") > 0){
					var d = ParseDoubleValues((table[begIndex].Split(new string[]{" "}, StringSplitOptions.RemoveEmptyEntries).Length-1),
                                                   1, table[begIndex])[0];
                    var dt = dtStroki.AddHours(meterInterval);
					if (dt.Hour == 0 && dt.Minute==0)
						MakeSql_InsertInAu(query, dt, d);
				}
				begIndex++;
			}
			queryResult = query.ToArray();
			ExecSqls();
		}

		public void OnNewCurrentTable(string[] table)
		{
			string s = table[10];
			if (s[0] == '.' || s[0] == '*')
				s = table[11];
			int[] points = new int[]{400, 401, 402, 403, 404};
			int cnt = GetColumnCount(2, s);
			// Seven columns get zero codes in three positions; InstantColumns overrides both
			// layouts.
			if (cnt == 7){
				points = new int[]{400, 401, 0, 403, 0, 404, 0};
			}
			if (InstantColumns != null)
				points = InstantColumns.ToArray();

			cnt = points.Length;
			var dt = ParseDateTime(s, 0);
			var d = ParseDoubleValues(2, cnt, s);
			List<string> query = new List<string>();
			MakeSql_InsertInQuality(query, dt, d, points);
			if (grSecondDev > -1)
			{
				var d2 = ParseDoubleValues(7, 8, s);
				MakeSql_InsertInQuality(query, dt, d2, new int[]{508, 509, 510, 511, 512, 513});
			}
			queryResult = query.ToArray();
			ExecSqls();
		}

		/// <summary>
		/// Journal tables are accepted but produce no queries.
		/// </summary>
		public void OnNewEventTable(string[] table, DateTime lastDt){
		}
	}
}
