/*
 * Adds and deletes rows of the unidr_Relationship table in bulk. Add streams each record's
 * relationship, departure and destination ids through a SqlBulkCopyHelper and calls WriteToServer
 * once the input ends. Delete matches rows on all three ids and sends the conditions in
 * parameterized DELETE statements of at most ten records each.
 */
using System.Collections.Generic;
using System.Globalization;
using Aras.Server.Core;
using Aras.DerivedRelationships.Helpers;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Persistence
{
    /// <summary>
    ///     Class that implements bulk add/delete operations for table [unidr_Relationship]
    /// </summary>
    internal class UnidrRecordBulkDataAccess : IUnidrRecordBulkDataAccess
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheProperties _cacheProperties;
        private readonly IRevisions _revisions;
        private readonly IDatabase _database;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IVersioningDisciplineFactory _versioningDisciplineFactory;

        /// <summary>
        /// Caps how many OR-joined conditions, and so how many parameter groups, go into one DELETE
        /// statement.
        /// </summary>
        private const int RecordsInBatchCount = 10;

        public UnidrRecordBulkDataAccess(
                ICacheItemType cacheItemType,
                ICacheProperties cacheProperties,
                IRevisions revisions,
                IDatabase database,
                ILogonUserInfo logonUserInfo,
                IVersioningDisciplineFactory versioningDisciplineFactory)
        {
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _revisions = revisions;
            _database = database;
            _logonUserInfo = logonUserInfo;
            _versioningDisciplineFactory = versioningDisciplineFactory;
        }

        /// <summary>
        ///     Delete a set of records, by the fields <c>[dr_relationship_id]</c>, <c>[departure_id]</c> and
        ///     <c>[destination_id]</c>
        /// </summary>
        /// <param name="unidrRecords">Records to delete</param>
        public void Delete(IEnumerable<UnidrRecord> unidrRecords)
        {
            DeleteImplementation(unidrRecords, false);
        }

        /// <summary>
        ///     Adds a group of records
        /// </summary>
        public void Add(IEnumerable<UnidrRecord> unidrRecords)
        {
            // The helper is built from the injected services, and the using block disposes it
            // whether or not WriteToServer completes.
            using (var helper = new SqlBulkCopyHelper(_cacheItemType, _cacheProperties, _database, _revisions, _logonUserInfo, _versioningDisciplineFactory))
            {
                foreach (var record in unidrRecords)
                {
                    helper.AddRow(record.RelationshipId, record.DepartureId, record.DestinationId);
                }

                helper.WriteToServer();
            }
        }

        /// <summary>
        /// With the flag false, as Delete passes it, a row is deleted only on an exact match of all
        /// three ids; with the flag true, a row matching either the destination id or the departure
        /// id alone is deleted.
        /// </summary>
        private void DeleteImplementation(IEnumerable<UnidrRecord> unidrRecords, bool useDepartureOrDestinationIdsOnly)
        {
            var db = _database.InnDatabase;
            var tableName = db.GetTableName("unidr_Relationship");
            string sql = "DELETE FROM " + tableName + " WHERE ";
            var parameters = new InnovatorDBCommandParameterCollection();
            var sqlBatchConditions = new List<string>(RecordsInBatchCount);

            int recordsCount = 0;
            int paramsCount = 0;
            // Counting first lets the loop flush the last, shorter batch when it reaches the final
            // record; an empty input runs no statement.
            int foundedRecords = unidrRecords.Count();
            foreach (var unidr in unidrRecords)
            {
                recordsCount++;
                // The suffix runs from 0 to 9 within a batch and restarts after each flush, so
                // parameter names stay unique within one statement.
                var count = paramsCount.ToString(CultureInfo.InvariantCulture);
                parameters.Add("@destination_id_" + count, InnovatorDataType.Id, unidr.DestinationId);
                parameters.Add("@departure_id_" + count, InnovatorDataType.Id, unidr.DepartureId);

                if (useDepartureOrDestinationIdsOnly)
                {
                    sqlBatchConditions.Add(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "destination_id = @destination_id_{0} OR departure_id = @departure_id_{0}",
                            count));
                }
                else
                {
                    parameters.Add("@dr_relationship_id_" + count, InnovatorDataType.Id, unidr.RelationshipId);
                    sqlBatchConditions.Add(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "departure_id = @departure_id_{0} AND destination_id = @destination_id_{0} AND dr_relationship_id = @dr_relationship_id_{0}",
                            count));
                }

                paramsCount++;
                // Example: 23 records give three statements with 10, 10 and 3 conditions, each
                // shaped like DELETE FROM table WHERE (c0) OR (c1) OR (c2).
                if (paramsCount == RecordsInBatchCount || recordsCount == foundedRecords)
                {
                    var bunchOfConditions = "(" + string.Join(") OR (", sqlBatchConditions) + ")";
                    var sqlWithConditions = sql + bunchOfConditions;
                    db.ExecuteSQL(sqlWithConditions, parameters);
                    // Fresh collections for the next batch keep earlier parameters and conditions
                    // out of it.
                    parameters = new InnovatorDBCommandParameterCollection();
                    sqlBatchConditions = new List<string>(RecordsInBatchCount);
                    paramsCount = 0;
                }
            }
        }
    }
}
