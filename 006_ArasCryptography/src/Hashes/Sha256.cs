/*
 * Computes SHA-256 digests of strings, as upper-case hex by default, or of raw bytes. It also
 * tests whether a string looks like a 64-digit hex digest. The string path encodes with ASCII
 * unless another encoding is given.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Aras.Cryptography.Hashes {
	public static class Sha256 {
		/// <summary>
		/// IgnoreCase lets the check accept digests in either case, so it matches both outputs of
		/// ComputeHash.
		/// </summary>
		private static readonly Regex Sha256HashRegex = new Regex("^[0-9A-F]{64}$", RegexOptions.IgnoreCase);

		public static string ComputeHash(string val) {
			return ComputeHash(val, null, false);
		}

		internal static string ComputeHash(string val, Encoding encoding, bool toLower) {
			using(HashAlgorithm sha256 = new SHA256CryptoServiceProvider()) {
				encoding = encoding ?? Encoding.ASCII;
				var byteData = encoding.GetBytes(val);
				string hash = BytesConverter.ToString(sha256.ComputeHash(byteData), "X2");
				if (toLower) {
					hash = hash.ToLowerInvariant();
				} else {
					hash = hash.ToUpperInvariant();
				}
				return hash;
			}
		}

		public static byte[] ComputeHash(byte[] bytes) {
			using(HashAlgorithm sha256 = new SHA256CryptoServiceProvider()) {
				return sha256.ComputeHash(bytes);
			}
		}

		public static bool IsHash(string hashLike) {
			return Sha256HashRegex.IsMatch(hashLike);
		}
	}
}
