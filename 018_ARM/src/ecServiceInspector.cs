using System.ServiceProcess;
using System.Threading;
using ARM;
using ARM.Properties;

namespace ecServicesManager
{
    /// <summary>
    /// ecServicesManager as a service: logs in to the database with the saved connection and runs
    /// the command manager, which carries out the commands other hosts put in t_Command.
    /// </summary>
    public class ecServiceInspector : ServiceBase
    {
        private DBCommandManager dbComMan;

        public ecServiceInspector()
        {
            ServiceName = "ecServiceInspector";
        }

        protected override void OnStart(string[] args)
        {
            MainVar.isService = true;
            new Thread(() =>
            {
                if (Program.Init())
                {
                    dbComMan = new DBCommandManager(MainVar.localDM, Program.Logger, 1, 0, eCmdModuleType.ServicesManager, false, null);
                    dbComMan.Start();
                }
            }) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            if (dbComMan != null)
                dbComMan.Stop();
            Program.Logger.ToLog(CommonResource.logServiceStop);
        }
    }
}
