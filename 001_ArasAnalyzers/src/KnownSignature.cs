/*
 * Holds a containing type symbol and member name, the pair the analyzers use to name known calls.
 */
using Microsoft.CodeAnalysis;

namespace Aras.Analyzers
{
	internal class KnownSignature
	{
		public INamedTypeSymbol ContainingType { get; }
		public string Name { get; }

		public KnownSignature(INamedTypeSymbol containingType, string name)
		{
			ContainingType = containingType;
			Name = name;
		}
	}
}
