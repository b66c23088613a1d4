/*
 * Turns an aggregate property's query reference into the SQL that fills an aggregate template.
 * GetQueryReference finds the reference. GetPropertyName extends the execution path with the
 * reference's RefId and lets the executor build the join, which is expected to stop with
 * AggregatePropertyException. It then takes the last QueryDataInfo from the container and restores
 * the path. GetSql combines GetWhereClause and GetTableClause and gives every parameter of the
 * subquery a unique $qb suffix via AppendParameterNameSuffix before formatting the template. When
 * parent and child share an item type, the child table is aliased and GetFkKey locates the foreign
 * key alias that must point back to the parent table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aras.Server.Core;

namespace Aras.QueryBuilder.GetItemProxy
{
    /// <summary>
    /// Class, that is reused by all *PropertyInfoSqlQueryBuilder classes.
    /// As it's not a good practice to reuse inheritance, the composition has been used and helper class created.
    /// </summary>
    internal class AggregatePropertySqlHelper
    {
        /// <summary>
        /// Matches exactly one character that can continue a SQL identifier: a Unicode letter or
        /// digit, @, $, # or _. AppendParameterNameSuffix uses it to tell a whole parameter name
        /// from the start of a longer one.
        /// </summary>
        private static readonly Regex sqlIdentifierSymbolRegex = new Regex(@"^[\p{L}\p{N}@$#_]$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private readonly ServerCoreObjects _serverCoreObjects;

        private readonly VariableStorage _variableStorage;

        internal AggregatePropertySqlHelper(ServerCoreObjects serverCoreObjects, VariableStorage variableStorage)
        {
            _serverCoreObjects = serverCoreObjects;
            _variableStorage = variableStorage;
        }

        #region Methods
        /// <summary>
        /// Returns a query reference object
        /// </summary>
        /// <param name="queryItemProperty">The query item property becomes the parent query item of the returned reference</param>
        /// <param name="refIdPath">Ref id path that identifies the query item query item reference of interest</param>
        /// <returns>The query query item reference of interest</returns>
        internal static QueryReference GetQueryReference(QueryItemProperty queryItemProperty,
            IList<string> refIdPath)
        {
            QueryItem parentQueryItem = queryItemProperty.QueryItem;
            if (parentQueryItem.RefId != queryItemProperty.QueryItem.RefId)
            {
                return null;
            }

            // Only refIdPath[0] is consulted; when no outgoing reference has that RefId,
            // InvalidOperationException is thrown instead of returning null.
            QueryReference queryReference = parentQueryItem.OutgoingReferences.FirstOrDefault(r => r.RefId == refIdPath[0]);

            if (queryReference == null)
            {
                throw new InvalidOperationException();
            }

            return queryReference;
        }


        internal string GetPropertyName(InnovatorDBCommandParameterCollection dbCmdParams, AggregatePropertySqlTemplate sqlTemplate, 
            ILastQueryDataInfoContainer queryDataInfoContainer,
            QueryReference reference, 
            QueryExecutor executor)
        {
            // The current path object is kept so the finally block can put it back.
            var variableValueKeeper = _variableStorage.GetVariable<ExecutionPathVariable>(VariableStorage.ExecutionPath);
            var aggregateExecutionPath = variableValueKeeper.AddPathSegment(reference.RefId); 
            QueryItem currentQueryItem = reference.ParentQueryItem;
            QueryItem childQueryItem = reference.ChildQueryItem;

            QueryDataInfo lastQueryDataInfo = null;
            try
            {
                _variableStorage.SetVariable(VariableStorage.ExecutionPath, aggregateExecutionPath);

                // The join call is expected to end with AggregatePropertyException; the catch is
                // the only place lastQueryDataInfo is set, so a normal return leads to the
                // InvalidOperationException below.
                executor.GetNonfederatedJoinIndex(_variableStorage,
                    childQueryItem, 
                    new JoinPredicate
                    {
                        ParentQuery = currentQueryItem,
                        QueryReferenceRefId = reference.RefId,
                        ChildQuery = childQueryItem,
                        Condition = reference.Condition
                    }, null);
            }
            catch (AggregatePropertyException)
            {
                lastQueryDataInfo = queryDataInfoContainer.LastQueryDataInfo;
            }
            finally
            {
                // Runs on every exit, including exceptions other than AggregatePropertyException,
                // so the extended path does not outlive this call.
                _variableStorage.SetVariable(VariableStorage.ExecutionPath, variableValueKeeper);
            }

            if (lastQueryDataInfo == null)
            {
                throw new InvalidOperationException(
                    "The variable must not be null at this point because we rely on 'catch' block in the algorithm");
            }

            return GetSql(currentQueryItem, childQueryItem, lastQueryDataInfo, dbCmdParams, sqlTemplate);

        }

        private string GetSql(QueryItem queryItem, QueryItem childQueryItem, QueryDataInfo lastQueryDataInfo, InnovatorDBCommandParameterCollection dbCmdParams, AggregatePropertySqlTemplate sqlTemplate)
        {
            var currentItemType = _serverCoreObjects.CacheItemType.GetItemType(CriteriaType.Id, queryItem.ItemTypeId);
            var childItemType = _serverCoreObjects.CacheItemType.GetItemType(CriteriaType.Id, childQueryItem.ItemTypeId);

            // Parent and child of the same item type would read from one table name, so the child
            // gets an alias to keep the subquery's rows apart from the outer query's row.
            var isParentAndChildTheSame = string.Equals(currentItemType.Id, childItemType.Id, StringComparison.OrdinalIgnoreCase);
            string childTableAlias = childItemType.InstanceData;
            if (isParentAndChildTheSame)
            {// in the case of the same child and parent we need to use table alias for one of them, in our case child.
                // An InstanceData value X gives the alias X$qb.
                childTableAlias = childItemType.InstanceData + "$qb";
            }

            var whereClause = GetWhereClause(lastQueryDataInfo, currentItemType, childItemType, isParentAndChildTheSame, childTableAlias);
            var tableClause = GetTableClause(lastQueryDataInfo, isParentAndChildTheSame, childTableAlias);
            // Renaming parameters just before the SQL is returned which is as late as possible.
            // The calling function can still inspect the original names
            int counter = 0;
            // One counter serves all parameters and only grows, and a suffix is skipped while the
            // resulting name already exists in dbCmdParams. Suppose dbCmdParams already holds
            // p$qb0 and the subquery has parameters p and q. For p, counter 0 gives p$qb0, which
            // is taken, and counter 1 gives p$qb1, which is free, leaving counter at 2. q then
            // becomes q$qb2.
            for (int i = 0; i < lastQueryDataInfo.DbCommandParameters.Count; i++)
            {
                InnovatorDBCommandParameter parameter = lastQueryDataInfo.DbCommandParameters[i];
                string tmp = parameter.Name;
                string suffix;
                do
                {
                    suffix = "$qb" + counter.ToString(CultureInfo.InvariantCulture);
                    tmp = parameter.Name + suffix;
                    counter++;
                }
                while (dbCmdParams[tmp] != null);
                // Find and replace all occurrences of @{old_name} with @{new_name}
                whereClause = AppendParameterNameSuffix(whereClause, parameter.Name, suffix);
                tableClause = AppendParameterNameSuffix(tableClause, parameter.Name, suffix);
                // The name changes only after both clauses were rewritten, since
                // AppendParameterNameSuffix searches for the old name; the same parameter object
                // from lastQueryDataInfo is renamed and then added.
                parameter.Name = tmp;
                dbCmdParams.Add(parameter);
            }

            // Argument order follows the template: {0} tables and joins, {1} conditions, {2} child
            // alias.
            return sqlTemplate.Format(tableClause, whereClause, childTableAlias);

        }

        internal string GetWhereClause(QueryDataInfo lastQueryDataInfo, ItemTypeInfo currentItemType, ItemTypeInfo childItemType, bool isParentAndChildTheSame, string childTableAlias)
        {
            // At least one condition is required because it is what ties the child rows to the
            // parent row.
            if (lastQueryDataInfo.WhereConditions.Count < 1)
            {
                throw new InvalidOperationException("We must have at least one Where Condition created by the algorithm that will connect child query item with parent query item.");
            }

            // Conditions c1 and c2 become "c1 AND c2".
            var whereClause = string.Join(" AND ", lastQueryDataInfo.WhereConditions);
            if (isParentAndChildTheSame)
            {
                var childTableNameQuoted = _serverCoreObjects.DbInnDatabase.InnDatabase.GetTableName(childItemType.InstanceData);
                var childTableAliasQuoted = _serverCoreObjects.DbInnDatabase.InnDatabase.GetTableName(childTableAlias);

                var currentTableNameQuoted = _serverCoreObjects.DbInnDatabase.InnDatabase.GetTableName(currentItemType.InstanceData);
                var fkKey = GetFkKey(lastQueryDataInfo, currentItemType);
                var fkTableNameQuoted = _serverCoreObjects.DbInnDatabase.InnDatabase.GetTableName(fkKey);

                // Order matters: the child table is renamed to its alias first, and only then is
                // the foreign key alias rewritten to the parent table name. That way the parent
                // references written in the second step are not turned into the child alias.
                whereClause = AggregatePropertySqlTemplate.ReplaceChildTableNameWithAlias(whereClause, childTableNameQuoted, childTableAliasQuoted);
                whereClause = AggregatePropertySqlTemplate.ReplaceChildTableNameWithAlias(whereClause, fkTableNameQuoted, currentTableNameQuoted);
            }
            return whereClause;
        }

        internal string GetTableClause(QueryDataInfo lastQueryDataInfo, bool isParentAndChildTheSame, string childTableAlias)
        {
            string aggregateTableSql;
            // Check for Administrator whose permissions are ignored
            if (_serverCoreObjects.Permissions.CurrentSecurityPermissions.UserHasRootIdentity())
            {
                aggregateTableSql = _serverCoreObjects.DbInnDatabase.GenerateTableName(lastQueryDataInfo.ItemType.Name);
            }
            else
            {
                aggregateTableSql = _serverCoreObjects.Permissions.GetSecuredFunctionClauseForItemType(
                    "can_discover",
                    lastQueryDataInfo.ItemType, 
                    lastQueryDataInfo);
            }
            // The join statements are concatenated with no separator after the newline. For the
            // same-type case the result starts "<table> as X$qb".
            return aggregateTableSql + (isParentAndChildTheSame ? " as " + childTableAlias : string.Empty) + "\n" + string.Join(string.Empty, lastQueryDataInfo.JoinStatements);
        }

        internal static string AppendParameterNameSuffix(string input, string parameterName, string suffix)
        {
            var stringBuilder = new StringBuilder();
            int posFound = 0;
            while(true)
            {
                // The search is case-insensitive and only the character after a match is checked.
                // With input "a=@p1 OR b=@p10", name "@p1" and suffix "$qb0", the first match is
                // followed by a space and gets the suffix. The second is followed by "0", an
                // identifier character, so it is left alone. The result is "a=@p1$qb0 OR b=@p10".
                int index = input.IndexOf(parameterName, posFound, StringComparison.OrdinalIgnoreCase);
                if(index < 0)
                {
                    stringBuilder.Append(input.Substring(posFound));
                    break;
                }

                stringBuilder.Append(input.Substring(posFound, index - posFound + parameterName.Length));
                int followingPos = index + parameterName.Length;
                if (followingPos >= input.Length)
                {
                    stringBuilder.Append(suffix);
                    break;
                }

                var nextSymbol = input.Substring(followingPos, 1);
                if (!sqlIdentifierSymbolRegex.IsMatch(nextSymbol))
                {
                    stringBuilder.Append(suffix);
                }

                // Searching resumes right after the match, so the same occurrence is not found
                // twice.
                posFound = followingPos;
            }

            return stringBuilder.ToString();
        }

        private static string GetFkKey(QueryDataInfo queryDataInfo, ItemTypeInfo currentItemType)
        {
            // Takes the last entry in enumeration order whose item type equals the parent's
            // (compared with ==) and whose key starts with qb$join$fk, ignoring case. With no
            // match, the default pair's null key triggers the exception below.
            var fkKey = queryDataInfo.ItemTypeByFkTableAlias.LastOrDefault(kv =>
                kv.Value == currentItemType &&
                kv.Key.StartsWith("qb$join$fk", StringComparison.OrdinalIgnoreCase)).Key;

            if (string.IsNullOrEmpty(fkKey))
            {
                throw new InvalidOperationException("Cannot find appropriate foreign key table");
            }
            return fkKey;
        }
        #endregion

    }
}
