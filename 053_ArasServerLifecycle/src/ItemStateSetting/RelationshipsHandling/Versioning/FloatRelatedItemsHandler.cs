/*
 * Floats the related items of one relationship type to their latest version when the target
 * lifecycle state asks for it. It returns early unless the state's float flag is set, the
 * relationship type names a related item type, and that item type is versionable. It resolves both
 * item types from the item type cache and passes the related and relationship ids to the
 * versioning service, matched on the related_id column.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.Versioning {
    internal sealed class FloatRelatedItemsHandler : IActionHandler<FloatRelatedItems> {
        private readonly ICacheItemType _cacheItemType;
        private readonly IVersionItem _versionItem;

        public FloatRelatedItemsHandler(ICacheItemType cacheItemType, IVersionItem versionItem) {
            _cacheItemType = cacheItemType;
            _versionItem = versionItem;
        }

        public void Invoke(FloatRelatedItems action) {
            RelationshipTypeInfo relTypeInfo = action.RelTypeInfo;
            LifeCycleStateInfo lifeCycleState = action.LifeCycleState;
            System.Collections.Generic.IList<string> relshipIds = action.RelshipIds;
            System.Collections.Generic.IList<string> relatedIds = action.RelatedIds;

            if (lifeCycleState.DoFloatToTheLatestVersion) {
                string relatedItemTypeId = relTypeInfo.RelatedId;
                if (string.IsNullOrEmpty(relatedItemTypeId)) {
                    return;
                }

                ItemTypeInfo relatedItemType = _cacheItemType.GetItemType(CriteriaType.Id, relatedItemTypeId);
                if (!relatedItemType.IsVersionable) {
                    return;
                }

                // The source type is looked up by the relationship type's name rather than by an
                // id.
                ItemTypeInfo srcItemType = _cacheItemType.GetItemType(CriteriaType.Name, relTypeInfo.Name);
                _versionItem.FloatItems(relatedItemType, srcItemType, new[] { "related_id" }, relatedIds, relshipIds);
            }
        }
    }
}
