using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel.Channels.Crm
{
    /// <summary>
    /// Transport that only sends requests; the sending and receiving channel types are null types.
    /// </summary>
    public class CrmTransportBindingElement : GenericTransportBindingElement<NullSender, NullReceiver, CrmRequestSender>
    {
        //Gets or sets the name of the target CRM organization.
        public string OrganizationName { get; set; }

        //Creates an instance of the CrmRequestSender class.
        public override CrmRequestSender CreateRequester()
        {
            return new CrmRequestSender { OrganizationName = OrganizationName };
        }

        //Returns a shallow copy of the current CrmTransportBindingElement object.
        public override BindingElement Clone()
        {
            // The organization name is copied, because WCF clones binding elements while building
            // channels and a clone without it would target no organization.
            return new CrmTransportBindingElement { OrganizationName = OrganizationName };
        }
    }
}
