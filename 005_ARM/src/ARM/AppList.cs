/*
 * NONE is -1 and ALL is 100, and the members after ALL count up from 101, so ARM is 101 and
 * REQUESTER is 103.
 */
namespace ARM
{
    public enum AppList { NONE = -1, ALL = 100, ARM, CONF, REQUESTER, GEN_REPORT, REPLICATOR, MAILSERV, MNEMOSCHEMES, HASPMANAGER, MANUAL, BACKUP_DB, DATAGEN, MONITOR, ecWEB, DB_INSPECTOR, IBS, ecFileService, ecBaseFunc, DATASERVER, ecServicesManager }
}
