/*
 * Changes the base item-attribute SQL generation in three ways. It makes the query also select id.
 * It names the id column of the defined-on item type with a user or item alias. It limits derived
 * relationships to a given list of item ids. Each change is an override of a base-class hook. The
 * current-user hook is left empty, so no constraint is added in that case. The item constraint
 * needs an @itemIds parameter holding ids that GenerateTableOfIDs can expand.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MultiPartIdentifier = Microsoft.SqlServer.TransactSql.ScriptDom.MultiPartIdentifier;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	class UserIdItemIdItemAttributeSqlGenerator : ItemAttributeSqlGenerator, IUserIdItemIdItemAttributeSqlGenerator
	{
		/// <summary>
		/// These values are written as string-literal column names on the matched id column.
		/// </summary>
		internal const string UserIdAlias = "$userId$";
		internal const string ItemIdAlias = "$itemId$";

		public UserIdItemIdItemAttributeSqlGenerator(
			DerivedRelationshipSqlGenerator derivedRelationshipSqlGenerator, 
			Innovator innovator, 
			QueryDefinitionParser parser) : base(derivedRelationshipSqlGenerator, innovator, parser)
		{
		}

		private protected override void AppendSelectedProperty(QueryDefinition queryDefinition, ItemAttributeDefinitionInfo attributeDefinition)
		{
			base.AppendSelectedProperty(queryDefinition, attributeDefinition);
			// This runs after the base selection and replaces SelectProperties with a new set. The
			// new set holds the existing properties plus an "id" property bound to the same query
			// item.
			queryDefinition.QueryItem.SelectProperties = new HashSet<QueryItemProperty>(
				queryDefinition.QueryItem.SelectProperties.Append(new QueryItemProperty
				{
					QueryItem = queryDefinition.QueryItem,
					Name = "id"
				}));
		}

		private protected override void AppendAliasToDefinedOnItemTypeIdColumn(SelectStatement itemAttributeSelectStatement, ItemTypeInfo itemType, CurrentEntityType currentEntityType)
		{
			// The casts expect each select element to be a scalar column reference with at least
			// two identifier parts. A column matches when its first part equals the item type name
			// and its second part is "id".
			foreach (var columnReference in ((QuerySpecification) itemAttributeSelectStatement.QueryExpression).SelectElements)
			{
				var scalarExpression = (ColumnReferenceExpression) ((SelectScalarExpression) columnReference).Expression;
				if (scalarExpression.MultiPartIdentifier.Identifiers[0].Value == itemType.Name &&
				    scalarExpression.MultiPartIdentifier.Identifiers[1].Value == "id")
				{
					var idColumn = (SelectScalarExpression) columnReference;
					// CurrentUser gives the column the name $userId$, and any other entity type
					// gives it $itemId$.
					idColumn.ColumnName = new IdentifierOrValueExpression
					{
						ValueExpression = new StringLiteral { Value = currentEntityType == CurrentEntityType.CurrentUser ? UserIdAlias : ItemIdAlias }
					};
				}
			}
		}

		private protected override void AppendCurrentUserConstraint(SelectStatement derivedRelationshipSelect, QueryItem root)
		{
		}

		private protected override void AppendCurrentItemConstraint(SelectStatement derivedRelationshipSelect, QueryItem root)
		{
			// This builds root.id IN (SELECT [id] FROM [innovator].GenerateTableOfIDs(@itemIds))
			// and adds it to the WHERE clause of the derived relationship query.
			var inPredicate = new InPredicate
			{
				Expression = CreateColumnReference(root.Alias, "id")
			};
			var subquery = new SelectStatement
			{
				QueryExpression = new QuerySpecification
				{
					SelectElements =
								{
									new SelectScalarExpression
									{
										Expression = new ColumnReferenceExpression
										{
											MultiPartIdentifier = new MultiPartIdentifier
											{
												Identifiers = {new Identifier { Value = "id", QuoteType = QuoteType.SquareBracket }}
											}
										}
									}
								},
					FromClause = new FromClause
					{
						TableReferences =
									{
										new VariableMethodCallTableReference
						{
							MethodName = new Identifier { Value = "GenerateTableOfIDs", QuoteType = QuoteType.NotQuoted },
							Variable = new VariableReference{ Name = "[innovator]"},
							Parameters =
								{
									new VariableReference{ Name = "@itemIds"}
								}
						} 
									}
					}
				}
			};

			inPredicate.Subquery = new ScalarSubquery
			{
				//SubQuery is a SELECT id FROM GenerateTableOfIDs(@itemIds)
				QueryExpression = subquery.QueryExpression
			};

			// The predicate is added to an existing WHERE clause or placed in a new one, depending
			// on whether the select already has a WHERE clause.
			AppendWithAndOrCreateWhereClause((QuerySpecification)derivedRelationshipSelect.QueryExpression, inPredicate);
		}
	}
}
