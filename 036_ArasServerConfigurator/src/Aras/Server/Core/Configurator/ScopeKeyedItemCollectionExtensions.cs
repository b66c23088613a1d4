/*
 * Typed helpers for storing and reading items in a collection keyed by string with object values.
 * Both throw ArgumentNullException for a null collection and leave everything else to the
 * collection's indexer.
 */
using System;

using Aras.Server.Core.Configurator;

namespace Aras.Server.Core.Configurator
{
	internal static class ScopeKeyedItemCollectionExtensions
	{
		internal static void AddOrUpdateItem<T>( this IKeyedItemCollection<string, object> scopeKeyedItemCollection, string key, T item )
		{
			if( scopeKeyedItemCollection == null )
			{
				throw new ArgumentNullException( nameof( scopeKeyedItemCollection ) );
			}

			scopeKeyedItemCollection[key] = item;
		}

		internal static bool TryGetItem<T>( this IKeyedItemCollection<string, object> scopeKeyedItemCollection, string key, out T item ) where T : class
		{
			if( scopeKeyedItemCollection == null )
			{
				throw new ArgumentNullException( nameof( scopeKeyedItemCollection ) );
			}

			// The as cast gives null for a null value and for a value of another type, so false
			// covers both cases.
			item = scopeKeyedItemCollection[key] as T;
			return item != null;
		}
	}
}
