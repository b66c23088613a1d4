/*
 * Holds the parsed output format, that is, the type and the raw key_properties text; both can be
 * empty.
 */
using System.Collections.Immutable;

namespace Aras.QueryBuilder.Formatters;

internal class OutputFormatInfo
{
	internal string Type { get; }
	internal string KeyProperties { get; }

	internal OutputFormatInfo(string type, string keyProperties)
	{
		Type = type;
		KeyProperties = keyProperties;
	}
}
