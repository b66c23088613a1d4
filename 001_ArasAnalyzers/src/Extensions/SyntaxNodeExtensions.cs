using Microsoft.CodeAnalysis;

namespace Aras.Analyzers.Extensions
{
  /// <summary>
  /// Extensions to make analysis of syntax nodes easier
  /// </summary>
  internal static class SyntaxNodeExtensions
  {
    /// <summary>Gets the symbol represented by this node.</summary>
    /// <param name="node">The node.</param>
    /// <param name="model">The semantic model.</param>
    /// <returns>If this is a declaration node, returns the declared symbol. Else returns referenced symbol.</returns>
    public static ISymbol GetDeclaredOrReferencedSymbol(this SyntaxNode node, SemanticModel model)
    {
      if (node is null)
      {
        return null;
      }

      // The declaration lookup is tried first; for nodes that declare nothing it gives null, and
      // the symbol the node refers to is used instead, which is also null when binding fails or is
      // ambiguous.
      return model.GetDeclaredSymbol(node) ?? model.GetSymbolInfo(node).Symbol;
    }
  }
}
