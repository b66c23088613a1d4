/*
 * Reads the departure and derived-relationship id pairs stored for one destination id in
 * UNIDR_RELATIONSHIP and returns them as UniDrInfo values. These are the same kind of values the
 * applied-permission query takes in its UniDrInfos.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core.DBClasses;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Domain
{
    internal class SqlGetPersistentActiveDacUniDrInfoByDestinationIdQuery : IQuery<GetPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>>
    {
        private readonly IDatabase _database;

        public SqlGetPersistentActiveDacUniDrInfoByDestinationIdQuery(IDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// DISTINCT keeps one row per departure and derived-relationship pair even when several
        /// stored rows repeat it for this destination.
        /// </summary>
        private const string GetUnidrsByDestinationIdSql = @"
SELECT DISTINCT DEPARTURE_ID, DR_RELATIONSHIP_ID
FROM innovator.UNIDR_RELATIONSHIP
WHERE DESTINATION_ID = @destinationId";

        /// <summary>
        /// Throws ArgumentNullException for a null context. A destination id with no stored rows
        /// yields an empty list, not null.
        /// </summary>
        public IEnumerable<UniDrInfo> Ask(GetPersistentUniDrInfoByDestinationIdContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var commandParameters = new InnovatorDBCommandParameterCollection
            {
                { "@destinationId", InnovatorDataType.String, context.DestinationId },
            };

            var set = _database.InnDatabase.ExecuteSelectCommand(GetUnidrsByDestinationIdSql, commandParameters);
            var appliedPermissions = new List<UniDrInfo>(set.RowsNumber);
            foreach (var row in set.Enumerate())
            {
                var departureId = row.GetValue<string>("DEPARTURE_ID");
                var derivedRelationshipId = row.GetValue<string>("DR_RELATIONSHIP_ID");

                appliedPermissions.Add(new UniDrInfo(departureId, derivedRelationshipId));
            }

            return appliedPermissions;
        }
    }
}
