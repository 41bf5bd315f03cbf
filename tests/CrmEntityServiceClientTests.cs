using System.Linq;
using System.Net;
using System.ServiceModel.Channels;
using Nordetra.ServiceModel.Channels.Crm;
using Xunit;

namespace Nordetra.ServiceModel.Tests
{
    /// <summary>
    /// Checks that a CrmEntityServiceClient's binding addresses its calls to its organization.
    /// </summary>
    public class CrmEntityServiceClientTests
    {
        private static string RequesterOrganization(Binding binding)
        {
            return binding.CreateBindingElements().OfType<CrmTransportBindingElement>().Single().CreateRequester().OrganizationName;
        }

        [Fact]
        public void ClientAndItsTransportTargetTheOrganization()
        {
            var client = new CrmEntityServiceClient("http://localhost/crm", "Contoso", new NetworkCredential("user", "secret"));
            Assert.Equal("Contoso", client.OrganizationName);
            var element = (CrmTransportBindingElement)((CustomBinding)client.Binding).Elements.Single();
            Assert.Equal("Contoso", element.CreateRequester().OrganizationName);
            Assert.Equal("Contoso", RequesterOrganization(client.Binding));

            client.OrganizationName = "Fabrikam";
            Assert.Equal("Fabrikam", RequesterOrganization(client.Binding));
        }
    }
}
