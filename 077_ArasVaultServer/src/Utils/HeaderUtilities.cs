/*
 * Strips a single pair of enclosing double quotes from a string and returns any other input
 * unchanged.
 */
namespace Aras.Vault.Server.Utils
{
	internal static class HeaderUtilities
	{
		public static string RemoveQuotes(this string input)
		{
			if (!string.IsNullOrEmpty(input) && input.Length >= 2 && input[0] == '"' && input[input.Length - 1] == '"')
				input = input.Substring(1, input.Length - 2);
			return input;
		}
	}
}
