using System.Net;
using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// Base of the entity-service clients: the service address, credentials and binding of calls.
    /// </summary>
    public class EntityServiceClient
    {
        //Initializes a new instance of the EntityServiceClient class.
        public EntityServiceClient(string url, Binding binding, NetworkCredential credentials)
        {
            Url = url;
            Binding = binding;
            Credentials = credentials;
        }

        //Gets the address of the entity service.
        public string Url { get; private set; }

        //Gets the credentials sent with each call.
        public NetworkCredential Credentials { get; private set; }

        //Gets or sets the binding through which calls are sent.
        public Binding Binding { get; set; }
    }
}
