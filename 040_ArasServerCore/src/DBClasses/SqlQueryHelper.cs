/*
 * Static helpers that escape text for SQL string literals and for bracketed database object names.
 */
namespace Aras.Server.Core.DBClasses;

using Veracode.Attributes;

internal static class SqlQueryHelper
{
  /// <summary>
  /// Doubles each single quote, so it's becomes it''s; null input yields null.
  /// </summary>
  [SqlQueryCleanser("Replaces \"'\" by \"''\". Does not allow injection through string literal.")]
  internal static string EscapeString(this string? strIn) => strIn?.Replace("'", "''");

  /// <summary>
  /// Only adds surrounding quotes and escapes nothing, so embedded quotes pass through unchanged.
  /// </summary>
  internal static string WrapStringInQuotes(string targetString)
    => "'" + targetString + "'";
  /// <summary>
  /// Doubles closing brackets before wrapping, so a]b becomes [a]]b].
  /// </summary>
  [SqlQueryCleanser("Replaces \"]\" by \"]]\" and wraps value around in []. Does not allow injection through db object name.")]
  internal static string EncloseInSquareBrackets(string name)
    => "[" + name.Replace("]", "]]") + "]";

  internal static string GetSafeDbObjNameWithSchemaName(string schemaName, string objectName)
    => EncloseInSquareBrackets(schemaName) + "." + EncloseInSquareBrackets(objectName);

  /// <summary>
  /// Null becomes []; other names are upper-cased with invariant culture before bracketing.
  /// </summary>
  internal static string GetSafeDbObjectName(this string name)
    => EncloseInSquareBrackets((name ?? string.Empty).ToUpperInvariant());
}
