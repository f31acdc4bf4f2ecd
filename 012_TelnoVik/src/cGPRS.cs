/*
 * Serializable settings groups for a device: GPRS, time, wired network, serial-over-TCP channels,
 * FTP, power monitoring and system information. cDCSettings brings them together as two GPRS
 * profiles, two network interfaces, four serial channels and one each of the rest, plus status and
 * error text for saving and reading the settings. Every value, numbers included, is stored as a
 * string, so consumers must parse them. Each nested object is created by its field initializer, so
 * no group is null in a newly constructed cDCSettings.
 */
using System;

namespace TelnoVik
{
    #region cGPRSSettings
    [System.Serializable]
    public class cGPRSSettings
    {
        /// <summary>
        /// Defaults below are placeholders that stand until real settings are loaded.
        /// </summary>
        public string State = "none";
        public string APN = "apn";
        public string UName = "user";
        public string UPwd = "pwd";
        public string PingIP = "8.8.8.8";
        public string PingFraq = "10";
        public string CurrIP = "127.0.0.1";
        public string LQI = "29";
        public string IMEI = "0";
    }
    #endregion

    #region cTimeSettings
    [System.Serializable]
    public class cTimeSettings
    {
        /// <summary>
        /// Captured once from the local clock when the object is built, formatted as day.month.year
        /// hours:minutes:seconds, and never refreshed afterwards.
        /// </summary>
        public string CurrentTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
        public string TimeZone = "2";
        /// <summary>
        /// Empty by default, so a new instance carries no time to set.
        /// </summary>
        public string SetTime = "";
        public string NTPIp = "ntp.com";
    }
    #endregion

    #region cNetworkSettings
    [System.Serializable]
    public class cNetworkSettings
    {
        public string State = "";
        /// <summary>
        /// DHCP is off by default, so the static address, mask and gateway below are the values in
        /// effect.
        /// </summary>
        public bool UseDHCP = false;
        public string IP = "10.10.10.10";
        public string Mask = "255.255.255.0";
        public string Gateway = "10.10.10.1";
        public string MacAddr = "12345678";
    }
    #endregion

    #region cSerialSettings
    [System.Serializable]
    public class cSerialSettings
    {
        /// <summary>
        /// The same defaults are used for all four channels; the visible name keeps its "x" until
        /// the real settings are assigned.
        /// </summary>
        public string VisName = "RS-485_x";
        public string TCP_Port = "4000";
        /// <summary>
        /// Held as text like the rest of the channel settings, so "4800" must be parsed before it
        /// can be used as a speed.
        /// </summary>
        public string BaudRate = "4800";
        public string Timeout = "600";
        public string Parity = "None";
        public string StopBits = "1";
        public string DelayBeforeRTS = "1";
        public string DelayAfterRTS = "0";
        public string Mode = "External";
    }
    #endregion

    #region cFTPSettings
    [System.Serializable]
    public class cFTPSettings
    {
        public string Address = "127.0.0.1";
        public string UName = "ftpuser";
        public string UPwd = "ftppwd";
    }
    #endregion

    #region cMonitoringSettings
    [System.Serializable]
    public class cMonitoringSettings
    {
        /// <summary>
        /// All monitoring values start empty until read from the device.
        /// </summary>
        public string State = "";
        public string AuxVoltage = "";
        public string MainVoltage = "";
        public string BatVoltage = "";
        public string BatBackTime = "";
        public string NumChrgCycle = "";
        public string Temperature = "";
    }
    #endregion

    #region cSysInfo
    [System.Serializable]
    public class cSysInfo
    {
        /// <summary>
        /// All system information starts empty and is only meaningful after a read.
        /// </summary>
        public string HWrev = "";
        public string FW_CPU_ver = "";
        public string FW_MCU_ver = "";
        public string Kernel = "";
        public string IntFLASHSize = "";
        public string IntFLASHUsage = "";
        public string ExtFLASHSize = "";
        public string ExtFLASHUsage = "";
        public string RamSize = "";
        public string RamUsage = "";

    }
    #endregion

    #region cDCSettings
    [System.Serializable]
    public class cDCSettings
    {
        /// <summary>
        /// Two separate instances, so the two GPRS profiles can hold different values.
        /// </summary>
        public cGPRSSettings GprsSettings1 = new cGPRSSettings();
        public cGPRSSettings GprsSettings2 = new cGPRSSettings();
        public cTimeSettings TimeSettings = new cTimeSettings();
        public cNetworkSettings NetworkSettings1 = new cNetworkSettings();
        public cNetworkSettings NetworkSettings2 = new cNetworkSettings();
        /// <summary>
        /// Four independent serial channel objects, each starting with identical defaults.
        /// </summary>
        public cSerialSettings TCP_SerialSettings1 = new cSerialSettings();
        public cSerialSettings TCP_SerialSettings2 = new cSerialSettings();
        public cSerialSettings TCP_SerialSettings3 = new cSerialSettings();
        public cSerialSettings TCP_SerialSettings4 = new cSerialSettings();
        public cFTPSettings FtpSettings = new cFTPSettings();
        public cMonitoringSettings MonitoringSettings = new cMonitoringSettings();
        public cSysInfo SysInfo = new cSysInfo();

        /// <summary>
        /// The save and read status fields start at "0" with empty error text.
        /// </summary>
        public string SettingsSaveStatus = "0";
        public string SettingsSaveError = "";
        public string SettingsReadStatus = "0";
        public string SettingsReadError = "";
    }
    #endregion
}
