using System.Xml.Linq;

namespace ClientWCF.ProxyClasses
{
    /// <summary>
    /// XML namespaces of the P32 messages: WS-ResourceTransfer (2006/08) and the P32 schema that
    /// holds MeterAccess.
    /// </summary>
    public static class P32Constants
    {
        public static class WSRT
        {
            public static readonly XNamespace wsrt = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer";
        }

        public static class P32Ex
        {
            public static readonly XNamespace p32ex = "http://www.energiened.nl/Content/Publications/dsmr/P32";
        }
    }
}
