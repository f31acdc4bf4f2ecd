/*
 * Holds the state of a bulk task spread over several DCUs: task metadata, per-DCU records, and the
 * cancellation source and task list for the per-DCU work. Setting done to true cancels that work
 * and drops the task list. A JSON helper retries failed parsing with a reader that accepts several
 * top-level values.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static ARM.ClientAPI;

namespace ARM
{
    public class cMassDCU
    {
        public int idDCU;
        public int? idOnDCU;
        public List<string> metersList;
        public string dcuError;
        public int progress;
    }

    public class cMassTask
    {
        public int id;
        public eTaskType tp;
        public string name;
        public string data;
        public ClientAPI.cApiObj viewObj;
        public DateTime startDate;
        public DateTime nextStart;
        public string error;
        public Dictionary<int, string> dcuError;

        private bool _done;
        public bool done
        {
            get => _done;
            set
            {
                _done = value;
                // Only a true value triggers teardown; setting false later does not restart
                // anything.
                if (_done)
                {
                    closeDCUProcess();
                }
            }
        }

        private void closeDCUProcess()
        {
            try
            {
                // Cancellation is requested before disposal so running tasks can see the token
                // first.
                cts?.Cancel();
                dcuTaskList?.ForEach(t => { t.Dispose(); });
                dcuTaskList?.Clear();
                dcuTaskList = null;
            }
            catch
            {
                dcuTaskList?.Clear();
                dcuTaskList = null;
            }
        }

        public bool useDump = false;
        public string eicList;
        public List<cMassDCU> dcuList;
        public DM dm;
        public Thread thread;
        public ecLogger logger;
        public updateProgressDelegate updateProgressFunc;
        public int? autoCheckInterval = null;

        // --- ХВОСТ для graceful shutdown ----
        public CancellationTokenSource cts;
        public List<Task> dcuTaskList;
    }

    public static class JsonFixer
    {
        public static T DeserializeSafe<T>(string json)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                using (var reader = new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(json)))
                {
                    // Lets the reader accept concatenated JSON values; the deserializer then reads
                    // only the first one.
                    reader.SupportMultipleContent = true;
                    var serializer = new Newtonsoft.Json.JsonSerializer();
                    return serializer.Deserialize<T>(reader);
                }
            }
        }
    }

    public partial class ClientAPI
    {
        public enum Operation
        {
            None,
            /// <summary>
            /// An alias that shares the value of None, so both compare equal.
            /// </summary>
            NoOperation = None,
            Create,
            Update,
            Delete
        }

        public delegate void UpdateIdFuncDelegate(cMassTask task, int dcuId, int idOnDcu);
    }
}
