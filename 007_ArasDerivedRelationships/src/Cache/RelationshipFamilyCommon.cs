/*
 * Builds the select used to load dr_RelationshipFamily rows, listing exactly the columns
 * RelationshipFamilyInfo.GetInstance reads.
 */
using System.Globalization;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Cache
{
  internal static class RelationshipFamilyCommon
  {
    internal const string NameDbColumnName = "name";
    internal const string DbColumnNameQueryDefinitionId = "query_definition_id";
    internal const string DbColumnNameCurrentStateId = "current_state";
    internal const string DbColumnNameModifiedOn = "modified_on";
    internal const string DbColumnNameDrsPersistentType = "drs_persistent_type";

    /// <summary>
    /// Joined once at type initialization into "id, name, query_definition_id, current_state,
    /// drs_persistent_type, modified_on"; the order doesn't matter to readers, which look values up
    /// by column name.
    /// </summary>
    private static readonly string Properties = Utils.GetPropertyNamesForSqlSelect(new List<string>
    {
      "id", NameDbColumnName, DbColumnNameQueryDefinitionId, DbColumnNameCurrentStateId, DbColumnNameDrsPersistentType, DbColumnNameModifiedOn
    });
    internal static string GetSelectStatement(IInnovatorDatabase connection)
    {
      // The table name is bracket-quoted and followed by the connection's cache isolation hints.
      string relationshipFamilyStatement = string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] {2}", Properties, "dr_RelationshipFamily", connection.GetIsolationLevelSqlHintsForCacheQueries(true));
      return relationshipFamilyStatement;
    }
  }
}
