/*
 * Exposes the SQL parameter name for an id list, plus a WHERE fragment that filters [ID] through
 * GenerateTableOfIDs using that parameter.
 */
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl
{
  /// <summary>
  /// Helper for building [GenerateTableOfIDs](../../../SqlServerCreationScripts/Basic_Functions/GenerateTableOfIDs.sql) function.
  /// </summary>
  internal class IdListSqlParameter
  {
    internal static string Name { get; } = "@itemIds";

    internal static string InWhereClause { get; } = $" WHERE [ID] IN (SELECT ID FROM GenerateTableOfIDs({Name}))";
  }
}
