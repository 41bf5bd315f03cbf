using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel.Channels
{
    /// <summary>
    /// Transport binding element whose channels are typed by a sender, a receiver and a requester;
    /// derived classes create the requester that carries each request.
    /// </summary>
    public abstract class GenericTransportBindingElement<TSender, TReceiver, TRequester> : TransportBindingElement
    {
        //Gets the URI scheme of the transport.
        public override string Scheme
        {
            get { return "http"; }
        }

        //Creates the requester that sends requests through this transport.
        public abstract TRequester CreateRequester();
    }
}
