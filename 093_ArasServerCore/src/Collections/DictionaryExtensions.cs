using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>Helpers for dictionaries of lists.</summary>
	public static class DictionaryExtensions
	{
		/// <summary>Adds the value to the key's list, starting the list when the key is new.</summary>
		public static void AddValueToList<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
		{
			if (!dictionary.TryGetValue(key, out var list))
			{
				list = new List<TValue>();
				dictionary.Add(key, list);
			}
			list.Add(value);
		}
	}
}
