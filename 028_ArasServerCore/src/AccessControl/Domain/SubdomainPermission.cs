/*
 * Immutable record of one subdomain permission row, together with an XML query-definition
 * template.
 */
#nullable enable

namespace Aras.Server.Core.AccessControl.Domain
{
    internal class SubdomainPermission
    {
        public string Id { get; }

        public string DerivedRelationshipId { get; }

        public string SubdomainPermissionId { get; }

        public string DestinationLcStateId { get; }

        public string DeparturePermissionId { get; }

        /// <summary>
        /// Stored as text exactly as given; no numeric conversion happens here.
        /// </summary>
        public string SortOrder { get; }

        /// <summary>
        /// A composite format string: {0} is filled, e.g. by string.Format, with XML placed in
        /// filter_xml of the Departure query item. The first reference has only a child, which
        /// makes Departure the root. The second places Destination under Departure by matching its
        /// ref_id. Any literal brace added to the template would need doubling under string.Format.
        /// </summary>
        public const string QueryDefinitionTemplate = @"<Item type=""qry_QueryDefinition"">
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
</Item>";

        public SubdomainPermission(string id, string derivedRelationshipId, string subdomainPermissionId,
            string destinationLcStateId, string departurePermissionId, string sortOrder)
        {
            Id = id;
            DerivedRelationshipId = derivedRelationshipId;
            SubdomainPermissionId = subdomainPermissionId;
            DestinationLcStateId = destinationLcStateId;
            DeparturePermissionId = departurePermissionId;
            SortOrder = sortOrder;
        }
    }
}
