/*
 * Rebuilds the compiled subdomain permission records of domain definitions when their lifecycle
 * state changes. Main reacts to an after-promote event by deleting the dac_SubdomainPermCompiled
 * rows tied to each promoted definition's policies. When the new state is Active, it then reads
 * each policy's permissions and parses each permission's condition XML into a query definition. A
 * visitor walks that condition to extract the destination lifecycle state and the departure
 * permission, and one compiled row is added per permission. Every read and write goes through the
 * IOM Innovator created from the server connection.
 */
#nullable enable
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Security;
using System.Globalization;
using System.Security;

namespace Aras.Server.Core
{
    internal class CompileSubdomainPermissions : IInternalMethod
    {
        private readonly QueryDefinitionParser _parser;
        private readonly IOM.Innovator _innovator;

        /// <summary>
        /// The parser is given the subdomain permission properties provider, and both the parser
        /// and the Innovator are reused for every transition of an event.
        /// </summary>
        public CompileSubdomainPermissions(IServerConnection serverConnection)
        {
            var propertiesProvider = new SubdomainPermissionConditionPropertiesProvider();
            _parser = new QueryDefinitionParser(propertiesProvider);
            _innovator = new IOM.Innovator(serverConnection);
        }

        /// <summary>
        /// Runs after domain definitions are promoted: one made Active gets its compiled permission
        /// records rebuilt from its policies; one sent back to Preliminary loses them.
        /// </summary>
        public void Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object eventData)
        {
            // Any other event data type is ignored without error.
            if (eventData is not OnAfterPromoteEventArgs args)
            {
                return;
            }

            // Each key is the promoted item's id and each value is its transition; states other
            // than Active and Preliminary are left alone.
            foreach (var transition in args.ItemTransitions)
            {
                if (IsPromoteToActive(transition.Value))
                {
                    // Deleting first makes a repeated promotion to Active replace the old rows
                    // instead of adding duplicates beside them.
                    DeleteCompiledPermissionItemsForDomainDefinition(transition.Key);
                    CompilePermissionItemsForDomainDefinition(transition.Key);
                }
                else if (IsPromoteToPreliminary(transition.Value))
                {
                    DeleteCompiledPermissionItemsForDomainDefinition(transition.Key);
                }
            }
        }

        private void CompilePermissionItemsForDomainDefinition(string id)
        {
            // get Domain Permissions
            IOM.Item domainDef = _innovator.newItem("dac_DomainDefinition", "get");
            domainDef.setID(id);
            domainDef.setAttribute("select", "id");

            IOM.Item relPolicy = _innovator.newItem("dac_SubdomainPolicy", "get");
            relPolicy.setAttribute("select", "dr_relationship_id");

            IOM.Item relPermission = _innovator.newItem("dac_SubdomainPermission", "get");
            relPermission.setAttribute("select", "condition_xml, subdomain_permission_id");

            relPolicy.addRelationship(relPermission);
            domainDef.addRelationship(relPolicy);

            var applyDomainDefRes = domainDef.apply();
            IOM.Item polResultItems = applyDomainDefRes.getRelationships("dac_SubdomainPolicy");
            for (int j = 0; j < polResultItems.getItemCount(); j++)
            {
                IOM.Item polItem = polResultItems.getItemByIndex(j);
                var derivedRelationshipId = polItem.getProperty("dr_relationship_id");
                var permissionItems = polItem.getRelationships("dac_SubdomainPermission");

                for (int k = 0; k < permissionItems.getItemCount(); k++)
                {
                    IOM.Item perItem = permissionItems.getItemByIndex(k);
                    var conditionXml = perItem.getProperty("condition_xml");
                    var subdomainPermissionId = perItem.getProperty("subdomain_permission_id");
                    var queryDefinition = _parser.Parse(CreateQueryDefinitionWithCondition(conditionXml));
                    var visitor = new SubdomainPermissionConditionVisitor();
                    // The visitor collects DestinationLCStateId and DeparturePermissionId while
                    // walking the condition tree; a new visitor per permission keeps values from
                    // one condition out of the next.
                    queryDefinition.QueryItem.Condition.Accept(visitor);
                    CreateCompiledPermissionItem(derivedRelationshipId, subdomainPermissionId, visitor.DestinationLCStateId, visitor.DeparturePermissionId);
                }
            }
        }

