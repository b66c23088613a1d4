/*
 * Persists unidr additions and deletions, optionally with item changes, and exposes how many
 * unidrs remediation added and removed.
 */
using System.Collections.Generic;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.Server.Core.ChangeTracker;

namespace Aras.DerivedRelationships.Persistence
{
    internal interface IQrgDataSaver
    {
        int RemediationAddedUnidrsCount { get; }

        int RemediationRemovedUnidrsCount { get; }

        void Persist(IEnumerable<UnidrInfo> unidrInfosToAdd, IEnumerable<UnidrInfo> unidrInfosToDelete, IReadOnlyCollection<ItemChange> allItemChanges = null);
    }
}
