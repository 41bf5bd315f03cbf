namespace Nordetra.ServiceModel.Channels.Crm
{
    /// <summary>
    /// Requester of the CRM transport, addressed to one organization.
    /// </summary>
    public class CrmRequestSender
    {
        //Gets or sets the name of the target CRM organization.
        public string OrganizationName { get; set; }
    }
}
