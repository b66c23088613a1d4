/*
 * Unidr record provider that reports no stored records: both Fetch overloads and
 * GetExistingUnidrRecords return new empty collections, so BaseQrgDataSaver.Persist keeps the
 * caller's delete set instead of replacing it with stored records.
 */
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.Server.Core;
using System;
using System.Collections.Generic;

#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable SA1300 // Element should begin with upper-case letter
namespace Aras.DerivedRelationships.Persistence
{
    internal class EmptyUnidrRecordProvider : UnidrRecordProvider
    {
        /// <summary>
        /// Passes null as the second base argument; only the database and departure ids are
        /// supplied.
        /// </summary>
        internal EmptyUnidrRecordProvider(Lazy<IInnovatorDatabase> db, List<string> departureIds)
            : base(db, null, departureIds)
        {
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
            return new HashSet<UnidrRecord>();
        }
    }
}
