/*
 * Extension helpers for dictionaries that keep one value per key, created on demand.
 * GetOrCreateValue returns the stored value or adds a new default-constructed one, and AddToList
 * builds on it to append items to per-key lists.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Aras.Server.EffectivityServices
{
    internal static class DictionaryExtensions
    {	
        internal static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            where TValue : new()
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            TValue value;
            // When the key is missing, a new TValue is stored and returned, so later calls with
            // that key get the same instance. When TValue is a class such as List, callers can
            // change it in place.
            if (!dictionary.ContainsKey(key))
            {
                value = new TValue();
                dictionary.Add(key, value);
            }
            else
            {
                value = dictionary[key];
            }

            return value;
        }

        /// <summary>
        /// Adds the item to the list stored under the key, creating the list first when the key is new.
        /// </summary>
        internal static void AddToList<TKey, TItem>(this IDictionary<TKey, List<TItem>> dictionary, TKey key, TItem item)
        {
            // No null checks happen here; a null dictionary or key throws ArgumentNullException
            // from GetOrCreateValue.
            dictionary.GetOrCreateValue(key).Add(item);
        }
    }
}
