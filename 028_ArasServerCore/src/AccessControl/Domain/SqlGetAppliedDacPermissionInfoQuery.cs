/*
 * Finds, for a set of departure and derived-relationship id pairs, which DAC domain and subdomain
 * permission apply when the destination moves to a given lifecycle state. Ask checks its input,
 * then GetIdMapTableParameter packs the pairs into one table-valued parameter. That parameter is
 * sent with the state id to a single SQL select. Each result row is then mapped to an
 * AppliedDacPermissionInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.Domain
{
    internal class SqlGetAppliedDacPermissionInfoQuery : IQuery<GetAppliedDacPermissionInfoContext, IEnumerable<AppliedDacPermissionInfo>>
    {
        /// <summary>
        /// Database handle whose InnDatabase runs the select; assigned only in the constructor.
        /// </summary>
        private readonly IDatabase _database;

        public SqlGetAppliedDacPermissionInfoQuery(IDatabase database)
        {
            _database = database;
        }

        public IEnumerable<AppliedDacPermissionInfo> Ask(GetAppliedDacPermissionInfoContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.UniDrInfos == null)
            {
                throw new ArgumentNullException(nameof(context.UniDrInfos));
            }

            // Both names must match the placeholders in GetAppliedDacPermissionSql. The id pairs
            // travel as one structured parameter rather than one parameter per pair.
            var commandParameters = new InnovatorDBCommandParameterCollection
            {
                { "@destinationLifecycleStateId", InnovatorDataType.String, context.DestinationLifecycleStateId },
                GetIdMapTableParameter("@IdPair", context.UniDrInfos)
            };

            var set = _database.InnDatabase.ExecuteSelectCommand(GetAppliedDacPermissionSql, commandParameters);
            // Pre-sizing to the returned row count means the list never has to grow while it is
            // filled.
            var appliedPermissions = new List<AppliedDacPermissionInfo>(set.RowsNumber);
            foreach (var row in set.Enumerate())
            {
                var departureId = row.GetValue<string>("DEPARTURE_ID");
                var unidrItemTypeId = row.GetValue<string>("DEPARTURE_ITEMTYPE_ID");
                var dacId = row.GetValue<string>("DAC_ID");
                var dacName = row.GetValue<string>("DAC_NAME");
                var drfId = row.GetValue<string>("DRF_ID");
                var drfName = row.GetValue<string>("DRF_NAME");
                var destinationLifecycleStateId = row.GetValue<string>("DESTINATION_LCS_ID");
                var subdomainPermissionId = row.GetValue<string>("SUBDOMAIN_PERMISSION_ID");
                var subdomainPermissionName = row.GetValue<string>("SUBDOMAIN_PERMISSION_NAME");

                appliedPermissions.Add(new AppliedDacPermissionInfo(departureId, unidrItemTypeId, dacId, dacName, drfId, drfName, destinationLifecycleStateId, subdomainPermissionId, subdomainPermissionName));
            }

            return appliedPermissions;
        }

        /// <summary>
        /// For each pair, PERMCOMPILED joins the compiled row for the requested destination state
        /// and PERMCOMPILED_NULL_LCS the row that has no state, and ISNULL prefers the
        /// state-specific values. Example: a pair with rows for state S and for null returns S's
        /// permission when S is passed, and the null-state permission for any other state. The
        /// inner join on DRElement drops pairs that match neither. DISTINCT collapses repeated
        /// rows.
        /// </summary>
        private const string GetAppliedDacPermissionSql = @"
SELECT DISTINCT Departures.id AS 'DEPARTURE_ID'
	, DR.DEPARTURE_ITEMTYPE_ID AS 'DEPARTURE_ITEMTYPE_ID'
	, DAC.ID AS 'DAC_ID'
	, DAC.[NAME] AS 'DAC_NAME'
	, DAC.DR_RELATIONSHIPFAMILY_ID AS 'DRF_ID'
	, DRF.KEYED_NAME AS 'DRF_NAME'
	, ISNULL(PERMCOMPILED.DESTINATION_LCS_ID, PERMCOMPILED_NULL_LCS.DESTINATION_LCS_ID) AS 'DESTINATION_LCS_ID'
	, ISNULL(PERMCOMPILED.SUBDOMAIN_PERMISSION_ID, PERMCOMPILED_NULL_LCS.SUBDOMAIN_PERMISSION_ID) AS 'SUBDOMAIN_PERMISSION_ID'
	, PERMISSION.KEYED_NAME AS 'SUBDOMAIN_PERMISSION_NAME'
FROM @IdPair AS DEPARTURE_DR
	JOIN innovator.UNIDR_DEPARTURE AS Departures ON Departures.id = DEPARTURE_DR.ID1
	LEFT JOIN innovator.DAC_SUBDOMAINPERMCOMPILED AS PERMCOMPILED
		ON DEPARTURE_DR.ID2 = PERMCOMPILED.DR_RELATIONSHIP_ID AND PERMCOMPILED.DESTINATION_LCS_ID = @destinationLifecycleStateId
		AND Departures.permission_id = PERMCOMPILED.DEPARTURE_PERMISSION_ID
	LEFT JOIN innovator.DAC_SUBDOMAINPERMCOMPILED AS PERMCOMPILED_NULL_LCS
		ON DEPARTURE_DR.ID2 = PERMCOMPILED_NULL_LCS.DR_RELATIONSHIP_ID AND PERMCOMPILED_NULL_LCS.DESTINATION_LCS_ID is null
		AND Departures.permission_id = PERMCOMPILED_NULL_LCS.DEPARTURE_PERMISSION_ID
	JOIN innovator.DR_FAMILYELEMENT AS DRElement
		ON DRElement.DR_RELATIONSHIP_ID = ISNULL(PERMCOMPILED.DR_RELATIONSHIP_ID, PERMCOMPILED_NULL_LCS.DR_RELATIONSHIP_ID)
	JOIN innovator.DR_RELATIONSHIP AS DR
		ON DR.ID = DEPARTURE_DR.ID2
	JOIN innovator.DR_RELATIONSHIPFAMILY AS DRF
		ON DRF.ID = DRElement.SOURCE_ID
	JOIN innovator.DAC_DOMAINDEFINITION AS DAC
		ON DAC.DR_RELATIONSHIPFAMILY_ID = DRF.ID
	JOIN innovator.PERMISSION AS PERMISSION
		ON PERMISSION.ID = ISNULL(PERMCOMPILED.SUBDOMAIN_PERMISSION_ID, PERMCOMPILED_NULL_LCS.SUBDOMAIN_PERMISSION_ID)";

        /// <summary>
        /// Each UniDrInfo becomes one row, with ID1 as the departure id and ID2 as the derived
        /// relationship id, which the SQL reads as DEPARTURE_DR.ID1 and ID2. The column order must
        /// fit the innovator.IdPairTableType table type.
        /// </summary>
        private static InnovatorDBCommandParameter GetIdMapTableParameter(string paramName, IEnumerable<UniDrInfo> uniDrInfos)
        {
            using (var table = new DataTable())
            {
                table.Columns.Add("ID1", typeof(string));
                table.Columns.Add("ID2", typeof(string));
                foreach (var uniDr in uniDrInfos)
                {
                    table.Rows.Add(uniDr.DepartureId, uniDr.DerivedRelationshipId);
                }

                return new InnovatorDBCommandParameter(paramName, InnovatorDataType.Structured, "innovator.IdPairTableType", table);

            }
        }
    }
}
