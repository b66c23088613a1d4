/*
 * Builds one SQL SELECT per relationship type through which items of the property's possible data
 * source types can be referenced. Each query returns the source id, the source type and a
 * use_asterics flag for rows matching @id. The permission-secured function for the relationship
 * item type supplies the FROM source. Any source type parameter a query needs is appended to the
 * caller's cmdParams, which the returned strings depend on.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
    internal sealed class GetSqlsToFindWhereUsedViaRelationshipRelatedIdPropertyHandler : IActionHandler<GetSqlsToFindWhereUsedViaRelationshipRelatedIdProperty, IEnumerable<string>>
    {
        private readonly ICacheRelationshipType _cacheRelationshipType;
        private readonly ICacheItemType _cacheItemType;
        private readonly IDatabase _database;
        private readonly Core.Abstractions.Internal.IPermissions _permissions;

        public GetSqlsToFindWhereUsedViaRelationshipRelatedIdPropertyHandler(
            ICacheRelationshipType _cacheRelationshipType,
            ICacheItemType _cacheItemType,
            IDatabase _database,
            Core.Abstractions.Internal.IPermissions _permissions)
        {
            this._cacheRelationshipType = _cacheRelationshipType;
            this._cacheItemType = _cacheItemType;
            this._database = _database;
            this._permissions = _permissions;
        }

        public IEnumerable<string> Invoke(GetSqlsToFindWhereUsedViaRelationshipRelatedIdProperty action)
        {
            ItemTypeInfo typeInfo = action.ItemTypeInfo;
            QueryDataInfo queryDataInfo = action.QueryDataInfo;
            InnovatorDBCommandParameterCollection cmdParams = action.CmdParams;

            var queries = new List<string>();

            IList<string> possibleItemTypes = typeInfo.PossibleIDsInPropertyDataSource;

            foreach (string possibleItemTypeId in possibleItemTypes)
            {
                List<RelationshipTypeInfo> usedalsRelTypesList = _cacheRelationshipType.GetUsedasRelTypesList(possibleItemTypeId);

                RelationshipTypeInfo relationshipRelTypeInfo = null;
                ItemTypeInfo relationshipTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, possibleItemTypeId);

                // When the data source type is itself a relationship, its own relationship type
                // joins the list if it has a source, and is remembered so the loop can tell it
                // apart.
                if (relationshipTypeInfo.IsRelationship)
                {
                    relationshipRelTypeInfo = _cacheRelationshipType.GetRelTypeInfo(CriteriaForRelationshipType.Name, relationshipTypeInfo.Name);
                    if (!string.IsNullOrEmpty(relationshipRelTypeInfo.SourceId))
                    {
                        usedalsRelTypesList.Add(relationshipRelTypeInfo);
                    }
                }

                for (int i = 0; i < usedalsRelTypesList.Count; i++)
                {
                    RelationshipTypeInfo relTypeInfo = usedalsRelTypesList[i];
                    // True only for the data source type's own relationship type; that query
                    // matches the row's own [id] and selects @true, while every other query
                    // matches [related_id] and selects @false.
                    bool isExactRelationship = relationshipRelTypeInfo != null && string.Equals(relationshipRelTypeInfo.RelationshipId, relTypeInfo.RelationshipId, StringComparison.Ordinal);

                    string query = "SELECT [source_id], ";
                    ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, relTypeInfo.ItemTypeName);

                    // With a SourceId, the source type is a bound parameter holding the parent
                    // item type's id, giving e.g. SELECT [source_id], <name> AS [source_type],
                    // ...; without one, the table's own [source_type] column is selected.
                    if (!string.IsNullOrEmpty(relTypeInfo.SourceId))
                    {
                        string nameInCmdParams = _database.InnDatabase.GetUniqueParameterName("A", "source_type", cmdParams);

                        query = query + nameInCmdParams + @" AS ";
                        cmdParams.Add(nameInCmdParams, InnovatorDataType.Id, this._cacheItemType.GetItemType(CriteriaType.Name, relTypeInfo.ParentItemTypeName).Id);
                    }

                    query += "[source_type], ";
                    // @true, @false and @id are referenced but not added here, so cmdParams must
                    // already carry them when the SQL runs.
                    query += isExactRelationship ? "@true" : "@false";
                    query += " AS [use_asterics] ";

                    query = query +
                        " FROM " +
                        _permissions.GetSecuredFunctionClauseForItemType(null, itemTypeInfo, queryDataInfo) +
                        " WHERE ";
                    query += isExactRelationship ? "[id]" : "[related_id]";
                    query += " = @id";

                    queries.Add(query);
                }
            }

            return queries;
        }
    }
}
