/*
 * Holds the plain ID and item type ID of one item.
 */
namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class ItemInfo
    {
        internal string ItemId { get; set; }

        internal string ItemTypeId { get; set; }
    }
}
