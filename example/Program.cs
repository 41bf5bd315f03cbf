using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Nordetra.ServiceModel.Channels.Crm;

namespace Nordetra.ServiceModel.Example
{
    /// <summary>
    /// Prints a saved view's rows and columns, then the organization an entity-service client targets.
    /// </summary>
    public static class Program
    {
        //Runs the example with a discovery URL, an organization and a query.
        public static void Main(string[] args)
        {
            var client = new CrmOnlineClient("http://localhost", args[0], args[1], "user", "password");
            foreach (IDictionary<string, object> row in client.Query("userquery", args[2]))
                Console.WriteLine(string.Join(", ", row.Select(field => field.Key + "=" + field.Value)));
            Console.WriteLine("Columns: " + string.Join(", ", client.GetColumnList("userquery", args[2])));
            var entityClient = new CrmEntityServiceClient("http://localhost", args[1], CredentialCache.DefaultNetworkCredentials);
            var transport = entityClient.Binding.CreateBindingElements().Find<CrmTransportBindingElement>();
            Console.WriteLine("Entity client: " + entityClient.OrganizationName + ", requester: " + transport.CreateRequester().OrganizationName);
        }
    }
}
