/*
 * Stores an item, its original root set ids and a lock mode. Only the lock mode can change later.
 * The constructor keeps the references it is given, with no copying and no null checks.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class QrgNodeBase
    {
        internal QualifiedItem QualifiedItem { get; }

        internal IEnumerable<string> OriginalRootSetIds { get; }

        internal QrgLockMode LockMode { get; set; }

        internal QrgNodeBase(QualifiedItem qualifiedItem, IEnumerable<string> originalRootSetIds, QrgLockMode lockMode)
        {
            QualifiedItem = qualifiedItem;
            OriginalRootSetIds = originalRootSetIds;
            LockMode = lockMode;
        }
    }
}
