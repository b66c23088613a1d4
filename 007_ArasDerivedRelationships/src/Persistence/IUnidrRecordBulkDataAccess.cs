/*
 * Bulk add and delete operations over batches of unidr records.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Persistence
{
    internal interface IUnidrRecordBulkDataAccess
    {
        void Delete(IEnumerable<UnidrRecord> unidrRecords);
        void Add(IEnumerable<UnidrRecord> unidrRecords);
    }
}
