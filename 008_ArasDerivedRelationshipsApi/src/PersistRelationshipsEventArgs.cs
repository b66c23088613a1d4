/*
 * Event payload raised when derived relationships are persisted. It holds the family info, the
 * PersistenceKind, the relationships to add and remove, the system-temporary relationship info,
 * the item changes and the base EventData string. Only this assembly can create one, through the
 * internal constructor.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Api
{
    public sealed class PersistRelationshipsEventArgs : EventArgs
    {
        internal PersistRelationshipsEventArgs(DerivedRelationshipFamilyInfo derivedRelationshipFamilyInfo, PersistenceKind persistenceKind, IEnumerable<UnidrRelationship> newRelationships, IEnumerable<UnidrRelationship> obsoleteRelationships, SystemTemporaryRelationshipsInfo systemTemporaryRelationshipsInfo, string eventData, IEnumerable<ItemChange> itemChanges)
            : base(eventData)
        {
            DerivedRelationshipFamilyInfo = derivedRelationshipFamilyInfo;
            PersistenceKind = persistenceKind;
            NewRelationships = newRelationships;
            ObsoleteRelationships = obsoleteRelationships;
            SystemTemporaryRelationshipsInfo = systemTemporaryRelationshipsInfo;
            ItemChanges = itemChanges;
        }

        public DerivedRelationshipFamilyInfo DerivedRelationshipFamilyInfo { get; }
        public PersistenceKind PersistenceKind { get; }
        /// <summary>
        /// These sequences are kept as passed, so a lazy query is re-run on each enumeration.
        /// </summary>
        public IEnumerable<UnidrRelationship> NewRelationships { get; }
        public IEnumerable<UnidrRelationship> ObsoleteRelationships { get; }
        public SystemTemporaryRelationshipsInfo SystemTemporaryRelationshipsInfo { get; }
        public IEnumerable<ItemChange> ItemChanges { get; }
    }
}
