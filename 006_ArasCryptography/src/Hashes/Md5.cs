/*
 * Produces MD5 hex digests of strings and checks whether a string has the shape of one. Text is
 * encoded (ASCII by default) and hashed, each byte is written as two hex digits, and the whole
 * string is then cased as requested.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Aras.Cryptography.Hashes {
	public static class Md5 {
		private static readonly Regex Md5HashRegex = new Regex("^[0-9A-F]{32}$", RegexOptions.IgnoreCase);

		public static string ComputeHash(string val) {
			return ComputeHash(val, null, true);
		}

		public static string ComputeHash(string val, Encoding encoding, bool toLower) {
			using(var cryptoSP = new MD5CryptoServiceProvider()) {
				encoding = encoding ?? new ASCIIEncoding();
				var byteDate = encoding.GetBytes(val);
				var hash = string.Empty;
				var hashBytes = cryptoSP.ComputeHash(byteDate);
				for (short offset = 0; offset < hashBytes.GetLength(0); offset++) {
					string value = Convert.ToString(hashBytes[offset], 16);
					// Convert.ToString drops leading zeros, so byte 0x0A gives "a". Padding it to
					// "0a" keeps the digest at 32 characters.
					if (value.Length == 1) {
						value = "0" + value;
					}
					hash += value;
				}
				if (toLower) {
					hash = hash.ToLowerInvariant();
				} else {
					hash = hash.ToUpperInvariant();
				}
				return hash;
			}
		}

		public static bool IsHash(string hashLike) {
			return Md5HashRegex.IsMatch(hashLike);
		}
	}
}
