/*
 * Turns a validated query definition into a T-SQL SELECT syntax tree. Generate first runs the
 * validator and throws with every error if any are found. It then walks the definition with a
 * private visitor that collects three things: select columns, a stack of table references that
 * nests joins, and WHERE conditions. ToSql assembles the statement from that collected state once
 * the walk is done. A visitor instance is created for each call and holds state for that call
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MultiPartIdentifier = Microsoft.SqlServer.TransactSql.ScriptDom.MultiPartIdentifier;

namespace Aras.Server.Core.AccessControl
{
  internal sealed class DerivedRelationshipSqlGenerator
  {
    private readonly ICacheItemType _itemTypeCache;
    private readonly ICacheProperties _propertiesCache;
    private readonly IErrorLookup _errorLookup;

    public DerivedRelationshipSqlGenerator(
      ICacheItemType itemTypeCache,
      ICacheProperties propertiesCache,
      IErrorLookup errorLookup)
    {
      this._itemTypeCache = itemTypeCache;
      this._propertiesCache = propertiesCache;
      this._errorLookup = errorLookup;
    }

    /// <summary>
    /// The result is a ScriptDom tree, not a string, so callers can embed or render it themselves.
    /// </summary>
    public SelectStatement Generate(QueryDefinition queryDefinition)
    {
      DerivedRelationshipImplementationQueryValidator validator = new DerivedRelationshipImplementationQueryValidator(this._propertiesCache, this._errorLookup);

      var validationErrors = validator.Validate(queryDefinition);
      if (validationErrors.Count > 0)
      {
        // The message holds every validation error, one per line, separated by CRLF.
        throw new InnovatorServerException(string.Join("\r\n", validationErrors));
      }
      // The visitor keeps state across Visit calls, so a fresh one is used for each Generate call.
      DerivedRelationshipSqlGenerator.SqlQueryDefinitionVisitor definitionVisitor = new DerivedRelationshipSqlGenerator.SqlQueryDefinitionVisitor(this._itemTypeCache, this._propertiesCache, this._errorLookup);
      queryDefinition.Accept((QueryDefinitionVisitor) definitionVisitor);
      return definitionVisitor.ToSql();
    }

    private sealed class SqlQueryDefinitionVisitor : QueryDefinitionVisitor
    {
      private readonly ICacheItemType _itemTypeCache;
      private readonly ICacheProperties _propertiesCache;
      private readonly IErrorLookup _errorLookup;
      private readonly List<SelectElement> _selectElements;
      /// <summary>
      /// Each visited item pushes one reference. An item with an outgoing reference pops the
      /// previous one and pushes a join in its place, so a chain of items folds into one nested
      /// join tree.
      /// </summary>
      private readonly Stack<TableReference> _fromTableReferences;
      private readonly List<BooleanExpression> _whereConditions;

      public SqlQueryDefinitionVisitor(
        ICacheItemType itemTypeCache,
        ICacheProperties propertiesCache,
        IErrorLookup errorLookup)
      {
        this._itemTypeCache = itemTypeCache;
        this._propertiesCache = propertiesCache;
        this._errorLookup = errorLookup;
        this._selectElements = new List<SelectElement>();
        this._fromTableReferences = new Stack<TableReference>();
        this._whereConditions = new List<BooleanExpression>();
      }

      public SelectStatement ToSql()
      {
        SelectStatement selectStatement = new SelectStatement();
        QuerySpecification specification = new QuerySpecification();
        // If no item selected any properties, the list is empty and the statement falls back to
        // SELECT *.
        foreach (SelectElement selectElement in this._selectElements.DefaultIfEmpty<SelectElement>(new SelectStarExpression()))
        {
          specification.SelectElements.Add(selectElement);
        }
        FromClause fromClause = new FromClause();
        // Only the top of the stack is used, which after joining is the outermost join or the
        // single table.
        fromClause.TableReferences.Add(this._fromTableReferences.Pop());
        specification.FromClause = fromClause;
        if (this._whereConditions.Any<BooleanExpression>())
        {
          // The conditions are left-folded with AND. For conditions A, B and C, the result is (A
          // AND B) AND C.
          specification.WhereClause = new WhereClause()
          {
            SearchCondition = this._whereConditions.Aggregate<BooleanExpression>((Func<BooleanExpression, BooleanExpression, BooleanExpression>) ((BooleanExpression condition, BooleanExpression next) => new BooleanBinaryExpression()
            {
              BinaryExpressionType = BooleanBinaryExpressionType.And,
              FirstExpression = condition,
              SecondExpression = next
            }))
          };
        }
        selectStatement.QueryExpression = (QueryExpression) specification;
        return selectStatement;
      }

      /// <summary>
      /// The order matters: HandleFrom may pop a reference pushed while visiting an earlier item.
      /// </summary>
      public override void Visit(QueryItem queryItem)
      {
        HandleSelect(queryItem);
        HandleFrom(queryItem);
        HandleWhere(queryItem);
      }

      /// <summary>
      /// Reference and definition nodes add nothing on their own. Join conditions are read from the
      /// item's OutgoingReferences inside HandleFrom.
      /// </summary>
      public override void Visit(QueryReference queryReference)
      {
      }

      public override void Visit(QueryDefinition queryDefinition)
      {
      }

      private void HandleSelect(QueryItem queryItem)
      {
        // A null SelectProperties contributes nothing. Each property becomes a column such as
        // [p].[name] (see CreatePropertyReference).
        this._selectElements.AddRange((IEnumerable<SelectElement>) (queryItem.SelectProperties?.Select<QueryItemProperty, ColumnReferenceExpression>(new Func<QueryItemProperty, ColumnReferenceExpression>(SqlQueryDefinitionVisitor.CreatePropertyReference)).Select<ColumnReferenceExpression, SelectScalarExpression>((Func<ColumnReferenceExpression, SelectScalarExpression>) (columnReference => new SelectScalarExpression()
        {
          Expression = (ScalarExpression) columnReference
        })) ?? Enumerable.Empty<SelectScalarExpression>()));
      }

      private void HandleFrom(QueryItem queryItem)
      {
        // This yields the item type's InstanceData, which is used as the table name. The query
        // alias is used as the SQL alias. For example: innovator.[PART] AS [p].
        string tableAlias = GetTableAlias(queryItem);
        NamedTableReference right = new NamedTableReference()
        {
          Alias = new Identifier()
          {
            Value = queryItem.Alias
          , QuoteType = QuoteType.SquareBracket
          },
          SchemaObject = new SchemaObjectName()
          {
            Identifiers = { new Identifier()
            {
              Value = "innovator"
            }, new Identifier()
            {
              Value = tableAlias
            , QuoteType = QuoteType.SquareBracket
            } }
          }
        };

        if (queryItem.OutgoingReferences.Any())
        {
          // An item can join to at most one earlier table reference, so more than one outgoing
          // reference is rejected.
          if (queryItem.OutgoingReferences.Count > 1)
          {
            throw new InvalidOperationException("Derived Relationship doesn't support QueryItems with several QueryReferences.");
          }

          QueryReference queryItemReference = queryItem.OutgoingReferences[0];
          // This pops the reference pushed for an earlier visited item. Pop throws
          // InvalidOperationException if the stack is empty, for example when the first item
          // visited already has a reference.
          TableReference left = _fromTableReferences.Pop();
          BooleanExpression joinCondition = CreateJoinCondition(queryItemReference);

          QualifiedJoin join = new QualifiedJoin()
          {
            FirstTableReference = left
          , SecondTableReference = right
          , SearchCondition = joinCondition
          };

          _fromTableReferences.Push(join);
          return;
        }

        this._fromTableReferences.Push((TableReference) right);
      }

      private void HandleWhere(QueryItem queryItem)
      {
        if (queryItem.Condition != null)
        {
          BooleanExpression itemCondition = this.CreateWhereCondition(queryItem);
          this._whereConditions.Add(itemCondition);
        }
      }

      /// <summary>
      /// The item type is looked up in the cache by its id.
      /// </summary>
      private string GetTableAlias(QueryItem queryItem)
      {
        string itemTypeId = queryItem.ItemTypeId;
        return this._itemTypeCache.GetItemType(CriteriaType.Id, itemTypeId).InstanceData;
      }

      private BooleanExpression CreateJoinCondition(QueryReference reference)
      {
        // A reference without a condition still needs an ON clause, so the constant 1 = 1 is used.
        if (reference.Condition == null)
        {
          return SqlQueryDefinitionVisitor.CreateAlwaysTrueBooleanExpression();
        }
        // Join and WHERE conditions share one expression generator that resolves property names
        // through the properties cache.
        SqlScriptDomExpressionGenerator definitionVisitor = new SqlScriptDomExpressionGenerator(this._propertiesCache, this._errorLookup);
        reference.Condition.Accept((ExpressionVisitor) definitionVisitor);
        return definitionVisitor.ToSql();
      }

      private static BooleanExpression CreateAlwaysTrueBooleanExpression()
      {
        return (BooleanExpression) new BooleanComparisonExpression()
        {
          ComparisonType = BooleanComparisonType.Equals,
          FirstExpression = (ScalarExpression) new IntegerLiteral()
          {
            Value = "1"
          },
          SecondExpression = (ScalarExpression) new IntegerLiteral()
          {
            Value = "1"
          }
        };
      }

      private BooleanExpression CreateWhereCondition(QueryItem item)
      {
        SqlScriptDomExpressionGenerator definitionVisitor = new SqlScriptDomExpressionGenerator(this._propertiesCache, this._errorLookup);
        item.Condition.Accept((ExpressionVisitor) definitionVisitor);
        return definitionVisitor.ToSql();
      }

      /// <summary>
      /// Both parts are square-bracketed. An item aliased p with property name gives [p].[name].
      /// </summary>
      private static ColumnReferenceExpression CreatePropertyReference(
        QueryItemProperty queryItemProperty)
      {
        return new ColumnReferenceExpression()
        {
          MultiPartIdentifier = new MultiPartIdentifier()
          {
            Identifiers = { new Identifier()
            {
              Value = queryItemProperty.QueryItem.Alias
            , QuoteType = QuoteType.SquareBracket
            }, new Identifier()
            {
              Value = queryItemProperty.Name
            , QuoteType = QuoteType.SquareBracket
            } }
          }
        };
      }
    }
  }
}
