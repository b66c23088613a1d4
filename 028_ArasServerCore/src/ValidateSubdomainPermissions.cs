/*
 * Validates the subdomain permissions of a domain definition when it is saved. The domain
 * definition id is read from the request. One nested get then loads each subdomain policy with the
 * condition XML, departing permission id and sort order of its permissions. Each condition is
 * wrapped in a fixed two-item query definition, parsed, and walked by a visitor to extract a
 * destination lifecycle state id and a departure permission id. Permissions are checked within
 * each policy for sort order and uniqueness. Every error is collected and thrown at the end as one
 * exception.
 */
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using static Aras.Server.Core.AccessControl.Domain.SubdomainPermission;

namespace Aras.Server.Core;

internal class ValidateSubdomainPermissions(IErrorLookup errorLookup, IServerConnection serverConnection) : IInternalMethod
{
    /// <summary>
    /// The parser is created with the subdomain permission properties provider, so conditions
    /// resolve against those properties.
    /// </summary>
    private readonly QueryDefinitionParser _parser = new(
        new SubdomainPermissionConditionPropertiesProvider());
    private readonly Innovator _innovator = new(serverConnection);
    private readonly IErrorLookup _errorLookup = errorLookup;

    /// <summary>
    /// Main method of AML to validate DomainDefinition items.
    /// </summary>
    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        string domainDefinitionid = XmlItem.GetItemProperty(Soap.GetNotNullRequestItem(inDom, _errorLookup), "id");
        ValidateDomainDefinition(domainDefinitionid);
    }

    private void ValidateDomainDefinition(string id)
    {
        // Domain definition, policies and permissions are requested in one nested query, selecting
        // only the columns read below.
        var domainDefinition = _innovator.newItem("dac_DomainDefinition", "get");
        domainDefinition.setID(id);
        domainDefinition.setAttribute("select", "id");

        var subdomainPolicy = _innovator.newItem("dac_SubdomainPolicy", "get");
        subdomainPolicy.setAttribute("select", "dr_relationship_id");

        var subdomainPermission = _innovator.newItem("dac_SubdomainPermission", "get");
        subdomainPermission.setAttribute("select", "condition_xml, subdomain_permission_id, sort_order");

        subdomainPolicy.addRelationship(subdomainPermission);
        domainDefinition.addRelationship(subdomainPolicy);
        var subdomainPolicies = domainDefinition.apply().getRelationships("dac_SubdomainPolicy");

        var errorMessages = new List<string>();
        // The permissions list is rebuilt for each policy, so both checks compare permissions
        // within one policy only.
        for (var sPolicyNumber = 0; sPolicyNumber < subdomainPolicies.getItemCount(); ++sPolicyNumber)
        {
            var permissions = new List<SubdomainPermission>();
            var subdomainPolicyItem = subdomainPolicies.getItemByIndex(sPolicyNumber);
            string policyId = subdomainPolicyItem.getProperty("dr_relationship_id");
            var permissionsRelationships = subdomainPolicyItem.getRelationships("dac_SubdomainPermission");
            for (var sPermissionNumber = 0; sPermissionNumber < permissionsRelationships.getItemCount(); ++sPermissionNumber)
            {
                var p = permissionsRelationships.getItemByIndex(sPermissionNumber);
                var permissionId = p.getID();
                var conditionXml = p.getProperty("condition_xml");
                var departingPermissionId = p.getProperty("subdomain_permission_id");
                var prop = p.getProperty("sort_order");
                // The parsed condition is what supplies the destination state and departure
                // permission ids, not stored columns.
                var queryDefinition = _parser.Parse(CreateQueryDefinitionWithCondition(conditionXml));
                var visitor = new SubdomainPermissionConditionVisitor();
                queryDefinition.QueryItem.Condition.Accept(visitor);
                permissions.Add(new SubdomainPermission(permissionId, policyId, departingPermissionId, visitor.DestinationLCStateId, visitor.DeparturePermissionId, prop));
            }

            // Checks for each permission that there is no unexpected.
            foreach (var permission in permissions.Where(p => string.IsNullOrEmpty(p.DestinationLcStateId)))
            {
                // Permissions without a destination state act as the baseline for their departure
                // permission. int.Parse throws if sort_order is empty or not an integer.
                var expectedPermissionSortOrder = int.Parse(permission.SortOrder, CultureInfo.InvariantCulture);
                var departurePermissionId = permission.DeparturePermissionId;
                foreach (var unexpectedPermission in permissions
                    .Where(p => p.DeparturePermissionId == departurePermissionId)
                    .Where(p => !string.IsNullOrEmpty(p.DestinationLcStateId)))
                {
                    // Example: baseline sort order 10; a permission with the same departure and a
                    // destination at 20 is reported, while 10 or 5 is not.
                    if (int.Parse(unexpectedPermission.SortOrder, CultureInfo.InvariantCulture) > expectedPermissionSortOrder)
                    {
                        // If unexpected permission has higher sort order then error.
                        errorMessages.Add(_errorLookup.Lookup(
                            "dac_WrongSortOrderForSubdomainPermission",
                            unexpectedPermission.SortOrder, unexpectedPermission.DestinationLcStateId));
                    }
                }
            }

            // Anonymous types compare by value, so two permissions with the same destination and
            // departure pair share a group. This includes two that both have empty destinations.
            // At most one such message is added per policy.
            if (permissions
                .GroupBy(p => new { p.DestinationLcStateId, p.DeparturePermissionId })
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .Any())
            {
                errorMessages.Add(_errorLookup.Lookup("dac_NotUniqueRootPermissionDestinationLcsPair"));
            }
        }

        if (errorMessages.Count > 0)
        {
            // Throwing aborts the save, and every message from every policy is joined by line
            // breaks.
            throw new InnovatorServerException(string.Join("\r\n", errorMessages));
        }
    }

    /// <summary>
    /// Constructs QueryItem for query definition which needs to determine supported data sources for condition items.
    /// </summary>
    private Item CreateQueryDefinitionWithCondition(string xmlCondition)
    {
        // Builds a query definition whose first query item, aliased Departure, carries the
        // condition. A second item, Destination, is referenced beneath it, so the parser can
        // resolve properties on both sides.
        var queryDefinition = _innovator.newItem();

        // The condition is itself XML; without escaping, it would become child elements of
        // filter_xml instead of its text.
        string escapedCondition = System.Security.SecurityElement.Escape(xmlCondition);
        queryDefinition.loadAML($@"<Item type=""qry_QueryDefinition"">
	<Relationships>
		<Item type=""qry_QueryItem"">
			<item_type>0FA846C0B45C4AE89B6659C4A99B78C2</item_type>
			<alias>Departure</alias>
			<ref_id>89B61DF8C9D04FA689BF3C01E934E0D7</ref_id>
			<filter_xml>{escapedCondition}</filter_xml>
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
</Item>");

        return queryDefinition;
    }
}
