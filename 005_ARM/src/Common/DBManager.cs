/*
 * Builds one day's interval energy records for a task's metering points (fiders) and their groups.
 * The core GetFiderDataGR overload reads half-hour rows from d_gr30 and turns them into hourly,
 * half-hour or quarter-hour slots. It scales and rounds them with a carried tail, checks
 * completeness, and attaches grouping keys plus extra node parameters from GetAddFiderParams.
 * Group records follow: from getGrSelect normally, or from InvertedGrpCalculation when rounding is
 * INVERTED_TMT. The overload with an hour shift calls the core one for the day and, unless stopped
 * at day end, for the next day, blanking slots outside the shifted window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using ARM.UI;

namespace Common
{
	internal partial class dbManager
	{
		#region Вспомогательные функции

		#region Вспомогательные функции - параметры узлов
		
		/// <summary>
		/// Определение доп. параметров для сохранения в архивных данных
		/// </summary>
		/// <param name="groupings">Список группировок, для определения параметров</param>
		/// <param name="valueDenoms">Фильтр по параметрам, которые нужно получить</param>
		/// <param name="nodeIds">Список id-узлов, от которых нужно получить даные</param>
		/// <param name="date">Дата, на которую нужно получить данные</param>
		/// <param name="postachId">ID поставщика - для заполнения EIC поставщика</param>
		/// <param name="companyId">ID объекта (участника) - для заполнения информации об участнике</param>
		/// <returns>Готовые доп параметры (докинуть к основным параметрам)</returns>
		private List<AddParam> GetAddFiderParams(IEnumerable<string> groupings, IEnumerable<string> valueDenoms, IEnumerable<int> nodeIds, DateTime date, int postachId = 0, int companyId = 0)
		{
			//Доп параметры для сохранения на тумбу
			List<AddParam> ret = new List<AddParam>
			{
				//Дата, на которую получены
				new AddParam("Dt", "Dt", date)
			};

			#region Проверки

			//Отсеим случаи отсутствия данных или начальных параметров
			if (groupings == null || groupings.Count() == 0 || valueDenoms == null || valueDenoms.Count() == 0 || nodeIds == null || nodeIds.Count() == 0)
				return ret;
			#endregion

			//Если есть группировка по точкам, добавим в точки строки (2) -- Они будут Name из CALCDATA
			if (groupings.Contains("FIDER"))
				if (!groupings.Contains("CALCDATA"))
					groupings = groupings.Union(new[] { "CALCDATA" });

			#region Запрос
			//Определим запросы для расчета
			//2 вариант запроса - для всех узлов сразу. Использую типизацию
			string sqlRaw =
		@"
SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, 'SortNum' as paramdenom, cast(t.sortnum as varchar) as paramval, 'INT' as type
FROM t_conftree t WHERE idnode in ({0})";

			//Если пользователь запрашивает имя
			if (valueDenoms.Contains("Name"))
				sqlRaw += @"
UNION ALL
SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, 'Name' as paramdenom, cast(t.nodename as varchar) as paramval, 'STR' as type
FROM t_conftree t WHERE idnode in ({0})";

			//Помимо имени - нужно взять еще параметры
			if (valueDenoms.Any(s => s != "Name"))
				sqlRaw += @"
UNION ALL
SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, p.paramdenom, {3}nodeparam(t.idnode, p.paramdenom, {4}) as paramval, s.paramtype
FROM t_conftree t, t_nodeparam p, sp_typenodeparam s, sp_typenodeparamset st
WHERE t.typedenom in ({1}) AND t.idnode = p.idnode AND s.paramdenom = p.paramdenom AND t.typedenom = st.typedenom
	AND s.paramdenom = st.paramdenom AND p.paramdenom in ({2}) AND p.idnode in ({0})"; 
			#endregion

			//Получим данные
			ret.AddRange(dm.ExecQryNE(sqlRaw,
				//Список узлов
				string.Join(", ", nodeIds.Select(v => v.ToString())),
				//Запрос по группировкам
				string.Join(", ", groupings.Select(k => "'" + (k ?? string.Empty).Replace("'", "''") + "'")),
				//Запрос для valueDenom
				string.Join(", ", valueDenoms.Select(d => "'" + (d ?? string.Empty).Replace("'", "''") + "'")),
				//для fiders
				ARM.MainVar.FuncPrefix,
				ARM.MainVar.DateToDateFormat(date)).Rows.Cast<DataRow>().Select(r => new AddParam(r)));

			//Моя магическая группировка - POSTACH
			if (groupings.Contains("POSTACH") && postachId > 0)
				ret.AddRange(GetTreeNodeParams(postachId, 10, "POSTACH"));

			//Моя магическая группировка - CompanyInfo
			if (groupings.Contains("CompanyInfo") && companyId > 0)
				ret.AddRange(GetTreeNodeParams(companyId, 2, "CompanyInfo"));

			// ret always starts with the Dt entry, so even the early return on empty input yields
			// one element. Query rows come next, with CALCDATA types reported as FIDER. POSTACH
			// and CompanyInfo entries are appended last, and only when their id is positive.
			// Grouping and parameter names are wrapped in single quotes, with inner quotes
			// doubled, before going into the IN lists; node ids are inserted as plain integers.
			return ret;
		}

		#endregion

		#endregion

		/// <summary>
		/// Returns the day's records with the first grHoursShift hours blanked. Unless toDayEnd is
		/// set, the next day's records follow, with everything from the shift point on blanked. A
		/// shift of 0 returns the core overload's result unchanged.
		/// </summary>
		public List<fiders_GR_info> GetFiderDataGR(MailTaskRecord task, DateTime date, bool h25, bool showEmptyDailyData, int integration, int dataKoef, bool isForecast, List<string> addParams, double grHoursShift, bool toDayEnd)
		{
			var retVal = GetFiderDataGR(task, date, h25, showEmptyDailyData, integration, dataKoef, isForecast, addParams);

			var comseSecondDayData = grHoursShift != 0;

			if (!comseSecondDayData)
				return retVal;

			foreach (var item in retVal)
			{
				// The blanked slot count is the shift in hours times slots per hour. Example:
				// shift 2 with half-hour integration blanks slots 0–3, and with quarter-hour
				// integration 0–7. For hourly integration the shift is truncated, so 2.5 blanks
				// slots 0–1. For the other two the bound stays a double, so shift 1.25 half-hourly
				// blanks slots 0–2 (i < 2.5).
				for (int i = 0; i < (integration == MainVar.IntegrPeriodHalfHour ? grHoursShift * 2 : integration == MainVar.IntegrPeriodQuarterHour? grHoursShift * 4: (int)grHoursShift); i++)
				{
					// Blanked slots are marked absent and zeroed in place; val_summ is left as the
					// core overload computed it.
					item.val[i].DataPresent = false;
					item.val[i].real_val = item.val[i].val = 0;
					item.val[i].str_val = string.Empty;
				}
			}

			if (toDayEnd)
				return retVal;

			// Second day: the same parameters on date + 1. These records keep only the slots
			// before the shift point.
			var secondDayValues = GetFiderDataGR(task, date.AddDays(1), h25, showEmptyDailyData, integration, dataKoef, isForecast, addParams);
			foreach (var item in secondDayValues)
			{
				// Clears from the shift point to the end of val, including any spare slots past
				// the regular day. Example: shift 3 hourly keeps slots 0–2 of the next day.
				for (int i = integration == MainVar.IntegrPeriodHalfHour ? (int)(grHoursShift * 2) : integration == MainVar.IntegrPeriodQuarterHour? (int)(grHoursShift * 4): (int)(grHoursShift); i < item.val.Length; i++)
				{
					item.val[i].DataPresent = false;
					item.val[i].real_val = item.val[i].val = 0;
					item.val[i].str_val = string.Empty;
				}
			}

			// Next-day records are appended after all first-day records without re-sorting, so
			// each point appears once per day.
			retVal.AddRange(secondDayValues);

			return retVal;
		}

		/// <summary>
		/// Core overload: returns null when task.TaskId is 0. Otherwise it returns one record per
		/// point and direction that passes the mask checks, followed by group records. integration
		/// must be one of the three period constants, or the method logs and throws.
		/// </summary>
		public List<fiders_GR_info> GetFiderDataGR(MailTaskRecord task, DateTime date, bool h25, bool showEmptyDailyData, int integration, int dataKoef = 1, bool isForecast = false, List<string> addParams = null)
		{

			addParams = addParams ?? new List<string>();

			int tid	= task.TaskId;
			List<fiders_GR_info> rList = new List<fiders_GR_info>();
			// Rounding remainder shared by the RoundProcessing calls; it is reset for each
			// direction and each group and seeded by the tails calculations.
			double invertedGrTailStartVal = 0;

			// Value column expression built by GetDataField with the d_gr30 alias prefix, from the
			// task's loss and coefficient flags and the forecast flag.
			string fieldValImport = GetDataField(task.UseLoss, task.LossOnly, task.UseKoef, "gr.", isForecast: isForecast);

			string indGr;
			int count;
			switch (integration)
			{
				case MainVar.IntegrPeriodHalfHour:
					indGr = "ind";
					count = 48;
					break;
				case MainVar.IntegrPeriodHour:
					// Maps half-hour indices to hours: ind 1 and 2 give 1, 3 and 4 give 2, and so
					// on, so the outer GROUP BY sums two half-hours per hour. round(..., 0, 1)
					// truncates on MS, matching trunc elsewhere.
					indGr = Config.Instance.DB_TYPE == "MS" ? "round(((ind - 1) / 2) + 1, 0, 1)" : "trunc(((ind - 1) / 2) + 1)";
					count = 24;
					break;
				case MainVar.IntegrPeriodQuarterHour:
					// Quarter-hour mode still reads half-hour indices; each value is split into
					// two slots further down.
					indGr = "ind";
					count = 96;
					break;
				default:
					WWErrors.ToConsole(1, task.TransportId, CommonResource.logProcFiderData, integration.ToString(), "");
					throw new Exception(CommonResource.logProcFiderDataAbort);
			}

			//Расчет автокомпенсации
			if(task.AutoCompensation)
			{
				//Ищем все компенсации от архивов суток (исходя из задания)
				string sqlTime = @"
select comp.* from ms_compensation comp, ms_archive arch 
where comp.src_idarc_ref = arch.idarc and arch.idtask = {0} and arch.dtdata >= {1} and arch.dtdata < {2} and comp.dst_idarc_ref is null
";
				// Finds compensation rows whose source archive belongs to this task on this day
				// and that have no destination archive yet.
				DataTable dtComp = dm.ExecQryNE(sqlTime, tid, ARM.MainVar.DateToDateFormat(date), ARM.MainVar.DateToDateFormat(date.AddDays(1)));

				var archiveId = task.IdSession;
				DataRow[] drsComp = dtComp.Select();
				string strUpdate = "";
				for (int i = 0; i < drsComp.Length; i++)
				{
					Console.WriteLine(drsComp[i][0]);
					double.Parse(drsComp[i][4].ToString());
					// Each found row is linked to the current session as its destination. The
					// statements are joined with semicolons and sent as one command, and nothing
					// is sent when no row matched.
					strUpdate += string.Format("update ms_compensation set dst_idarc_ref = {0} where src_idarc_ref = {1} and fidersid = {2} and directionid = {3}; ", archiveId, drsComp[i][0], drsComp[i]["fidersid"], drsComp[i]["directionid"]);
				}
				if (strUpdate != "")
					dm.ExecCommand(strUpdate);
			}

			// Formatted twice: {0}–{11} are filled right away, while the doubled braces survive as
			// {0}–{2} for ExecQryNE, which passes the point id, the day start and the next day
			// start. The inner query reads one point's half-hour rows with the meter serial valid
			// at each row's time, skipping unacceptable rcodes. The outer query sums them per
			// output index and direction. Autoread values zn1–zn4 are joined at the next day
			// start.
			string sqlText =
			@"
SELECT namefider, serial, {0} as ind, dr - {1} as dr, sum(real_val) as real_val, zn1, zn2, zn3, zn4{2}, max(rcode) as rcode
FROM
(
	SELECT fid.namefider, schet.serial, gr.ind, gr.dr, cast({3}({4}{5}{6}{7}, {8}) as float) as real_val,
		auto.zn1{6} as zn1, auto.zn2{6} as zn2, auto.zn3{6} as zn3, auto.zn4{6} as zn4, h25, gr.rcode
	FROM t_fiders fid, t_schet schet, d_gr30 gr
	LEFT JOIN d_autoread auto ON auto.idfiders = gr.idfiders AND auto.dt = {{2}} AND auto.dr = gr.dr
	WHERE gr.idfiders = {{0}} AND gr.dt >= {{1}} AND gr.dt < {{2}} AND fid.idfiders = gr.idfiders AND schet.idschet = {9}fgetidschet(gr.idfiders, gr.dt)
		AND schet.idfiders = gr.idfiders AND gr.rcode not in ({10}) AND gr.dr in ({11})
) a
GROUP BY dr, serial, namefider, {0}, zn1, zn2, zn3, zn4{2}
ORDER BY dr, ind";
			// Directions are read as Drs1_4 shifted by SourceType and shifted back in the select,
			// so the rows' dr always lies in the Drs1_4 range. With MWt units both the value and
			// zn1–zn4 are divided by 1000. On non-MS databases the value is cast to numeric inside
			// the rounding wrapper.
			sqlText = string.Format(sqlText,
				/*0*/indGr, 
				/*1*/task.SourceType, 
				/*2*/h25 ? ", h25" : string.Empty, 
				/*3*/StartRounding(task.RoundingType), 
				/*4*/Config.Instance.DB_TYPE == "MS" ? "": "cast(", 
				/*5*/fieldValImport, 
				/*6*/task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty, 
				/*7*/Config.Instance.DB_TYPE == "MS" ? string.Empty : " as numeric)",
				/*8*/FinishRounding(task.RoundingType, task.RoundingPlace),
				/*9*/MainVar.FuncPrefix,
				/*10*/NotAcceptableRcodeList,
				string.Join(", ", Drs1_4.Select(d => (d + task.SourceType).ToString())));

			if (tid != 0)
			{
				foreach (FiderInfo fInfo in GetFidersInfoByTask(tid, date))
				{
					FiderInfo rowInfo = fInfo;
					// Rows come ordered by dr, then index, and rowIndex walks them once across all
					// directions of this point.
					List<DataRow> gr = dm.ExecQryNE(sqlText, rowInfo.FiderId, ARM.MainVar.DateToDateFormat(date), ARM.MainVar.DateToDateFormat(date.AddDays(1))).Rows.Cast<DataRow>().ToList(); 

					int rowIndex = 0;
					// Calculated points use their own direction list, others the fixed Drs1_4.
					// Because rows are consumed in order, the list must follow the query's
					// ascending dr order. A direction without rows still gets a record filled from
					// the point info.
					foreach (int dr in rowInfo.FiderType == MainVar.FiderAccTypes.Calculated ? rowInfo.Drs : Drs1_4.ToList())
					{
						// Tailed rounding carries a remainder from one interval to the next. The
						// tail is reset per direction and seeded by FiderTailsCalculation. If that
						// returns false, the direction is skipped entirely and
						// rowIndex moves past its rows.
						invertedGrTailStartVal = 0;
						if (
							!(new[]
							{
								ERoundType.TAILED_TRUNC,
								ERoundType.TAILED_MATH,
								ERoundType.TAILED_MATH_TRANSIT,
								ERoundType.INVERTED_TMT
							}).Contains(task.RoundingType)
							|| FiderTailsCalculation(task, rowInfo.FiderId, dr, date, out invertedGrTailStartVal)
							)
						{ 
							// The second constructor argument is 100 for quarter-hour and 50
							// otherwise; valLength bounds every slot write below.
							fiders_GR_info fiderInfo = integration == MainVar.IntegrPeriodQuarterHour? new fiders_GR_info(0, 100) : new fiders_GR_info(0, 50);

							//Если в данных для этого направления вообще нет самообнуления 
							//проставляем false и после запишем значения направлений имеющего самообнуления в 0
							//при совпадении торговых и агрегируемых направлений
							if (rowInfo.DonDr > 0 && rowInfo.DonDr != dr)
								fiderInfo.DonDr = false;

							fiderInfo.CodeInMaket = rowInfo.CodeInMaket;
							fiderInfo.IdFiders = rowInfo.FiderId;
							fiderInfo.dr = dr;
							fiderInfo.val_summ = 0;
							fiderInfo.Object = task.ObjectId;
							fiderInfo.FiderName = rowInfo.FiderName;
							fiderInfo.SerialNumber = rowInfo.Serial;
							fiderInfo.SerialBilNumber = rowInfo.SerialBil;
							fiderInfo.EICcode = rowInfo.EICcode;
							fiderInfo.MeterTypeName = rowInfo.MeterTypeName;
							fiderInfo.FiderType = rowInfo.FiderType;
							fiderInfo.FiderTypeCalc = rowInfo.FiderTypeCalc;
							fiderInfo.sortNum = rowInfo.sortNum;
							fiderInfo.UseSufix = rowInfo.UseSufix;
							fiderInfo.Koef = rowInfo.Koef;

							// Quarter-hour rows carry half-hour indices that are doubled later,
							// so the spare slots start at half of count.
							int h25_count = integration == MainVar.IntegrPeriodQuarterHour ? count / 2 : count;

							int index;
							double tmpVal;

							for (int i = rowIndex; i < gr.Count; i++, rowIndex++)
							{
								// Stops at the first row of another direction, leaving rowIndex on
								// it for the next direction.
								if (dr != Convert.ToInt32(gr[i]["dr"]))
									break;

								// zn1–zn4 are joined per direction at day end, so they repeat on
								// every row; the last non-null value seen is kept.
								if (gr[i]["zn1"] is DBNull == false)
									fiderInfo.zn1 = double.Parse(gr[i]["zn1"].ToString());
								if (gr[i]["zn2"] is DBNull == false)
									fiderInfo.zn2 = double.Parse(gr[i]["zn2"].ToString());
								if (gr[i]["zn3"] is DBNull == false)
									fiderInfo.zn3 = double.Parse(gr[i]["zn3"].ToString());
								if (gr[i]["zn4"] is DBNull == false)
									fiderInfo.zn4 = double.Parse(gr[i]["zn4"].ToString());

								// Ind is 1-based. A row flagged h25 goes to the next spare slot
								// after the regular ones while capacity remains. Example: hourly,
								// the first h25 row lands in slot 24 and the next in slot 25;
								// quarter-hour, half-hour index 48 fills slots 96 and 97.
								index = int.Parse(gr[i]["Ind"].ToString()) - 1;
								if (h25 && Convert.ToInt32(gr[i]["h25"]) == 1 && h25_count < (integration == MainVar.IntegrPeriodQuarterHour ? fiderInfo.valLength / 2 : fiderInfo.valLength))
									index = h25_count++;

								// Out-of-range indices and null values are skipped, so those slots
								// keep their constructed state.
								if ((index >= 0) && (index < fiderInfo.valLength) && gr[i]["real_val"] != DBNull.Value)
								{
									// The source data is half-hourly, so each value is split
									// evenly into two quarter-hour slots. Example: 10 kWh at ind 3
									// gives 5 kWh in slots 4 and 5. val_summ adds the two slots
									// as scaled and rounded.
									if (integration == MainVar.IntegrPeriodQuarterHour)
									{
										tmpVal = Convert.ToDouble(gr[i]["real_val"]);
										// Only val is scaled by dataKoef; real_val keeps the
										// unscaled half.
										fiderInfo.val[index * 2].val = fiderInfo.val[index * 2 + 1].val = tmpVal / 2 * dataKoef;
										fiderInfo.val[index * 2].real_val = fiderInfo.val[index * 2 + 1].real_val = tmpVal / 2;
										// The two halves are rounded in order through the shared
										// tail, so the first slot's remainder feeds the second.
										RoundProcessing(task.RoundingType, task.RoundingPlace,ref invertedGrTailStartVal, ref fiderInfo.val[index * 2].val);
										RoundProcessing(task.RoundingType, task.RoundingPlace, ref invertedGrTailStartVal, ref fiderInfo.val[index * 2 + 1].val);
										fiderInfo.val_summ += fiderInfo.val[index * 2].val + fiderInfo.val[index * 2 + 1].val;
										fiderInfo.val[index * 2].DataPresent = fiderInfo.val[index * 2 + 1].DataPresent = true;
										fiderInfo.val[index * 2].rcode = fiderInfo.val[index * 2 + 1].rcode = Convert.ToInt32(gr[i]["rcode"]);
									}
									else
									{
										// real_val is taken before dataKoef scaling and rounding.
										// val holds the scaled, rounded figure, and val_summ adds
										// up the rounded vals.
										fiderInfo.val[index].val = Convert.ToDouble(gr[i]["real_val"]);
										fiderInfo.val[index].real_val = fiderInfo.val[index].val;
										if (dataKoef != 1)
											fiderInfo.val[index].val = fiderInfo.val[index].val * dataKoef;

										RoundProcessing(task.RoundingType, task.RoundingPlace, ref invertedGrTailStartVal, ref fiderInfo.val[index].val);
										fiderInfo.val_summ += fiderInfo.val[index].val;
										fiderInfo.val[index].DataPresent = true;
										fiderInfo.val[index].rcode = Convert.ToInt32(gr[i]["rcode"]);
									}
								}
							}

							// Completeness is checked only when the task's direction and quadrant
							// masks select this direction; otherwise DataIntegrity keeps its
							// initial value.
							if (IsDrQdUsed(rowInfo.FiderId, date, task.DrMask, task.QuadrantMask, fiderInfo.dr))
							{
								DataConsistencyCheckFider(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date, rowInfo.FiderId, 
									fiderInfo.CodeInMaket, fiderInfo.dr, task.IdSession, integration, task.TransportId,
									rowInfo.FiderType == MainVar.FiderAccTypes.Calculated, isForecast, task.SourceType);
							}

							// сюда guid дорабавлять не надо, в случае шаблона < 2.5 это ошибка, а в по xml работа идет через intenralIndex
							fiderInfo.Grouping = new Dictionary<string, int>(rowInfo.Grouping)
							{
								{ "Dr", dr },
								{ "body", 0 },
								{ "Dt", date.GetHashCode() },
								{ "EIC", fiderInfo.EICcode.GetHashCode() }
							};

							//Расчет типа направления
							if (dr >= 1 && dr <= 4)
								fiderInfo.Grouping.Add("EnergyType", (int)TemplateParser.GetEnergyType(dr));

							int id_dr;
							int posId, compId;
							rowInfo.Grouping.TryGetValue("NEK_IN", out id_dr);
							int nek_dr_out;
							rowInfo.Grouping.TryGetValue("NEK_OUT", out nek_dr_out);
							// NEK_Dr is 1 when dr equals the point's NEK_IN grouping value, 2 when
							// it equals NEK_OUT, and 0 otherwise. A missing key reads as 0.
							fiderInfo.Grouping.Add("NEK_Dr", id_dr == dr ? 1 : (nek_dr_out == dr ? 2 : 0));

							// Extra parameters are fetched for the node ids in the record's
							// grouping, minus keys in NotGetGroupings. The point's grouping names
							// act as node types and addParams as parameter names, so every record
							// issues its own query.
							fiderInfo.AddParams = GetAddFiderParams(rowInfo.Grouping.Keys, addParams
								//Только для точек
								, fiderInfo.Grouping.Where(g => !NotGetGroupings.Contains(g.Key)).Select(g => g.Value)
								//Дата
								, date
								//POSTACH
								, rowInfo.Grouping.TryGetValue("POSTACH", out posId) ? posId : 0
								//CompanyInfo
								, rowInfo.Grouping.TryGetValue("CompanyInfo", out compId) ? compId : 0);

							//Проверка на корректность суточных данных. При округлении последние оставшиеся часы показывали остаток суток, а не часовое значение.
							//Для проверки на перерасчете - удалить баговые часы!! - касается не только их, но иногда и 23-часовое значение
							if (ARM.UI.DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime) == EDayLightSavingType.WinterToSummer)
							{
								// On the WinterToSummer day, the slots of clock hour 3 (hour 3,
								// half-hours 6–7, quarter-hours 12–15) are forced present so that
								// hour is not counted as missing.
								switch (integration)
								{
									case MainVar.IntegrPeriodQuarterHour:
										fiderInfo.val[12].DataPresent = fiderInfo.val[13].DataPresent = fiderInfo.val[14].DataPresent = fiderInfo.val[15].DataPresent = true;
										break;
									case MainVar.IntegrPeriodHalfHour:
										fiderInfo.val[6].DataPresent = true;
										fiderInfo.val[7].DataPresent = true;
										break;
									case MainVar.IntegrPeriodHour:
										//У 24-часового этот час тоже проверяем... Не совсем деликатно, но по фэншую
										fiderInfo.val[3].DataPresent = true;
										break;
									default:
										WWErrors.ToConsole(1, task.TransportId, CommonResource.logProcFiderData + "(1)", integration.ToString(), "");
										throw new Exception(CommonResource.logProcFiderDataAbort);
								}
							}

							// A point's own direction and quadrant masks override the task's when
							// any of their components is non-zero.
							DirectionMask displayMask = (new[] { rowInfo.DrMask.DrAPlus, rowInfo.DrMask.DrAMinus, rowInfo.DrMask.DrRPlus, rowInfo.DrMask.DrRMinus }).Any(d => d != 0) ? rowInfo.DrMask : task.DrMask;
							SQuadrant displayQuadMask = (new[] { rowInfo.Quadrant.ROne, rowInfo.Quadrant.RTwo, rowInfo.Quadrant.RThree, rowInfo.Quadrant.RFour }).Any(q => q != 0) ? rowInfo.Quadrant : task.QuadrantMask;

							// Calculated points are always added. Others are added only when the
							// display masks select the direction and MaskDirection accepts it, and
							// that call may rewrite fiderInfo.dr.
							if (rowInfo.FiderType == MainVar.FiderAccTypes.Calculated ||
								(IsDrQdUsed(rowInfo.FiderId, date, displayMask, displayQuadMask, fiderInfo.dr) && MaskDirection(displayMask, ref fiderInfo.dr)))
								rList.Add(fiderInfo);
						}
						else
							while (rowIndex < gr.Count && dr == Convert.ToInt32(gr[rowIndex]["dr"]))
								rowIndex++;
					}
				}

				//расчитываем суммы по группам
				int[] grs = GetFidersGroupsByTask(tid, false);

				// INVERTED_TMT replaces the regular group loop: group records come from
				// InvertedGrpCalculation, and the method returns right after adding them.
				if (task.RoundingType == ERoundType.INVERTED_TMT)
				{
					ArrayList invertedGrs = new ArrayList();
					InvertedGrpCalculation(task, date, 25, ref invertedGrs, true);
					foreach (fiders_GR_UPPD_info item in invertedGrs)
					{
						fiders_GR_info fiderInfo = new fiders_GR_info(0, 50);
						fiderInfo.CodeInMaket = item.ChannelStr;
						fiderInfo.IdFiders = item.IdFiders;
						// The consistency check below uses the id looked up by code for this task,
						// not item.IdFiders.
						int fiderID = GetFiderIDFromTaskByFiderByCodeinmaket(task.TaskId, item.ChannelStr, false, false);
						fiderInfo.dr = 0;
						fiderInfo.val_summ = item.summ_val;
						for (int i = 0; i < item.val.Length; i++)
						{
							// A slot is present only when its rcs code is 100. Values are copied
							// as given, without dataKoef scaling or rounding here.
							fiderInfo.val[i].DataPresent = item.rcs[i] == 100;
							fiderInfo.val[i].val = item.val[i];
						}
						DataConsistencyCheckGr(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date, fiderID, task.IdSession, task.TransportId);
						rList.Add(fiderInfo);
					}
					return
						rList.OrderBy(a =>  a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList<fiders_GR_info>();
				}

				// Each group id gets its own tail, reset to 0 and seeded by
				// GroupsTailsCalculation, and one record with dr 0.
				foreach (int groupId in grs)
				{
					invertedGrTailStartVal = 0; 
					if (!(new[] { ERoundType.TAILED_TRUNC, ERoundType.TAILED_MATH, ERoundType.TAILED_MATH_TRANSIT, ERoundType.INVERTED_TMT }
							  .Contains(task.RoundingType)) 
						|| GroupsTailsCalculation(task, groupId, date, integration, out invertedGrTailStartVal))
					{ 
						string sqlText2 = getGrSelect(task, true, true, MainVar.DateToDateFormat(date),
													  MainVar.DateToDateFormat(date.AddDays(1)), groupId, integration);
						// Rows go into the shared dbSet table d_GRg and are read right away,
						// before the next group's query reuses it.
						dmExecQry(dbSet, "d_GRg", sqlText2);
						DataRowCollection rows = dbSet.Tables["d_GRg"].Rows;
						int subID;
						fiders_GR_info fiderInfo = new fiders_GR_info(0, 50);
						fiderInfo.CodeInMaket = GetFiderNameFromTask(tid, groupId, false);
						fiderInfo.IdFiders = groupId;
						fiderInfo.dr = 0;
						fiderInfo.val_summ = 0;
						// Group records always use capacity 50, and the unhalved count is the
						// first spare slot, whatever the integration.
						int h25_count = count;
						foreach (DataRow dr in rows)
						{
							subID = int.Parse(dr["Ind"].ToString()) - 1;
							if (h25 && (int.Parse(dr["h25"].ToString()) == 1) && (h25_count < fiderInfo.valLength))
								subID = h25_count++;
							if ((subID >= 0) && (subID < fiderInfo.valLength))
							{
								// Unacceptable values are set to 0 but still pass through
								// RoundProcessing with the shared tail. A slot counts as present
								// when dip is 100, or always when full data is not required.
								if (int.Parse(dr["ValAcceptible"].ToString()) == 0)
								{
									fiderInfo.val[subID].val = 0;
									RoundProcessing(task.RoundingType, task.RoundingPlace, ref invertedGrTailStartVal, ref fiderInfo.val[subID].val);
									fiderInfo.val_summ += fiderInfo.val[subID].val;
									fiderInfo.val[subID].DataPresent = double.Parse(dr["dip"].ToString()) == 100 || !task.SendFullDataOnly;
								}
								else if (!(dr["real_val"] is DBNull))
								{
									fiderInfo.val[subID].val = double.Parse(dr["real_val"].ToString());
									fiderInfo.val[subID].real_val = fiderInfo.val[subID].val;
									if (dataKoef != 1)
										fiderInfo.val[subID].val = fiderInfo.val[subID].val * dataKoef;
									// When the row's NegativeToZero is 1, negatives are clamped
									// after dataKoef scaling and before rounding. A row with null
									// real_val leaves the slot untouched.
									if (int.Parse(dr["NegativeToZero"].ToString()) == 1 && fiderInfo.val[subID].val < 0)
										fiderInfo.val[subID].val = 0;
									RoundProcessing(task.RoundingType, task.RoundingPlace, ref invertedGrTailStartVal, ref fiderInfo.val[subID].val);
									fiderInfo.val_summ += fiderInfo.val[subID].val;
									fiderInfo.val[subID].DataPresent = double.Parse(dr["dip"].ToString()) == 100 || !task.SendFullDataOnly;
								}
							}
						}

						DataConsistencyCheckGr(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date, groupId, task.IdSession, task.TransportId);
						rList.Add(fiderInfo);
					}
				}

				// Point and group records are sorted together by sortNum, then IdFiders, then dr.
				return
					rList.OrderBy(a =>  a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList<fiders_GR_info>();
			}
			// A task id of 0 yields null rather than an empty list.
			return null;
		}
	}
}
