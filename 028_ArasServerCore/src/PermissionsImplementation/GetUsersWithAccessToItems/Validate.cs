/*
 * Checks a GetUsersWithAccessToItems context before the query runs and throws on the first problem
 * found. The problems are a null context, a permission type other than Access, null ItemIds, or
 * neither item type id nor name. Cache settings, when present, go to ValidateCacheSettings.
 */
using System;

namespace Aras.Server.Core.PermissionsImplementation.GetUsersWithAccessToItems
{
    internal class Validate : IQuery<GetUsersWithAccessToItemsContext, bool>
    {
        private readonly ValidateCacheSettings _validateCacheSettings;

        public Validate(ValidateCacheSettings validateCacheSettings)
        {
            _validateCacheSettings = validateCacheSettings;
        }

        public bool Ask(GetUsersWithAccessToItemsContext context)
        {
            return ValidateContext(context);
        }

        private bool ValidateContext(GetUsersWithAccessToItemsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (context.PermissionType != PermissionType.Access)
            {
                // nameof on the namespace yields the text GetUsersWithAccessToItems, so messages
                // read like a call name.
                throw new ArgumentException($"{nameof(GetUsersWithAccessToItems)}()" +
                                            $": Invalid value for parameter '{nameof(context.PermissionType)}' = '{context.PermissionType}'");
            }
            // An empty ItemIds collection passes; only null is rejected.
            if (context.ItemIds == null)
            {
                throw new ArgumentException($"{nameof(GetUsersWithAccessToItems)}(): parameter '{nameof(context.ItemIds)}' can not be NULL");
            }
            // Either value alone is enough; Query prefers the id when both are given.
            if (string.IsNullOrEmpty(context.ItemTypeId) && string.IsNullOrEmpty(context.ItemTypeName))
            {
                throw new ArgumentException($"{nameof(GetUsersWithAccessToItems)}(): " +
                                            $"Either '{nameof(context.ItemTypeId)}' or '{nameof(context.ItemTypeName)}' parameter is required");
            }
            if (context.CacheSettings != null && !_validateCacheSettings.Ask(context.CacheSettings))
            {
                // no method currently returns this result
                return false;
            }

            return true;
        }
    }
}
