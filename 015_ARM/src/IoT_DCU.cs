/*
 * Reads hourly energy profiles for a group of meters through an HTTP data concentrator and stores
 * them as database records. HandShake must run first: it fills Channels from the database and sets
 * handshake, and LoadProfileData does nothing until handshake is true. For each channel that wants
 * profile data, LoadProfileData walks day by day from the last stored date up to today. Each day
 * it posts a JSON query through SendRequest, checks the reply's shape and that it came from the
 * right meter, and converts the rows into AddToData calls. Those calls go out through queryResult
 * and ExecSqls. The clock comes from the local machine, not the device.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace ARM
{
	public class IoT_DCU : MeterDevice
	{
		/// <summary>
		/// One meter behind the concentrator, built from one row of the query in LoadChannels; each
		/// need* flag is true unless the meter's extra-parameter row for that table sets it off.
		/// </summary>
		private class Channel
		{
			public int idSlaveFider;

			public int idSlaveMeter;

			public ulong serial;

			public byte type;

			public int drMeter;

			public int period;

			public bool needCur;

			public bool needAU;

			public bool needGR;

			public bool needGRPok;

			public bool needSOB;

			public bool needParam;
		}

		/// <summary>
		/// Host and port, with no scheme, used to build every request URL.
		/// </summary>
		private readonly string IPAddr;

		private readonly bool AutoAddMeters;

		/// <summary>
		/// Refilled from scratch by each LoadChannels call, in channel order.
		/// </summary>
		private ArrayList Channels;

		private bool first = true;

		/// <summary>
		/// One serializer is kept for all replies, and its length limit is raised in the
		/// constructor.
		/// </summary>
		private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

		public IoT_DCU(IDataReader myRead, Connect con)
			: base(myRead, con)
		{
			isNeedPortConnect = false;
			deviceType = 1;
			useTimeRequest = false;
			capt = "IoT_DCU " + myRead["serial"]?.ToString();
			IPAddr = myRead["ipadres"].ToString();
			// A stored port of "0" falls back to port 8080; any other value, including an empty
			// one, is appended as is.
			if (myRead["ipport"].ToString() == "0")
			{
				IPAddr += ":8080";
			}
			else
			{
				IPAddr = IPAddr + ":" + myRead["ipport"]?.ToString();
			}
			// Only an exact "1" turns auto-add on; a missing key or any other value leaves it
			// false.
			if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
			{
				AutoAddMeters = true;
			}
			// Raising the limit to int.MaxValue lets a full day of rows in one reply deserialize
			// instead of failing on size.
			serializer.MaxJsonLength = int.MaxValue;
		}

		/// <summary>
		/// Uses the invariant culture so the SQL text always has '.' as its decimal separator
		/// whatever the machine locale; for example 12,5 read as decimal becomes "12.5". Input that
		/// is not numeric throws.
		/// </summary>
		private static string SqlNumber(object value)
		{
			return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		private void LoadChannels()
		{
			// The list is replaced before the query, so after a failure it keeps only the rows
			// read up to that point.
			Channels = new ArrayList();
			try
			{
				// Each of the six left joins reads one flag table for this port; when a meter has
				// no row there, coalesce turns the flag on.
				string text = "select l.*, m.serial,  coalesce(m.callnum,0) as callnum,  m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, coalesce(p6.active, 1) as needGRPok, coalesce(p3.active, 1) as needSOB, coalesce(p4.active, 1) as needParam, coalesce(p5.active, 1) as needCur from t_FiderLink l, sp_grcom gr, t_schet m left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID + " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + PortID + " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + PortID + " left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= " + PortID + " left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport= " + PortID + " left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport= " + PortID + " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider;
				// With sub-devices given, only meters in that set are kept; otherwise every open
				// meter linked to this device is loaded.
				if (SubDevices != null && SubDevices.Count > 0)
				{
					text = text + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
				}
				text += " order by channel";
				if (useDump)
				{
					WWErrors.ToConsole(Properties.CommonResource.logCreateMeterList, this);
				}
				IDataReader dataReader = null;
				DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
				try
				{
					dataReader = SQLQuery.Select(text, DBToolKit.sqlConn, true);
					while (dataReader.Read())
					{
						Channel channel = new Channel();
						channel.idSlaveFider = int.Parse(dataReader["idSlave"].ToString());
						channel.idSlaveMeter = int.Parse(dataReader["idSchet"].ToString());
						channel.serial = ulong.Parse(dataReader["serial"].ToString());
						channel.type = byte.Parse(dataReader["idTypeSchet"].ToString());
						// A stored drmeter of "0" becomes 15; any other value must parse as an int
						// or the whole load stops.
						channel.drMeter = ((!(dataReader["drmeter"].ToString() == "0")) ? int.Parse(dataReader["drmeter"].ToString()) : 15);
						channel.period = int.Parse(dataReader["periodgr"].ToString());
						channel.needAU = (dataReader["needAU"].ToString() == "1");
						channel.needGR = (dataReader["needGR"].ToString() == "1");
						channel.needGRPok = (dataReader["needGRPok"].ToString() == "1");
						channel.needSOB = (dataReader["needSOB"].ToString() == "1");
						channel.needParam = (dataReader["needParam"].ToString() == "1");
						channel.needCur = (dataReader["needCur"].ToString() == "1");
						Channel value = channel;
						Channels.Add(value);
					}
					// The reader is closed here on success, and the finally block closes it only
					// if an exception skipped this step.
					dataReader.Close();
				}
				finally
				{
					if (dataReader != null && !dataReader.IsClosed)
					{
						dataReader.Close();
					}
				}
				if (Config.Instance.useDump_)
				{
					WWErrors.ToConsole(string.Format(Properties.CommonResource.logMeterSelected, Channels.Count), this);
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, so HandShake sees only a short or empty
				// Channels list.
				WWErrors.ToConsole(Properties.CommonResource.logErrorMeterListCreate, ex);
			}
		}

		private bool SendRequest(string ipAddr, string func, string bodyParam, out string result)
		{
			string text = $"http://{ipAddr}/{func}";
			try
			{
				if (useDump)
				{
					WWErrors.ToConsole("S-> " + text);
				}
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(text);
				// The same ReadTimeout limits both the connection and the stream reads.
				httpWebRequest.Timeout = (int)ReadTimeout;
				httpWebRequest.ReadWriteTimeout = (int)ReadTimeout;
				httpWebRequest.Method = "POST";
				// With an empty body no request stream is opened, so the POST goes out with no
				// content.
				if (!string.IsNullOrEmpty(bodyParam))
				{
					using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
					{
						streamWriter.Write(bodyParam);
						if (useDump)
						{
							WWErrors.ToConsole(bodyParam);
						}
					}
				}
				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream());
					result = streamReader.ReadToEnd();
				}
				return true;
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole(Capt + Properties.CommonResource.cReadError, ex);
				result = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// The repeat argument is not used; there is a single attempt.
		/// </summary>
		public override void HandShake(int repeat)
		{
			handshake = false;
			try
			{
				LoadChannels();
				// With no meters and auto-add off, the method stops at once.
				if (Channels.Count == 0 && !AutoAddMeters)
				{
					WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
					handshake = false;
					return;
				}
				handshake = true;
				// Even with auto-add on, an empty list still leaves handshake false, so profiles
				// are read only when at least one meter was loaded.
				if (Channels.Count == 0)
				{
					WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
					handshake = false;
				}
				else
				{
					first = false;
				}
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole(Capt + Properties.CommonResource.cConnectionError, ex);
			}
		}

		public override void Close()
		{
			try
			{
				WWErrors.ToConsole(Properties.CommonResource.logMeterClose.Trim() + " ", this);
			}
			catch
			{
			}
			finally
			{
				handshake = false;
			}
		}

		public override DateTime GetTime()
		{
			try
			{
				// Fails whenever there was no successful handshake; otherwise it returns the local
				// machine time.
				if (!handshake)
				{
					throw new Exception("");
				}
				return DateTime.Now;
			}
			catch (Exception ex)
			{
				throw WWErrors.CatchException(ex, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
			}
		}

		public override void SetTime(DateTime newTime)
		{
		}

		public override void LoadArchiveData()
		{
		}

		public override void LoadProfileData()
		{
			if (!handshake)
			{
				return;
			}
			try
			{
				foreach (Channel channel in Channels)
				{
					// Only channels whose profile flags are set are read; the loop over days is
					// per channel.
					if (channel.needGR || channel.needGRPok)
					{
						// Profile reading starts from the stored date returned here and covers
						// each day up to today.
						DateTime lastDataBillingV = GetLastDataBillingV2(channel.idSlaveMeter, -1);
						while (lastDataBillingV.Date <= DateTime.Today)
						{
							WWErrors.ToConsole(string.Format("SN-{0} : {1} {2}", channel.serial, Properties.CommonResource.logLoadProfileDataDays.TrimEnd(), lastDataBillingV.ToString(MainVar.cDT)));
							string result;
							// Replace is used instead of string.Format because the JSON braces
							// would be read as format items. The single quotes become double
							// quotes only after that. For example, serial 12345 on 2024-03-05
							// gives "uid":"00012345" and "date":"2024-03-05".
							string bodyParam = "{\r\n 'option':[\r\n   { 'fields': ['uid','date','hour','plusa','minusa','plusr','minusr'],\r\n     'where': {'date':'{0}','uid':'{1}'}\r\n   }\r\n          ]\r\n}".Replace("{0}", lastDataBillingV.Date.ToString("yyyy-MM-dd")).Replace("{1}", channel.serial.ToString().PadLeft(8, '0')).Replace('\'', '"');
							// A failed request ends this channel's loop without moving to the next
							// day, so the same day is tried again on the next call.
							if (!SendRequest(IPAddr, "gama", bodyParam, out result))
							{
								break;
							}
							if (useDump)
							{
								WWErrors.ToConsole(result);
							}
							List<string> list = new List<string>();
							try
							{
								Dictionary<string, object> dictionary = serializer.Deserialize<Dictionary<string, object>>(result);
								// The reply must have exactly the three keys read below: datalen,
								// filds and data.
								if (dictionary.Count != 3)
								{
									throw new Exception("Incorrect answer");
								}
								// The direct int cast needs datalen to deserialize as an integer;
								// any other type throws and is caught below.
								int dataLen = (int)dictionary["datalen"];
								if (dataLen <= 0)
								{
									WWErrors.ToConsole(Properties.CommonResource.cNoData);
									// The day moves forward here because continue skips the step
									// at the end of the loop.
									lastDataBillingV = lastDataBillingV.Date.AddDays(1.0);
									continue;
								}
								// Seven columns are expected, in the requested order: uid, date,
								// hour, plusa, minusa, plusr, minusr.
								int count = ((ArrayList)dictionary["filds"]).Count;
								if (count != 7)
								{
									throw new Exception("Incorrect fields count");
								}
								ArrayList obj = (ArrayList)dictionary["data"];
								if (obj.Count != dataLen)
								{
									throw new Exception("Incorrect data lenhgth");
								}
								for (int i = 0; i < dataLen; i++)
								{
									ArrayList arrayList = (ArrayList)obj[i];
									if (arrayList.Count != count)
									{
										throw new Exception("Incorrect data count");
									}
									// The uid is matched by suffix against the unpadded serial, so
									// "00012345" matches serial 12345.
									if (!arrayList[0].ToString().EndsWith(channel.serial.ToString()))
									{
										throw new Exception("Answer from another meter");
									}
									if (!DateTime.TryParseExact(arrayList[1].ToString() + " " + arrayList[2].ToString(), "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out DateTime rowTime))
									{
										throw new Exception("Incorrect date-time " + arrayList[1].ToString() + " " + arrayList[2].ToString());
									}
									// Rows earlier than the start time, or dated after today, are
									// skipped without error.
									if (!(rowTime < lastDataBillingV) && !(rowTime.Date > DateTime.Today))
									{
										// A midnight row also gives day records, with the
										// date-only format, code 8 and interval 0, one for each
										// non-empty energy column.
										if (rowTime.Hour == 0 && rowTime.Minute == 0)
										{
											if (arrayList[3].ToString() != "")
											{
												list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDT) + "'," + SqlNumber(arrayList[3]) + ",1,1,1,8,0,255,100,0"));
											}
											if (arrayList[4].ToString() != "")
											{
												list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDT) + "'," + SqlNumber(arrayList[4]) + ",1,1,2,8,0,255,100,0"));
											}
											if (arrayList[5].ToString() != "")
											{
												list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDT) + "'," + SqlNumber(arrayList[5]) + ",1,1,3,8,0,255,100,0"));
											}
											if (arrayList[6].ToString() != "")
											{
												list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDT) + "'," + SqlNumber(arrayList[6]) + ",1,1,4,8,0,255,100,0"));
											}
										}
										// The interval number counts from 1. For example, 13:30
										// with a 30-minute period gives 810/30+1 = 28, and 00:00
										// gives 1. A period of 0 would throw here and stop this
										// channel.
										int interval = (rowTime.Hour * 60 + rowTime.Minute) / channel.period + 1;
										if (arrayList[3].ToString() != "")
										{
											list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDTime) + "'," + SqlNumber(arrayList[3]) + ",1,1,1,30,0,255,100," + interval));
										}
										if (arrayList[4].ToString() != "")
										{
											list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDTime) + "'," + SqlNumber(arrayList[4]) + ",1,1,2,30,0,255,100," + interval));
										}
										if (arrayList[5].ToString() != "")
										{
											list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDTime) + "'," + SqlNumber(arrayList[5]) + ",1,1,3,30,0,255,100," + interval));
										}
										if (arrayList[6].ToString() != "")
										{
											list.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider.ToString() + ",'" + rowTime.ToString(MainVar.cDTime) + "'," + SqlNumber(arrayList[6]) + ",1,1,4,30,0,255,100," + interval));
										}
									}
								}
								// The day's rows are written in one batch, and GetGrPOK is set
								// only when something was stored.
								if (list.Count > 0)
								{
									queryResult = list.ToArray();
									ExecSqls();
									GetGrPOK = true;
								}
							}
							catch (Exception ex)
							{
								// Any check or parse error stops this channel and leaves the day
								// unchanged; the loop then goes on to the next channel.
								WWErrors.ToConsole("Get data exception: " + ex.Message);
								break;
							}
							// Later days start at midnight, so after the first day every row of
							// the day is taken.
							lastDataBillingV = lastDataBillingV.Date.AddDays(1.0);
						}
					}
				}
			}
			catch (Exception ex2)
			{
				// Errors outside the per-day handling, such as from reading the start date, end
				// the whole run and are rethrown wrapped with the device caption.
				string message = Capt + Properties.CommonResource.cReadProfileError;
				throw WWErrors.CatchException(ex2, true, true, message);
			}
		}

		public override void LoadEnergyParam()
		{
		}

		public override void LoadLogEventData()
		{
		}
	}
}
