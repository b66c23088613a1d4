/*
 * Builds the domain access control part of an access query as an OUTER APPLY fragment aliased dac,
 * whose single column dac.id_$_permission is the identifier returned. Departure rows come from
 * persisted unidr tables or from NonPersistingDerivedRelationshipSqlGenerator, and they are
 * unioned into the template. The fragment uses the aliases item and rbac and parameters such as
 * @type and @identity_list, so the enclosing query must supply them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.Core.AccessControl.Domain
{
    internal sealed class DomainAccessSqlGenerator : IAccessSqlGenerator<IReadOnlyList<DerivedRelationshipInfo>>
    {
        /// <summary>
        /// A value of 9 or more from rbac is passed through as 9. Otherwise the result is the
        /// largest permission EvaluatePermissions returns over all matching departures, or 0 when
        /// none match. For each departure, the subdomain permission for the item's current
        /// lifecycle state is preferred. The row with a NULL state is used only when that one is
        /// missing, and the filter join drops departures that have neither.
        /// </summary>
        private const string DomainAccessCalculatingTemplate = @"/* Domain access control */
OUTER APPLY (
	SELECT id_$_permission = CASE
		WHEN rbac.id_$_permission >= 9 THEN 9
		ELSE (
			SELECT ISNULL(MAX(e.p), 0) AS p
			FROM innovator.dac_domainDefinition
			JOIN innovator.dac_SubdomainPolicy AS subdomainPolicy ON
				subdomainPolicy.source_id = dac_domainDefinition.id
				AND dac_domainDefinition.state = N'Active'
			JOIN innovator.dr_Relationship AS derivedRelationship ON
				derivedRelationship.id = subdomainPolicy.dr_relationship_id
				AND derivedRelationship.destination_ItemType_id = N'{0}'
			JOIN
			(
				{1}
			) departure ON departure.DR_RELATIONSHIP_ID = derivedRelationship.id AND departure.destination_id = item.ID
			LEFT JOIN innovator.dac_SubdomainPermCompiled AS subdomainPermission ON
				subdomainPermission.dr_relationship_id = derivedRelationship.id
				AND subdomainPermission.departure_permission_id = departure.permission_id
				AND subdomainPermission.destination_LCS_id = item.current_state
			LEFT JOIN innovator.dac_SubdomainPermCompiled AS subdomainPermissionLowerPriority ON
				subdomainPermission.id IS NULL /* if subdomainPermission not found */
				AND subdomainPermissionLowerPriority.dr_relationship_id = derivedRelationship.id
				AND subdomainPermissionLowerPriority.departure_permission_id = departure.permission_id
				AND subdomainPermissionLowerPriority.destination_LCS_id IS NULL
			JOIN (SELECT 1 AS tmpColumn) AS subdomainPermissionFilter ON
				subdomainPermission.id IS NOT NULL
					OR subdomainPermissionLowerPriority.id IS NOT NULL
			CROSS APPLY innovator.EvaluatePermissions(
				@type,
				IsNull(subdomainPermission.subdomain_permission_id, subdomainPermissionLowerPriority.subdomain_permission_id),
				departure.created_by_id,
				departure.managed_by_id,
				departure.owned_by_id,
				departure.team_id,
				@identity_list,
				@identity_list_id,
				@cur_user_id,
				/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
				/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
				/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'
			) AS e
			)
		END
) dac";
        private readonly NonPersistingDerivedRelationshipSqlGenerator _nonPersistingDerivedRelationshipSqlGenerator;

        public DomainAccessSqlGenerator(NonPersistingDerivedRelationshipSqlGenerator nonPersistingDerivedRelationshipSqlGenerator)
        {
            _nonPersistingDerivedRelationshipSqlGenerator = nonPersistingDerivedRelationshipSqlGenerator;
        }

        public AccessControlStatement GenerateSql(ItemTypeInfo itemType, IReadOnlyList<DerivedRelationshipInfo> derivedRelationshipInfos)
        {
            // No derived relationships means no domain fragment, so the caller gets null instead
            // of a statement.
            if (!derivedRelationshipInfos.Any())
            {
                return null;
            }
            var dacStatements = new List<string>();
            // One shared SELECT covers every relationship without an implementation query, however
            // many there are. Its column names (ID, permission_id, dr_relationship_id,
            // destination_id and the rest) are the ones the template joins on.
            if (derivedRelationshipInfos.Where(d => string.IsNullOrEmpty(d.ImplementationQuery)).Any())
            {
                dacStatements.Add(@"SELECT 
					departure.ID, departure.created_by_id, departure.managed_by_id, departure.owned_by_id, departure.team_id, departure.permission_id, 
					unidr_Relationship.dr_relationship_id
					,unidr_Relationship.destination_id
				FROM 
					innovator.unidr_Relationship
				JOIN innovator.unidr_Departure AS departure ON departure.id = unidr_Relationship.departure_id");
            }
            dacStatements.AddRange(
                derivedRelationshipInfos.Where(d => !string.IsNullOrEmpty(d.ImplementationQuery))
                    .Select(dr => _nonPersistingDerivedRelationshipSqlGenerator.GenerateSql(dr)));
            // Single quotes are doubled because the id is placed inside the N'{0}' literal. A null
            // Id stays null and string.Format writes it as nothing.
            string itemTypeId = itemType.Id?.Replace("'", "''");
            // Example: with one relationship lacking a query and one having it, {1} becomes the
            // shared SELECT, then UNION ALL on its own line, then the generated SQL.
            return new AccessControlStatement(
                identifiers: new List<string> { "dac.id_$_permission" },
                sql: string.Format(CultureInfo.InvariantCulture, DomainAccessCalculatingTemplate, itemTypeId, string.Join("\r\nUNION ALL\r\n", dacStatements)));
        }
    }
}
