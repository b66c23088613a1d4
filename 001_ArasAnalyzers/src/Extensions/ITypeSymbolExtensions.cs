using System.Linq;
using Microsoft.CodeAnalysis;

namespace Aras.Analyzers.Extensions
{
  internal static class ITypeSymbolExtensions
  {
    /// <summary>Determines whether this type or base type equals the candidateBase.</summary>
    /// <param name="symbol">The target.</param>
    /// <param name="candidateBaseType">The candidate base type.</param>
    /// <param name="baseTypesOnly">if set to <c>true</c> [base types only].</param>
    /// <returns><c>true</c> if the specified target is or derives from <paramref name="candidateBaseType" />; otherwise, <c>false</c>.</returns>
    public static bool DerivesFrom(this ITypeSymbol symbol, ITypeSymbol candidateBaseType, bool baseTypesOnly = false)
    {
      // A null candidate, such as a type lookup that found nothing, yields false instead of
      // failing the comparison.
      if (candidateBaseType is null)
      {
        return false;
      }

      // Interfaces are checked only when baseTypesOnly is false; AllInterfaces includes inherited
      // ones, so implementing through a base class also counts.
      if (!baseTypesOnly && symbol.AllInterfaces.OfType<ITypeSymbol>().Contains(candidateBaseType))
      {
        return true;
      }

      // The type itself is compared first, so a type counts as deriving from itself.
      while (symbol != null)
      {
        if (symbol.Equals(candidateBaseType))
        {
          return true;
        }

        symbol = symbol.BaseType;
      }

      return false;
    }
  }
}
