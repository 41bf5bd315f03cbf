using Nordetra.ServiceModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel.Channels.Crm
{
    /// <summary>
    /// Client whose requests go through a CrmTransportBindingElement, so each call is addressed to
    /// the organization named in its binding.
    /// </summary>
    public class CrmEntityServiceClient : EntityServiceClient
    {
        private string _organizationName;
        //Initializes a new instance of the CrmEntityServiceClient class.
        public CrmEntityServiceClient(string url, string organizationName, NetworkCredential credentials) :
            base(url, new CustomBinding(new BindingElement[] { new CrmTransportBindingElement { OrganizationName = organizationName } }), credentials)
        {
            _organizationName = organizationName;
        }

     

        //Initializes a new instance of the CrmEntityServiceClient class.
        public CrmEntityServiceClient(string url) :
          base(url, new CustomBinding(new BindingElement[] { new CrmTransportBindingElement { OrganizationName = "" } }), CredentialCache.DefaultNetworkCredentials)
        {
        }

         

        //Gets or sets the name of the target CRM organization.
        public string OrganizationName
        {
            get { return _organizationName; }
            set
            {
                _organizationName = value;
                // The binding element is rebuilt because the transport reads the organization name
                // only when it is constructed; changing the field alone would leave calls on the
                // old organization.
                Binding = new CustomBinding(new BindingElement[] { new CrmTransportBindingElement { OrganizationName = value } });
            }
        }
    }
}