        private void DeleteCompiledPermissionItemsForDomainDefinition(string id)
        {
            IOM.Item domainDef = _innovator.newItem("dac_DomainDefinition", "get");
            domainDef.setID(id);
            domainDef.setAttribute("select", "id");

            IOM.Item relPolicy = _innovator.newItem("dac_SubdomainPolicy", "get");
            relPolicy.setAttribute("select", "dr_relationship_id");

            domainDef.addRelationship(relPolicy);

            var applyDomainDefRes = domainDef.apply();
            // Only the policy relationship ids are needed here, because compiled rows are matched
            // by dr_relationship_id.
            IOM.Item polResultItems = applyDomainDefRes.getRelationships("dac_SubdomainPolicy");
            for (int j = 0; j < polResultItems.getItemCount(); j++)
            {
                IOM.Item polItem = polResultItems.getItemByIndex(j);
                var derivedRelationshipId = polItem.getProperty("dr_relationship_id");

                IOM.Item deleteItem = _innovator.newItem("dac_SubdomainPermCompiled", "delete");
                // Single quotes are doubled so an id such as O'a stays one SQL literal, giving
                // dr_relationship_id='O''a'; a null id yields an empty literal.
                deleteItem.setAttribute("where", "dr_relationship_id='" + derivedRelationshipId?.Replace("'", "''") + "'");
                deleteItem = deleteItem.apply();
                // An error on any delete throws, so later policies and transitions are not
                // processed.
                if (deleteItem.isError())
                {
                    throw new InnovatorServerException(deleteItem.getErrorString());
                }
            }
        }

        private void CreateCompiledPermissionItem(string derivedRelationshipId, string subdomainPermissionId, string destinationLCStateId, string departurePermissionId)
        {
            IOM.Item domainCompiled = _innovator.newItem("dac_SubdomainPermCompiled");
            domainCompiled.setProperty("dr_relationship_id", derivedRelationshipId);
            domainCompiled.setProperty("destination_lcs_id", destinationLCStateId);
            domainCompiled.setProperty("departure_permission_id", departurePermissionId);
            domainCompiled.setProperty("subdomain_permission_id", subdomainPermissionId);
            // A failed add throws, which stops the remaining permissions and policies of this
            // definition.
            var addResult = domainCompiled.apply("add");
            if (addResult.isError())
            {
                throw new InnovatorServerException(addResult.getErrorString());
            }
        }

        private static bool IsPromoteToActive(LifeCycleTransitionInfo info)
        {
            // The comparison is ordinal, so the state name must match case exactly; "active" would
            // not count.
            return string.Equals(info.ToState.Name, "Active", System.StringComparison.Ordinal);
        }

        private static bool IsPromoteToPreliminary(LifeCycleTransitionInfo info)
        {
            return string.Equals(info.ToState.Name, "Preliminary", System.StringComparison.Ordinal);
        }

        private IOM.Item CreateQueryDefinitionWithCondition(string xmlCondition)
        {
            var item = _innovator.newItem();
            // Escaping turns markup such as <a> into &lt;a&gt;, so the condition is stored as text
            // inside filter_xml instead of becoming child elements of the AML.
            var xmlConditionEscaped = SecurityElement.Escape(xmlCondition);

            // The template defines two query items, Departure and Destination, with references
            // that make Destination a child of Departure; the condition is attached only to
            // Departure.
            item.loadAML(
                string.Format(
                    CultureInfo.InvariantCulture,
@"<Item type=""qry_QueryDefinition"">
	<Relationships>
		<Item type=""qry_QueryItem"">
			<item_type>0FA846C0B45C4AE89B6659C4A99B78C2</item_type>
			<alias>Departure</alias>
			<ref_id>89B61DF8C9D04FA689BF3C01E934E0D7</ref_id>
			<filter_xml>{0}</filter_xml>
		</Item>
		<Item type=""qry_QueryItem"">
			<alias>Destination</alias>
			<item_type>8B32420C8DAF465AB593550730AA1C0F</item_type>
			<ref_id>11BB8EB866DB47AC858B39845CACC733</ref_id>
		</Item>
		<Item type=""qry_QueryReference"">
			<child_ref_id>89B61DF8C9D04FA689BF3C01E934E0D7</child_ref_id>
		</Item>
		<Item type=""qry_QueryReference"">
			<child_ref_id>11BB8EB866DB47AC858B39845CACC733</child_ref_id>
			<parent_ref_id>89B61DF8C9D04FA689BF3C01E934E0D7</parent_ref_id>
			<ref_id>87D239DCABEC4BF5B6C6B1FDDEFD6A0C</ref_id>
		</Item>
	</Relationships>
</Item>",
                    xmlConditionEscaped));

            return item;
        }
    }
}
