/*
 * Lists relationship rows whose RELATED_ID equals a given id, across every relationship type that
 * can use the given item type as its related type. For each id in the type's
 * PossibleIDsInPropertyDataSource, it asks the relationship-type cache for the types that use it
 * as related. It then builds one SELECT per type over that type's instance table and runs the
 * blocks as one UNION ALL query per possible id. Each row yields the relationship type name and
 * the row id. Invoke is a lazy iterator, and one parameter collection is shared by every query it
 * runs.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints;

namespace Aras.Server.Core
{
    internal sealed class GetRelationshipTypesWhereItemTypeUsedAsRelatedHandler : IActionHandler<GetRelationshipTypesWhereItemTypeUsedAsRelated, IEnumerable<(string relTypeName, string id)>>
    {
        private readonly ICacheRelationshipType _cacheRelationshipType;
        private readonly IDatabase _db;

        public GetRelationshipTypesWhereItemTypeUsedAsRelatedHandler(
            ICacheRelationshipType _cacheRelationshipType,
            IDatabase _db)
        {
            this._cacheRelationshipType = _cacheRelationshipType;
            this._db = _db;
        }

        public IEnumerable<(string relTypeName, string id)> Invoke(GetRelationshipTypesWhereItemTypeUsedAsRelated action)
        {
            ItemTypeInfo itemType = action.ItemType;
            string relatedId = action.Id;
            // The collection is created once, outside the loop. Parameters added for one possible
            // id stay in it and are sent with the queries for later ids.
            InnovatorDBCommandParameterCollection cmdParams = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.Item, relatedId },
            };

            foreach (string possibleIdString in itemType.PossibleIDsInPropertyDataSource)
            {
                List<RelationshipTypeInfo> usedAsRelationshipTypesList = _cacheRelationshipType.GetUsedasRelTypesList(possibleIdString);
                // A null or empty list skips this possible id without running a query.
                if (usedAsRelationshipTypesList != null && usedAsRelationshipTypesList.Count != 0)
                {
                    string[] sqlBlocks = new string[usedAsRelationshipTypesList.Count];
                    for (int i = 0; i < usedAsRelationshipTypesList.Count; ++i)
                    {
                        RelationshipTypeInfo relationshipType = usedAsRelationshipTypesList[i];

                        // Spaces in the type name become underscores in the parameter name, e.g.
                        // 'Part BOM' gives @used_as_rel_name_Part_BOM. The null check stops the
                        // same parameter being added twice when a type appears again under another
                        // possible id.
                        string paramName = "@used_as_rel_name_" + relationshipType.Name.Replace(" ", "_");
                        if (cmdParams[paramName] == null)
                        {
                            cmdParams.Add(paramName, InnovatorDataType.String, relationshipType.Name);
                        }

                        // The type name is bound as a parameter and selected as a constant column,
                        // so each row carries the name of the relationship type whose table it
                        // came from.
                        sqlBlocks[i] = " SELECT " + paramName
                                     + " AS [RELTYPENAME], [ID]"
                                     + " FROM " + _db.InnDatabase.GetTableName(relationshipType.InstanceData)
                                     + " WHERE [RELATED_ID]=@id ";
                    }

                    // With a single type the result is one plain SELECT. With n types, it is n
                    // blocks separated by n−1 UNION ALL.
                    string sql = string.Join(" UNION ALL ", sqlBlocks);
                    IInnovatorDataSet rs = _db.InnDatabase.ExecuteSelectCommand(sql, cmdParams);

                    while (!rs.Eof)
                    {
                        string itemId = rs.GetValue<string>("id");
                        string relType = rs.GetValue<string>("reltypename");

                        // A tuple is yielded before MoveNext, so rows are read one at a time as
                        // the caller enumerates.
                        yield return (relType, itemId);

                        rs.MoveNext();
                    }
                }
            }
        }
    }
}
