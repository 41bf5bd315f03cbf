/*
 * Reads a saved query from a CRM organization service, runs its FetchXML, and turns the result XML
 * into dynamic rows or a list of column names. The constructor calls ServerConfiguration, which
 * fills _config with credentials and device credentials and then resolves the organization service
 * address through the discovery service. Query and GetColumnList depend on that address, so
 * configuration must finish before either is called. Each of them opens and disposes its own
 * OrganizationServiceProxy built from _config, looks up a saved query filtered by the parsed query
 * string, and executes that query's FetchXML.
 */
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Query;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Linq;
using Nordetra.ServiceModel.Query;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Serialization;
 

namespace Nordetra.ServiceModel.Channels.Crm
{
    public class CrmOnlineClient
    {
        /// <summary>
        /// Connection settings that ServerConfiguration writes and the discovery and organization
        /// proxies read.
        /// </summary>
        public class Configuration
        {
            public string ServerAddress;
            public string OrganizationName;
            public Uri DiscoveryUri;
            public Uri OrganizationUri;
            public Uri HomeRealmUri;
            public ClientCredentials DeviceCredentials;
            public ClientCredentials Credentials;
            public AuthenticationType EndpointType;
        }
         
        private Configuration _config = new Configuration();

        /// <summary>
        /// Replaced by a new proxy in every Query or GetColumnList call and disposed when the using
        /// block ends, so between calls it refers to a disposed proxy.
        /// </summary>
        private OrganizationServiceProxy _serviceProxy;
        public CrmOnlineClient(string Url, string discoveryUrl, string Organization, string UserName, string Password)
        {
            ServerConfiguration(Url, discoveryUrl, Organization, UserName, Password); 
        }
        /// <summary>
        /// Builds the criteria only from the first child of the parsed filter, and only if that
        /// child is a comparison. Its first operand becomes the attribute name and its second the
        /// value of an Equal condition on the saved query. Any other filter leaves the criteria
        /// empty.
        /// </summary>
        public IEnumerable Query(string entityType, string query)
        {
            var fexpr = new FilterExpression();
            QueryStringParser qsp = new QueryStringParser(query);
            if (qsp.Filter != null && qsp.Filter.Children.Count > 0 && qsp.Filter.Children[0].Type == FilterNodeType.OperatorComparison)
                fexpr.Conditions.Add(new ConditionExpression(qsp.Filter.Children[0].Children[0].StringValue, ConditionOperator.Equal, qsp.Filter.Children[0].Children[1].StringValue));

            var queryExpression = new QueryExpression
            {
                ColumnSet = new ColumnSet(true),
                EntityName = "userquery",
                Criteria = fexpr
            }; 
            EntityCollection savedSearches;
            ExecuteFetchResponse response;
            using (_serviceProxy = new OrganizationServiceProxy(_config.OrganizationUri, _config.HomeRealmUri, _config.Credentials, _config.DeviceCredentials))
            {
                savedSearches = _serviceProxy.RetrieveMultiple(queryExpression);
                string fetchXml = "";
                // Only the first saved query returned is used; the break stops after reading its
                // fetchxml attribute.
                foreach (Entity entity in savedSearches.Entities)
                {
                    fetchXml = entity.Attributes["fetchxml"].ToString();
                    break;
                }
                var fetchRequest = new ExecuteFetchRequest()
                {
                    FetchXml = fetchXml
                };
                response = (ExecuteFetchResponse)_serviceProxy.Execute(fetchRequest);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response.FetchXmlResult);
            var rows = new ArrayList();
            // Each result element becomes an ExpandoObject. Each child element adds a property
            // named after the element and holding its text, and each attribute on that child adds
            // a property named element_attribute. For example, a child element a with attribute
            // b="1" and text 2 yields a = "2" and a_b = "1". IDictionary.Add throws if two
            // children produce the same key.
            foreach (XmlNode node in doc.SelectNodes("/resultset/result"))
            {
                dynamic row = new System.Dynamic.ExpandoObject();
                foreach (var item in node.ChildNodes.OfType<XmlElement>())
                {
                    ((IDictionary<String, Object>)row).Add(item.Name, item.InnerText);
                    foreach (var attrib in item.Attributes.OfType<XmlAttribute>())
                        ((IDictionary<String, Object>)row).Add(item.Name + "_" + attrib.Name, attrib.Value);
                }
                rows.Add(row);
            }
            return rows;
        }
        /// <summary>
        /// Runs the same saved-query lookup and fetch as Query, but reads only the child element
        /// names of the first result row. If the result has no rows, the method returns an empty
        /// array.
        /// </summary>
        public string[] GetColumnList(string entityType, string query)
        {
            var fexpr = new FilterExpression();
            QueryStringParser qsp = new QueryStringParser(query);
            if (qsp.Filter != null && qsp.Filter.Children.Count > 0 && qsp.Filter.Children[0].Type == FilterNodeType.OperatorComparison)
                fexpr.Conditions.Add(new ConditionExpression(qsp.Filter.Children[0].Children[0].StringValue, ConditionOperator.Equal, qsp.Filter.Children[0].Children[1].StringValue));

            var queryExpression = new QueryExpression
            {
                ColumnSet = new ColumnSet(true),
                EntityName = "userquery",
                Criteria = fexpr
            };

            EntityCollection savedSearches;
            ExecuteFetchResponse response;
            using (_serviceProxy = new OrganizationServiceProxy(_config.OrganizationUri, _config.HomeRealmUri, _config.Credentials, _config.DeviceCredentials))
            {
                savedSearches = _serviceProxy.RetrieveMultiple(queryExpression);
                string fetchXml = "";
                foreach (Entity entity in savedSearches.Entities)
                {
                    fetchXml = entity.Attributes["fetchxml"].ToString();
                    break;
                }
                var fetchRequest = new ExecuteFetchRequest()
                {
                    FetchXml = fetchXml
                };
                response = (ExecuteFetchResponse)_serviceProxy.Execute(fetchRequest);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(response.FetchXmlResult);
            var columns = new ArrayList();
            foreach (XmlNode node in doc.SelectNodes("/resultset/result"))
            {
                foreach (var item in node.ChildNodes.OfType<XmlElement>())
                    columns.Add(item.Name);
                break;
            }
            // ToArray(typeof(string)) creates a string[], so the as cast does not yield null.
            return columns.ToArray(typeof(string)) as string[];
        }
        /// <summary>
        /// Credentials and device credentials must be stored before GetOrganizationAddress runs,
        /// because the discovery proxy is built from them.
        /// </summary>
        public void ServerConfiguration(string Url, string discoveryUrl, string Organization, string UserName, string Password)
        {
 
            _config.OrganizationName = Organization;
            _config.ServerAddress = Url;
            _config.DiscoveryUri = new Uri(discoveryUrl);
            _config.DeviceCredentials = DeviceIdManager.LoadOrRegisterDevice(); 
            ClientCredentials credentials = new ClientCredentials();
            credentials.UserName.UserName = UserName;
            credentials.UserName.Password = Password;
            _config.Credentials = credentials;
            _config.OrganizationUri = GetOrganizationAddress(_config.DiscoveryUri);
        }

        /// <summary>
        /// Sends a RetrieveOrganizationsRequest through the given discovery service and returns the
        /// organization details from the response.
        /// </summary>
        public OrganizationDetailCollection DiscoverOrganizations(IDiscoveryService service)
        {
            RetrieveOrganizationsRequest orgRequest = new RetrieveOrganizationsRequest();
            RetrieveOrganizationsResponse orgResponse = (RetrieveOrganizationsResponse)service.Execute(orgRequest);
            return orgResponse.Details;
        }
        /// <summary>
        /// Opens a discovery proxy with the stored credentials and returns the organization service
        /// endpoint of the first organization whose UrlName matches OrganizationName.
        /// </summary>
        public Uri GetOrganizationAddress(Uri discoveryServiceUri)
        {
            using (var discoveryProxy = new DiscoveryServiceProxy(discoveryServiceUri, null/*homeRealmUri*/, _config.Credentials, _config.DeviceCredentials))
            {
                if (discoveryProxy != null)
                {
                    OrganizationDetailCollection orgs = DiscoverOrganizations(discoveryProxy);
                    if (orgs.Count > 0)
                    {
                        // find the organization you want 
                        for (int i = 0; i < orgs.Count; i++)
                        {
                            // Lowercasing both sides makes the match case-insensitive, so "MyOrg"
                            // matches a UrlName of "myorg". A null OrganizationName throws here.
                            if (_config.OrganizationName.ToLower().Equals(orgs[i].UrlName.ToLower()))
                            {
                                return new Uri(orgs[i].Endpoints[EndpointType.OrganizationService]);
                            }
                        }
                        return new Uri(string.Empty);
                    }
                    else
                        return new Uri(string.Empty);
                }
            }

            return null;
        }
    }
}
