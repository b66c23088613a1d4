/*
 * Wraps a checksum's bytes so that two checksums compare by content and display as hex; the
 * private byte array is marked for Json.NET serialization.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Aras.Vault.Server.HttpMethodController
{
	internal sealed class Checksum : IEquatable<Checksum>
	{
		[JsonProperty]
		private readonly byte[] _checksum;

		public Checksum(byte[] checksum)
		{
			_checksum = checksum;
		}

		public bool Equals(Checksum other)
		{
			return other != null && _checksum.SequenceEqual(other._checksum);
		}

		/// <summary>
		/// Writes two uppercase hex digits per byte, so the bytes 0x0A and 0xFF give "0AFF".
		/// </summary>
		public override string ToString()
		{
			return _checksum.Aggregate(
				new StringBuilder(64),
				(sb, b) => sb.Append(b.ToString("X2", CultureInfo.InvariantCulture)))
				.ToString();
		}
	}
}
