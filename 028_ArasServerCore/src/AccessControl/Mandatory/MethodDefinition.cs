/*
 * Describes a policy method signature, an identifier plus ordered parameter kinds, with value
 * equality so it can key the provider's generator table and be printed in error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal sealed class MethodDefinition : IEquatable<MethodDefinition>
	{
		public MultiPartIdentifier Identifier { get; }
		public IReadOnlyList<QueryValueType> Parameters { get; }

		public MethodDefinition(MultiPartIdentifier identifier, params QueryValueType[] parameters)
		{
			Identifier = identifier;
			Parameters = parameters;
		}

		public MethodDefinition(MultiPartIdentifier identifier, IReadOnlyList<QueryValueType> parameters)
		{
			Identifier = identifier;
			Parameters = parameters;
		}

		public bool Equals(MethodDefinition other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Equal only when the identifiers match and the parameters match pairwise in the same
			// order.
			return Identifier.Equals(other.Identifier)
				&& Parameters.SequenceEqual(other.Parameters);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj is MethodDefinition definition && Equals(definition);
		}

		public override int GetHashCode()
		{
			var definitionHashCode = Identifier.GetHashCode();
			// The hash is seeded with 19 and multiplied by 31 at each step, so parameter order
			// changes it. With no parameters the result is 19, giving (identifierHash * 397) ^ 19.
			var definitionParametersHashCode = Parameters.Aggregate(19, (h, i) => (h * 31) + i.GetHashCode());

			return (definitionHashCode * 397) ^ definitionParametersHashCode;
		}

		public override string ToString()
		{
			// Yields the identifier followed by the comma-separated parameter texts in
			// parentheses, such as a name with two Property<...> entries.
			return FormattableString.Invariant($"{Identifier}({string.Join(", ", Parameters)})");
		}
	}
}
