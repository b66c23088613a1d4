/*
 * Builds a paged SQL query that lists, for each item of a destination item type, the identities
 * able to get or discover it. The item's own permission (RBAC) and the permissions reached through
 * active domain access control policies on derived relationships (DAC) are combined. The interface
 * entry point resolves the table name and calls GetQuery, which fills the head template, appends
 * the CROSS APPLY from GetCrossApplyPart, applies the base class's OUTER APPLY to expand each
 * permission row into identity ids, and finally filters by row number. Departure rows come from
 * the persisted unidr tables or from SQL generated for each derived relationship that has an
 * ImplementationQuery.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.FetchPermissions;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder;

internal class DacRbacRevertedSecuredFunctionSqlBuilder : BaseRevertedSecuredFunctionSqlBuilder, IRevertedSecuredFunctionSqlBuilder
{
    private readonly IDatabase _database;
    private readonly IEnumerable<DerivedRelationshipInfo> _derivedRelationshipInfos;
    private readonly INonPersistingDerivedRelationshipSqlGenerator _nonPersistingDerivedRelationshipSqlGenerator;

    internal DacRbacRevertedSecuredFunctionSqlBuilder(
        IDatabase database,
        IEnumerable<DerivedRelationshipInfo> derivedRelationshipInfos,
        INonPersistingDerivedRelationshipSqlGenerator nonPersistingDerivedRelationshipSqlGenerator
        )
    {
        _database = database;
        _derivedRelationshipInfos = derivedRelationshipInfos;
        _nonPersistingDerivedRelationshipSqlGenerator = nonPersistingDerivedRelationshipSqlGenerator;
    }

    /// <summary>
    /// {0} is the table name and {1} an optional ID filter. Rows are numbered by ID before any
    /// permission rows multiply them, so a page counts items, not output rows. The outermost
    /// parenthesis stays open and is closed by ") ITEM" at the end of GetCrossApplyPart. DISTINCT
    /// folds identities reached through several permission paths.
    /// </summary>
    private static string HeadRevertedSecuredFunctionPartTemplate => @"SELECT DISTINCT ITEM.RN, ITEM.[ID] ID, HasAccess.[IdentityId]
				FROM
				(
					SELECT item.destinationID as ID, item.RN, perm.*
					FROM
					(
						SELECT [ID] as destinationID, [OWNED_BY_ID], [MANAGED_BY_ID], [CREATED_BY_ID], [TEAM_ID], [PERMISSION_ID], current_state, RN = ROW_NUMBER() OVER (ORDER BY [ID])
						FROM innovator.{0}
						{1}
					) item";

    /// <summary>
    /// Throws when no derived relationship infos exist. Every info without an ImplementationQuery
    /// shares one branch over the persisted unidr tables, and each info with a query adds its own
    /// generated branch. For example, two infos without a query and one with a query give two
    /// branches.
    /// </summary>
    private string GetDeparturesSql()
    {
        if (_derivedRelationshipInfos == null || !_derivedRelationshipInfos.Any())
        {
            throw new ArgumentException($"{nameof(_derivedRelationshipInfos)} is null or empty");
        }
        var legacyDepartures = new List<string>();

        // The persisted branch is added at most once, however many infos lack a query.
        if(_derivedRelationshipInfos.Any(d => string.IsNullOrEmpty(d.ImplementationQuery)))
        {
            legacyDepartures.Add(@"
SELECT departure.id, departure.created_by_id, departure.managed_by_id, departure.owned_by_id, departure.team_id, departure.permission_id, unidr_Relationship.dr_relationship_id, unidr_Relationship.destination_id
FROM innovator.unidr_Relationship
JOIN innovator.unidr_Departure AS departure ON departure.id = unidr_Relationship.departure_id");
        }
        legacyDepartures.AddRange(_derivedRelationshipInfos.Where(d => !string.IsNullOrEmpty(d.ImplementationQuery))
            .Select(dr => _nonPersistingDerivedRelationshipSqlGenerator.GenerateSql(dr)));

        // The branches are joined with UNION ALL into the single derived table that the CROSS
        // APPLY aliases as departure.
        return string.Join(@"
UNION ALL
", legacyDepartures);
    }

    private string GetCrossApplyPart()
    {
        var legacyDepartureSql = GetDeparturesSql();
        return $@"CROSS APPLY
					(
				        /* RBAC Permission */
						SELECT item.[OWNED_BY_ID], item.[MANAGED_BY_ID], item.[CREATED_BY_ID], item.[TEAM_ID], item.[PERMISSION_ID]
						/* RBAC Permission */
						UNION ALL
						/* DAC Permission */
						SELECT departure.[OWNED_BY_ID], departure.[MANAGED_BY_ID], departure.[CREATED_BY_ID], departure.[TEAM_ID],
								ISNULL(subdomainPermission.subdomain_permission_id, subdomainPermissionNullLCS.subdomain_permission_id) as [PERMISSION_ID]
						FROM innovator.dac_domainDefinition
						JOIN innovator.dac_SubdomainPolicy AS subdomainPolicy ON subdomainPolicy.source_id = dac_domainDefinition.id
						JOIN innovator.dr_Relationship AS derivedRelationship ON derivedRelationship.id = subdomainPolicy.dr_relationship_id
							AND derivedRelationship.destination_ItemType_id = @destinationItemTypeId
						JOIN
						(
{legacyDepartureSql}
						) departure ON departure.DR_RELATIONSHIP_ID = derivedRelationship.id AND departure.destination_id = item.destinationID
						LEFT JOIN innovator.dac_SubdomainPermCompiled AS subdomainPermission ON subdomainPermission.dr_relationship_id = derivedRelationship.id
							AND subdomainPermission.departure_permission_id = departure.permission_id
							AND subdomainPermission.destination_LCS_id = item.current_state
						LEFT JOIN innovator.dac_SubdomainPermCompiled AS subdomainPermissionNullLCS ON subdomainPermissionNullLCS.dr_relationship_id = derivedRelationship.id
							AND subdomainPermissionNullLCS.departure_permission_id = departure.permission_id
							AND subdomainPermissionNullLCS.destination_LCS_id is null
						JOIN (SELECT 1 AS tmpColumn) AS subdomainPermissionFilter ON subdomainPermission.id IS NOT NULL
							OR subdomainPermissionNullLCS.id IS NOT NULL
						WHERE dac_domainDefinition.state = N'Active'
				        /* DAC Permission */
				    ) perm
				) ITEM".ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The parameters are bound rather than inlined. tableName comes from the database's table-name
    /// lookup and is formatted into the SQL text.
    /// </summary>
    private SqlQuery GetQuery(string tableName, IEnumerable<string> idList, string itemTypeId, int pageBeginNumber, int pageEndNumber)
    {
        var dbCommandParameterCollection = new InnovatorDBCommandParameterCollection
        {
            {"@pageBeginNumber", InnovatorDataType.Integer, pageBeginNumber},
            {"@pageEndNumber", InnovatorDataType.Integer, pageEndNumber},
            {"@destinationItemTypeId", InnovatorDataType.String, itemTypeId},
        };
        var whereClause = string.Empty;
        // A null or empty idList leaves the filter off, so every row of the table is numbered and
        // can be paged.
        if (idList != null && idList.Count() > 0)
        {
            whereClause = IdListSqlParameter.InWhereClause;
            // All ids travel as one comma-joined string parameter. For example, ids A and B become
            // "A,B".
            dbCommandParameterCollection.Add(IdListSqlParameter.Name, InnovatorDataType.String, string.Join(",", idList));
        }

        // The assembly order is the head, the CROSS APPLY, the OUTER APPLY and then paging.
        // BETWEEN is inclusive on RN, so page numbers 1 and 100 return the first 100 items by ID,
        // each possibly on several rows, one per identity.
        var query = new SqlQuery($@"{string.Format(CultureInfo.InvariantCulture, HeadRevertedSecuredFunctionPartTemplate, tableName, whereClause)}
				{GetCrossApplyPart()}
				OUTER APPLY({GetOuterApply()}) HasAccess 
				WHERE ITEM.[RN] BETWEEN @pageBeginNumber AND @pageEndNumber".ToString(CultureInfo.InvariantCulture),
            dbCommandParameterCollection);

        return query;
    }

    /// <summary>
    /// The explicit interface implementation maps the item type to its table name and passes the
    /// type's Id as the destination item type filter.
    /// </summary>
    SqlQuery IRevertedSecuredFunctionSqlBuilder.GetQuery(ItemTypeInfo typeInfo, IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber)
    {
        var tableName = _database.InnDatabase.GetTableName(typeInfo);
        return GetQuery(tableName, idList, typeInfo.Id, pageBeginNumber, pageEndNumber);
    }
}
