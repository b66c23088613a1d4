/*
 * AddRow only buffers rows in memory. WriteToServer fills in the table name, fetches the first
 * revision once, then runs one parameterized INSERT per buffered row and clears the buffer, so a
 * later call writes only rows added since.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Helpers
{
    /// <summary>
    /// Buffers unidr_Relationship rows and writes them as items of that type: each row gets a new
    /// id, the item type's first revision and default permission, and the logged-on user as its
    /// creator. Nothing is written before WriteToServer; disposing drops what was not written.
    /// </summary>
    internal sealed class SqlBulkCopyHelper : IDisposable
    {
        /// <summary>
        /// The new id fills ID, CONFIG_ID and KEYED_NAME alike, and the row is stored as current,
        /// unreleased, lockable, generation 1. {0} takes the table name.
        /// </summary>
        private const string InsertCommand = @"INSERT INTO {0} (ID, CONFIG_ID, KEYED_NAME, ITEMTYPE, CREATED_ON, CREATED_BY_ID, MODIFIED_ON, MODIFIED_BY_ID, IS_CURRENT, IS_RELEASED, NOT_LOCKABLE, NEW_VERSION, GENERATION, MAJOR_REV, PERMISSION_ID, DR_RELATIONSHIP_ID, DEPARTURE_ID, DESTINATION_ID)
VALUES (@id, @id, @id, @itemtype, @now, @user_id, @now, @user_id, '1', '0', '0', '0', 1, @major_rev, @permission_id, @dr_relationship_id, @departure_id, @destination_id)";

        private readonly ItemTypeInfo _itemType;
        private readonly IDatabase _database;
        private readonly IRevisions _revisions;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly List<(string RelationshipId, string DepartureId, string DestinationId)> _rows = new();

        public SqlBulkCopyHelper(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IDatabase database, IRevisions revisions, ILogonUserInfo logonUserInfo, IVersioningDisciplineFactory versioningDisciplineFactory)
        {
            // The item type is looked up once, so every row written by this helper uses the same
            // type id, default permission and revision scheme.
            _itemType = cacheItemType.GetItemType(CriteriaType.Name, "unidr_Relationship");
            _database = database;
            _revisions = revisions;
            _logonUserInfo = logonUserInfo;
        }

        public void AddRow(string relationshipId, string departureId, string destinationId) => _rows.Add((relationshipId, departureId, destinationId));

        public void WriteToServer()
        {
            var db = _database.InnDatabase;
            var sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, InsertCommand, db.GetTableName("unidr_Relationship"));
            var majorRev = _revisions.GetFirstRevision(_itemType);
            // If ExecuteSQL throws part way, the rows already inserted stay in the database and
            // the buffer keeps all rows, including those.
            foreach (var row in _rows)
            {
                db.ExecuteSQL(sql, new InnovatorDBCommandParameterCollection
                {
                    { "@id", InnovatorDataType.Id, Guid.NewGuid().ToString("N").ToUpperInvariant() },
                    { "@itemtype", InnovatorDataType.Id, _itemType.Id },
                    { "@now", InnovatorDataType.Date, DateTime.UtcNow },
                    { "@user_id", InnovatorDataType.Id, _logonUserInfo.ArasUserId },
                    { "@major_rev", InnovatorDataType.String, majorRev },
                    { "@permission_id", InnovatorDataType.Id, _itemType.DefaultPermissionId },
                    { "@dr_relationship_id", InnovatorDataType.Id, row.RelationshipId },
                    { "@departure_id", InnovatorDataType.Id, row.DepartureId },
                    { "@destination_id", InnovatorDataType.Id, row.DestinationId },
                });
            }

            _rows.Clear();
        }

        /// <summary>
        /// Holds no database resource; disposing only empties the buffer.
        /// </summary>
        public void Dispose() => _rows.Clear();
    }
}
