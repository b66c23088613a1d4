/*
 * Returns a cache value unchanged after throwing ArgumentNullException for null, so EnabledCache
 * never passes a null value to the cache.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal class Value
    {
        public static object Get([NotNull] object value)
        {
            Ensure(value);

            return value;
        }

        private static object Ensure(object value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            return value;
        }
    }
}
