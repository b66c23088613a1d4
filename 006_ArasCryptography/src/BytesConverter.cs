using System.Text;

namespace Aras.Cryptography {
	internal static class BytesConverter {
		/// <summary>
		/// Joins every byte formatted with the given format, e.g. "X2" gives upper-case hex.
		/// </summary>
		internal static string ToString(byte[] bytes, string format) {
			var result = new StringBuilder(bytes.Length * 2);
			foreach (byte value in bytes) {
				result.Append(value.ToString(format, System.Globalization.CultureInfo.InvariantCulture));
			}
			return result.ToString();
		}
	}
}
