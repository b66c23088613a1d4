namespace Aras.Cryptography {
	public static class HashAlgorithmExtensions {
		/// <summary>
		/// The digest as upper-case hex, two characters a byte.
		/// </summary>
		public static string ComputeHashString(this IHashAlgorithm hashAlgorithm, byte[] dataBytes) {
			return BytesConverter.ToString(hashAlgorithm.ComputeHash(dataBytes), "X2");
		}
	}
}
