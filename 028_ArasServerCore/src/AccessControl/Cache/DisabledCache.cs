/*
 * Implements the cache contract as a no-op. Arguments are still null-checked, but Add always
 * reports false and Get always returns null, so callers behave as on a miss.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal class DisabledCache : IAccessControlCache
    {
        public bool Add([NotNull] string key, [NotNull] object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return false;
        }

        public object? Get([NotNull] string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return null;
        }
    }
}
