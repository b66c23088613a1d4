/*
 * Builds a query definition that walks from the query item at the incoming join to the item at a
 * given execution path and selects only its ids. When parent keys are supplied, the walk starts
 * from the join's parent query, filtered to those ids. When they are null, it starts from the
 * join's child query. Each step along the path is narrowed to one outgoing reference, with fetch,
 * offset and select settings reset and the condition pruned to parts tied to the next child.
 */
using Aras.QueryBuilder.Formatters;
using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder;

internal class ParentKeysProvider
{
    internal ParentKeysProvider(IEnumerable<string> parentKeys, JoinPredicate incomingJoinPredicate, IEnumerable<string> incomingExecutionPathSegments)
    {
        this._parentKeys = parentKeys;
        this._incomingExecutionPathSegments = incomingExecutionPathSegments;
        this._incomingJoinPredicate = incomingJoinPredicate;
    }

    internal QueryDefinition GetParentKeysQueryDefinition(ExecutionPathVariable executionPathToParentKeys)
    {
        var isOptimizationApplied = this._parentKeys == null;
        // ExecutionPath drops the last incoming segment, so ["a","b"] becomes ["a"]. The root
        // query item is cloned before it is changed.
        var queryDefinition = new QueryDefinition
        {
            ExecutionPath = this._incomingExecutionPathSegments.Take(this._incomingExecutionPathSegments.Count() - 1),
            QueryItem = (isOptimizationApplied 
                ? this._incomingJoinPredicate.ChildQuery
                : this._incomingJoinPredicate.ParentQuery)
                .Clone(),
        };

        if (!isOptimizationApplied)
        {
            // The id filter replaces any existing condition, and incoming references are cleared
            // so the root stands alone.
            var idProperty = new Property(queryDefinition.QueryItem.AvailableProperties["id"]);
            queryDefinition.QueryItem.Condition = new InExpression(idProperty, new List<string>(this._parentKeys));
            queryDefinition.QueryItem.IncomingReferences.Clear();
        }

        this.BuildQueryDefinitionToParentKeys(queryDefinition.QueryItem, executionPathToParentKeys);

        return queryDefinition;
    }

    private void BuildQueryDefinitionToParentKeys(QueryItem currentRootQueryItem, ExecutionPathVariable executionPathToParentKeys)
    {
        var currentQueryItemChild = currentRootQueryItem;

        // Only segments beyond the incoming ones are walked. Incoming ["a"] with path /a/b/c
        // visits b then c, giving root, then child via b, then leaf via c.
        foreach (var pathSegment in executionPathToParentKeys.GetPathSegments().Skip(this._incomingExecutionPathSegments.Count()))
        {
            var queryItem = currentQueryItemChild;

            // The reference must be looked up before SetupQueryItemProperties clears
            // OutgoingReferences. First throws InvalidOperationException when no reference has
            // this RefId.
            var queryReference = queryItem.OutgoingReferences.First(outgoingReference => outgoingReference.RefId.Equals(pathSegment, System.StringComparison.Ordinal));
            currentQueryItemChild = queryReference.ChildQueryItem.Clone();

            SetupQueryItemProperties(queryItem, RemoveReferencesToNotCurrentChild(queryItem.Condition, pathSegment));

            // After the reset, the only outgoing reference left is a new one to the cloned child,
            // keeping the original RefId and join condition.
            queryItem.OutgoingReferences.Add(new QueryReference
            {
                RefId = queryReference.RefId,
                Condition = queryReference.Condition,
                ParentQueryItem = queryItem,
                ChildQueryItem = currentQueryItemChild,
            });
        }

        SetupLeafQueryItem(currentQueryItemChild);
    }

    private static void SetupLeafQueryItem(QueryItem queryItem)
    {
        // The leaf keeps no condition and selects only id.
        SetupQueryItemProperties(queryItem, condition: null, selectProperties: new HashSet<QueryItemProperty>
        {
            new QueryItemProperty
            { 
                Name = "id", 
                QueryItem = queryItem,
            }
        });
    }

    private static void SetupQueryItemProperties(QueryItem queryItem, Expression condition, HashSet<QueryItemProperty> selectProperties = null)
    {
        queryItem.OutgoingReferences.Clear();
        queryItem.FetchOffsetConfiguration = new List<FetchOffsetConfiguration>();
        queryItem.Condition = condition;
        // A null select set becomes an empty one, so intermediate items select nothing.
        queryItem.SelectProperties = selectProperties ?? new HashSet<QueryItemProperty>();
    }
    
    /// <summary>
    /// Keeps only the parts of a condition that involve the current child; null means nothing is
    /// left. An And drops null parts and becomes null only when all of them are dropped. A single
    /// null part makes a whole Or null, and likewise a Not. With child b, And(count(b) &gt; 0,
    /// count(c) &gt; 0) becomes And(count(b) &gt; 0).
    /// </summary>
    private static Expression RemoveReferencesToNotCurrentChild(Expression expression, string currentChildRefId)
    {
        switch (expression)
        {
            case TrueExpression:
            case FalseExpression:
                return expression;

            case OrExpression or:
            {
                var expressions = or.Expressions;
                var count = expressions.Count; 
                var result = new OrExpression();
                for (var i = 0; i < count; i++)
                {
                    var handledExpression = RemoveReferencesToNotCurrentChild(expressions[i], currentChildRefId);
                    if (handledExpression == null) return null;
                    result.Expressions.Add(handledExpression);
                }

                return result;
            }
            case AndExpression and:
            {
                var expressions = and.Expressions;
                var count = expressions.Count;
                var result = new AndExpression();
                for (var i = 0; i < count; i++)
                {
                    var handledExpression = RemoveReferencesToNotCurrentChild(expressions[i], currentChildRefId);
                    if (handledExpression != null)
                        result.Expressions.Add(handledExpression);
                }

                return result.Expressions.Any() ? result : null;
            }
            case NotExpression notExpression:
            {
                var handledExpr = RemoveReferencesToNotCurrentChild(notExpression.Expression, currentChildRefId);
                return handledExpr == null ? null : new NotExpression(handledExpr);
            }
            // Unary and binary expressions survive only when each operand is a non-aggregate value
            // or an aggregate whose RefIdPath is exactly the current child, compared ordinally.
            // All other expression kinds are dropped.
            case UnaryExpression unaryExpr when IsAggregateValueReferenceOnlyChildItem(unaryExpr.Value, currentChildRefId):
            case BinaryExpression binaryExpr when IsAggregateValueReferenceOnlyChildItem(binaryExpr.FirstOperand, currentChildRefId)
                                                  && IsAggregateValueReferenceOnlyChildItem(binaryExpr.SecondOperand, currentChildRefId):
                return expression;
            default:
                return null;
        }
    }

    private static bool IsAggregateValueReferenceOnlyChildItem(Value value, string currentChildRefId) =>
        value is not Aggregate aggregate || aggregate.RefIdPath.Count == 1 && aggregate.RefIdPath[0].Equals(currentChildRefId, System.StringComparison.Ordinal);

    private readonly IEnumerable<string> _parentKeys;
    private readonly IEnumerable<string> _incomingExecutionPathSegments;
    private readonly JoinPredicate _incomingJoinPredicate; 
}
