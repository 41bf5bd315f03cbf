// Stand-in for the CRM SDK's DiscoveryServiceProxy and a CRM server, compiled only into the
// stand-in build: it lists the organizations of the XML file that its URI names.
using System;
using System.ServiceModel.Description;
using System.Xml;
using Microsoft.Xrm.Sdk.Discovery;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// Stand-in discovery service that answers RetrieveOrganizationsRequest from an XML file.
    /// </summary>
    public class DiscoveryServiceProxy : IDiscoveryService, IDisposable
    {
        private readonly Uri _uri;

        //Initializes a new instance of the DiscoveryServiceProxy class.
        public DiscoveryServiceProxy(Uri uri, Uri homeRealmUri, ClientCredentials clientCredentials, ClientCredentials deviceCredentials)
        {
            _uri = uri;
        }

        //Lists the file's organizations; the endpoint of each is the file's URI with its UrlName as fragment.
        public DiscoveryResponse Execute(DiscoveryRequest request)
        {
            var doc = new XmlDocument();
            doc.Load(_uri.AbsoluteUri);
            var details = new OrganizationDetailCollection();
            foreach (XmlElement organization in doc.DocumentElement.SelectNodes("organization"))
            {
                var detail = new OrganizationDetail { UrlName = organization.GetAttribute("UrlName"), FriendlyName = organization.GetAttribute("FriendlyName") };
                detail.Endpoints.Add(EndpointType.OrganizationService, _uri.AbsoluteUri + "#" + detail.UrlName);
                details.Add(detail);
            }
            return new RetrieveOrganizationsResponse { Details = details };
        }

        //Does nothing: the stand-in holds no connection.
        public void Dispose()
        {
        }
    }
}
