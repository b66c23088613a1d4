/*
 * Reads unidr_Relationship rows as UnidrRecord values, optionally under shared or exclusive locks.
 * Both Fetch overloads drop criteria whose destination id the permissions checker lists as
 * skipped, then build parameterized SELECT statements on the shared select portion and return
 * lazily read rows. The record-criteria overload batches ten criteria per statement. The departure
 * list is used here only by FilterUnidrRecordsToAdd, and the base GetExistingUnidrRecords returns
 * an empty set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.DerivedRelationships.Synchronization;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Persistence
{
    /// <summary>
    ///     Provide UniDR records from DB
    /// </summary>
    internal class UnidrRecordProvider
    {
        /// <summary>
        /// Number of criteria per SELECT; each criterion adds up to three parameters.
        /// </summary>
        private const int RecordsInBatchCount = 10;

        /// <summary>
        ///     A list of departureIds(source’s departure_id in the selected criteria) that should remain for query with lock.
        ///     If the list is null then no filtering should be done - process all UniDR.
        ///     If there is one item - effectively tables should be joined by departure_id field.
        ///     If there are more than one items - effectively table should be joined like this
        ///     <c>unidr.departure_id IN (SELECT id FROM innovator.GenerateTableOfIDs(@departureIds))</c>
        /// </summary>
        protected readonly List<string> _departureIds;

        /// <summary>
        /// Lazy, so the database is resolved on the first query or table-name lookup.
        /// </summary>
        protected readonly Lazy<IInnovatorDatabase> _db;
        protected readonly IDerivedRelationshipsPermissionsChecker _permissionsChecker;

        internal UnidrRecordProvider(
            Lazy<IInnovatorDatabase> db,
            IDerivedRelationshipsPermissionsChecker permissionsChecker,
            List<string> departureIds)
        {
            _db = db;
            _permissionsChecker = permissionsChecker;
            _departureIds = departureIds;
        }

        internal virtual IEnumerable<UnidrRecord> Fetch(IEnumerable<UnidrRecord> unidrRecordsCriteria, QrgLockMode lockMode)
        {
            // Null or empty criteria throw ArgumentException rather than yielding an empty result.
            if (unidrRecordsCriteria == null || !unidrRecordsCriteria.Any())
            {
                throw new ArgumentException("Null or empty", "unidrRecordsCriteria");
            }

            IEnumerable<UnidrRecord> resultRecords = new UnidrRecord[0];

            // Ids the checker skips (none without a checker, as a conversion task's generation has)
            // are dropped from the criteria by destination id. If none remain, no query runs and the
            // result is empty.
            var temporaryDestinationIds = _permissionsChecker?.GetSkipCheckPermissionIds() ?? new HashSet<string>();
            if (temporaryDestinationIds.Any())
            {
                unidrRecordsCriteria = unidrRecordsCriteria.Where(unidr => !temporaryDestinationIds.Contains(
                                                                      unidr.DestinationId));

                if (!unidrRecordsCriteria.Any())
                {
                    return resultRecords;
                }
            }

            // whereCondition holds one criterion's clauses, bunchOfWhereConditions holds the
            // batch's criteria, and sqlStringBuilder collects the batch's parameters.
            var whereCondition = new List<string>(3);
            var bunchOfWhereConditions = new List<string>(RecordsInBatchCount);
            var sqlStringBuilder = new InnovatorDBCommandParameterCollection();

            var count = 0;
            string tmpParamName;
            int recordsCount = 0;
            var countFoundedRecords = unidrRecordsCriteria.Count();
            foreach (var unidr in unidrRecordsCriteria)
            {
                recordsCount++;
                // count restarts at 0 after each flush, so parameter suffixes run from 1 to 10
                // within a statement.
                count++;
                var suffix = count.ToString(CultureInfo.InvariantCulture);
                var departureId = unidr.DepartureId;
                var destinationId = unidr.DestinationId;
                var relationshipId = unidr.RelationshipId;
                // A criterion may leave fields empty to widen its match, but at least one field
                // must be set.
                if (string.IsNullOrEmpty(destinationId) && string.IsNullOrEmpty(relationshipId) && string.IsNullOrEmpty(departureId))
                {
                    throw new ArgumentException("All fields are empty in an element", "unidrRecordsCriteria");
                }
                whereCondition.Clear();
                if (!string.IsNullOrEmpty(departureId))
                {
                    tmpParamName = "@dep" + suffix;
                    whereCondition.Add("departure_id = " + tmpParamName);
                    sqlStringBuilder.Add(tmpParamName, InnovatorDataType.Id, departureId);
                }

                if (!string.IsNullOrEmpty(destinationId))
                {
                    tmpParamName = "@dst" + suffix;
                    whereCondition.Add(
                        "destination_id = " + tmpParamName);
                    sqlStringBuilder.Add(tmpParamName, InnovatorDataType.Id, destinationId);
                }

                if (!string.IsNullOrEmpty(relationshipId))
                {
                    tmpParamName = "@r" + suffix;
                    whereCondition.Add(
                        "dr_relationship_id = " + tmpParamName);
                    sqlStringBuilder.Add(tmpParamName, InnovatorDataType.Id, relationshipId);
                }

                // Present fields are ANDed; e.g. a criterion with departure d and relationship r
                // in slot 1 gives departure_id = @dep1 AND dr_relationship_id = @r1.
                bunchOfWhereConditions.Add(string.Join(" AND ", whereCondition));

                // Flushes on a full batch or at the last criterion, so 12 criteria give statements
                // of 10 and 2 OR-joined groups.
                if (count == RecordsInBatchCount || recordsCount == countFoundedRecords)
                {
                    var sql = GetUnidrTableSelectPortion(lockMode) + " WHERE (" +
                        string.Join(") OR (", bunchOfWhereConditions) +
                        ")";

                    // Parameters are copied into a new collection because the query below is read
                    // lazily, after sqlStringBuilder has already been cleared for the next batch.
                    var parameters = new InnovatorDBCommandParameterCollection();
                    for (int i = 0; i < sqlStringBuilder.Count; i++)
                    {
                        parameters.Add(sqlStringBuilder[i]);
                    }

                    var records = ExecuteUnidrSqlAndCreateRecords(sql, parameters);
                    // Union is deferred as well: each batch's SELECT runs, and takes its lock,
                    // only when the caller enumerates the result, and duplicates are dropped by
                    // UnidrRecord equality.
                    resultRecords = resultRecords.Union(records);

                    count = 0;
                    bunchOfWhereConditions.Clear();
                    sqlStringBuilder.Clear();
                }
            }

            return resultRecords;
        }

        internal virtual IEnumerable<UnidrRecord> Fetch(IEnumerable<string> criteriaIds, QrgLockMode lockMode)
        {
            if (criteriaIds == null || criteriaIds.Count() == 0)
            {
                throw new ArgumentException("Null or empty", "criteriaIds");
            }

            // Duplicate ids are removed before counting, so a, b, a becomes a, b and takes the
            // multi-id branch.
            criteriaIds = criteriaIds.Distinct();

            var temporaryDestinationIds = _permissionsChecker?.GetSkipCheckPermissionIds() ?? new HashSet<string>();
            if (temporaryDestinationIds.Any())
            {
                criteriaIds = criteriaIds.Where(destinationId => !temporaryDestinationIds.Contains(
                                                    destinationId));

                if (!criteriaIds.Any())
                {
                    return new UnidrRecord[0];
                }
            }

            string sql = GetUnidrTableSelectPortion(lockMode);
            var parameters = new InnovatorDBCommandParameterCollection();

            // A single id uses a plain equality filter; more ids are sent as one comma-joined text
            // parameter and joined through GenerateTableOfIDs on destination_id.
            switch (criteriaIds.Count())
            {
                case 1:
                    sql += "WHERE unidr.destination_id = @criteria_id";
                    parameters.Add("@criteria_id", InnovatorDataType.Id, criteriaIds.First());
                    break;
                default:
                    sql += "INNER JOIN innovator.GenerateTableOfIDs(@criteria_ids) ids " +
                        "ON ids.ID = unidr.destination_id";
                    parameters.Add("@criteria_ids", InnovatorDataType.Text, string.Join(",", criteriaIds));
                    break;
            }

            return ExecuteUnidrSqlAndCreateRecords(sql, parameters);
        }

        internal virtual HashSet<UnidrRecord> GetExistingUnidrRecords()
        {
            return new HashSet<UnidrRecord>();
        }

        /// <summary>
        /// With a null departure list the set is returned as is; otherwise a new set keeps only
        /// records whose departure id is in the list, so the list {d1} keeps a record from d1 and
        /// drops one from d2.
        /// </summary>
        public HashSet<UnidrRecord> FilterUnidrRecordsToAdd(HashSet<UnidrRecord> unidrRecordsToAdd)
        {
            if (_departureIds != null)
            {
                unidrRecordsToAdd = unidrRecordsToAdd.Where(u => _departureIds.Contains(u.DepartureId)).ToHashSet();
            }

            return unidrRecordsToAdd;
        }

        /// <summary>
        /// The returned text aliases the table as unidr and ends with a space, so callers append
        /// WHERE or JOIN clauses directly.
        /// </summary>
        protected string GetUnidrTableSelectPortion(QrgLockMode lockMode)
        {
            var unidrTable = _db.Value.GetTableName("unidr_Relationship");
            string sql = $"SELECT dr_relationship_id, departure_id, destination_id FROM {unidrTable} unidr ";
            // Shared holds shared locks to the end of the transaction, and
            // Exclusive also takes exclusive locks; any other mode adds no hint.
            if (lockMode == QrgLockMode.Shared)
            {
                sql += "WITH (HOLDLOCK) ";
            }
            else if (lockMode == QrgLockMode.Exclusive)
            {
                sql += "WITH (HOLDLOCK, XLOCK) ";
            }

            return sql;
        }

        /// <summary>
        /// As an iterator, it opens the reader on first enumeration and disposes of it when the
        /// enumerator is disposed; each row yields a record built from the three id columns
        /// converted with ToString.
        /// </summary>
        protected IEnumerable<UnidrRecord> ExecuteUnidrSqlAndCreateRecords(
            string unidrSql,
            InnovatorDBCommandParameterCollection unidrSqlParams)
        {
            using (var rs = _db.Value.ExecuteSelectCommand(unidrSql, unidrSqlParams))
            {
                while (!rs.Eof)
                {
                    var relationshipId = rs["dr_relationship_id"].ToString();
                    var departureId = rs["departure_id"].ToString();
                    var destinationId = rs["destination_id"].ToString();
                    yield return new UnidrRecord(departureId, destinationId, relationshipId);
                    rs.MoveNext();
                }
            }
        }
    }
}
