/*
 * Holds one key:value pair and parses it from text, splitting at the first colon only. Parse
 * throws ArgumentException wherever TryParse would return false.
 */
namespace Aras.OAuth.Server;

using System;
using System.Diagnostics;
using System.Globalization;

[DebuggerDisplay(@"\{{Key}:{Value}\}")]
internal class AcrValue
{
	internal AcrValue(string key, string value)
	{
		if (string.IsNullOrEmpty(key))
		{
			throw new ArgumentNullException(nameof(key));
		}

		this.Key = key;
		this.Value = value ?? throw new ArgumentNullException(nameof(value));
	}

	internal string Key
	{
		get;
	}

	internal string Value
	{
		get;
	}

	internal static AcrValue Parse(string value)
	{
		if (!TryParse(value, out var result))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Cannot parse '{0}' acr value.", value));
		}

		return result;
	}

	internal static bool TryParse(string value, out AcrValue acrValue)
	{
		acrValue = null;

		if (string.IsNullOrEmpty(value))
		{
			return false;
		}

		// The limit of 2 keeps any later colons in the value: "a:b:c" gives key "a" and value
		// "b:c", and "a:" gives an empty value, which is accepted.
		var parts = value.Split(new[] { ':' }, 2);
		if (parts.Length != 2)
		{
			return false;
		}

		if (string.IsNullOrEmpty(parts[0]))
		{
			return false;
		}

		acrValue = new AcrValue(parts[0], parts[1]);
		return true;
	}

	public override string ToString() => this.Key + ":" + this.Value;
}
