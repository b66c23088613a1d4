using System.Collections.Generic;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Makes item ids: 32 upper-case hexadecimal digits.
	/// </summary>
	public interface IGuidModule
	{
		/// <summary>A new random id.</summary>
		string NewId();

		/// <summary>The same id for the same parts and salt.</summary>
		string CalculateDeterministicId(IEnumerable<string> parts, string salt = "");
	}
}
