/*
 * Turns profile and current-value text tables from the IzodromMeters base into SQL for a heat
 * meter and ignores other table numbers. The constructor defaults CheckoutHour to 9 and installs
 * OnNewTableData_Heat.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace ARM
{
	public class HeatMeter : IzodromMeters
	{
		public HeatMeter(IDataReader myRead, Connect con) : base(myRead, con)
		{
			if (CheckoutHour == 0)
				CheckoutHour = 9;
			base.OnNewTableData = new OnNewTableDataFunc(OnNewTableData_Heat);
		}
		
		protected void OnNewTableData_Heat(string[] table, int tablenum, DateTime lastDt)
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
			}
		}
		
		private void OnNewCurrentTable(string[] table)
		{
			string s = table[10];
			int[] points = new int[]{410, 411, 412, 413, 414, 415, 416, 417}; 
			int cnt = GetColumnCount(2, s);
			if (cnt == 10){
				points = new int[]{410, 411, 488, 412, 413, 414, 489, 415, 416, 417};
			}
			if (InstantColumns != null)
				points = InstantColumns.ToArray();

			var dt = ParseDateTime(s, 0);
			var d = ParseDoubleValues(2, cnt, s);
			List<string> query = new List<string>();
			MakeSql_InsertInQuality(query, dt, d, points);
			queryResult = query.ToArray();
			ExecSqls();
		}


		private void OnNewGrTable(string[] table, DateTime lastDt)
		{
			List<string> query = new List<string>();
			
			// The column map switches on the row's column count (11 or 10), and the new map stays
			// in force for later rows. Consumption comes from grColumnIndex or from the seventh
			// value.
			int[] points = new int[]{431, 447, 426, 432, 448, 427, 443, 438}; 
			for (int begIndex = 11; begIndex < table.Length; begIndex ++) {
				string s = table[begIndex];
				// Rows beginning with '!' or '*' are skipped, a leading space ends the table, and
				// rows before lastDt are not stored.
				if (s[0] == '!' || s[0] == '*')
					continue;
				if (s[0] == ' ')
					break;
				var dt = ParseDateTime(s, -1);
				if (dt < lastDt)
					continue;

                int colCnt = GetColumnCount(2, s);
				if (colCnt == 11){
					points = new int[]{431, 447, 485, 426, 432, 448, 486, 427, 443, 438, 487};
				} else if (colCnt == 10){
					points = new int[]{431, 447, 485, 426, 432, 448, 486, 427, 443, 487};
				}
				if (HoursColumns != null)
					points = HoursColumns.ToArray();

				var d = ParseDoubleValues(2, points.Length, s);
				MakeSql_InsertInQuality(query, dt, d, points);
				double gr = grColumnIndex > -1 ? ParseDoubleValues(grColumnIndex, 1, s)[0] : d[6];
				MakeSql_InsertInGr(query, dt, gr);
			}
			queryResult = query.ToArray();
			ExecSqls();
		}

	}
}
