/*
 * Read-only pairing of an item type id with a string-to-string item id map whose keys and values
 * are named as old and new version ids.
 */
using System.Collections.Generic;

namespace Aras.DerivedRelationships.Api
{
    public class SystemTemporaryRelationshipsInfo
    {
        internal SystemTemporaryRelationshipsInfo(string itemTypeId, IReadOnlyDictionary<string, string> newVersionItemIdByOldVersionItemId)
        {
            ItemTypeId = itemTypeId;
            NewVersionItemIdByOldVersionItemId = newVersionItemIdByOldVersionItemId;
        }

        public string ItemTypeId { get; }
        public IReadOnlyDictionary<string, string> NewVersionItemIdByOldVersionItemId { get; }
    }
}
