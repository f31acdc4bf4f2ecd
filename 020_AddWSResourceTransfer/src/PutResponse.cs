/*
 * Put reply as an empty message contract, wrapped by default.
 */
using System.ServiceModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using ClientWCF.ProxyClasses;

namespace Add.WSResourceTransfer
{
    [MessageContract]
    public class PutResponse
    {
    }
}
