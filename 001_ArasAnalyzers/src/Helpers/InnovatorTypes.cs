/*
 * Resolves the Aras IOM and server-core types from a compilation by full metadata name, looking
 * each one up again on every call.
 */
using Microsoft.CodeAnalysis;

namespace Aras.Analyzers.Helpers
{
  internal static class InnovatorTypes
  {
    /// <summary>
    /// Null when no referenced assembly, or more than one, defines the name; DerivesFrom then
    /// returns false for it.
    /// </summary>
    public static INamedTypeSymbol Innovator(Compilation compilation) => compilation.GetTypeByMetadataName("Aras.IOM.Innovator");
    public static INamedTypeSymbol Item(Compilation compilation) => compilation.GetTypeByMetadataName("Aras.IOM.Item");
    public static INamedTypeSymbol InnovatorDatabase(Compilation compilation) => compilation.GetTypeByMetadataName("Aras.Server.Core.InnovatorDatabase");
    public static INamedTypeSymbol IInnovatorDatabase(Compilation compilation) => compilation.GetTypeByMetadataName("Aras.Server.Core.IInnovatorDatabase");
    public static INamedTypeSymbol ItemCriteria(Compilation compilation) => compilation.GetTypeByMetadataName("Aras.Server.Core.ItemCriteria");
  }
}
