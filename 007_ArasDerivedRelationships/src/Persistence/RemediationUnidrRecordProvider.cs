/*
 * Reads existing records for a remediation run that is limited to one relationship family and a
 * set of departure ids. It passes no permissions checker to the base class. Both Fetch overrides
 * return empty lists without querying, so only GetExistingUnidrRecords reaches the database.
 */
using Aras.DerivedRelationships.Synchronization;
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Persistence
{
    internal class RemediationUnidrRecordProvider : UnidrRecordProvider
    {
        private readonly string _relationshipFamilyId;


        internal RemediationUnidrRecordProvider(Lazy<IInnovatorDatabase> db, string relationshipFamilyId,
            List<string> departureIds) : base(db, null, departureIds)
        {
            _relationshipFamilyId = relationshipFamilyId;
        }


        internal override IEnumerable<UnidrRecord> Fetch(IEnumerable<UnidrRecord> unidrRecordsCriteria, QrgLockMode lockMode)
        {
            return new List<UnidrRecord>();
        }

        internal override IEnumerable<UnidrRecord> Fetch(IEnumerable<string> criteriaIds, QrgLockMode lockMode)
        {
            return new List<UnidrRecord>();
        }

        internal override HashSet<UnidrRecord> GetExistingUnidrRecords()
        {
            // Default adds no lock hint, so this read takes no HOLDLOCK or XLOCK.
            var sql = GetUnidrTableSelectPortion(QrgLockMode.Default);
            var sqlParams = new InnovatorDBCommandParameterCollection();

            // Keeps rows whose relationship is an element of the given family; the base select
            // portion ends in a space, so WHERE can follow it directly.
            sql += $"WHERE unidr.dr_relationship_id IN " +
                $"(SELECT dr_relationship_id FROM {_db.Value.GetTableName("dr_FamilyElement")} " +
                "WHERE source_id = @relationshipFamilyId)";

            // A single departure id uses a plain equality parameter; two or more are sent as one
            // comma-joined text parameter, e.g. a,b, which GenerateTableOfIDs expands.
            if (_departureIds.Count == 1)
            {
                sql += " AND unidr.departure_id = @departure_id";
                sqlParams.Add("@departure_id", InnovatorDataType.Id, _departureIds.First());
            }
            else
            {
                sql += " AND unidr.departure_id IN (SELECT id FROM innovator.GenerateTableOfIDs(@departure_ids))";
                sqlParams.Add("@departure_ids", InnovatorDataType.Text, string.Join(",", _departureIds));
            }

            sqlParams.Add("@relationshipFamilyId", InnovatorDataType.Id, _relationshipFamilyId);
            // ToHashSet enumerates the lazy reader at once, so the query runs before this method
            // returns.
            return ExecuteUnidrSqlAndCreateRecords(sql, sqlParams).ToHashSet();
        }
    }
}
