/*
 * Defines the unwrapped GetResponse message, whose body passes result elements through unchanged.
 * ReadXml collects every wsrt Result element found anywhere under the body, and WriteXml writes
 * each stored element back as it is.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ClientWCF.ProxyClasses;

[MessageContract(IsWrapped = false)]
public class GetResponse
{

    [MessageBodyMember(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer", Name = "GetResponse")]
    public GetResponseBody Body { get; set; }

    public GetResponse()
    {
        Body = new GetResponseBody();
    }

}

public class GetResponseBody : IXmlSerializable
{

    public List<XElement> Result { get; set; }

    public GetResponseBody()
    {
        Result = new List<XElement>();
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        var docSection = XElement.ReadFrom(reader) as XElement;
        // Appends to Result, which the constructor starts empty.
        foreach (var result in docSection.Descendants(P32Constants.WSRT.wsrt + "Result"))
        {
            Result.Add(result);    
        }
    }
    
    public void WriteXml(XmlWriter writer)
    {
        foreach (var result in Result)
        {
            result.WriteTo(writer);
        }
    }

}
