/*
 * Defines the unwrapped Delete message, which has only headers: the P32 ResourceURI and
 * SelectorSet that identify the resource, plus ResourceTransfer. The constructor creates all
 * three, so callers only set their values.
 */
using System.ServiceModel;

namespace Add.WSResourceTransfer
{
    [MessageContract(IsWrapped = false)]
    public class DeleteRequest
    {
         [MessageHeader(Namespace = "http://www.energiened.nl/Content/Publications/dsmr/P32")]
        public ResourceURI ResourceURI { get; set; }
        [MessageHeader(Namespace = "http://www.energiened.nl/Content/Publications/dsmr/P32")]
        public SelectorSet SelectorSet { get; set; }
        [MessageHeader(Namespace = "http://schemas.xmlsoap.org/ws/2006/08/resourceTransfer", Name = "ResourceTransfer", Relay = false)]
        public ResourceTransfer ResourceTransfer { get; set; }


        public DeleteRequest()
        {
            SelectorSet = new SelectorSet();
            ResourceURI = new ResourceURI();
            ResourceTransfer = new ResourceTransfer();
        }


    }

}
