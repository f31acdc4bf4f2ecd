/*
 * Builds hourly per-group energy profiles for a task by summing the half-hour data of each group's
 * member fiders with their signs, and manages the task catalogue. That catalogue work covers
 * loading tasks with flags unpacked from combine_bitmap, saving and adding tasks, removing them,
 * and listing the fiders, groups and nodes bound to a task or chosen by meter type and polling
 * filters. InvertedGrpCalculation reads the task's group list into the shared dbSet, then queries
 * each group's rows and buffers them per member fider and controller. It applies bypass-fider
 * zeroing and appends one result object per group to the caller's list. The task readers all end
 * in GetTasksBy, and SetTasksByID writes back the same bit layout that GetTasksBy reads. Most
 * queries are built by string formatting or concatenation, and results are kept in dbSet under
 * fixed table names such as GrpList, Fiders and tFiders2.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ARM;
using ARM.UI;
using ARM.Properties;
using System.Windows.Forms;
using Npgsql;
using MySql.Data.MySqlClient;
using System.Net.Mail;
using MimeKit;

namespace Common
{
    partial class dbManager
    {
        //--------------------------------------------------------------------------------------------
        #region --- Инвертированный метод Формирования данных по гр. на заводских точках --------------------------------------------------------------------------------------------
        //    наборы ДГР [4.2]
        void InvertedGrpCalculation(MailTaskRecord Task, DateTime date, int ChannelCount, ref ArrayList ResultList, bool IsLongChannel)
        {
            // Value expression over alias "a.", chosen by the loss, loss-only and coefficient
            // flags; the same expression feeds both the group query and the bypass-fider query
            // below.
            string vSelect = dbManager.GetDataField(Task.UseLoss, Task.LossOnly, Task.UseKoef, "a.", false, false);
            //--- список заводских точек, inTaskID- id задания
            string sqlGrpList = @"select mfid.subelement_id, mfid.codeinmaket, mfid.direction, d.idBypassFider, d.bfdirection from ms_tasks mtsk join ms_mailfiders mfid on mtsk.idtask = mfid.idtask and mfid.subelement_type = 'G' join gr_descr d on d.idGr = mfid.subelement_id where  mtsk.idtask = " + Task.TaskId.ToString();
            //--- загружаем список заводских точек в dataset
            dmExecQry(dbSet, "GrpList", sqlGrpList);
            string sqlQry;
            //dbSet список заводских точек
            DataRowCollection GroupsCollection = dbSet.Tables["GrpList"].Rows;
            int grCount = 0;
            //--- информация по заводской точке
            fiders_GR_UPPD_info vFiderUPPD = new fiders_GR_UPPD_info(ChannelCount);
            //--- считываем данные по всем гр в список заводских тчоек
            string idfiders;

            // inverted holds the znak multiplier of the fider and controller whose hours are being
            // buffered. It starts at 0 and the buffer is empty at that point, so the first flush
            // adds nothing. bpfsrc and bpfdir are the group's bypass fider and its direction, and
            // bpfdir is only read when bpfsrc is nonzero.
            int inverted = 0, bpfsrc = 0, bpfdir = 0;
            // Per-member buffer indexed by hour. Its contents are added into vFiderUPPD multiplied
            // by inverted each time the fider or controller changes, and once more after the last
            // row.
            double[] val_bpf = new double[ChannelCount];
            byte[] rcs_bpf = new byte[ChannelCount];

            // One pass per group row of GrpList, each ending with exactly one fiders_GR_UPPD_info
            // appended to ResultList.
            for (; grCount < GroupsCollection.Count; grCount++)
            {
                // Long channels keep the maket code as text. Otherwise the code must parse as an
                // integer, and a failure logs two messages and throws, which stops all remaining
                // groups; results already appended stay in ResultList.
                if (IsLongChannel)
                {
                    vFiderUPPD.ChannelStr = GroupsCollection[grCount]["codeinmaket"].ToString().Trim();
                }
                else
                {
                    //--- номер канала
                    try
                    {
                        vFiderUPPD.Channel = int.Parse(GroupsCollection[grCount]["codeinmaket"].ToString().Trim());
                    }
                    catch (Exception)
                    {
                        WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrCodMaket);
                        WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrCodMaket2);
                        throw new Exception();
                    }
                }
                //--- код заводской точки
                idfiders = GroupsCollection[grCount]["subelement_id"].ToString();
                vFiderUPPD.IdFiders = int.Parse(idfiders);

                //--- признак инверсии
                bpfsrc = int.Parse(GroupsCollection[grCount]["idBypassFider"].ToString());
                // A bypass fider id of 0 means none, so bfdirection is only parsed for groups that
                // have one.
                if (bpfsrc != 0)
                {
                    bpfdir = int.Parse(GroupsCollection[grCount]["bfdirection"].ToString());
                }

                // The day is taken as the half-open range from date up to but excluding date plus
                // one day, both formatted as database date literals.
                var dts = MainVar.StrToDateFormat(date.ToString(MainVar.cDT));
                var dte = MainVar.StrToDateFormat(date.AddDays(1).ToString(MainVar.cDT));

                // Maps the half-hour index to an hour index: for ind 3, ((3-1)/2)+1 gives 2, so
                // half-hours 1 and 2 become hour 1 and half-hours 47 and 48 become hour 24. The MS
                // form uses round with a nonzero third argument, which truncates.
                string ind = "trunc(((ind-1)/2)+1)";
                if (Config.Instance.DB_TYPE == "MS")
                {
                    ind = "round(((ind-1)/2)+1, 0, 1)";
                }

                // Yields one row per member fider, controller (dr), date, hour, h25 flag and znak.
                // real_val sums the two half-hours, divides by 1000 for MWt and applies the task's
                // rounding. wrongdata is 2 minus the row count, so it is 1 when one half-hour of
                // the hour has no record. The ordering keeps each fider and controller's rows
                // together, which the flush logic relies on, and puts the h25=1 row before the
                // h25=0 row of the same hour.
                sqlQry = "select a.idfiders," +
                        "sum(" + StartRounding(Task.RoundingType) + (Config.Instance.DB_TYPE == "MS" ? "(" : "(cast(") + vSelect + (Task.EnergyUnit == EnergyUnits.MWt ? "/1000" : "") + (Config.Instance.DB_TYPE == "MS" ? ", " : " as numeric), ") + FinishRounding(Task.RoundingType, Task.RoundingPlace) + ")) as real_val, " +
                        "max(rcode) as rcode, " +
                        "min(dt) as dt, " +
                        ind + " as ind, " +
                        "a.dr, " +
                        "2 - count(*) as wrongdata, " +
                        "h25, znak " +
                        "from gr_sostav gs, d_gr30 a " +
                        "where gs.idgr = " + idfiders +
                        " and a.idfiders = gs.idfiders and a.dr = gs.dr" +
                        " and dt >= " + dts + " and dt < " + dte +
                        "group by a.idfiders, a.dr, h25, " + MainVar.DbDateToDbDateStr("dt") + ", " + ind + ", znak " +
                        "order by a.idfiders, a.dr, ind, h25 desc";
                //--- загружаем данные по всем фидера для заводской точки
                dbManager.dmExecQry(dbSet, "GrpsFiderList", sqlQry);
                //--- список с данными по всем каналам для нужного фидера
                DataRowCollection collectionGrpsFider = dbSet.Tables["GrpsFiderList"].Rows;

                int rowindex = 0; // индекс в коллекции collectionGrpsFider
                int ind0; // индекс в коллекции vFiderUPPD (00:00 = 0)
                int posFiderPrev = 0; // -1 для исключения первого прохода сформированной записи. (чтобы не попала)
                int drPrev = 0; // первый контроллер

                // Rounding remainder carried between hours of one member. FiderTailsCalculation
                // sets it afresh at each fider or controller change, and RoundProcessing reads and
                // updates it.
                double diffVal = 0;
                for (int i = 0; i < ChannelCount; i++)
                {
                    val_bpf[i] = 0;
                    rcs_bpf[i] = 0;
                }
                // Because rows arrive sorted by idfiders and dr, a change in either value means
                // every hour of the previous member has been buffered and can be added to the
                // group.
                while (rowindex < collectionGrpsFider.Count)
                {
                    ind0 = int.Parse(collectionGrpsFider[rowindex]["ind"].ToString()) - 1; // фактический индекс
                                                                                           //--- если не фидер, илл контроллер то вывод проинвертированного 
                    if ((posFiderPrev != int.Parse(collectionGrpsFider[rowindex]["idfiders"].ToString())) || (drPrev != int.Parse(collectionGrpsFider[rowindex]["dr"].ToString())))
                    {
                        // Flush: each buffered hour is added with the previous member's sign, for
                        // example 12.5 with znak -1 lowers the group's hour by 12.5. The status
                        // per hour keeps the largest code, so a 100 from any member stays on that
                        // hour.
                        for (int i = 0; i < ChannelCount; i++)
                        {
                            vFiderUPPD.val[i] += val_bpf[i] * inverted;
                            val_bpf[i] = 0;
                            vFiderUPPD.rcs[i] = Math.Max(rcs_bpf[i], vFiderUPPD.rcs[i]);
                            rcs_bpf[i] = 0;
                        }
                        //--- инициализаци
                        posFiderPrev = int.Parse(collectionGrpsFider[rowindex]["idfiders"].ToString());
                        drPrev = int.Parse(collectionGrpsFider[rowindex]["dr"].ToString());
                        // The sign is read once per fider and controller and is the multiplier
                        // used when that member's buffer is flushed.
                        inverted = int.Parse(collectionGrpsFider[rowindex]["znak"].ToString());

                        //--- отрабатываем хвост
                        if (!FiderTailsCalculation(Task, posFiderPrev, drPrev, date, out diffVal))
                        {
                            // A failed tail calculation logs the fider id and aborts the whole
                            // calculation with an exception.
                            WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.logErrGetBalance, posFiderPrev);
                            throw new Exception();
                        }
                    }
                    //--- проверка на пустое значение
                    if (collectionGrpsFider[rowindex]["real_val"] is DBNull)
                    {
                        // An empty hour is always marked with status 100; the log line is written
                        // only when the task asks for complete data.
                        if (Task.SendFullDataOnly)
                        {
                            WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.logDataNullFider, posFiderPrev, drPrev, rowindex);
                        }
                        rcs_bpf[ind0] = 100;
                    }
                    else
                    {
                        val_bpf[ind0] = double.Parse(collectionGrpsFider[rowindex]["real_val"].ToString());

                        // Adjusts the parsed value in place using the remainder carried in
                        // diffVal.
                        RoundProcessing(Task.RoundingType, Task.RoundingPlace, ref diffVal, ref val_bpf[ind0]);

                        //--- код энергоринка для получасового профиля
                        if (int.Parse(collectionGrpsFider[rowindex]["wrongdata"].ToString()) > 0)
                        {
                            // An hour with only one of its two half-hours present gets status 100
                            // even though a value was summed.
                            rcs_bpf[ind0] = 100;
                        }
                        else
                        {
                            // As ConvertToEnergoRink is written, this branch also yields 100.
                            rcs_bpf[ind0] = ConvertToEnergoRink(byte.Parse(collectionGrpsFider[rowindex]["rcode"].ToString()), true);
                        }
                    }
                    //--- если перекрестный час присротим получасовку (для неграниченного каннала)
                    if (int.Parse(collectionGrpsFider[rowindex]["h25"].ToString()) == 1)
                    {
                        // The repeated hour at a daylight-saving shift comes first for its hour
                        // because of the h25 desc ordering. Its value is written to slot ind0 and
                        // copied to slot 24, and then the h25=0 row for the same hour overwrites
                        // slot ind0. Slot 24 requires ChannelCount to be at least 25.
                        val_bpf[24] = val_bpf[ind0];
                        rcs_bpf[24] = rcs_bpf[ind0];
                        ind0--;
                    }

                    rowindex++;
                    ind0++;
                    //last string
                    if (rowindex >= collectionGrpsFider.Count - 0)
                    {
                        // Reached after the last row: flushes the final member's buffer with its
                        // own sign, since no further row triggers the change check.
                        for (int i = 0; i < ChannelCount; i++)
                        {
                            vFiderUPPD.val[i] += val_bpf[i] * inverted;
                            val_bpf[i] = 0;
                            vFiderUPPD.rcs[i] = Math.Max(rcs_bpf[i], vFiderUPPD.rcs[i]);
                            rcs_bpf[i] = 0;
                        }
                    }
                }
                //--- Проверка переключения на зимнее время
                if (DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime) == EDayLightSavingType.WinterToSummer)
                {
                    //--- то к 80 часу получасовки не будет значений
                    vFiderUPPD.rcs[3] = 100;
                }

                // With a bypass fider, its hourly sums in direction bfdirection are queried, and
                // coalesce turns an hour without data into 0. A positive bpfsrc zeroes the group's
                // hours where the bypass sum is 0. A negative bpfsrc zeroes the hours where the
                // bypass sum is below 0. The id is used in the query with its sign as stored.
                if (bpfsrc != 0)
                {
                    //--- выводим результат
                    string sqlQryBPF = "select b.idfiders, coalesce (sum(" + vSelect + "), 0) as val, count(" + vSelect + ") as recnumb, " +
                            "a.dr, " + ind + " as ind,  sum(case when a.real_val2 = 0 then 1 else 0 end) as ZeroData " +
                            "from t_fiders b left join d_gr30 a on  a.dt >= " + dts + " and a.dt < " + dte + " and a.idfiders = b.idfiders  " +
                            "where b.idfiders = " + bpfsrc.ToString() + " and a.dr = " + bpfdir.ToString() + " " +
                            "group by b.idfiders, a.dr, " + ind + " order by ind";
                    dbManager.dmExecQry(dbSet, "BPFData", sqlQryBPF);

                    foreach (var dr in dbSet.Tables["BPFData"].Rows.Cast<DataRow>())
                    {
                        int indBpf = Int32.Parse(dr["ind"].ToString());
                        double val = Double.Parse(dr["val"].ToString());
                        if (bpfsrc > 0 && val == 0) // прямое перетекание
                        {
                            vFiderUPPD.val[indBpf - 1] = 0;
                        }
                        if (bpfsrc < 0 && val < 0) // обратное перетекание
                        {
                            vFiderUPPD.val[indBpf - 1] = 0;
                        }
                    }
                }
                // Totals and the integrity check run on the finished group before it is stored. A
                // new instance is then created so the next group does not write into the object
                // already in ResultList.
                vFiderUPPD.SummCalculation();
                DataConsistencyCheckGr(ref vFiderUPPD.DataIntegrity, Task.SendFullDataOnly, date, Int32.Parse(idfiders), Task.IdSession, Task.TransportId);
                ResultList.Add(vFiderUPPD);
                vFiderUPPD = new fiders_GR_UPPD_info(ChannelCount);
            }
        }

        /// <summary>
        /// Returns 100 for every inRCS and IsFider value.
        /// </summary>
        static byte ConvertToEnergoRink(byte inRCS, bool IsFider)
        {
            return 100;
        }

        #endregion
        //--------------------------------------------------------------------------------------------



        //--------------------------------------------------------------------------------------------
        #region --- Задания на съем и транспортировку данных -----------------------------------------
        //--------------------------------------------------------------------------------------------

        public List<MailTaskRecord> GetTasksByMakets(int maketId)
        {
            // No report time is given (DateTime.MinValue), and transport 0 is used only if an
            // error is logged.
            return GetTasksBy(string.Format("tsk.idmaket = {0}", maketId), DateTime.MinValue, 0);
        }

        public List<MailTaskRecord> GetTasksByTransport(int transportId, DateTime reportTime)
        {
            return GetTasksByTransport(transportId, reportTime, UPPDManualStep.NONE);
        }

        public List<MailTaskRecord> GetTasksByTransport(int transportId, DateTime reportTime, UPPDManualStep UPPDManualStep)
        {
            return GetTasksBy(string.Format("tsk.idtransport = {0}", transportId), reportTime, UPPDManualStep, transportId);
        }

        public MailTaskRecord GetTaskById(int taskId, DateTime reportTime)
        {
            return GetTaskById(taskId, reportTime, UPPDManualStep.NONE);
        }

        public MailTaskRecord GetTaskById(int taskId, DateTime reportTime, UPPDManualStep UPPDManualStep)
        {
            // The transport id is looked up only so that a load error can be logged against it.
            // When no task matches, default(MailTaskRecord) is returned; when several match, only
            // the first is kept.
            var tasks = GetTasksBy(string.Format("tsk.idtask = {0}", taskId), reportTime, UPPDManualStep, GetTransportByTaskId(taskId));
            return tasks == null || tasks.Count == 0 ? default(MailTaskRecord) : tasks[0];
        }

        public List<MailTaskRecord> GetTasksBy(string sqlWhere, DateTime reportTime, int transportId)
        {
            return GetTasksBy(sqlWhere, reportTime, UPPDManualStep.NONE, transportId);
        }

        //--- [02.09.2018] из UPPD_Tasks получаем список сформироанных заданий
        public List<MailTaskRecord> GetTasksBy(string sqlWhere, DateTime reportTime, UPPDManualStep UPPDManualStep, int transportId)
        {
            List<MailTaskRecord> result = new List<MailTaskRecord>();
            // "1 = 1" applies no restriction. A user with the EC role whose MaketList lacks "0"
            // sees only task ids in that list, and an empty list becomes "in (0)".
            string refadmin = "1 = 1";
            try
            {
                int bitmap;
                //загружаем список заданий транспортировки (передача в УАИИС) зависяющих от АСКУЭ (ифнорамация с фидеров)
                if (MainVar.UserInfo.useEcRole && !MainVar.FindInList(MainVar.UserInfo.MaketList, "0"))
                {
                    refadmin = string.Format("tsk.idtask in ({0})", MainVar.UserInfo.MaketList.Trim().Length > 0 ? MainVar.UserInfo.MaketList : "0");
                }

                // LEFT JOINs keep tasks that lack a transport, tree node, maket or template.
                // is_sql comes from the maket only when IsDisablePokazIsSQLFields is set and is
                // the constant 0 otherwise. sqlWhere is inserted as given.
                var sqlQry = string.Format(@"
SELECT tsk.*, tr.direction as transport_direction, mt.sortnum, mkt.maketname, {0} as is_sql, tpl.templatemaket
FROM ms_tasks tsk
LEFT JOIN ms_transport tr ON tsk.idtransport = tr.idtransport
LEFT JOIN t_mailertree mt ON mt.objref = tsk.idtask
LEFT JOIN ms_maket mkt ON mkt.idmaket = tsk.idmaket
LEFT JOIN ms_template tpl ON tpl.idmaket = tsk.idmaket
WHERE {1} AND {2}", IsDisablePokazIsSQLFields ? "mkt.is_sql" : "0", refadmin, sqlWhere);

                foreach (var line in dm.ExecQryNE(sqlQry).Rows.Cast<DataRow>())
                {
                    // Each boolean task option is one bit of combine_bitmap. For example 0x0041
                    // (65) gives IsActive and SendFullDataOnly true and every other flag false.
                    // The bit assignments must match those written by SetTasksByID.
                    bitmap = GetInt(line["combine_bitmap"], 0);
                    // EnergyUnit is kWt only for 0 and MWt for any other value. DecimalSeparator
                    // takes the first character, and a DBNull or empty column gives '\0'.
                    // DisablePokazRecalc can be true only when IsDisablePokazIsSQLFields is set.
                    MailTaskRecord dataLine = new MailTaskRecord
                    {
                        ReportTime = reportTime,
                        UPPDManualStep = UPPDManualStep,
                        TaskId = GetInt(line["idtask"], 0),
                        MaketName = line["maketname"]?.ToString(),
                        Template = line["templatemaket"] != null && line["templatemaket"] != DBNull.Value ? line["templatemaket"].ToString() : null,
                        IsSql = GetInt(line["is_sql"], 0) > 0,
                        TaskName = line["taskname"].ToString(),
                        MaketId = GetInt(line["idmaket"], 0),
                        TransportId = GetInt(line["idtransport"], 0),
                        IsActive = GetCBValue(bitmap, 0x0001),
                        FileMask = line["filemask"].ToString(),
                        ObjectId = line["objectid"].ToString(),
                        SortNum = GetInt(line["sortnum"], 0),
                        UseKoef = GetCBValue(bitmap, 0x0008),
                        SendFullDataOnly = GetCBValue(bitmap, 0x0040),
                        Without4950HH = GetCBValue(bitmap, 0x0080),
                        FinalColon = GetCBValue(bitmap, 0x0002),
                        FinalCR = GetCBValue(bitmap, 0x0004),
                        EnergyUnit = GetInt(line["energyunit"], 0) == 0 ? EnergyUnits.kWt : EnergyUnits.MWt,
                        UseLoss = GetCBValue(bitmap, 0x0020),
                        LossOnly = GetCBValue(bitmap, 0x0100),
                        
                        DateMask = line["date_mask"].ToString(),
                        DecimalSeparator = line["decimal_separator"]?.ToString().FirstOrDefault() ?? '\0',
                        ZeroValue = line["zero_value"].ToString(),
                        NullValue = line["null_value"].ToString(),
                        IsForecast = GetCBValue(bitmap, 0x0800),
                        DisablePokazRecalc = IsDisablePokazIsSQLFields && GetBool(line["disable_pokaz_recalc"]),
                        TextEncoding = GetInt(line["text_encoding"], 0),

                        RoundingType = (ERoundType)GetInt(line["roundtype"], 0),
                        RoundingPlace = GetInt(line["roundplace"], 0),

                        NumberMask = line["number_mask"].ToString(),
                        DrMask = new DirectionMask
                        {
                            DrAPlus = GetInt(line["draplus"], 0),
                            DrAMinus = GetInt(line["draminus"], 0),
                            DrRPlus = GetInt(line["drrplus"], 0),
                            DrRMinus = GetInt(line["drrminus"], 0)
                        },
                        QuadrantMask = new SQuadrant
                        {
                            ROne = GetInt(line["qrone"], 0),
                            RTwo = GetInt(line["qrtwo"], 0),
                            RThree = GetInt(line["qrthree"], 0),
                            RFour = GetInt(line["qrfour"], 0),
                        },
                        SourceType = GetInt(line["type_source"], 0),
                        RawIdAsGroupId = GetCBValue(bitmap, 0x0200),
                        EmailAddressList = line["email_addres_list"].ToString(),
                        EmailSubject = line["email_subject"].ToString(),
                        EmailBodyText = line["email_inbodytext"].ToString(),
                        RevertDr = GetCBValue(bitmap, 0x0010),
                        AutoCompensation = GetCBValue(bitmap, 0x0400),
                        IsManual = false
                    };
                    string dir = line["transport_direction"]?.ToString();
                    // Only a direction of "I", in any case, means receiving; null or any other
                    // value means sending.
                    dataLine.Direct = dir?.ToUpper() == "I" ? TransferDirections.RECEIVING : TransferDirections.SENDING;
                    // Signature columns are read only for database versions above 3.4.3, the same
                    // condition under which SetTasksByID writes them.
                    if (MainVar.CompareVersion(MainVar.DB_VERS, "3.4.3") > 0)
                    {
                        dataLine.UseESign = GetBool(line["useSign"]);
                        dataLine.ESignId = GetInt(line["idSign"], 0);
                    }
                    // Without the newer columns, the three denomination strings are set to empty
                    // while ConvertToPDF and UseTemplateParser keep their default values.
                    if (IsNewFields)
                    {
                        dataLine.ConvertToPDF = GetBool(line["convert_to_pdf"]);
                        dataLine.UseTemplateParser = GetBool(line["use_template_parser"]);
                        dataLine.SelectNodeDenom = line["select_node_denom"].ToString();
                        dataLine.SendingNodeDenom = line["sending_node_denom"].ToString();
                        dataLine.EmailParamDenom = line["email_param_denom"].ToString();
                    }
                    else dataLine.SelectNodeDenom = dataLine.SendingNodeDenom = dataLine.EmailParamDenom = string.Empty;
                    result.Add(dataLine);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure discards the tasks read so far, logs against transportId and
                // rethrows with only the message text.
                WWErrors.ToConsole(1, transportId, CommonResource.mErrTaskData + " " + ex.Message);
                throw new Exception(CommonResource.mErrTaskData + " " + ex.Message);
            }
        }

        //--- экранирование строкового значения для SQL
        static string SqlText(object value)
        {
            // Doubles single quotes so that text can sit inside '...' literals, for example it's
            // becomes it''s. A null input stays null, which string.Format renders as empty text.
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        public bool SetTasksByID(MailTaskRecord task, int taskId)
        {
            // Rebuilds combine_bitmap from the flags using the same bit values that GetTasksBy
            // reads. Any bit not listed here is written as 0.
            int bitmap = 0;
            bitmap = SetCBValue(bitmap, 0x0002, task.FinalColon);
            bitmap = SetCBValue(bitmap, 0x0004, task.FinalCR);
            bitmap = SetCBValue(bitmap, 0x0001, task.IsActive);
            bitmap = SetCBValue(bitmap, 0x0010, task.RevertDr);
            bitmap = SetCBValue(bitmap, 0x0040, task.SendFullDataOnly);
            bitmap = SetCBValue(bitmap, 0x0008, task.UseKoef);
            bitmap = SetCBValue(bitmap, 0x0020, task.UseLoss);
            bitmap = SetCBValue(bitmap, 0x0080, task.Without4950HH);
            bitmap = SetCBValue(bitmap, 0x0100, task.LossOnly);
            bitmap = SetCBValue(bitmap, 0x0200, task.RawIdAsGroupId);
            bitmap = SetCBValue(bitmap, 0x0400, task.AutoCompensation);
            bitmap = SetCBValue(bitmap, 0x0800, task.IsForecast);

            // Numeric fields are inserted bare and text fields go through SqlText. Slots {28} to
            // {30} add the signature, new-field and recalc columns only under the same version and
            // flag checks used when reading.
            string avr = string.Format(@"
UPDATE ms_tasks SET idmaket = {1}, idtransport = {2}, taskname = '{3}', filemask = '{4}', date_mask = '{5}', number_mask = '{6}',
	decimal_separator = '{7}', zero_value = '{8}', objectid = '{9}', energyunit = {10}, roundtype = {11}, roundplace = {12},
	draplus = {13}, draminus = {14}, drrplus = {15}, drrminus = {16},
	combine_bitmap = {17}, email_addres_list = '{18}', email_subject = '{19}',
	qrone = {20}, qrtwo = {21}, qrthree = {22}, qrfour = {23},
	null_value = '{24}', email_inbodytext = '{25}', text_encoding = {26}, type_source = {27}{28}{29}{30}
WHERE idtask = {0};",
                taskId, task.MaketId, task.TransportId, SqlText(task.TaskName), SqlText(task.FileMask), SqlText(task.DateMask), SqlText(task.NumberMask), SqlText(task.DecimalSeparator), SqlText(task.ZeroValue), SqlText(task.ObjectId), (int)task.EnergyUnit,
                (int)task.RoundingType, task.RoundingPlace,
                task.DrMask.DrAPlus, task.DrMask.DrAMinus, task.DrMask.DrRPlus, task.DrMask.DrRMinus, bitmap, SqlText(task.EmailAddressList), SqlText(task.EmailSubject),
                task.QuadrantMask.ROne, task.QuadrantMask.RTwo, task.QuadrantMask.RThree, task.QuadrantMask.RFour,
                SqlText(task.NullValue), SqlText(task.EmailBodyText), task.TextEncoding, task.SourceType, 
                MainVar.CompareVersion(MainVar.DB_VERS, "3.4.3") > 0 ? string.Format(", usesign = {0}, idsign = {1}", task.UseESign ? 1 : 0, task.ESignId) : string.Empty,
                IsNewFields ? string.Format(", convert_to_pdf = {0}, use_template_parser = {1}, select_node_denom = '{2}', sending_node_denom = '{3}', email_param_denom = '{4}'",
                task.ConvertToPDF ? 1 : 0, task.UseTemplateParser ? 1 : 0, SqlText(task.SelectNodeDenom), SqlText(task.SendingNodeDenom), SqlText(task.EmailParamDenom)) : string.Empty,
                IsDisablePokazIsSQLFields ? string.Format(", disable_pokaz_recalc = {0}", task.DisablePokazRecalc ? 1 : 0) : string.Empty);

            // Keeps the tree node's name and order in step with the task. Both statements go to
            // the database in one ExecCommand call, whose result is returned.
            string update = string.Format("UPDATE t_mailertree SET namenode = '{0}', sortnum = {1} WHERE objref = {2}", SqlText(task.TaskName), task.SortNum, taskId);
            return dm.ExecCommand(avr + update);
        }

        public int AddNewTask(int parentId, int sortNum, string name = "")
        {
            // A new task starts with bits 0x0002 and 0x0004 taken from the common maket settings
            // and bit 0x0040 (SendFullDataOnly) set.
            int bitmap = 0;
            bitmap = SetCBValue(bitmap, 0x0002, Config.Instance.CommonMaket_CR);
            bitmap = SetCBValue(bitmap, 0x0004, Config.Instance.CommonMaket_ld);
            bitmap = SetCBValue(bitmap, 0x0040, true);

            // The value returned by GetMaxInt becomes the new idtask and is also stored as the
            // tree node's objref.
            int maxId = dm.GetMaxInt("idtask", "ms_tasks");
            string sqlQuery = string.Format("INSERT INTO ms_tasks (idtask, date_mask, number_mask, decimal_separator, zero_value, combine_bitmap) VALUES ({0}, '{1}', '{2}', '{3}', '{4}', {5})",
                    maxId, Config.Instance.CommonMaket_dm, Config.Instance.CommonMaket_nm, Config.Instance.CommonMaket_ds, Config.Instance.CommonMaket_0, bitmap);
            // The tree node is inserted only after the task row succeeds, and that second insert's
            // result is not checked. A failed task insert returns 0.
            if (dm.ExecCommand(sqlQuery))
            {
                sqlQuery = string.Format("INSERT INTO t_mailertree (idnode, namenode, objref, parentref, sortnum) VALUES ({0}, '{1}', {2}, {3}, {4})",
                    dm.GetMaxInt("idnode", "t_mailertree"), SqlText(name), maxId, parentId, sortNum);
                dm.ExecCommand(sqlQuery);
            }
            else
            {
                maxId = 0;
            }
            return maxId;
        }


        //--- удалить данные по заданию из UPPD_Tasks
        public bool removeTask(int inTaskID)
        {
            //--- удаляем все оставшиеся сообщения из архива по данному заданию
            if (dm.Exists("select 1 from ms_Archive where idTask={0}", inTaskID))
            {
                // When archive records exist the user must confirm. Cancelling logs a message and
                // returns false with nothing deleted.
                if (System.Windows.Forms.MessageBox.Show(CommonResource.msgArcRecordFound, CommonResource.mAttention, MessageBoxButtons.OKCancel,MessageBoxIcon.Warning) != DialogResult.OK)
                {
                    WWErrors.ToConsole(1, 0, CommonResource.logFailRemove);
                    return false;
                }
                if (!DelFromArchiveByTaskID(inTaskID))
                {
                    WWErrors.ToConsole(1, 0, CommonResource.logErrDelArcRecord + ".");
                    Err.ShowError(CommonResource.cError + "!", CommonResource.logErrDelArcRecord + "!");
                    return false;
                }
            }
            //--- удаляем привязку фидеров
            if (dm.ExecCommand("delete from ms_mailfiders where idtask = {0}", inTaskID))
            {
                //--- удаляем само задание
                if (!dm.ExecCommand("delete from ms_tasks where idtask = {0}", inTaskID))
                {
                    // Feeder links are deleted before the task, so if this delete fails the links
                    // are already gone.
                    WWErrors.ToConsole(1, 0, CommonResource.logErrDelTask + ".");
                    Err.ShowError(CommonResource.cError + "!", CommonResource.logErrDelTask + "!");
                    return false;
                }
            }
            else
            {
                WWErrors.ToConsole(1, 0, CommonResource.logErrDelLinkFider + ".");
                Err.ShowError(CommonResource.cError + "!", CommonResource.logErrDelLinkFider + "!");
                return false;
            }
            return true;
        }

        //--- получить список фидеров, привязанные к заданию(inTaskID)
        public List<fiders_info> GetAcceptedFiders(int inTaskID)
        {
            // Returns null rather than an empty list when the task has no fiders.
            // MainVar.FuncPrefix fills {1} in front of the database function names, and rows
            // follow mf.sortnum.
            List<fiders_info> result = new List<fiders_info>();
            //--- загружаем список фидеров
            dbManager.dmExecQry(dbSet, "Fiders", "select obj.NodeName as NameObjects, f.idFiders, mf.codeinmaket, f.namefider, mf.direction, f.idtypefider, " +
                    "{1}fgetfiderpath(f.idFiders,0) as pathfider, sch.serial, mf.sortnum, f.eiccode, sch.callnum " +
                    "from t_fiders f join ms_mailfiders mf on mf.idtask={0} and f.idfiders = mf.subelement_id and mf.subelement_type = 'F' " +
                        "join t_ConfTree fid on fid.ObjRef=f.idFiders and fid.typedenom in ('FIDER', 'CALCDATA') " +
                        "left join t_ConfTree sh on sh.idNode=fid.ParentRef and sh.TypeDenom='SHINA' " +
                        "left join t_ConfTree obj on obj.idNode=sh.ParentRef and obj.TypeDenom='OBJECT' " +
                        "LEFT JOIN (SELECT serial, idschet, callnum, idsubtypeschet FROM t_schet) sch ON (sch.idschet = {1}fgetidschet(f.idfiders, null)) " +
                    "ORDER BY mf.sortnum",
                inTaskID, MainVar.FuncPrefix);
            DataRowCollection fidersCollection = dbSet.Tables["Fiders"].Rows;
            fiders_info fiderData = new fiders_info();
            if (fidersCollection.Count == 0)
            {
                return null;
            }
            foreach (DataRow fiderLine in fidersCollection)
            {
                fiderData.FiderObject = fiderLine["nameobjects"].ToString();
                fiderData.FiderCode = int.Parse(fiderLine["idfiders"].ToString());
                fiderData.FiderCodeInMaket = fiderLine["codeinmaket"].ToString();
                fiderData.FiderName = fiderLine["namefider"].ToString();
                fiderData.Direction = MainVar.DirectionToStr(int.Parse(fiderLine["direction"].ToString()));
                // Fiders of type -2 are flagged as calculated data.
                fiderData.IsCalcData = Convert.ToInt32(fiderLine["idtypefider"]) == -2;
                fiderData.FiderPath = fiderLine["pathfider"].ToString();
                fiderData.SerialNumber = fiderLine["serial"].ToString();
                fiderData.SortNum = fiderLine["sortnum"].ToString();
                fiderData.EIC = fiderLine["eiccode"].ToString();
                fiderData.CallNum = fiderLine["callnum"].ToString();
                result.Add(fiderData);
            }

            return result;
        }

        //--- получить список групп, привязанные к заданию(inTaskID)
        public ArrayList GetAcceptedGroups(int inTaskID)
        {
            // Returns null rather than an empty list when no groups are bound. Only the id, maket
            // code and name are filled; FiderObject is blank and IsCalcData is false.
            ArrayList result = new ArrayList();
            //--- загружаем список групп
            dbManager.dmExecQry(dbSet, "Groups", "select a.idgr, c.codeinmaket, a.namegr from gr_descr a, ms_tasks b, ms_mailfiders c where b.idtask = {0} and c.idtask = b.idtask and a.idgr = c.subelement_id and c.subelement_type = 'G'", inTaskID);
            DataRowCollection GroupsCollection = dbSet.Tables["Groups"].Rows;
            fiders_info GroupsData = new fiders_info();
            if (GroupsCollection.Count == 0)
            {
                return null;
            }
            foreach (DataRow GroupsLine in GroupsCollection)
            {
                GroupsData.FiderObject = "";
                GroupsData.FiderCode = int.Parse(GroupsLine["idgr"].ToString());
                GroupsData.FiderCodeInMaket = GroupsLine["codeinmaket"].ToString();
                GroupsData.FiderName = GroupsLine["namegr"].ToString();
                GroupsData.IsCalcData = false;
                result.Add(GroupsData);
            }
            return result;
        }

        //--- получить список узлов, привязанные к заданию(taskId)
        public List<int> GetAcceptedNodes(int taskId)
        {
            var sqlstr = string.Format(@"SELECT subelement_id FROM ms_mailfiders WHERE idtask = {0} AND subelement_type = 'N'", taskId);
            // Node bindings are stored with subelement_type 'N'; the list is empty when there are
            // none.
            return dm.ExecQryNE(sqlstr).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["subelement_id"])).ToList();
        }

        //--- получить список фидеров, не привязанных к заданию(inTaskID)
        public string GetRejectedFiders(int inTaskID)
        {
            // Starts with "-1" so the result is never empty. With no unbound fiders it is just
            // "-1"; otherwise it is "-1" followed by ids.
            string result = "-1";
            string sqlCond = "";
            // EC-role users limited to specific nodes get only unbound fiders under those nodes; a
            // list of "0" or an empty list applies no limit.
            if (MainVar.UserInfo.useEcRole && MainVar.UserInfo.UzelFullListStr != "0" && MainVar.UserInfo.UzelFullListStr.Trim().Length > 0)
            {
                sqlCond = " idnode in (" + MainVar.UserInfo.UzelFullListStr + ") and ";
            }
            //--- загружаем список не принятых фидеров
            dbManager.dmExecQry(dbSet, "NAccFiders", "select idfiders from t_fiders join t_conftree on (TypeDenom = 'FIDER' or TypeDenom = 'CALCDATA') and objref=idfiders where {1} idfiders not " +
                "in (select subelement_id from ms_mailfiders where idtask = {0} and subelement_type = 'F')", inTaskID, sqlCond);
            foreach (DataRow iLine in dbSet.Tables["NAccFiders"].Rows)
            {
                result += "," + iLine["idfiders"];
            }

            return result;
        }

        //--- список числовых идентификаторов через запятую
        private static string IdList(string list)
        {
            // Each comma-separated part must parse as a whole number, or a FormatException is
            // thrown. For example " 3, 05" becomes "3,5".
            return string.Join(",", list.Split(',').Select(s => long.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }

        public string GetFilterFiders(string inTypeM, int inTypePoll)
        {

            // Union of three sources of fiders whose meters match the activity flag {0}. These are
            // port-connected meters of schet mode 1 or 2 (matched on meter or port activity),
            // meters linked through a USPD, and meters linked through t_FiderLink to children of
            // PORT nodes in the request tree.
            string str = "select distinct idFiders from ( \r\n" +
                 "                     (select distinct f.idFiders  \r\n" +
                 "                     from t_Fiders f, t_PortDescr p, t_ports p1, t_Schet s, sp_TypeSchet t  \r\n" +
                 "                     where f.idFiders=p.idFiders  and s.idFiders=f.idFiders and s.idTypeSchet=t.idtypeSchet   and p.idports =p1.idports   \r\n" +
                 "                     and t.SchetMode in (1,2) and  (s.isActive={0} or p1.active = {0}) )    \r\n" +
                 "                     union all    \r\n" +
                 "                     (select f.idFiders\r\n" +
                 "                     from t_schet s, t_sostavuspd su, t_systemuspd u, sp_typeschet t,sp_UserTypeSchet ut, t_fiders f   \r\n" +
                 "                     where  u.iduspd=su.iduspd and su.idfiders=s.idfiders and  s.idtypeschet=t.idtypeschet  \r\n\t\t     and s.idSubTypeSchet=ut.idSubtype and s.idfiders=f.idfiders  and s.isActive={0}  )   \r\n" +
                 "                     union all    \r\n" +
                 "                     (select f.idFiders \r\n" +
                 "                     from t_schet s, sp_typeschet t,sp_UserTypeSchet ut, t_fiders f,      \r\n" +
                 "                     t_FiderLink l, t_reqtree tf1 join t_reqtree tf2 on tf1.idnode=tf2.parentref    \r\n" +
                 "                     where s.idfiders=l.idSlave and l.idMaster=tf2.objref  and tf1.typenode='PORT'   and s.idtypeschet=t.idtypeschet \r\n" +
                 "\t\t     and s.idSubTypeSchet=ut.idSubtype and s.idfiders=f.idfiders and s.isActive={0})\r\n" +
                 ") as t";

            // "-1" means no filter from that criterion. A result of "-2" means a type or poll filter
            // was asked for but nothing matched.
            string TT = "-1";
            // Poll-filter result in the same form as TT: "-1" alone, or "-1" followed by ids.
            string TT3 = "-1";
            // Type filter: the ids are checked through IdList, and TT becomes "-1" followed by the
            // fiders whose meter subtype matches.
            if (inTypeM != "-1")
            {
                //--- overall
                dbManager.dmExecQry(dbSet, "tFiders", "select f.idfiders from t_fiders f, t_schet s, sp_UserTypeSchet t where f.idfiders = s.idfiders and s.idsubtypeschet = t.idsubtype and t.idsubtype in ({0}) ", IdList(inTypeM));
                foreach (DataRow iLine in dbSet.Tables["tFiders"].Rows)
                {
                    TT = TT + "," + iLine["idfiders"];
                }
            }
            else
            {
                //--- overall
                TT = "-1";
            }

            // Poll mode 0 selects fiders with active meters, -1 applies no poll filter, and any
            // other value selects inactive ones.
            if (inTypePoll == 0)
            {
                //--- overall

                dbManager.dmExecQry(dbSet, "tFiders2", str, "1");
                foreach (DataRow iLine in dbSet.Tables["tFiders2"].Rows)
                {

                    TT3 = TT3 + "," + iLine["idfiders"];
                }
            }
            else if (inTypePoll == -1)
            {
                //--- overall

                TT3 = "-1";
            }
            else
            {
                //--- overall
                dbManager.dmExecQry(dbSet, "tFiders2", str, "0");// poll
                foreach (DataRow iLine in dbSet.Tables["tFiders2"].Rows)
                {
                    TT3 = TT3 + "," + iLine["idfiders"];
                }
            }

            // Both lists carry the leading "-1", so it survives the intersection. For example
            // "-1,5,7" and "-1,7,9" give "-1,7", while no shared ids leave just "-1".
            if (TT != "-1" & TT3 != "-1")
            {
                var resultIds = TT.Split(',').Intersect(TT3.Split(',')).ToArray();
                TT = string.Join(",", resultIds);
            }

            if (TT != "-1" & TT3 == "-1")
            {
                TT = TT;
            }

            // A type filter was asked for but no fider survived, so the result is the "-2" marker.
            if (TT == "-1" & inTypeM != "-1" & TT3 != "-1")
            {
                TT = "-2";
            }

            if (TT == "-1" & inTypeM != "-1" & TT3 == "-1")
            {
                TT = "-2";
            }

            // Only the poll filter applies, so its list is the result.
            if (TT == "-1" & inTypeM == "-1" & TT3 != "-1")
            {
                TT = TT3;
            }

            // A poll filter that found no fiders gives "-2" whatever the type filter found.
            if (inTypePoll != -1 & TT3 == "-1")
            {
                TT = "-2";
            }

            // Result is "-1" when no filter applies, "-2" when a filter matched nothing, or "-1"
            // followed by the matching fider ids.
            return TT;
        }

        #endregion
    }
}
