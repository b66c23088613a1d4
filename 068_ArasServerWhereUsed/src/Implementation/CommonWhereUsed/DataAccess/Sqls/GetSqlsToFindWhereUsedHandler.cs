/*
 * Assembles the list of where-used statements for a root item. @id, @false and @true are added to
 * one parameter collection before any sub-handler runs, because the statements those handlers
 * return refer to them. The same collection is returned so that every statement can be executed
 * with it. Statements for relationship related_id properties and for regular properties are merged
 * into one UNION ALL statement at index 0. X property statements are appended after it as separate
 * entries.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.GetItem.QueryDataInfo;
using System.Collections.Generic;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
    internal sealed class GetSqlsToFindWhereUsedHandler : IActionHandler<GetSqlsToFindWhereUsed, (List<string> Sqls, InnovatorDBCommandParameterCollection Parameters)>
    {
        private readonly IQueryDataInfoFactory _queryDataInfoFactory;
        private readonly IActionProcessor _actionProcessor;

        public GetSqlsToFindWhereUsedHandler(
            IQueryDataInfoFactory _queryDataInfoFactory,
            IActionProcessor _actionProcessor)
        {
            this._queryDataInfoFactory = _queryDataInfoFactory;
            this._actionProcessor = _actionProcessor;
        }

        public (List<string> Sqls, InnovatorDBCommandParameterCollection Parameters) Invoke(GetSqlsToFindWhereUsed action)
        {
            var itemTypeInfo = action.RootItemTypeInfo;
            var itemId = action.RootItemId;
            var queryDataInfo = _queryDataInfoFactory.Create(itemTypeInfo, new List<SelectedColumnInfo>());
            var args = queryDataInfo.DbCommandParameters;
            // @id is bound as an Item value, and each sub-handler's WHERE clauses compare columns
            // against it.
            args.Add("@id", InnovatorDataType.Item, itemId);
            args.Add(new InnovatorDBCommandParameter("@false", InnovatorDataType.Boolean, "0"));
            args.Add(new InnovatorDBCommandParameter("@true", InnovatorDataType.Boolean, "1"));

            //Add relationship related_id references
            var relationshipRelatedIdPropertySqls = new List<string>();
            var sqlToFindWhereUsedViaRelationshipRelatedIdProperty =
                new GetSqlsToFindWhereUsedViaRelationshipRelatedIdProperty(itemTypeInfo, queryDataInfo, args);
            relationshipRelatedIdPropertySqls.AddRange(_actionProcessor.Process(sqlToFindWhereUsedViaRelationshipRelatedIdProperty));

            var sqlToFindWhereUsedViaRegularProperty = new GetSqlsToFindWhereUsedViaRegularProperty(itemTypeInfo, args);
            relationshipRelatedIdPropertySqls.AddRange(_actionProcessor.Process(sqlToFindWhereUsedViaRegularProperty));

            var sqls = new List<string>();
            // With no relationship or regular-property statements, no combined entry is added. The
            // list may then hold only X property statements or be empty, and an empty list means
            // the caller executes nothing.
            if (relationshipRelatedIdPropertySqls.Count > 0)
                sqls.Add(IEnumerableExtensions.JoinWithUnionAll(relationshipRelatedIdPropertySqls));

            var sqlToFindWhereUsedViaXProperty = new GetSqlsToFindWhereUsedViaXProperty(itemTypeInfo, args);
            sqls.AddRange(_actionProcessor.Process(sqlToFindWhereUsedViaXProperty));
            return (sqls, args);
        }
    }
}
