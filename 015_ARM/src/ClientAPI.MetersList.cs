/*
 * Fetches the meter list from a remote API one page at a time and turns each returned record into
 * a cApiMeter. The paging offset lives in the shared cOffset field, which is reset here. The loop
 * keeps requesting pages while needDataRead says the last parsed response calls for more. For each
 * meter found, the logical name is also copied onto the matching entry in the shared Channels
 * collection.
 */
using ARM;
using ComponentFactory.Krypton.Toolkit;
using QualeTo;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Windows.Forms;

namespace ARM
{
public partial class ClientAPI
{
    /// <summary>
    /// whereStr is pasted inside the braces of the where clause, so it must already be valid filter
    /// text. When it is non-empty, every meter's Type is set to UNKNOWN.
    /// </summary>
    public List<cApiMeter> GetMetersList(string whereStr = "")
    {
        string answer = null;
        dynamic oData = null;
        // The placeholders OFFSET, LIMIT and WHERE are filled in by plain text replacement. With
        // an empty whereStr, the request contains 'where':{}.
        string query = "{\r\n 'filters': {\r\n 'offset':OFFSET,\r\n 'limit':LIMIT,\r\n 'order':'',\r\n 'where':{WHERE},\r\n 'fields':[\r\n 'serial_no',\r\n 'fw_version',\r\n 'created_on',\r\n 'is_active',\r\n 'meter_type_id',\r\n 'logical_device_name',\r\n 'last_data'\r\n ]\r\n }\r\n        }\r\n";
        cOffset = 0;
        List<cApiMeter> list = new List<cApiMeter>();
        do
        {
            // A failed request stops all paging, and the response text becomes the exception
            // message.
            if (!SendRequest(apiUrl, "meters/search", cPOST, query.Replace("OFFSET", cOffset.ToString()).Replace("LIMIT", cLimit.ToString()).Replace("WHERE", whereStr), out answer, false))
            {
                throw new Exception(answer);
            }

            try
            {
                oData = JsonConvert.DeserializeObject(answer);
            }
            catch
            {
                // Unparseable JSON is set to null here so that it ends in the "incorrect answer"
                // exception below.
                oData = null;
            }

            dynamic data = oData?["data"];
            if (data == null)
            {
                answer = "GetMetersList - incorrect answer";
                throw new Exception(answer);
            }

            foreach (dynamic item in data)
            {
                // Records with no serial number are skipped and do not appear in the result.
                if (item["serial_no"] == null)
                {
                    continue;
                }

                cApiMeter meter = new cApiMeter();
                // is_active is stored as 1 or 0 rather than as a bool.
                meter.Active = (short)(Convert.ToBoolean(item["is_active"]) ? 1 : 0);
                meter.Serial = Convert.ToUInt64(item["serial_no"]);
                meter.Name = Convert.ToString(item["logical_device_name"]);
                int TypeInt = -1;
                // meter_type_id is converted through its string form, so 7 or "7" both give 7. A
                // missing or non-numeric value falls through to UNKNOWN.
                if (string.IsNullOrEmpty(whereStr) && item["meter_type_id"] != null && int.TryParse(item["meter_type_id"].ToString(), out TypeInt))
                {
                    meter.Type = getMeterType(TypeInt);
                }
                else
                {
                    meter.Type = eMeterType2.UNKNOWN;
                }

                // GAMA300 meters get a 30 interval and all other types get 60, including UNKNOWN.
                meter.Interval = (short)((meter.Type != eMeterType2.GAMA300) ? 60 : 30);
                meter.FW = Convert.ToString(item["fw_version"]);
                meter.DtStart = Convert.ToDateTime(item["created_on"]);
                dynamic lastData = item["last_data"];
                if (lastData != null)
                {
                    try
                    {
                        // Only the first element of last_data is read.
                        lastData = lastData[0];
                        meter.ParamList = new List<cParameter>();
                        meter.ParamList.Add(new cParameter
                        {
                            ParamKey = "lp",
                            ParamValue = Convert.ToString(lastData["load_profile"])
                        });
                        meter.ParamList.Add(new cParameter
                        {
                            ParamKey = "bp",
                            ParamValue = Convert.ToString(lastData["billing_profile"])
                        });
                        meter.ParamList.Add(new cParameter
                        {
                            ParamKey = "dp",
                            ParamValue = Convert.ToString(lastData["daily_profile"])
                        });
                        meter.ParamList.Add(new cParameter
                        {
                            ParamKey = "iv",
                            ParamValue = Convert.ToString(lastData["instant_values"])
                        });
                        meter.ParamList.Add(new cParameter
                        {
                            ParamKey = "ep",
                            ParamValue = Convert.ToString(lastData["energy_quality_profile"])
                        });
                        meter.ParamList.Add(new cParameter
                        {
                            ParamKey = "ap",
                            ParamValue = Convert.ToString(lastData["average_value_profile"])
                        });
                    }
                    catch
                    {
                    }
                }

                if (Channels != null)
                {
                    // If two channels share a serial, only the first one gets the name.
                    Channel channel = Channels.FirstOrDefault((Channel x) => x.serial == meter.Serial);
                    if (channel != null)
                    {
                        channel.ln = meter.Name;
                    }
                }

                list.Add(meter);
            }
        }
        while (needDataRead(oData));

        return list;
    }
}
}
