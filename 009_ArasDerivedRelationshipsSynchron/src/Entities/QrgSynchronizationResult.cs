/*
 * Carries the outcome of a synchronization as two collections, one to add and one to delete. The
 * collections are stored exactly as passed, with no null checks.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class QrgSynchronizationResult
    {
        internal IReadOnlyCollection<UnidrInfo> UnidrInfosToAdd { get; }

        internal IReadOnlyCollection<UnidrInfo> UnidrInfosToDelete { get; }

        public QrgSynchronizationResult(
            IReadOnlyCollection<UnidrInfo> unidrInfosToAdd,
            IReadOnlyCollection<UnidrInfo> unidrInfosToDelete)
        {
            UnidrInfosToAdd = unidrInfosToAdd;
            UnidrInfosToDelete = unidrInfosToDelete;
        }
    }
}
