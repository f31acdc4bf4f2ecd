/*
 * Shares a fixed set of physical port names, grouped into numbered pools read from system
 * parameters, among the Port objects that need one. PoolPort puts a caller in the queue of the
 * pool member where it would stand earliest. QueryPortBusy then lets the head of that queue claim
 * ownership, and RemovePortFromQuery releases it. PortClose counts closes without incoming traffic
 * and bans a name once that count passes the configured limit. All this state lives in static
 * dictionaries keyed by port name and guarded by LockObject; GetStat and the Save methods only
 * read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ARM
{
    class NoMessageException : System.Exception
    {
        public NoMessageException()
            : base()
        {

        }
    }

    class CrcException : System.Exception
    {
        public CrcException(string message) 
            : base(message)
        {

        }
    }

    public class PoolController
    {
        /// <summary>
        /// Owner value that marks a banned port name. PoolPort skips such names and UnbanAll resets
        /// them to 0.
        /// </summary>
        public const int CONST_BANNED = int.MaxValue;
        /// <summary>
        /// Per port name, the Ports waiting for it, kept sorted by Compare.
        /// </summary>
        public static Dictionary<string, List<Port>> Queryes;
        /// <summary>
        /// Per port name, the IdPorts of the current owner: 0 when free, or CONST_BANNED when
        /// banned.
        /// </summary>
        public static Dictionary<string, int> Owners;
        /// <summary>
        /// Pool number mapped to its distinct port names; filled once by InitPools.
        /// </summary>
        public static Dictionary<long, List<string>> Pools;
        public static object LockObject = new object();
        private static ecLogger logger;
        /// <summary>
        /// Per port name, how many closes in a row saw no incoming traffic.
        /// </summary>
        public static Dictionary<string, int> Errors;

        /// <summary>
        /// Queue order puts nulls first, then remote ports, then pooled ports, then the oldest
        /// LastConnectionFromRpoint. IdPorts breaks ties so the order is total.
        /// </summary>
        private static int  Compare(Port p1, Port p2)
        {
            if (p1 == null && p2 == null)
                return 0;
            if (p1 == null)
                return -1;
            if (p2 == null)
                return 1;

            // The operands are reversed so that true sorts before false.
            if (p1.IsRemote != p2.IsRemote)
                return p2.IsRemote.CompareTo(p1.IsRemote);
            if (p1.UsePool != p2.UsePool)
                return p2.UsePool.CompareTo(p1.UsePool);
            if (p1.LastConnectionFromRpoint == p2.LastConnectionFromRpoint)
                return p1.IdPorts.CompareTo(p2.IdPorts);
            return p1.LastConnectionFromRpoint.CompareTo(p2.LastConnectionFromRpoint);
        }

        static PoolController()
        {
            logger = WWErrors.Logger;
            InitPools();
        }

        private static void InitPools()
        {
            lock (LockObject)
            {
                // Each parameter value is a comma list. For modem pools (key above 1000) an entry
                // "3" becomes "COM3"; network pool entries stay as written, trimmed. Duplicates
                // within one pool are dropped.
                Pools = new Dictionary<long, string>()
                { 
                    { 1001L, "MODEM_POOL1" },
                    { 1002L, "MODEM_POOL2" },
                    { -1L, "NETWORK_POOL1" },
                    { -2L, "NETWORK_POOL2" }
                }
                .ToDictionary(x => x.Key, 
                              x => ModuleDB.SelectString(string.Format("select val from t_sysparam where paramname = '{0}'", x.Value))
                                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(l => { return x.Key > 1000L ? "COM" + l.Trim() : l.Trim(); })
                                .Distinct().ToList());

                var allPorts = Pools.SelectMany(x => x.Value).ToList();
                var disctinctAllPorts = allPorts.Distinct().ToList();
                // A name found in two pools is only logged. The three per-name dictionaries below
                // are built from the distinct list so ToDictionary does not throw.
                if (disctinctAllPorts.Count() != allPorts.Count())
                {
                    WWErrors.Logger.ToLogError("В пулах знайдено дублікати портів");
                }

                Queryes = disctinctAllPorts.ToDictionary(x => x, x => new List<Port>());
                Owners = disctinctAllPorts.ToDictionary(x => x, x => 0);
                Errors = disctinctAllPorts.ToDictionary(x => x, x => 0);
            }
        }

        public static void RemovePortFromQuery(Port port)
        {
            if (!PortUsingPool(port))
                return;

            lock (LockObject)
            {
                RemovePortFromQueryNoLock(port);
            }
        }

        /// <summary>
        /// Caller must hold LockObject. Drops the port from every queue and frees any name it owns,
        /// so a Port never waits or owns twice.
        /// </summary>
        private static void RemovePortFromQueryNoLock(Port port)
        {
            Queryes.Where(x => x.Value.Contains(port)).ToList()
                .ForEach(x =>
                {
                    Queryes[x.Key].Remove(port);
                });

            Owners.Where(x => x.Value == port.IdPorts).ToList()
                .ForEach(x =>
                {
                    Owners[x.Key] = 0;
                });
        }

        /// <summary>
        /// Doubles as the acquire step. Returns true while another owner holds the name (a banned
        /// name counts too), or while more than one Port waits and this one is not first. Otherwise
        /// it removes the port from the queue, records it as owner and returns false.
        /// </summary>
        public static bool QueryPortBusy(Port port)
        {
            if (!PortUsingPool(port))
                return false;
            lock (LockObject)
            {
                if (Owners[port.Name] > 0)
                    return true;
                if (Queryes[port.Name].Count > 1 && Queryes[port.Name].FirstOrDefault() != port)
                    return true;
                Queryes[port.Name].Remove(port);
                Owners[port.Name] = port.IdPorts;
                return false;
            }
        }

        /// <summary>
        /// Writes the queue of this port's name, its length and its owner to the debug log.
        /// </summary>
        public static void SaveQueryState(Port port)
        {
            if (!PortUsingPool(port))
                return;
            lock (LockObject)
            {
                var bld = new StringBuilder();
                int count = 0;
                foreach (Port p in Queryes[port.Name])
                {
                    if (p != null)
                    {
                        bld.Append(p.IdPorts.ToString() + ", ");
                        ++count;
                    }
                }
                WWErrors.Logger.ToLogDebug(ARM.Properties.CommonResource.logComPortQuery + ": " + bld);
                WWErrors.Logger.ToLogDebug(ARM.Properties.CommonResource.logComPortQueryLength + " " + count.ToString());

                if (Owners.ContainsKey(port.Name))
                    WWErrors.Logger.ToLogDebug(ARM.Properties.CommonResource.logComPortQueryOwner + ": " + Owners[port.Name].ToString());
            }
        }

        public static void SaveQueryStateToDb()
        {
            lock (LockObject)
            {
                // Queues are written as "name:id,id;name:id" and owners as "name:owner;...".
                var queries = string.Join(";",
                        Queryes.Select(x => x.Key + ":" + string.Join(",", x.Value.Select(s => s.IdPorts.ToString()).ToArray())).ToArray());
                var owners = string.Join(";",
                        Owners.Select(x => x.Key + ":" + x.Value.ToString()).ToArray());
                MainVar.ToDbLog(MainVar.DbLogMessageType.SerialOStat, 0, owners);
                MainVar.ToDbLog(MainVar.DbLogMessageType.SerialQStat, 0, queries);
            }
        }

        /// <summary>
        /// Caller must hold LockObject. The list is re-sorted after each add so its head is the
        /// Port that Compare ranks first.
        /// </summary>
        private static void AddPortToQuery(Port port)
        {
            if (!Queryes[port.Name].Contains(port))
            {
                Queryes[port.Name].Add(port);
                Queryes[port.Name].Sort(Compare);
            }
        }

        /// <summary>
        /// Pooled ports only. Releases whatever the port held, then sets port.Name to a pool member
        /// and queues it there.
        /// </summary>
        public static void PoolPort(Port port)
        {
            if (!PortUsingPool(port))
                return;
            
            lock (PoolController.LockObject)
            {
                WWErrors.Logger.ToLogDebug(ARM.Properties.CommonResource.logComPortPoolSerch);
                
                var ports = Pools[port.PoolNumber.Value];
                ports.Randomize();
                int minQueryCount = CONST_BANNED;
                string targetPort = string.Empty;

                // Done first so the trial queues below do not already contain the port.
                RemovePortFromQueryNoLock(port);

                foreach (var p in ports.Where(x => Owners[x] != CONST_BANNED))
                {
                    // An empty, unowned name is taken at once.
                    if (Queryes[p].Count == 0 && Owners[p] == 0)
                    {
                        WWErrors.Logger.ToLogDebug(ARM.Properties.CommonResource.logComPortPoolFind + p);

                        port.Name = p;

                        AddPortToQuery(port);

                        return;
                    }
                    // Otherwise each name is ranked by the position the port would get after
                    // sorting. If queue A has two entries ahead of it and B has one, index 2
                    // against 1 picks B. Strict less-than keeps the first such name in the
                    // shuffled order on ties.
                    var newQuery = new List<Port>(Queryes[p]);
                    newQuery.Add(port);
                    newQuery.Sort(Compare);
                    int index = newQuery.FindIndex(x => x == port);
                    if (index < minQueryCount)
                    {
                        minQueryCount = index;
                        targetPort = p;
                    }
                }

                // Still CONST_BANNED only when every name in the pool is banned.
                if (minQueryCount == CONST_BANNED)
                    throw new Exception("Не знайдено доступні порти в пулі!");

                WWErrors.Logger.ToLogDebug(string.Format(ARM.Properties.CommonResource.logComPortPoolNoPorts, minQueryCount, targetPort));
                
                port.Name = targetPort;

                AddPortToQuery(port);
            }
        }

        /// <summary>
        /// Logs an error when a pooled port names a pool that InitPools did not load; such a port
        /// is treated as not pooled.
        /// </summary>
        private static bool PortUsingPool(Port port)
        {
            if (port.UsePool)
            {
                if (!Pools.ContainsKey(port.PoolNumber.Value))
                {
                    logger.ToLogError(string.Format("Пул [{0}] не знайдено! Якщо пул [{1}] було додано, перезапустіть опитувач!", port.PoolNumber.Value, port.PoolNumber.Value));
                }
            }

            return   port.UsePool
                  && Pools.ContainsKey(port.PoolNumber.Value);
        }

        /// <summary>
        /// Clears only banned owners, leaving live ownership intact, and zeroes every error count.
        /// </summary>
        public static bool UnbanAll()
        {
            lock (LockObject)
            {
                logger.ToLogWarn("Скидання банів");
                Owners.Keys.ToList().ForEach(x => {
                    if (Owners[x] == PoolController.CONST_BANNED)
                        Owners[x] = 0;
                });

                Errors.Keys.ToList().ForEach(x => {
                    Errors[x] = 0;
                });
                return true;
            }
        }

        /// <summary>
        /// Returns true when this close caused a ban. Ports with no recorded duration leave the
        /// count untouched.
        /// </summary>
        public static bool PortClose(Port port)
        {
            if (!PortUsingPool(port))
                return false;

            if (port.Duration.Ticks <= 0)
                return false;

            lock (LockObject)
            {
                // Any incoming traffic resets the streak; no traffic adds one.
                Errors[port.Name] = (port.InTrafic > 0) ? 0 : 1 + Errors[port.Name];

                if (port.InTrafic == 0)
                {
                    logger.ToLogWarn(string.Format("Порт {0} отримує +1 до бану, кількисть помилок = {1}", port.Name, Errors[port.Name]));
                }

                // BanPorts 0 disables banning. With BanPorts 3, the fourth traffic-less close in a
                // row bans the name.
                if (Config.Instance.BanPorts > 0
                    && Errors[port.Name] > Config.Instance.BanPorts)
                {
                    BanPort(port);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Takes no lock itself; PortClose calls it while holding LockObject. Overwrites any
        /// current owner.
        /// </summary>
        public static void BanPort(Port port)
        {
            if (Config.Instance.BanPorts == 0)
                return;
            if (!PortUsingPool(port))
                return;
            logger.ToLogWarn("Порт " + port.Name + " забанено, кількість помилок = " + Errors[port.Name].ToString());
            Owners[port.Name] = CONST_BANNED;
        }

        /// <summary>
        /// Takes a snapshot of each name with the current time. Query is a fresh list of IdPorts,
        /// so the caller can keep it after the lock is released.
        /// </summary>
        public static List<PoolHistory> GetStat()
        {
            lock (LockObject)
            {
                return Queryes.Select(x => new PoolHistory
                {
                    Dt = DateTime.Now,
                    Owner = Owners[x.Key],
                    PortName =  x.Key,
                    Query = x.Value.Select(y => y.IdPorts).ToList(),
                    Errors = Errors[x.Key]
                }).ToList();
            }
        }
    }

    /// <summary>
    /// One row of GetStat output for a port name at one moment.
    /// </summary>
    public class PoolHistory
    {
        public DateTime Dt { get; set; }
        public string PortName { get; set; }
        public List<int> Query { get; set; }
        public int Owner { get; set; }
        public int Errors { get; set; }
    }
}
