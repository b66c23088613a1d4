/*
 * Holds one clause literal as a term plus negation and service flags, and compares literals by
 * value across all three.
 */
using System;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal class ClauseLiteral : IEquatable<ClauseLiteral>
    {
        internal ExpressionTerm Literal { get; }
        internal bool IsNegated { get; }
        internal bool IsService { get; }

        internal ClauseLiteral(ExpressionTerm literal, bool isNegated, bool isService)
        {
            // A null term is rejected here, so Equals can call Literal.Equals without checking for
            // null.
            Literal = literal ?? throw new ArgumentNullException(nameof(literal));
            IsNegated = isNegated;
            IsService = isService;
        }

        public bool Equals(ClauseLiteral other)
        {
            if (other == null)
            {
                return false;
            }

            return IsNegated == other.IsNegated &&
                   IsService == other.IsService &&
                   Literal.Equals(other.Literal);
        }

        public override bool Equals(object obj)
        {
            // Null, or any object that is not a ClauseLiteral, becomes null here and so compares
            // unequal.
            return Equals(obj as ClauseLiteral);
        }
    }
}
