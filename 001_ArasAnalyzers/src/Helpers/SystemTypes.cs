/*
 * Resolves common framework types from a compilation: primitives, string and DateTime through the
 * compiler's special-type table, the rest by full metadata name. Nothing is cached, so each call
 * queries the given compilation again, and the symbol it returns belongs to that compilation.
 */
using Microsoft.CodeAnalysis;

namespace Aras.Analyzers.Helpers
{
  internal static class SystemTypes
  {
    /// <summary>
    /// GetSpecialType does not give null for a missing core type; it gives a symbol whose TypeKind
    /// is Error.
    /// </summary>
    public static INamedTypeSymbol Boolean(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Boolean);
    public static INamedTypeSymbol Byte(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Byte);
    public static INamedTypeSymbol SByte(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_SByte);
    public static INamedTypeSymbol Short(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Int16);
    public static INamedTypeSymbol UShort(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_UInt16);
    public static INamedTypeSymbol Int(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Int32);
    public static INamedTypeSymbol UInt(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_UInt32);
    public static INamedTypeSymbol Long(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Int64);
    public static INamedTypeSymbol ULong(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_UInt64);
    public static INamedTypeSymbol Decimal(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Decimal);
    public static INamedTypeSymbol Double(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Double);
    /// <summary>
    /// Float resolves to System.Single, the CLR type behind the float keyword.
    /// </summary>
    public static INamedTypeSymbol Float(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_Single);
    /// <summary>
    /// Environment, CultureInfo and FormattableString have no special-type entry, so they use
    /// GetTypeByMetadataName and give null when the name is absent or defined by several referenced
    /// assemblies.
    /// </summary>
    public static INamedTypeSymbol Environment(Compilation compilation) => compilation.GetTypeByMetadataName("System.Environment");
    public static INamedTypeSymbol String(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_String);
    public static INamedTypeSymbol CultureInfo(Compilation compilation) => compilation.GetTypeByMetadataName("System.Globalization.CultureInfo");
    public static INamedTypeSymbol FormattableString(Compilation compilation) => compilation.GetTypeByMetadataName("System.FormattableString");
    public static INamedTypeSymbol DateTime(Compilation compilation) => compilation.GetSpecialType(SpecialType.System_DateTime);
  }
}
