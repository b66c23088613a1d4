/*
 * Immutable data objects for a relationship family's parts: a family element, its derived
 * relationship definition, the query items it hangs on and the family's event handlers. Each class
 * takes all its values in its constructor and exposes them as get-only properties, so a built
 * object cannot be changed afterwards. FamilyElement holds a Relationship and a collection of
 * FamilyElementQueryItem objects.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.DataModel
{
    /// <summary>
    /// One derived relationship of a family (dr_FamilyElement) with the query items that lead to it.
    /// </summary>
    internal class FamilyElement
    {
        /// <summary>
        /// Arguments are stored as given, with no null checks. The collection is kept by reference,
        /// so if the caller passes a mutable list, later changes to it show through
        /// FamilyElementQueryItems.
        /// </summary>
        internal FamilyElement(string id, string sourceId, Relationship relationship, IReadOnlyCollection<FamilyElementQueryItem> familyElementQueryItems)
        {
            Id = id;
            SourceId = sourceId;
            Relationship = relationship;
            FamilyElementQueryItems = familyElementQueryItems;
        }

        internal string Id { get; }
        internal string SourceId { get; }
        internal Relationship Relationship { get; }
        internal IReadOnlyCollection<FamilyElementQueryItem> FamilyElementQueryItems { get; }
    }

    /// <summary>
    /// A derived relationship definition (dr_Relationship).
    /// </summary>
    internal class Relationship
    {
        /// <summary>
        /// Both item type ids are stored unchecked; nothing here requires them to differ or be
        /// non-null.
        /// </summary>
        internal Relationship(string id, string name, string departureItemTypeId, string destinationItemTypeId)
        {
            Id = id;
            Name = name;
            DepartureItemTypeId = departureItemTypeId;
            DestinationItemTypeId = destinationItemTypeId;
        }

        internal string Id { get; }
        internal string Name { get; }
        internal string DepartureItemTypeId { get; }
        internal string DestinationItemTypeId { get; }
    }

    /// <summary>
    /// A dr_FamilyElement qry_QueryItem row: the query reference a family element hangs on.
    /// </summary>
    internal class FamilyElementQueryItem
    {
        /// <summary>
        /// The parent query reference ref id comes first, ahead of id and sourceId, so positional
        /// calls must keep this order.
        /// </summary>
        internal FamilyElementQueryItem(string parentQueryReferenceRefId, string id, string sourceId)
        {
            ParentQueryReferenceRefId = parentQueryReferenceRefId;
            Id = id;
            SourceId = sourceId;
        }

        internal string ParentQueryReferenceRefId { get; }
        internal string Id { get; }
        internal string SourceId { get; }
    }

    /// <summary>
    /// A method a family runs before or after it persists relationships (dr_FamilyEventHandler).
    /// </summary>
    internal class RelationshipFamilyEventHandler
    {
        /// <summary>
        /// Handlers are not sorted here; SortOrder is only stored for callers to order them by.
        /// </summary>
        internal RelationshipFamilyEventHandler(string id, string sourceId, string eventHandlerId, RelationshipFamilyEventType relationshipFamilyEventType, string eventData, int sortOrder)
        {
            Id = id;
            SourceId = sourceId;
            EventHandlerId = eventHandlerId;
            RelationshipFamilyEventType = relationshipFamilyEventType;
            EventData = eventData;
            SortOrder = sortOrder;
        }

        internal string Id { get; }
        internal string SourceId { get; }
        internal string EventHandlerId { get; }
        internal RelationshipFamilyEventType RelationshipFamilyEventType { get; }
        internal string EventData { get; }
        internal int SortOrder { get; }
    }
}
