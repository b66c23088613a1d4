/*
 * Maps a data set row to the item type that its RELATED_ID column refers to, using the item type
 * cache.
 */
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal class MacControlledItemTypeMapper
    {
        private readonly ICacheItemType _cacheItemType;

        public MacControlledItemTypeMapper(ICacheItemType cacheItemType)
        {
            _cacheItemType = cacheItemType;
        }

        public ItemTypeInfo Map(IInnovatorDataSet macControlledItemTypeDataSet)
        {
            // The value is cast, not converted with as, so a value that is not a string throws.
            string itemTypeId = (string)macControlledItemTypeDataSet["RELATED_ID", string.Empty];
            return _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId);
        }
    }
}
