using System.Collections.Generic;
using System.Text;

namespace Aras.Server.Core
{
	/// <summary>Helpers that build SQL text and gather query results.</summary>
	public static class QueryTextExtensions
	{
		/// <summary>Appends the text and a CR LF line end, whatever the platform.</summary>
		public static StringBuilder AppendWindowsLine(this StringBuilder builder, string value = null)
		{
			return builder.Append(value).Append("\r\n");
		}

		/// <summary>Adds the value to the key's set, starting the set when the key is new.</summary>
		public static void AddValueToHashSet<TKey, TValue>(this IDictionary<TKey, HashSet<TValue>> dictionary, TKey key, TValue value)
		{
			if (!dictionary.TryGetValue(key, out HashSet<TValue> set))
			{
				set = new HashSet<TValue>();
				dictionary.Add(key, set);
			}
			set.Add(value);
		}
	}
}
