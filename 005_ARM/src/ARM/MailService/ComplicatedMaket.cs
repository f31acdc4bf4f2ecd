using System;
using System.Collections.Generic;
using System.Linq;

namespace ARM.MailService
{
    /// <summary>
    /// A composite layout: a master task whose parameter COMPLICATED_MAKET (ms_tasksparam) lists
    /// its slave tasks as "id:number|id:number", the slaves in the order of their numbers, and the
    /// tasks that cannot be slaves (GetIgnoreList).
    /// </summary>
    public class ComplicatedMaket
    {
        public struct ComplicatedMaketRecord
        {
            public int IdTask;
            public int NumberInList;
            public string TaskName;
        }

        /// <summary>The master task, or null when the task is no composite.</summary>
        public int? MasterTaskId;
        public List<ComplicatedMaketRecord> SlavesList = new List<ComplicatedMaketRecord>();
        public string IgnoreList;

        /// <param name="taskId">The task.</param>
        /// <param name="slaves">Its list of slaves; empty reads it from the database.</param>
        public ComplicatedMaket(int taskId, string slaves)
        {
            DM dm = MainVar.localDM;
            if (string.IsNullOrEmpty(slaves))
                slaves = dm.GetStringNE("SELECT val FROM ms_tasksparam WHERE paramname = 'COMPLICATED_MAKET' AND idtask = {0}", taskId);
            IgnoreList = ARM.Program.dbManager.GetIgnoreList(taskId);
            if (string.IsNullOrEmpty(slaves))
                return;
            MasterTaskId = taskId;
            foreach (string item in slaves.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = item.Split(':');
                int id, num;
                if (p.Length < 2 || !int.TryParse(p[0], out id) || !int.TryParse(p[1], out num))
                    continue;
                SlavesList.Add(new ComplicatedMaketRecord
                {
                    IdTask = id,
                    NumberInList = num,
                    TaskName = dm.GetStringNE("SELECT taskname FROM ms_tasks WHERE idtask = {0}", id)
                });
            }
            SlavesList = SlavesList.OrderBy(s => s.NumberInList).ToList();
        }
    }
}
