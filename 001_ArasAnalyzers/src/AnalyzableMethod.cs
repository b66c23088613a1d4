/*
 * Describes a method, by containing type and name, plus the index of the argument to check, which
 * defaults to the first.
 */
using Microsoft.CodeAnalysis;

namespace Aras.Analyzers
{
	internal class AnalyzableMethod : KnownSignature
	{
		public int AnalyzableParameter { get; }

		public AnalyzableMethod(INamedTypeSymbol containingType, string methodName, int parameterIndex = 0) : base(containingType, methodName)
		{
			AnalyzableParameter = parameterIndex;
		}
	}
}
