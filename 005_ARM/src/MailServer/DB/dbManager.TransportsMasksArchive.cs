/*
 * Reads and writes mail-transport settings, maps meter directions and quadrants through per-fider
 * or per-task masks, builds daily AUTOREAD rows for a task's fiders, and stores each sent file in
 * the ms_archive table. Transport records go through getTransportRecord and TranspportUpdate,
 * while getFiderDataAUTOREAD relies on MaskDirection, MaskQuadrant and IsDrQdUsed to choose and
 * recode the direction rows it returns. SaveToArchive copies unusual files into a log subfolder,
 * inserts one ms_archive row per session id, and can then run a further request carried by the
 * processing result. The other methods handle archive deletion, last-transfer timestamps,
 * data-completeness percentages and the stored mailer status row; they all share the dm, dmStatus
 * and dbSet members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using ARM.UI;

namespace MailServer.DB
{
  partial class dbManager
  {
    /// <summary>
    /// Looks up one transport by id through getTransportBy and returns the first record. A null
    /// list yields a default STransportInfo, so callers get a value instead of null.
    /// </summary>
    public STransportInfo getTransportRecord(int TransportID)
    {
      ArrayList arr = getTransportBy(String.Format(
        "idtransport = {0}",
        TransportID
      ));

      if (arr != null)
      {
        return (STransportInfo)arr[0];
      }
      else
      {
        return new STransportInfo();
      }
    }

    /// <summary>
    /// Adds a new ms_transport row whose id is one more than the current maximum, with
    /// connection_finish set to '23:59'. Every other column is left to its database default until
    /// TranspportUpdate fills it in.
    /// </summary>
    public bool TranspportAccept()
    {
      string strSQL = "insert into ms_transport (idtransport, connection_finish) values ({0}, '23:59')";
      return dm.ExecCommand(strSQL, dm.GetNumber("select max(idtransport) from ms_transport") + 1);
    }

    /// <summary>
    /// Shows a warning when tasks in ms_tasks still reference the transport, then deletes the row
    /// whatever the task count was.
    /// </summary>
    public bool TransportRemove(int inTranspportID)
    {
      if (dm.GetNumber("select count(idtransport) from ms_tasks where idtransport = {0}", inTranspportID) > 0)
      {
        MessageBox.Show(CommonResource.msgAttTaskStop, CommonResource.mAttention, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
      string strSQL = "delete from ms_transport where idtransport = {0}";
      return dm.ExecCommand(strSQL, inTranspportID);
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a '...' SQL literal. Null passes through as
    /// null.
    /// </summary>
    private static string EscapeSqlString(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Writes every editable field of a transport back to its ms_transport row, matched on
    /// idtransport.
    /// </summary>
    public bool TranspportUpdate(STransportInfo inTransportData)
    {
      // Direction is stored as one character: 'O' for SENDING, 'I' for RECEIVING, and a space for
      // any other value.
      char dir = ' ';
      if (inTransportData.direction == TransferDirections.SENDING)
      {
        dir = 'O';
      }
      else if (inTransportData.direction == TransferDirections.RECEIVING)
      {
        dir = 'I';
      }
      // Builds the combine_bitmap value one option at a time. Weights 1, 2 and 4 record which
      // transport type is selected, and each weight from 8 to 2048 records one boolean flag.
      int cb_options = 0;
      cb_options = SetCBValue(cb_options, 1, inTransportData.transportType == TransportType.ByEmail); // "email"
      cb_options = SetCBValue(cb_options, 2, inTransportData.transportType == TransportType.ByUPPD); // "uppd"
      cb_options = SetCBValue(cb_options, 4, inTransportData.transportType == TransportType.ByFTP); // "ftp"
      cb_options = SetCBValue(cb_options, 8, inTransportData.email_pop3_smtp_same_password);
      cb_options = SetCBValue(cb_options, 16, inTransportData.email_smtp_ssl);
      cb_options = SetCBValue(cb_options, 32, inTransportData.email_proxy_enable);
      cb_options = SetCBValue(cb_options, 64, inTransportData.email_inbody);
      cb_options = SetCBValue(cb_options, 128, inTransportData.continuously);
      cb_options = SetCBValue(cb_options, 256, inTransportData.email_pop3_ssl);
      cb_options = SetCBValue(cb_options, 512, inTransportData.email_old_sending_type);
      cb_options = SetCBValue(cb_options, 1024, inTransportData.email_UUEncode);
      cb_options = SetCBValue(cb_options, 2048, inTransportData.send_permanently);
      // Placeholders are not in argument order: savefile_typeftp takes {32}, the last argument,
      // and idtransport for the where clause takes {31}.
      string strSQL = "update ms_transport set " +
                      "transportname = '{0}', " +
                      "email_sender = '{1}', " +
                      "uppd_server_addr = '{2}', " +
                      "uppd_server_port = {3}, " +
                      "uppd_user = '{4}', " +
                      "uppd_password = '{5}', " +
                      "savefile_path = '{6}', " +
                      "savefile_typeftp = '{32}', " +
                      "email_pop3_addres = '{7}', " +
                      "email_pop3_port = {8}, " +
                      "email_pop3_login = '{9}', " +
                      "email_pop3_passwd = '{10}', " +
                      "email_smtp_addres = '{11}', " +
                      "email_smtp_port = {12}, " +
                      "email_smtp_login = '{13}', " +
                      "email_smtp_passwd = '{14}', " +
                      "email_smtp_ad_domen = '{15}', " +
                      "email_proxy_addr = '{16}', " +
                      "email_proxy_port = {17}, " +
                      "email_proxy_login = '{18}', " +
                      "email_proxy_passwd = '{19}', " +
                      "inbox = '{20}', " +
                      "outbox = '{21}'," +
                      "periodity = {22}, " +
                      "week_schedule = {23}, " +
                      "retry_number = {24}, " +
                      "connection_start = '{25}', " +
                      "connection_finish = '{26}', " +
                      "direction = '{27}', " +
                      "email_smtp_auth_type = {28}, " +
                      "combine_bitmap = {29}, " +
                      "email_codepage = {30} " +
                      "where idtransport = {31}";
      // On PostgreSQL the path fields have their backslashes doubled before quoting. The POP3
      // address is stored as type, colon, address, so it has to be split again when read back.
      return dm.ExecCommand(strSQL,
               EscapeSqlString(inTransportData.transportname),
               EscapeSqlString(inTransportData.email_sender),
               EscapeSqlString(inTransportData.uppd_server_addr),
               inTransportData.uppd_server_port,
               EscapeSqlString(inTransportData.uppd_user),
               inTransportData.uppd_password.Replace("'", "''"),
               EscapeSqlString(ARM.Config.Instance.DB_TYPE == "PG" ? inTransportData.savefile_path.Replace(@"\", @"\\") : inTransportData.savefile_path),
               EscapeSqlString(inTransportData.email_pop3_type + ":" + inTransportData.email_pop3_addres),
               inTransportData.email_pop3_port,
               EscapeSqlString(inTransportData.email_pop3_login),
               inTransportData.email_pop3_passwd.Replace("'", "''"),
               EscapeSqlString(inTransportData.email_smtp_addres),
               inTransportData.email_smtp_port,
               EscapeSqlString(inTransportData.email_smtp_login),
               inTransportData.email_smtp_passwd.Replace("'", "''"),
               EscapeSqlString(inTransportData.email_smtp_ad_domen),
               EscapeSqlString(inTransportData.email_proxy_addr),
               inTransportData.email_proxy_port,
               EscapeSqlString(inTransportData.email_proxy_login),
               EscapeSqlString(inTransportData.email_proxy_passwd),
               EscapeSqlString(ARM.Config.Instance.DB_TYPE == "PG" ? inTransportData.inbox.Replace(@"\", @"\\") : inTransportData.inbox),
               EscapeSqlString(ARM.Config.Instance.DB_TYPE == "PG" ? inTransportData.outbox.Replace(@"\", @"\\") : inTransportData.outbox),
               inTransportData.periodity,
               inTransportData.week_schedule,
               inTransportData.retry_number,
               inTransportData.ConnectionPeriodStart,
               inTransportData.ConnectionPeriodFinish,
               dir,
               inTransportData.email_smtp_auth_type,
               cb_options,
               inTransportData.email_codepage,
               inTransportData.idtransport,
               (int)inTransportData.savefile_TypeFTP
             );
    }

    /// <summary>
    /// Replaces a direction code with the value the mask assigns to it: 1 becomes DrAPlus, 2
    /// DrAMinus, 3 DrRPlus and 4 DrRMinus. Codes -1 to -4 pass through unchanged. Any other code
    /// returns false and leaves inoutDr as it was.
    /// </summary>
    public bool MaskDirection(DirectionMask inMask, ref int inoutDr)
    {
      int dr = 0;
      switch (inoutDr)
      {
        case 1: dr = inMask.DrAPlus; break;
        case 2: dr = inMask.DrAMinus; break;
        case 3: dr = inMask.DrRPlus; break;
        case 4: dr = inMask.DrRMinus; break;
        case -4:
        case -3:
        case -2:
        case -1: dr = inoutDr; break;
        default: return false;
      }
      inoutDr = dr;
      // A mask entry of 0 means the direction is switched off. inoutDr is still overwritten with
      // 0, and false is returned.
      return !(dr == 0);
    }

    /// <summary>
    /// Quadrant counterpart of MaskDirection: -1 to -4 are replaced by ROne to RFour. Any other
    /// code returns false and leaves the value untouched; a zero mask entry writes 0 and returns
    /// false.
    /// </summary>
    public bool MaskQuadrant(SQuadrant inQuadrant, ref int inoutQuadrant)
    {
      int quadrant;
      switch (inoutQuadrant)
      {
        case -1: quadrant = inQuadrant.ROne; break;
        case -2: quadrant = inQuadrant.RTwo; break;
        case -3: quadrant = inQuadrant.RThree; break;
        case -4: quadrant = inQuadrant.RFour; break;
        default: return false;
      }
      inoutQuadrant = quadrant;
      return !(quadrant == 0);
    }

    /// <summary>
    /// Reverses MaskDirection, turning a masked value back into code 1 to 4. The checks run in
    /// order, so if two mask entries hold the same value the earlier code wins. No match returns
    /// false and leaves inoutDr unchanged.
    /// </summary>
    public bool UnMaskDirection(DirectionMask inMask, ref int inoutDr)
    {
      if (inMask.DrAPlus == inoutDr)
      {
        inoutDr = 1;
        return true;
      }
      if (inMask.DrAMinus == inoutDr)
      {
        inoutDr = 2;
        return true;
      }
      if (inMask.DrRPlus == inoutDr)
      {
        inoutDr = 3;
        return true;
      }
      if (inMask.DrRMinus == inoutDr)
      {
        inoutDr = 4;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Reverses MaskQuadrant, turning a masked value back into -1 to -4 with the same first-match
    /// rule. No match returns false.
    /// </summary>
    public bool UnMaskQuadrant(SQuadrant inQuadrant, ref int inoutQuadrant)
    {
      if (inQuadrant.ROne == inoutQuadrant)
      {
        inoutQuadrant = -1;
        return true;
      }
      if (inQuadrant.RTwo == inoutQuadrant)
      {
        inoutQuadrant = -2;
        return true;
      }
      if (inQuadrant.RThree == inoutQuadrant)
      {
        inoutQuadrant = -3;
        return true;
      }
      if (inQuadrant.RFour == inoutQuadrant)
      {
        inoutQuadrant = -4;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Decides whether a direction or quadrant code should be output for a fider on a date. A
    /// positive code must map to a non-zero mask value and also be present on the meter; a zero or
    /// negative code is judged only by MaskQuadrant.
    /// </summary>
    private bool IsDrQdUsed(int IdFider, DateTime inDate, DirectionMask inMask, SQuadrant inQuadrant, int inDrQd)
    {
      int dr;
      bool result;
      if (inDrQd > 0)
      {
        dr = inDrQd;
        result = MaskDirection(inMask, ref dr);
      }
      else
      {
        dr = inDrQd;
        result = MaskQuadrant(inQuadrant, ref dr);
        return result;
      }

      // drmeter is a bitmap of the directions the meter supports for this fider and date: bit 1
      // covers code 1, bit 2 code 2, bit 4 code 3 and bit 8 code 4.
      int AvailableDirections = dm.GetNumber(
        "select drmeter from t_schet where idschet = {2}fGetidSchet({0}, {1})", 
        IdFider, 
        MainVar.StrToDateFormat(inDate.ToString(MainVar.cDT)),
        MainVar.FuncPrefix
      );

      // Returns the mask result only when the code's bit is set. For example, with drmeter = 5
      // (bits 1 and 4), codes 1 and 3 can pass, while 2, 4 and any code above 4 return false.
      if (((AvailableDirections & 1) != 0) && (inDrQd == 1)) return result;
      if (((AvailableDirections & 2) != 0) && (inDrQd == 2)) return result;
      if (((AvailableDirections & 4) != 0) && (inDrQd == 3)) return result;
      if (((AvailableDirections & 8) != 0) && (inDrQd == 4)) return result;

            return false;
    }

    public List<fiders_AUTOREAD_info> getFiderDataAUTOREAD(DateTime date, MailTaskRecord task, bool ShowEmptyDailyData)
    {
      return getFiderDataAUTOREAD(date, task, ShowEmptyDailyData, new List<string>());
    }
    /// <summary>
    /// Builds one row per direction and quadrant for each fider of the task, taken from d_AUTOREAD
    /// for the day after date. Returns null when task.IDTask is 0.
    /// </summary>
    public List<fiders_AUTOREAD_info> getFiderDataAUTOREAD(DateTime date, MailTaskRecord task, bool ShowEmptyDailyData, List<string> addParams)
    {
      var fid = new List<fiders_AUTOREAD_info>();

      if (task.IDTask != 0)
      {
        var fiders = this.getFidersInfoByTask(task.IDTask, date);

        foreach (var f in fiders)
        {
                    var F = f;
                    // The ORDER BY key equals Dr for positive values and |Dr - 100| for negative
                    // ones. Dr = -1 gives 101 and -2 gives 102, so rows come back as 1, 2, 3, 4,
                    // -1, -2, -3, -4, the same order the loop below walks.
                    dmExecQry(
            dbSet,
            "d_AUTOREAD",
            "SELECT auto.idFiders,DT,Coalesce(Zn1,-1) as Zn1, Coalesce(Zn2,-1) as Zn2, Coalesce(Zn3,-1) as Zn3, Coalesce(Zn4,-1) as Zn4,Dr,schet.serial "
                        + "FROM d_AUTOREAD auto, t_schet schet WHERE auto.idFiders={0} and DT= {1} and schet.idSchet = "+MainVar.FuncPrefix + "fGetidSchet(auto.idFiders, auto.DT) ORDER BY abs(Dr - 100*((abs(Dr)-Dr)/(-2*Dr)))",
            F.FiderId,
            MainVar.StrToDateFormat(date.AddDays(1).ToString(MainVar.cDT))
          );
          var d_AUTOREAD = dbSet.Tables["d_AUTOREAD"];
          var d_AUTOREAD_rows = d_AUTOREAD.Rows;
          // row_cou is a cursor into the sorted rows. It advances only when a row's Dr matches the
          // current slot, so a missing direction leaves its row waiting for the next slot.
          int row_cou = 0;
          // Calculated fiders walk their own Drs list. All other fiders walk slots 1 to 8, where
          // 1-4 are directions and 5-8 become quadrants -1 to -4, for example 6 gives 4 - 6 = -2.
          foreach (var dr_dir in F.FiderType == MainVar.FiderAccTypes.Calculated ? F.Drs : new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8 })
          {
            var fiderInfo = new fiders_AUTOREAD_info(-1);
            fiderInfo.idFider = F.CodeInMaket;
            fiderInfo.FiderName = F.FiderName;
            fiderInfo.idFid = F.FiderId;
            fiderInfo.DT = date.AddDays(1);
            fiderInfo.SerialNumber = F.Serial;
            fiderInfo.SerialBilNumber = F.SerialBil;
            fiderInfo.dr = (dr_dir < 5) ? dr_dir : (4 - dr_dir);
            fiderInfo.sortNum = F.sortNum;
            fiderInfo.UseSufix = F.UseSufix;
            if (row_cou < d_AUTOREAD_rows.Count)
            {
              var row = d_AUTOREAD_rows[row_cou];
              var dr_dr = Convert.ToInt32(row["Dr"].ToString());

              // On a match, Zn1 decides the integrity: a negative value, which is what Coalesce
              // gives for a null column, marks the data absent, and anything else is kept as data.
              // A slot with no matching row is marked absent with 0 percent. A slot past the last
              // row keeps whatever the constructor set.
              if (dr_dr == fiderInfo.dr)
              {
                if (!(row["zn1"] is DBNull))
                {
                  var r1 = Double.Parse(row["zn1"].ToString());
                  if (r1 < 0)
                  {
                    fiderInfo.DataIntegrity.DataPercentage = 100.0;
                    fiderInfo.DataIntegrity.ReturnCode = eMaketReturnCode.DataAbsent;
                  }
                  else
                  {
                    fiderInfo.Zn1 = r1;
                    fiderInfo.DataIntegrity.ReturnCode = eMaketReturnCode.DataOk;
                    fiderInfo.DataIntegrity.DataPercentage = 100.0;
                  }
                }
                else
                {
                  fiderInfo.DataIntegrity.ReturnCode = eMaketReturnCode.DataError;
                }
                if (!(row["zn2"] is DBNull))
                {
                  fiderInfo.Zn2 = Double.Parse(row["zn2"].ToString());
                }
                if (!(row["zn3"] is DBNull))
                {
                  fiderInfo.Zn3 = Double.Parse(row["zn3"].ToString());
                }
                if (!(row["zn4"] is DBNull))
                {
                  fiderInfo.Zn4 = Double.Parse(row["zn4"].ToString());
                }
                                row_cou++;
              }
              else
              {
                fiderInfo.DataIntegrity.DataPercentage = 0.0;
                fiderInfo.DataIntegrity.ReturnCode = eMaketReturnCode.DataAbsent;
              }
            }
            // Grouping is copied from the fider so that adding the Dr and body keys does not
            // change the fider's own dictionary.
            fiderInfo.Grouping = new Dictionary<string, int>(F.Grouping);
            fiderInfo.Grouping.Add("Dr", fiderInfo.dr);
            fiderInfo.Grouping.Add("body", 0);
                        // Extra parameters are built from the fider's grouping values with the Dr,
                        // Gr, body and Dt keys left out.
                        fiderInfo.AddParams = GetAddFiderParams(f.Grouping.Keys, addParams, f.Grouping.Where(g => g.Key != "Dr" && g.Key != "Gr" && g.Key != "body" && g.Key != "Dt").Select(g => g.Value), date);

                        // For calculated fiders only the dr == 1 entries go on. Other fiders must
                        // pass IsDrQdUsed and then have fiderInfo.dr replaced by its masked value.
                        if (F.FiderType != MainVar.FiderAccTypes.Calculated || fiderInfo.dr == 1)
                        {
                            // A fider's own mask is used when any of its four entries is non-zero;
                            // otherwise the task's mask applies. Quadrants are chosen the same
                            // way.
                            var F_drMask = (new List<int>(){ F.DrMask.DrAPlus, F.DrMask.DrAMinus, F.DrMask.DrRPlus, F.DrMask.DrRMinus }).Any(d => d != 0) ? F.DrMask : task.DrMask;
                            var F_Quadrant = (new List<int>() { F.Quadrant.ROne, F.Quadrant.RTwo, F.Quadrant.RThree, F.Quadrant.RFour }).Any(q => q != 0) ? F.Quadrant : task.Quadrant;
                            if (F.FiderType == MainVar.FiderAccTypes.Calculated || IsDrQdUsed(F.FiderId, date, F_drMask, F_Quadrant, fiderInfo.dr))
                            {
                                if (fiderInfo.dr > 0)
                                {
                                    if (F.FiderType == MainVar.FiderAccTypes.Calculated || MaskDirection(F_drMask, ref fiderInfo.dr))
                                    {
                                        fid.Add(fiderInfo);
                                    }
                                }
                                else
                                {
                                    if (MaskQuadrant(F_Quadrant, ref fiderInfo.dr))
                                    {
                                        fid.Add(fiderInfo);
                                    }
                                }
                            }
                        }
          }
        }

        // Sorting happens after masking, so dr in the sort key is the masked value rather than the
        // loop code.
        return fid.OrderBy(a => a.sortNum).ThenBy(b => b.idFider).ThenBy(c => c.dr).ToList();
      }
      return null;
    }

    /// <summary>
    /// Creates the shared dbManager on the first call and returns that same object on every later
    /// call.
    /// </summary>
    public static dbManager newInstance()
    {
      if (instance == null)
      {
        instance = new dbManager();
      }
      return instance;
    }

    public int GetMaxTransportIndex()
    {
      return dm.GetMaxInt("idtransport", "ms_transport");
    }

    /// <summary>
    /// The Read/Write pairs below store the last successful or failed transfer time. Values are
    /// written through MainVar.DateToDateTimeFormat and read back with dm.GetDateTime.
    /// </summary>
    public DateTime ReadLST_Transport(int TransportID)
    {
      return dm.GetDateTime("select lastsuccesstransfer from ms_transport where idtransport = {0}", TransportID);
    }

    public void WriteLST_Transport(int TransportID, DateTime inLastSuccessTransfer)
    {
      string strSQL = "update ms_transport set lastsuccesstransfer = {0} where idtransport = {1}";
      dm.ExecCommand(strSQL, MainVar.DateToDateTimeFormat(inLastSuccessTransfer), TransportID);
      return;
    }

    public DateTime ReadLWT_Transport(int TransportID)
    {
      return dm.GetDateTime("select lastwrongtransfer from ms_transport where idtransport = {0}", TransportID);
    }

    public void WriteLWT_Transport(int TransportID, DateTime inLastWrongTransfer)
    {
      string strSQL = "update ms_transport set lastwrongtransfer = {0} where idtransport = {1}";
      dm.ExecCommand(strSQL, MainVar.DateToDateTimeFormat(inLastWrongTransfer), TransportID);
      return;
    }

    public void WriteLST_Task(int inTaskID, DateTime inLastSuccessTransfer)
    {
      string strSQL = "update ms_tasks set lastsuccesstransfer = {0} where idtask = {1}";
      dm.ExecCommand(strSQL, MainVar.DateToDateTimeFormat(inLastSuccessTransfer), inTaskID);
      return;
    }

    public DateTime ReadLST_Task(int inTaskID)
    {
      return dm.GetDateTime("select lastsuccesstransfer from ms_tasks where idtask = {0}", inTaskID);
    }

    /// <summary>
    /// Archives one processed file and records it in ms_archive under inSessionId. outArchFileName
    /// returns the archived copy's path; it is empty when no copy was needed and is FileLink1 when
    /// the file does not exist.
    /// </summary>
    public bool SaveToArchive(int idTask, int inSessionId, string FileLink1, DateTime dtData, bool isManual, SMaketProcessingResult inMaketResult, bool isTransportOk, ref string outArchFileName)
    {
      string arcDir  = Config.Instance.logDir + "\\Arc\\";
      int transportId = Program.dbManager.getTransportByTaskId(idTask);

      outArchFileName = FileLink1;
      string fileContent = "";

      if (File.Exists(FileLink1))
      {
        try
        {
          //чтение содержимого файла
          fileContent = File.ReadAllText(FileLink1, System.Text.Encoding.GetEncoding(1251));
        }
        catch (Exception e)
        {
          WWErrors.ToConsole(1, transportId, CommonResource.errReadFile, FileLink1, e.Message);
        }

        //перемещение файла
        outArchFileName = arcDir + Path.GetFileName(FileLink1) + "." + DateTime.Now.ToString("yyMMddHHmmss");

        try
        {
          if (!Directory.Exists(arcDir)) Directory.CreateDirectory(arcDir);

          // A file is copied to the archive only if its text holds control characters other than
          // tab, LF or CR. Its stored body is then replaced by the errFormatFile message.
          // Plain-text files are not copied, and their archive name is cleared.
          bool condition = fileContent.ToCharArray().Any(ch => ch < ' ' && ch != '\t' && ch != '\n' && ch != '\r');
          if (condition)
          {
            File.Copy(FileLink1, outArchFileName);
            fileContent = CommonResource.errFormatFile;
          }
          else
          {
                        outArchFileName = "";
          }
        }
        catch (Exception e)
        {
          WWErrors.ToConsole(1, transportId, CommonResource.errMoveFile, FileLink1, outArchFileName, e.Message);
          // If the first copy fails, retries use the file's creation time plus i seconds as the
          // timestamp, for i from 1 to 39, and stop at the first copy that succeeds.
          int i = 1;
          do
          {
            outArchFileName = arcDir + Path.GetFileName(FileLink1) + "." + File.GetCreationTime(FileLink1).AddSeconds(i).ToString("yyMMddHHmmss");

            WWErrors.ToConsole(1, transportId, CommonResource.logMoveFile, FileLink1, outArchFileName);
            try
            {
              File.Copy(FileLink1, outArchFileName);
              break;
            }
            catch (Exception e1)
            {
              WWErrors.ToConsole(1, transportId, CommonResource.errMoveFile2, FileLink1, outArchFileName, e1.Message);
              i++;
            }
          } while (i < 40);
        }
      }

      //занесение в таблицу ms_archive
      string result = SMaketProcessingResult.Serialize(inMaketResult) + " " + CommonResource.colTrans + " :" + (isTransportOk ? "Ok" : CommonResource.cError);
      // The result text is cut to 50 characters, for example to fit the result column.
      if (result.Length > 50) result = result.Substring(0, 50);

      // A session id that is already in ms_archive is not inserted again. Both the new values and
      // the existing row are logged, and false is returned.
      int count = dm.GetNumber("select count(*) from ms_Archive where idArc = {0}", inSessionId);
      if (count > 0)
      {
        WWErrors.ToConsole(1, transportId, CommonResource.errArcRecAdd, inSessionId);

        WWErrors.ToConsole(1, transportId, "       " + CommonResource.logAddRec + ": {0},{1},{2},'{3}',{4},{5},'{6}'",
          inSessionId,
          DateTime.Now,
          idTask,
          outArchFileName,
          dtData,
          (isManual) ? 1 : 0,
          result
        );

        DataTable tbl;

        dmStatusExecQry(dbSet, "ExistedArchiveRow", "select * from ms_archive where idarc = {0}", inSessionId);
        tbl = dbSet.Tables["ExistedArchiveRow"];

        DataRowCollection irows = tbl.Rows;

        if (irows.Count > 0)
        {
          WWErrors.ToConsole(1, transportId,   "       " + CommonResource.logExistRec + ": {0},{1},{2},'{3}',{4},{5},'{6}',{7}",
            irows[0]["idarc"].ToString(),
            irows[0]["dt"].ToString(),
            irows[0]["idtask"].ToString(),
            irows[0]["filelink"].ToString(),
            irows[0]["dtdata"].ToString(),
            irows[0]["ismanual"].ToString(),
            irows[0]["result"].ToString(),
            irows[0]["isdel"].ToString()
          );
        }

        return false;
      }
      else
      {
        // On MS SQL a body longer than 8000 characters is cut to its first 7999.
        if (Config.Instance.DB_TYPE == "MS" && fileContent.Length > 8000)
        {
          fileContent = fileContent.Substring(0, 7999);
        }

        bool b = dm.ExecCommand("INSERT INTO ms_archive (idarc, dt, idtask, filelink, dtdata, ismanual, result, maketbody, transportref) " +
                                 "values ({0}, {1}, {2}, '{3}', {4}, {5}, '{6}', '{7}', {8})",
          inSessionId,
          MainVar.DateToDateTimeFormat(DateTime.Now),
          idTask,
          EscapeSqlString(Config.Instance.DB_TYPE == "PG" ? outArchFileName.Replace(@"\", @"\\") : outArchFileName),
          MainVar.DateToDateFormat(dtData),
          (isManual) ? 1 : 0,
          EscapeSqlString(result),
          EscapeSqlString(fileContent),
          transportId
        );

        try
        {
          // The extra request from the processing result runs only after the insert succeeded,
          // when the request is non-empty and isUseMsArchiveData allows it. Its failure is logged
          // and does not change the return value.
          if (b && inMaketResult.DataArchiveRequest != null && inMaketResult.DataArchiveRequest != string.Empty && isUseMsArchiveData())
          {
                        if (!dm.ExecCommand(inMaketResult.DataArchiveRequest))
                        {
                            WWErrors.ToConsole(1, transportId, CommonResource.errArcRecSave + " " + inMaketResult.DataArchiveRequest);
                        }
          }
        }
        catch (Exception e)
        {
          WWErrors.ToConsole(1, transportId, CommonResource.logArcRecSave + " " + e);
        }
        
        return b;
      }
    }

    /// <summary>
    /// Soft delete: the row is only flagged isDel=1, and ClearArchive removes it later.
    /// </summary>
    public bool DelFromArchive(int idArc)
    {
      WWErrors.ToConsole(2, 0, CommonResource.logDelArcRec, idArc);
      return dm.ExecCommand("update ms_Archive set isDel=1 where idArc={0}", idArc);
    }

    /// <summary>
    /// Hard-deletes every archive row of the task, whatever its isDel flag.
    /// </summary>
    public bool DelFromArchiveByTaskID(int idTask)
    {
      WWErrors.ToConsole(2, Program.dbManager.getTransportByTaskId(idTask), CommonResource.logDelArcRecTask, idTask);
      return dm.ExecCommand("delete from ms_Archive where idTask={0}", idTask);
    }

    /// <summary>
    /// Physically removes every row whose isDel flag is 1 or higher.
    /// </summary>
    public bool ClearArchive()
    {
      WWErrors.ToConsole(2, 0, CommonResource.logArcClear);
      return dm.ExecCommand("delete from ms_Archive where isDel>=1");
    }

    public bool DelFromArchiveReally(int idArc)
    {
      WWErrors.ToConsole(2, 0, CommonResource.logDelArcRec + "(really)", idArc);
      return dm.ExecCommand("delete from ms_Archive where idArc={0}", idArc);
    }

    /// <summary>
    /// Fills the placeholders in sql with param, then runs it with a 120-second timeout. Any
    /// exception returns null; otherwise the caller owns the open reader and must dispose it.
    /// </summary>
    public IDataReader GetTable(string sql, params string[] param)
    {
      IDbCommand command = DM.getNewDbCommand(string.Format(sql, param), dm.DBCon);

      command.CommandTimeout = 120;
      try
      {
        IDataReader tbl = command.ExecuteReader();
        return tbl;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Maps a maket name to its idmaket. SetMaketType below does the reverse and returns an empty
    /// string when the id is not found.
    /// </summary>
    public static int GetMaketType(string inCBItem)
    {
      return dm.GetNumber("select idmaket from ms_maket where MaketName = '{0}'", EscapeSqlString(inCBItem));
    }


    public static string SetMaketType(int inMaketType)
    {
      dmExecQry(dbSet, "ms_MaketNameSet", "select maketname from ms_maket where idmaket = {0}", inMaketType);

      var tbl_dr = dbSet.Tables["ms_MaketNameSet"];
      var tbl_rows = tbl_dr.Rows;

      if (tbl_rows.Count != 0)
      {
        return (string)tbl_rows[0].ItemArray[0];
      }
      return "";
    }

    /// <summary>
    /// Changes the selected direction only for fider entries (subelement_type 'F') of the given
    /// task.
    /// </summary>
    public bool setSelectedDirection(int inTaskID, int inFiderID, int inDirection)
    {
      return dm.ExecCommand("update ms_mailfiders set direction = {2} where idtask = {0} and subelement_type = 'F' and subelement_id = {1}"
        , inTaskID, inFiderID, inDirection);
    }

    /// <summary>
    /// Turns a count of received values into a completeness percentage, adjusting the expected
    /// count on daylight-saving change days. For example, 24 expected and 25 received on a
    /// SummerToWinter day gives 25 / 25 = 100 percent.
    /// </summary>
    public SMaketProcessingResult DataIntegrutyCheck(int inAwaitingDataLength, int inRealDataLength, DateTime inDate)
    {
      EDayLightSavingType dss = DayLightSavingTime.GetDayLightSavingTime(inDate, ARM.Config.Instance.IsUseDaylightSavingTime);

      int addData = inAwaitingDataLength;
      SMaketProcessingResult R = new SMaketProcessingResult(0);
      // An expected length of 24 is treated as daily data and shifts by one value on change days.
      // Any other length shifts by two, so 48 expected becomes 46 on a WinterToSummer day.
      bool DailyMaket = inAwaitingDataLength == 24;
      if (dss == EDayLightSavingType.SummerToWinter)
      {
        if (DailyMaket)
        {
          addData = addData + 1;
        }
        else
        {
          addData = addData + 2;
        }
      }
      if (dss == EDayLightSavingType.WinterToSummer)
      {
        if (DailyMaket)
        {
          addData = addData - 1;
        }
        else
        {
          addData = addData - 2;
        }
      }

      R.DataPercentage = (double)inRealDataLength / (double)addData * 100.0;
      R.ReturnCodeParse();
      return R;
    }

    /// <summary>
    /// Averages the percentages of several results. Any DataError wins; otherwise 0 gives
    /// DataAbsent, exactly 100 gives DataOk, and anything else gives DataNotFull. For example, 100
    /// and 50 average to 75, which gives DataNotFull. An empty array returns the default result
    /// unchanged.
    /// </summary>
    public SMaketProcessingResult MPRConsolidation(SMaketProcessingResult[] inDataPercentage)
    {
      SMaketProcessingResult R = new SMaketProcessingResult(0);
      bool dataError = false;
      if (inDataPercentage.Length > 0)
      {
        foreach (SMaketProcessingResult D in inDataPercentage)
        {
          R.DataPercentage = R.DataPercentage + D.DataPercentage;
          dataError = dataError || D.ReturnCode == eMaketReturnCode.DataError;
        }
        R.DataPercentage = R.DataPercentage / (double)inDataPercentage.Length;
        if (dataError)
        {
          R.ReturnCode = eMaketReturnCode.DataError;
        }
        else
        {
          if (R.DataPercentage == 0.0)
          {
            R.ReturnCode = eMaketReturnCode.DataAbsent;
          }
          else
          {
            if (R.DataPercentage == 100.0)
            {
              R.ReturnCode = eMaketReturnCode.DataOk;
            }
            else
            {
              R.ReturnCode = eMaketReturnCode.DataNotFull;
            }
          }
        }
      }
      return R;
    }

    /// <summary>
    /// Records the latest non-deleted archive result together with the autosend and autostart
    /// settings in the t_sysparam row with idparam 1501 and paramname MAILERSTATE. The row is
    /// inserted on first use and updated after that, all through the dmStatus connection.
    /// </summary>
    public void SaveCurrentStatus()
    {
      dmStatusExecQry(dbSet, "LastArchiveRow", "select * from ms_archive where idarc in (select max(idarc) from ms_archive where isdel = 0)");
      DataTable tbl = dbSet.Tables["LastArchiveRow"];
      DataRowCollection irows = tbl.Rows;

      CMailerState MState = new CMailerState();

      if (irows.Count != 0)
      {
        MState.SetTaskResult(irows[0]["dt"].ToString(), irows[0]["result"].ToString());
      }
      MState.SetAutosend(Config.Instance.IsPressedBt_StartAuto);
      MState.SetAutostart(Config.Instance.autoStart);
      int paramExist = dmStatus.GetNumberNE("select count(*) from t_sysparam where idparam=1501 and paramtype=15 and paramname='MAILERSTATE'");
      if (paramExist == 0)
      {
        dmStatus.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1501, 15, 'MAILERSTATE', '{0}')", MState.Get(dmStatus.GetDBDateTime()));
      }
      else
      {
        dmStatus.ExecCommand("update t_sysparam set val='{0}' where idparam=1501 and paramtype=15 and paramname='MAILERSTATE'", MState.Get(dmStatus.GetDBDateTime()));
      }
    }

    /// <summary>
    /// Uses 1 January of the current year as the cutoff date and passes it, with the flag set to
    /// true, to CheckNPurgeArchive.
    /// </summary>
    public bool CheckNPurgeArchiveYearly(bool inNonCheckCondition)
    {
      DateTime pDateMin = DateTime.Now;
      pDateMin = new DateTime(pDateMin.Year, 1, 1);

      return CheckNPurgeArchive(inNonCheckCondition, pDateMin, true);
    }
  }
}
