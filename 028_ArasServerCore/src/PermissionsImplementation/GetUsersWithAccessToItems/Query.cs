/*
 * Answers which users have access to each given item. Ask validates the context and stores its
 * cache settings on the injected AccessControlCacheSettings. It then resolves the item type from
 * the cache and asks the permission fetcher for user ids per item. Each fetched result becomes one
 * UsersWithAccessToItem whose map holds a single entry keyed by the context's permission type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.AccessControl.FetchPermissions;

namespace Aras.Server.Core.PermissionsImplementation.GetUsersWithAccessToItems
{
    internal class Query : IQuery<GetUsersWithAccessToItemsContext, IReadOnlyCollection<UsersWithAccessToItem>>
    {
        private readonly AccessControl.Cache.AccessControlCacheSettings _accessControlCacheSettings;
        private readonly AccessControl.FetchPermissions.IFetchPermissions _fetchPermissions;
        private readonly ICacheItemType _cacheItemType;
        private readonly Validate _validate;

        public Query(
            AccessControl.Cache.AccessControlCacheSettings accessControlCacheSettings,
            AccessControl.FetchPermissions.IFetchPermissions fetchPermissions,
            ICacheItemType cacheItemType,
            Validate validate)
        {
            _accessControlCacheSettings = accessControlCacheSettings;
            _fetchPermissions = fetchPermissions;
            _cacheItemType = cacheItemType;
            _validate = validate;
        }
        
        public IReadOnlyCollection<UsersWithAccessToItem> Ask(GetUsersWithAccessToItemsContext context)
        {
            // Validate's boolean result is discarded, so only its exceptions stop the query.
            Validate(context);
            SetAccessControlCacheSettings(context);
            return GetUsersWithAccessToItems(context);
        }

        private void Validate(GetUsersWithAccessToItemsContext context)
        {
            _validate.Ask(context);
        }

        private void SetAccessControlCacheSettings(GetUsersWithAccessToItemsContext context)
        {
            // Overwrites the injected settings, even with null, so the fetch that follows sees
            // this call's cache settings.
            _accessControlCacheSettings.CacheSettings = context.CacheSettings;
        }

        private ItemTypeInfo ItemTypeInfoByContext(GetUsersWithAccessToItemsContext context)
        {
            ItemTypeInfo resultItemType = null;

            // The id wins when both are set. Validate guarantees at least one is non-empty, so one
            // lookup always runs.
            if (!string.IsNullOrEmpty(context.ItemTypeId))
            {
                resultItemType = _cacheItemType.GetItemType(CriteriaType.Id, context.ItemTypeId);
            }
            else if (!string.IsNullOrEmpty(context.ItemTypeName))
            {
                resultItemType = _cacheItemType.GetItemType(CriteriaType.Name, context.ItemTypeName);
            }

            return resultItemType;
        }

        private IReadOnlyCollection<UsersWithAccessToItem> GetUsersWithAccessToItems(GetUsersWithAccessToItemsContext context)
        {
            // ItemIds is enumerated once for Count and again by the fetcher. The count, the ids
            // and the flag for excluding users unable to log in all go into the request.
            var request = new FetchItemIdsRequest(ItemTypeInfoByContext(context), 1,
                                     context.ItemIds.Count(), context.ItemIds, context.ExcludeUsersUnableToLogin);

            return _fetchPermissions.FetchItemIds(request)
                .Select(f => new UsersWithAccessToItem(f.ItemId)
                {
                    UserIdsByPermissionType = { { context.PermissionType, f.UserIds } }
                })
                .ToList();
        }
    }
}
