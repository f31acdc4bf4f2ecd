using System;
using System.IO;
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>
    /// A licence file (*.lic beside the program): the XML of the licence fields, encrypted with
    /// Cryptor_AES. CheckHasp picks the class by the file name's prefix.
    /// </summary>
    public class cLicense
    {
        public class LicData
        {
            public uint ClientID;
            public DateTime StartDate;
            public DateTime EndDate;
            public DateTime TechEndDate;
            public string Serial1;
            public string Serial2;
            public int MeterCnt;
        }

        public string FilePath { get; private set; }
        public LicData Instance { get; private set; }

        /// <summary>
        /// Reads the licence file: false when it is missing or does not decrypt; an unreadable
        /// licence throws.
        /// </summary>
        public bool CheckLic(string fname)
        {
            FilePath = fname;
            if (!File.Exists(fname))
                return false;
            string xml = Cryptor_AES.Dec(File.ReadAllText(fname).Trim());
            if (xml.Length == 0)
                return false;
            using (var reader = new StringReader(xml))
                Instance = (LicData)new XmlSerializer(typeof(LicData)).Deserialize(reader);
            return true;
        }

        public int getMeterCnt()
        {
            return Instance.MeterCnt;
        }
    }

    /// <summary>A temporary licence (ectmp_*.lic).</summary>
    public class cLicenseTemp : cLicense { }

    /// <summary>A test licence (ectest_*.lic).</summary>
    public class cLicenseTest : cLicense { }

    /// <summary>The licence of a slave Requester.</summary>
    public class cLicenseSlave : cLicense { }
}
