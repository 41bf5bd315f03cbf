// Stand-in for the CRM SDK's OrganizationServiceProxy and a CRM server, compiled only into the
// stand-in build: it reads the organization that the URI's fragment names from the URI's XML file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Description;
using System.Xml;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// Stand-in organization service that answers record queries and fetches from an XML file.
    /// </summary>
    public class OrganizationServiceProxy : IDisposable
    {
        private XmlElement _organization;

        //Initializes a new instance of the OrganizationServiceProxy class.
        public OrganizationServiceProxy(Uri uri, Uri homeRealmUri, ClientCredentials clientCredentials, ClientCredentials deviceCredentials)
        {
            var doc = new XmlDocument();
            doc.Load(uri.GetLeftPart(UriPartial.Query));
            _organization = doc.DocumentElement.SelectNodes("organization").Cast<XmlElement>().Single(o => "#" + o.GetAttribute("UrlName") == uri.Fragment);
        }

        //Returns the records of the query's entity that meet every Equal condition of its criteria.
        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            var expression = (QueryExpression)query;
            var result = new EntityCollection();
            foreach (var record in Records(expression.EntityName, expression.Criteria.Conditions.Where(c => c.Operator == ConditionOperator.Equal).Select(c => new[] { c.AttributeName, c.Values[0].ToString() })))
            {
                var entity = new Entity(expression.EntityName);
                foreach (XmlElement field in record.SelectNodes("*"))
                    entity[field.Name] = field.InnerXml;
                result.Entities.Add(entity);
            }
            return result;
        }

        //Answers an ExecuteFetchRequest from the records of the fetch's entity that meet its eq conditions.
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            var fetch = new XmlDocument();
            fetch.LoadXml(((ExecuteFetchRequest)request).FetchXml);
            var entity = fetch.SelectSingleNode("/fetch/entity");
            var conditions = entity.SelectNodes(".//condition[@operator='eq']").Cast<XmlElement>().Select(c => new[] { c.GetAttribute("attribute"), c.GetAttribute("value") });
            var names = entity.SelectNodes("attribute/@name").Cast<XmlNode>().Select(a => a.Value).ToList();
            var resultSet = new XmlDocument();
            var root = resultSet.AppendChild(resultSet.CreateElement("resultset"));
            foreach (var record in Records(entity.Attributes["name"].Value, conditions))
            {
                var result = root.AppendChild(resultSet.CreateElement("result"));
                foreach (XmlElement field in record.SelectNodes("*"))
                    if (entity["all-attributes"] != null || names.Contains(field.Name))
                        result.AppendChild(resultSet.ImportNode(field, true));
            }
            var response = new ExecuteFetchResponse();
            response.Results["FetchXmlResult"] = resultSet.OuterXml;
            return response;
        }

        //Drops the organization's data, so later calls fail.
        public void Dispose()
        {
            _organization = null;
        }

        private IEnumerable<XmlElement> Records(string entityName, IEnumerable<string[]> conditions)
        {
            return _organization.SelectNodes("*").Cast<XmlElement>().Where(r => r.Name == entityName && conditions.All(c => r[c[0]]?.InnerXml == c[1]));
        }
    }
}
