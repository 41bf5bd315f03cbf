using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel.Channels
{
    /// <summary>
    /// Transport binding element typed by its sender, receiver and requester; derived classes create
    /// the requester.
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
