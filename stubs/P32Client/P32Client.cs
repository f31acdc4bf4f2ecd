// Stand-in for the P32Client library (not served): the WS-ResourceTransfer client (DSMR P32) that
// the Requester's ADDAX_DCU driver uses to read a data concentrator's web service, written on the
// message contracts of Add.WSResourceTransfer (020) and WCF (SOAP 1.2 with WS-Addressing over
// HTTP). Each request creates a resource on the concentrator (Create: the meters directory, or a
// meter access with its COSEM object, attribute and range), reads it (Get) and leaves it until
// Delete. The endpoint comes from the file AppConfig.Change names (P32Client.config beside the
// program: system.serviceModel/client/endpoint "P32Client"); its host is the concentrator's address.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;
using Add.WSResourceTransfer;
using ClientWCF.ProxyClasses;

namespace P32Client
{
    [ServiceContract(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer")]
    public interface IResourceTransfer
    {
        [OperationContract(Action = P32Client.Transfer + "Create", ReplyAction = P32Client.Transfer + "CreateResponse")]
        CreateResponse Create(CreateRequest request);

        [OperationContract(Action = P32Client.Transfer + "Get", ReplyAction = P32Client.Transfer + "GetResponse")]
        GetResponse Get(GetRequest request);

        [OperationContract(Action = P32Client.Transfer + "Delete", ReplyAction = P32Client.Transfer + "DeleteResponse")]
        DeleteResponse Delete(DeleteRequest request);
    }

    /// <summary>Where P32Client takes its endpoint from.</summary>
    public static class AppConfig
    {
        internal static string Path = "P32Client.config";

        public static void Change(string path)
        {
            Path = path;
        }
    }

    public class P32Client
    {
        public const string Transfer = "http://schemas.xmlsoap.org/ws/2004/09/transfer/";
        private static readonly XNamespace p32 = P32Constants.P32Ex.p32ex;
        private readonly string ip;
        private string lastUri, lastId;

        public P32Client(string ip)
        {
            this.ip = ip;
        }

        /// <summary>The concentrator's endpoint: the configured address with the concentrator's host (and port, "host:port").</summary>
        private IResourceTransfer Channel()
        {
            string file = System.IO.Path.IsPathRooted(AppConfig.Path) ? AppConfig.Path : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConfig.Path);
            XElement ep = XDocument.Load(file).Descendants("endpoint").First(e => (string)e.Attribute("name") == "P32Client");
            UriBuilder uri = new UriBuilder((string)ep.Attribute("address"));
            string[] host = ip.Split(':');
            uri.Host = host[0];
            if (host.Length > 1)
                uri.Port = int.Parse(host[1]);
            CustomBinding binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, System.Text.Encoding.UTF8),
                new HttpTransportBindingElement { MaxReceivedMessageSize = 64 * 1024 * 1024 });
            return new ChannelFactory<IResourceTransfer>(binding, new EndpointAddress(uri.Uri)).CreateChannel();
        }

        /// <summary>Creates a resource of the concentrator and reads it.</summary>
        private GetResponse CreateAndGet(string resource, XElement value)
        {
            IResourceTransfer channel = Channel();
            CreateRequest create = new CreateRequest { ResourceURI = p32.NamespaceName + "/" + resource };
            create.Body.Fragments.Add(new Fragment { Mode = FragmentMode.Modify, Value = value });
            CreateResponse created = channel.Create(create);
            lastUri = created.Body.ResourceURI;
            lastId = created.Body.ResourceId;
            GetRequest get = new GetRequest { ResourceURI = lastUri, SelectorSet = lastId };
            return channel.Get(get);
        }

        /// <summary>The meters registered on the concentrator (Result/MetersDirectory/RegisteredMetersList).</summary>
        public GetResponse GetData()
        {
            return CreateAndGet("MetersDirectory", new XElement(p32 + "MetersDirectory"));
        }

        /// <summary>An attribute (3: the capture objects) of load profile n (COSEM class 7, 1.0.99.n.0.255) of a meter.</summary>
        public GetResponse GetProfileInfo(string meterId, int profile, int attribute)
        {
            return CreateAndGet("MeterAccess", Access(meterId, profile, attribute));
        }

        /// <summary>The buffer of load profile n of a meter from from to to, with the columns "class,obis,attribute".</summary>
        public GetResponse GetProfile(string meterId, int profile, DateTime from, DateTime to, string[] columns)
        {
            XElement access = Access(meterId, profile, 2);
            access.Element(p32 + "GetAccess").Add(new XElement(p32 + "Range", new XAttribute("From", Date2HexString(from)), new XAttribute("To", Date2HexString(to))),
                columns.Select(c => new XElement(p32 + "Column", c)));
            return CreateAndGet("MeterAccess", access);
        }

        private static XElement Access(string meterId, int profile, int attribute)
        {
            return new XElement(p32 + "MeterAccess", new XAttribute("MeterID", meterId),
                new XElement(p32 + "GetAccess", new XAttribute("Class", 7), new XAttribute("OBIS", "010063" + profile.ToString("X2") + "00FF"), new XAttribute("Attribute", attribute)));
        }

        /// <summary>Removes the resource the last request created.</summary>
        public void Delete()
        {
            if (lastId == null)
                return;
            Channel().Delete(new DeleteRequest { ResourceURI = lastUri, SelectorSet = lastId });
            lastId = null;
        }

        /// <summary>The first node of this name in the trees of the list, depth first.</summary>
        public static XmlNode FindNode(XmlNodeList nodes, string name)
        {
            foreach (XmlNode n in nodes)
            {
                if (n.Name == name || n.LocalName == name)
                    return n;
                XmlNode found = FindNode(n.ChildNodes, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A COSEM date-time (12 octets in hex: year, month, day, weekday, hour, minute, second, ...); 0xFF fields count as 0.</summary>
        public static DateTime HexStrint2Date(string hex)
        {
            Func<int, int, int> field = (start, len) =>
            {
                int v = Convert.ToInt32(hex.Substring(start, len), 16);
                return v == (len == 2 ? 0xFF : 0xFFFF) ? 0 : v;
            };
            return new DateTime(field(0, 4), Math.Max(field(4, 2), 1), Math.Max(field(6, 2), 1), field(10, 2), field(12, 2), field(14, 2));
        }

        private static string Date2HexString(DateTime dt)
        {
            return dt.Year.ToString("X4") + dt.Month.ToString("X2") + dt.Day.ToString("X2") + "FF" + dt.Hour.ToString("X2") + dt.Minute.ToString("X2") + dt.Second.ToString("X2") + "FF800000";
        }
    }
}
