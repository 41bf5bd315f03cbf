/*
 * Runs CrmOnlineClient against the organizations and records of crm.xml in the test base
 * directory, whose file URI serves as the discovery address. Each test connects anew and covers
 * address resolution, discovery, view queries with and without $filter, the column list and an
 * unlisted organization.
 */
extern alias standin;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nordetra.ServiceModel.Channels.Crm;
using Xunit;

namespace Nordetra.ServiceModel.Tests
{
    /// <summary>
    /// Runs CrmOnlineClient's jobs against the stand-in CRM data in stubs/crm.xml.
    /// </summary>
    public class CrmOnlineClientTests
    {
        private static readonly Uri Discovery = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crm.xml"));

        private static CrmOnlineClient Connect(string organization)
        {
            return new CrmOnlineClient("http://localhost", Discovery.AbsoluteUri, organization, "user", "secret");
        }

        /// <summary>
        /// Casts each row of the lowercase organization's userquery results to a field-name
        /// dictionary.
        /// </summary>
        private static IDictionary<string, object>[] Rows(string query)
        {
            return Connect("acme").Query("userquery", query).Cast<IDictionary<string, object>>().ToArray();
        }

        [Fact]
        public void ConnectingResolvesTheOrganizationWhateverTheCase()
        {
            // The address is the discovery URI plus a fragment holding the listed UrlName,
            // expected in its listed lowercase even when asked for in uppercase.
            Assert.Equal(Discovery.AbsoluteUri + "#acme", Connect("ACME").GetOrganizationAddress(Discovery).AbsoluteUri);
        }

        [Fact]
        public void QueryReturnsTheRowsOfTheNamedView()
        {
            var rows = Rows("?$filter=name eq 'Active accounts'");
            Assert.Equal(new[] { "Harbor Tools", "Summit Freight" }, rows.Select(row => row["name"]));
            Assert.Equal("Ann Lee", rows[0]["primarycontactid_name"]);
        }

        [Fact]
        public void GetColumnListReturnsTheFirstRowsColumns()
        {
            // The parser only trims a leading '?', so this query parses like the form used in
            // Rows.
            Assert.Equal(new[] { "name", "primarycontactid" }, Connect("acme").GetColumnList("userquery", "$filter=name eq 'Active accounts'"));
        }

        [Fact]
        public void DiscoverOrganizationsListsTheFilesOrganizations()
        {
            var organizations = Connect("acme").DiscoverOrganizations(new standin::Microsoft.Xrm.Sdk.Client.DiscoveryServiceProxy(Discovery, null, null, null));
            Assert.Equal(new[] { "acme", "globex" }, organizations.Select(o => o.UrlName));
        }

        [Fact]
        public void QueryWithoutFilterReadsTheFirstView()
        {
            // An empty query yields no $filter.
            Assert.Equal(new[] { "Ann Lee", "Ben Ortiz" }, Rows("").Select(row => row["fullname"]));
        }

        [Fact]
        public void UnlistedOrganizationFailsAtConstruction()
        {
            // An organization missing from the file makes construction itself throw.
            Assert.Throws<UriFormatException>(() => Connect("initech"));
        }
    }
}
