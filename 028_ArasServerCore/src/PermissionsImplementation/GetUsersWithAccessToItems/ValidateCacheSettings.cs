/*
 * Checks caller-supplied cache settings: CacheId must be non-empty and SlidingExpiration must lie
 * between one second and one hour inclusive. Exactly one hour passes, while 0.5 seconds or one
 * hour plus one tick throws.
 */
using System;

namespace Aras.Server.Core.PermissionsImplementation.GetUsersWithAccessToItems
{
    internal class ValidateCacheSettings : IQuery<CacheSettings, bool>
    {
        public bool Ask(CacheSettings context)
        {
            if (string.IsNullOrEmpty(context.CacheId))
            {
                throw new ArgumentException($"{nameof(GetUsersWithAccessToItems)}(): 'CacheID' string must not be empty");
            }
            if (context.SlidingExpiration.TotalSeconds < 1 || context.SlidingExpiration.TotalHours > 1)
            {
                throw new ArgumentException($"{nameof(GetUsersWithAccessToItems)}(): " +
                                            $"'SlidingExpiration' is out of expected range. Please specify value in a range from 1 second to 1 hour");
            }

            return true;
        }
    }
}
