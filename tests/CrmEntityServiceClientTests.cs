/*
 * Checks that the organization name a CrmEntityServiceClient gets at construction, and one set
 * later, reaches the requester made by its binding's CRM transport element.
 */
using System.Net;
using Nordetra.ServiceModel.Channels.Crm;
using Xunit;

namespace Nordetra.ServiceModel.Tests
{
    /// <summary>
    /// Checks that a CrmEntityServiceClient's binding addresses its calls to its organization.
    /// </summary>
    public class CrmEntityServiceClientTests
    {
        /// <summary>
        /// Asks for a requester on each call, so the value reflects the binding at that moment.
        /// </summary>
        private static string RequesterOrganization(CrmEntityServiceClient client)
        {
            return client.Binding.CreateBindingElements().Find<CrmTransportBindingElement>().CreateRequester().OrganizationName;
        }

        [Fact]
        public void ClientAndItsTransportTargetTheOrganization()
        {
            var client = new CrmEntityServiceClient("http://localhost/crm", "Acme", new NetworkCredential("user", "secret"));
            Assert.Equal("Acme", client.OrganizationName);
            Assert.Equal("Acme", RequesterOrganization(client));

            // Changing the name must reach requesters created afterwards.
            client.OrganizationName = "Globex";
            Assert.Equal("Globex", RequesterOrganization(client));
        }
    }
}
