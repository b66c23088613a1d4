/*
 * Builds the SQL SELECT that computes an item attribute for the current item or the current user.
 * The attribute definition's implementation query is loaded as AML and parsed, and the attribute's
 * property is added to the leaf query item. The derived relationship generator then turns the
 * query into a T-SQL syntax tree, and a WHERE constraint ties its root row to the outer item or to
 * the current user. Finally the tree is scripted back to text. Several steps are virtual so
 * subclasses can change them.
 */
using System;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MultiPartIdentifier = Microsoft.SqlServer.TransactSql.ScriptDom.MultiPartIdentifier;
using static System.FormattableString;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class ItemAttributeSqlGenerator : IItemAttributeSqlGenerator
	{
		private readonly DerivedRelationshipSqlGenerator _derivedRelationshipSqlGenerator;
		private readonly Innovator _innovator;
		private readonly QueryDefinitionParser _parser;

		public ItemAttributeSqlGenerator(DerivedRelationshipSqlGenerator derivedRelationshipSqlGenerator, Innovator innovator, QueryDefinitionParser parser)
		{
			_derivedRelationshipSqlGenerator = derivedRelationshipSqlGenerator;
			_innovator = innovator;
			_parser = parser;
		}

		public string Generate(ItemAttributeInfo itemAttribute, ItemTypeInfo itemType, CurrentEntityType currentEntityType)
		{
			// The definition is chosen per item type, so one attribute can produce different SQL
			// for different item types.
			var attributeDefinition = itemAttribute.FindItemAttributeDefinition(itemType);
			var queryDefinition = AskQueryDefinition(attributeDefinition);
			AppendSelectedProperty(queryDefinition, attributeDefinition);

			var derivedRelationshipSelect = _derivedRelationshipSqlGenerator.Generate(queryDefinition);
			switch (currentEntityType)
			{
				case CurrentEntityType.CurrentItem:
					AppendCurrentItemConstraint(derivedRelationshipSelect, queryDefinition.QueryItem);
					break;
				case CurrentEntityType.CurrentUser:
					AppendCurrentUserConstraint(derivedRelationshipSelect, queryDefinition.QueryItem);
					break;
				default:
					// Only current-item and current-user targets are supported; any other value
					// throws.
					throw new InvalidOperationException($"{currentEntityType} is unsupported");
			}
			// Does nothing in this class; subclasses can alias a defined-on item type column once
			// the constraint is in place.
			AppendAliasToDefinedOnItemTypeIdColumn(derivedRelationshipSelect, itemType, currentEntityType);

			return GenerateSql(derivedRelationshipSelect);
		}

		private QueryDefinition AskQueryDefinition(ItemAttributeDefinitionInfo attributeDefinition)
		{
			string implementationQuery = attributeDefinition.DerivedRelationshipInfo.ImplementationQuery;
			Item item = _innovator.newItem();
			// The stored query fragment is wrapped in an AML root element before loading.
			item.loadAML(Invariant($"<AML>{implementationQuery}</AML>"));
			return _parser.Parse(item);
		}

		private protected virtual void AppendAliasToDefinedOnItemTypeIdColumn(SelectStatement itemAttributeSelectStatement,
			ItemTypeInfo itemType,
			CurrentEntityType currentEntityType)
		{
		}

		private protected virtual void AppendSelectedProperty(QueryDefinition queryDefinition, ItemAttributeDefinitionInfo attributeDefinition)
		{
			var appendSelectPropertyToLeafQueryItem = new AppendSelectPropertyToLeafQueryItem(attributeDefinition.PropertyName);
			queryDefinition.Accept(appendSelectPropertyToLeafQueryItem);
		}

		protected static void AppendWithAndOrCreateWhereClause(QuerySpecification query, BooleanExpression expression)
		{
			// An existing condition is kept and ANDed with the new one; for example, WHERE a = 1
			// becomes WHERE a = 1 AND [root].[id] = [item].[id].
			var whereClause = query.WhereClause ?? new WhereClause();
			whereClause.SearchCondition = whereClause.SearchCondition == null
				? expression
				: new BooleanBinaryExpression
				{
					BinaryExpressionType = BooleanBinaryExpressionType.And,
					FirstExpression = whereClause.SearchCondition,
					SecondExpression = expression
				};
			query.WhereClause = whereClause;
		}

		private protected virtual void AppendCurrentItemConstraint(SelectStatement derivedRelationshipSelect, QueryItem root)
		{
			// Ties the derived query to the outer statement's row through the 'item' alias, so the
			// enclosing SQL must expose its item table under that alias.
			var predicate = new BooleanComparisonExpression
			{
				ComparisonType = BooleanComparisonType.Equals,
				FirstExpression = CreateColumnReference(root.Alias, "id"),
				SecondExpression = CreateColumnReference("item", "id"),
			};

			// The cast requires the generated query expression to be a plain query specification.
			AppendWithAndOrCreateWhereClause((QuerySpecification)derivedRelationshipSelect.QueryExpression, predicate);
		}

		private protected virtual void AppendCurrentUserConstraint(SelectStatement derivedRelationshipSelect, QueryItem root)
		{
			// @cur_user_id is a T-SQL variable, so the batch that runs this SQL has to supply it.
			var predicate = new BooleanComparisonExpression
			{
				ComparisonType = BooleanComparisonType.Equals,
				FirstExpression = CreateColumnReference(root.Alias, "id"),
				SecondExpression = new VariableReference {Name = "@cur_user_id"},
			};

			AppendWithAndOrCreateWhereClause((QuerySpecification)derivedRelationshipSelect.QueryExpression, predicate);
		}

		protected static ColumnReferenceExpression CreateColumnReference(string tableName, string columnName)
		{
			// Both parts are quoted with square brackets, giving [table].[column].
			return new ColumnReferenceExpression
			{
				MultiPartIdentifier = new MultiPartIdentifier
				{
					Identifiers =
					{
						new Identifier {Value = tableName, QuoteType = QuoteType.SquareBracket},
						new Identifier {Value = columnName, QuoteType = QuoteType.SquareBracket},
					}
				}
			};
		}

		private static string GenerateSql(SelectStatement selectStatement)
		{
			// Scripts the syntax tree back to T-SQL text, which comes back through the out
			// parameter.
			new Sql100ScriptGenerator().GenerateScript(selectStatement, out string sql);
			return sql;
		}
	}
}
