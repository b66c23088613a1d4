/*
 * Finds the departure items linked to one destination item through non-persistent derived
 * relationships governed by an active domain definition. Ask first loads the relationships whose
 * destination item type matches. For each one, the SQL generator builds its implementation SQL,
 * which is wrapped as a subquery filtered by destination and relationship id. The departure ids
 * are collected as UniDrInfo pairs. This costs one select plus one per relationship, and no
 * relationship yields an empty result.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.Domain
{
    internal class SqlGetNonPersistentActiveDacUniDrInfoByDestinationIdQuery : IQuery<GetNonPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>>
    {
        private readonly IDatabase _database;
        private readonly INonPersistingDerivedRelationshipSqlGenerator _sqlGenerator;

        public SqlGetNonPersistentActiveDacUniDrInfoByDestinationIdQuery(IDatabase database,
            INonPersistingDerivedRelationshipSqlGenerator sqlGenerator)
        {
            _database = database;
            _sqlGenerator = sqlGenerator;
        }

        public IEnumerable<UniDrInfo> Ask(GetNonPersistentUniDrInfoByDestinationIdContext context)
        {
            var drRelationships =
                GetDrRelationshipsByDestinationItemTypeId(context.DestinationItemTypeId);

            return GetUniDrInfosByDrRelationships(context.DestinationId, drRelationships);
        }

        private DerivedRelationshipInfo[] GetDrRelationshipsByDestinationItemTypeId(string destinationItemTypeId)
        {
            // Only relationships in an active 'Non-Persistent' family that an active domain
            // definition points to are kept. There is no DISTINCT, so a relationship reached
            // through two such families or domains comes back twice, and its departure ids are
            // then collected twice.
            const string sql = @"
				SELECT
					[DR_RELATIONSHIP].[ID],
					[DR_RELATIONSHIP].[IMPLEMENTATION_QUERY],
					[DR_RELATIONSHIP].[DEPARTURE_ITEMTYPE_ID]
				FROM
					[innovator].[DR_RELATIONSHIP]
					JOIN [innovator].[DR_FAMILYELEMENT]
						ON [DR_FAMILYELEMENT].[DR_RELATIONSHIP_ID] = [DR_RELATIONSHIP].[ID]
					JOIN [innovator].[DR_RELATIONSHIPFAMILY]
						ON [DR_RELATIONSHIPFAMILY].[ID] = [DR_FAMILYELEMENT].[SOURCE_ID]
						AND [DR_RELATIONSHIPFAMILY].[DRS_PERSISTENT_TYPE] = 'Non-Persistent'
						AND [DR_RELATIONSHIPFAMILY].[STATE] = 'Active'
					JOIN [innovator].[DAC_DOMAINDEFINITION]
						ON [DAC_DOMAINDEFINITION].[DR_RELATIONSHIPFAMILY_ID] = [DR_RELATIONSHIPFAMILY].[ID]
						AND [DAC_DOMAINDEFINITION].[STATE] = 'Active'
				WHERE
					[DR_RELATIONSHIP].[DESTINATION_ITEMTYPE_ID] = @destanationItemTypeID";

            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@destanationItemTypeID", InnovatorDataType.Id, destinationItemTypeId }
            };

            // The destination item type id is copied from the argument rather than read from the
            // row, since the WHERE clause already fixes it.
            return _database.InnDatabase.ExecuteSelectCommand(sql, parameters)
                .Enumerate()
                .Select(x => new DerivedRelationshipInfo(
                    x.GetValue<string>("ID"),
                    x.GetValue<string>("IMPLEMENTATION_QUERY"),
                    x.GetValue<string>("DEPARTURE_ITEMTYPE_ID"),
                    destinationItemTypeId))
                .ToArray();
        }

        private List<UniDrInfo> GetUniDrInfosByDrRelationships(
            string destinationItemId, DerivedRelationshipInfo[] drRelationships)
        {
            // Capacity is one slot per relationship as a starting size only; each relationship can
            // add any number of entries.
            var result = new List<UniDrInfo>(drRelationships.Length);

            foreach (var dr in drRelationships)
            {
                var sql = _sqlGenerator.GenerateSql(dr);
                var departureIds = GetDepartureItemIdsBySqlStatement(sql, destinationItemId, dr.Id);

                result.AddRange(departureIds.Select(x => new UniDrInfo(x, dr.Id)));
            }

            return result;
        }

        private string[] GetDepartureItemIdsBySqlStatement(string sql, string destinationItemId, string drRelationshipId)
        {
            // The generated SQL must expose id, destination_id and dr_relationship_id columns,
            // since the wrapper selects and filters on them.
            var resultSql = $@"
				SELECT [X].[id]
				FROM ({sql}) AS [X]
				WHERE [X].[destination_id] = @destinationItemId AND [X].[dr_relationship_id] = @drRelationshipId";

            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@destinationItemId", InnovatorDataType.Id, destinationItemId },
                { "@drRelationshipId", InnovatorDataType.Id, drRelationshipId }
            };

            return _database.InnDatabase.ExecuteSelectCommand(resultSql, parameters)
                .Enumerate()
				.Select(x => x.GetValue<string>("id"))
				.ToArray();
        }
    }
}
