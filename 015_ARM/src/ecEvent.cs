/*
 * Plain record of an event's text, port, device and meter identifiers, state, time and flags.
 */
using System;

namespace ARM
{
    public class ecEvent
    {
        public string Body;
        public int IdPort;
        public int IdFid;
        public int IdMeter;
        public int IdMasterDev;
        public string IpAdr;
        public string MSerial;
        public string State;
        public DateTime DtEvent;
        public bool IsSupplyMonitoring;
        public bool NeedPollMeter;
        public bool NeedExecScripts;
        /// <summary>
        /// The only field given a start value, so each new event has NeedSendSoap set until
        /// cleared.
        /// </summary>
        public bool NeedSendSoap = true;
        public int ScriptSectorId;
        public bool NeedCheckVoltage;
        public bool VoltageChecked;
    }
}
