/*
 * Turns a query-builder expression tree for a mandatory access condition into one SQL predicate
 * string and the set of JOIN statements that the predicate needs. Each comparison, NULL test, LIKE
 * and method call pushes a SQL fragment onto a stack. NOT pops one fragment and pushes it back
 * wrapped. AND and OR pop as many fragments as the group has operands, so child expressions must
 * be visited before their parent. Comparisons are routed by operand kind: a property, a plain
 * literal constant, a constant naming an environment attribute (rendered as a column of the
 * attribute table), or an Any/All aggregate over an item attribute subquery. Property criteria are
 * built by property-specific SQL builders, and their DB parameters are inlined into the text; once
 * the whole tree has been visited, ToSql returns the top fragment together with the collected
 * joins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Globalization;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl;
using Aras.Server.Core.Abstractions.Internal;
using qd = Aras.QueryBuilder;
using qdt = Aras.QueryBuilder.DataModel;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.DBClasses;
using Aras.IOM;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal sealed class GetItemSqlGeneratorVisitor : qd.ExpressionVisitorEmpty
	{
		/// <summary>
		/// Data types a condition property may have; Visit(Property) rejects any other type, and
		/// any federated property, with a localized error.
		/// </summary>
		private static readonly IReadOnlyCollection<InnovatorDataType> SupportedDataTypes = new List<InnovatorDataType>
		{
			InnovatorDataType.Boolean, InnovatorDataType.Date, InnovatorDataType.Decimal, InnovatorDataType.Float,
			InnovatorDataType.Integer, InnovatorDataType.Date, InnovatorDataType.String, InnovatorDataType.Text
		};

		/// <summary>
		/// Maps the exact runtime expression type to the criteria condition keyword that the
		/// property SQL builders understand; a subclass of these types is not matched.
		/// </summary>
		private static readonly Dictionary<Type, string> BinaryExpressionCriteriaConditionMap = new Dictionary<Type, string>
		{
			{ typeof(qd.EqualExpression),          "eq" },
			{ typeof(qd.NotEqualExpression),       "ne" },
			{ typeof(qd.GreaterExpression),        "gt" },
			{ typeof(qd.GreaterOrEqualExpression), "ge" },
			{ typeof(qd.LessExpression),           "lt" },
			{ typeof(qd.LessOrEqualExpression),    "le" },
			{ typeof(qd.LikeExpression),           "like" }
		};

		/// <summary>
		/// Maps the exact runtime expression type to a raw SQL operator; used wherever an
		/// environment attribute or a literal is compared without going through a property builder.
		/// </summary>
		private static readonly Dictionary<Type, string> BinaryExpressionSqlComparisonSignMap = new Dictionary<Type, string>
		{
			{ typeof(qd.EqualExpression),          "=" },
			{ typeof(qd.NotEqualExpression),       "<>" },
			{ typeof(qd.GreaterExpression),        ">" },
			{ typeof(qd.GreaterOrEqualExpression), ">=" },
			{ typeof(qd.LessExpression),           "<" },
			{ typeof(qd.LessOrEqualExpression),    "<=" },
			{ typeof(qd.LikeExpression),           "LIKE" }
		};

		/// <summary>
		/// Gives the condition that still holds after its operands are swapped, so that
		/// constant-op-property can be rewritten as property-op-constant. For example, 5 lt prop
		/// becomes prop gt 5. eq and ne are symmetric. like maps to null, so
		/// ReverseCriteriaCondition throws for it.
		/// </summary>
		private static readonly Dictionary<string, string> CriteriaConditionReversedConditionMap = new Dictionary<string, string>
		{
			{ "ne",   "ne" },
			{ "eq",   "eq" },
			{ "lt",   "gt" },
			{ "le",   "ge" },
			{ "gt",   "lt" },
			{ "ge",   "le" },
			{ "like", null }
		};

		/// <summary>
		/// Query item aliases recognised in the expression tree; any other alias makes
		/// GetTableAlias and ConvertToItemTypeInfo throw.
		/// </summary>
		private const string UserQueryItemAlias = "CurrentUser";
		private const string ItemQueryItemAlias = "CurrentItem";
		/// <summary>
		/// SQL table aliases that the two recognised query items map to.
		/// </summary>
		private const string UserTableAlias = "user";
		private const string ItemTableAlias = "item";
		/// <summary>
		/// Table alias prefixed to every environment attribute reference, giving
		/// attribute.&lt;name&gt;.
		/// </summary>
		private const string EnvironmentAttributeTableAlias = "attribute";

		/// <summary>
		/// Used for name quoting, value casting and join generation.
		/// </summary>
		private readonly InnovatorDatabase _database;
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;
		/// <summary>
		/// Resolves an environment attribute by name, so its type can be used to cast a literal
		/// compared against it.
		/// </summary>
		private readonly IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo> _attributeQuery;
		/// <summary>
		/// Holds the SQL fragments produced so far; after a full visit, the single remaining entry
		/// is the whole predicate.
		/// </summary>
		private readonly Stack<string> _fragments = new Stack<string>();
		/// <summary>
		/// Passed to the property builders; it returns every clause unchanged.
		/// </summary>
		private readonly IWhereClauseValidator _whereClauseValidator = new DumbWhereClauseValidator();

		/// <summary>
		/// Resolves property metadata by item type id and property name, including extended
		/// properties.
		/// </summary>
		private readonly IXProperties _xProperties;
		private readonly IErrorLookup _errorLookup;
		/// <summary>
		/// Item type of the item being checked; it is returned for the CurrentItem alias rather
		/// than being looked up.
		/// </summary>
		private readonly ItemTypeInfo _itemTypeInfo;
		private readonly IMethodCodeGeneratorProvider _methodCodeGeneratorProvider;
		//A set of JOIN statements required by the current query
		private readonly HashSet<string> _joinStatements = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Inlines builder DB parameters into join and where text, since the visitor returns plain
		/// strings and no parameter collection.
		/// </summary>
		private readonly DbParameterReplacer _parameterReplacer;
		/// <summary>
		/// When true, each join-generation context gets NotConditionsCount = 1.
		/// </summary>
		private readonly bool _containsNotExpression;
		private readonly ICachePermissions _cachePermissions;
		private readonly ICorporateTimeZoneProvider _corporateTimeZoneProvider;
		/// <summary>
		/// Builds the subqueries behind Any/All operands; the same instance is handed to the
		/// method-call generators.
		/// </summary>
		private readonly ItemAttributeSqlGenerator _itemAttributeSqlGenerator;

		/// <summary>
		/// Stores the dependencies and builds the helper generators. The method code generators
		/// receive the shared item attribute generator, so method calls and Any/All operands
		/// produce item attribute SQL the same way.
		/// </summary>
		public GetItemSqlGeneratorVisitor(InnovatorDatabase database, ICacheItemType cacheItemType, ICacheProperties cacheProperties,
			IXProperties xProperties, ICacheXProperties cacheXProperties, ICacheIdentity cacheIdentity, IErrorLookup errorLookup,
			IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo> attributeQuery, ItemTypeInfo itemTypeInfo,
			bool containsNotExpression, ICachePermissions cachePermissions, qd.QueryDefinitionParser parser, Innovator innovator,
			ICorporateTimeZoneProvider corporateTimeZoneProvider, IQueryItemToItemTypeConverter queryItemToItemTypeConverter)
		{
			_database = database;
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
			_attributeQuery = attributeQuery;
			_xProperties = xProperties;
			_errorLookup = errorLookup;
			_itemTypeInfo = itemTypeInfo;
			_containsNotExpression = containsNotExpression;
			_cachePermissions = cachePermissions;
			_corporateTimeZoneProvider = corporateTimeZoneProvider;

			_parameterReplacer = new DbParameterReplacer(database);
			var derivedRelationshipSqlGenerator = new DerivedRelationshipSqlGenerator(_cacheItemType, _cacheProperties, errorLookup);
			_itemAttributeSqlGenerator = new ItemAttributeSqlGenerator(derivedRelationshipSqlGenerator, innovator, parser);
			_methodCodeGeneratorProvider = new MethodCodeGeneratorProvider(_cacheItemType, xProperties, cacheXProperties, cacheIdentity,
				_cachePermissions, errorLookup, database, _itemAttributeSqlGenerator, queryItemToItemTypeConverter);
		}

		/// <summary>
		/// Returns the top fragment and the live join set. Stack.Peek throws
		/// InvalidOperationException if nothing was pushed, and fragments pushed beyond the top are
		/// ignored.
		/// </summary>
		public GetItemVisitorResult ToSql()
		{
			return new GetItemVisitorResult(_joinStatements, _fragments.Peek());
		}

		/// <summary>
		/// Relies on the operand already being visited; its fragment is replaced in place by the
		/// negated, parenthesised form.
		/// </summary>
		public override void Visit(qd.NotExpression expression)
		{
			var oldFragment = _fragments.Pop();
			_fragments.Push($"NOT ({oldFragment})");
		}

		/// <summary>
		/// AND and OR share HandleGroupExpression and differ only in the joining keyword.
		/// </summary>
		public override void Visit(qd.AndExpression expression)
		{
			HandleGroupExpression(expression, "AND");
		}

		public override void Visit(qd.OrExpression expression)
		{
			HandleGroupExpression(expression, "OR");
		}

		/// <summary>
		/// Every ordered comparison and equality test goes through HandleComparing; only LIKE and
		/// NULL have their own routing.
		/// </summary>
		public override void Visit(qd.EqualExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(qd.NotEqualExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(qd.GreaterExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(qd.GreaterOrEqualExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(qd.LessExpression expression)
		{
			HandleComparing(expression);
		}

		public override void Visit(qd.LessOrEqualExpression expression)
		{
			HandleComparing(expression);
		}

		/// <summary>
		/// Routes like HandleComparing, but any side that is an environment attribute or a literal
		/// goes through HandleLikeExpression, with the second operand always used as the pattern.
		/// Property-property and property-literal cases use the builders' like criterion. Literal
		/// LIKE property with no environment attribute throws InvalidOperationException, because
		/// like has no reversed condition.
		/// </summary>
		public override void Visit(qd.LikeExpression expression)
		{
			if(expression == null)
			{
				throw new ArgumentNullException(nameof(expression));
			}

			var leftProperty = expression.FirstOperand as qd.Property;
			var leftParameter = expression.FirstOperand as qd.Constant;
			var rightProperty = expression.SecondOperand as qd.Property;
			var rightParameter = expression.SecondOperand as qd.Constant;

			if(leftProperty != null && rightProperty != null)
			{
				string criteriaCondition = GetCriteriaCondition(expression);
				HandlePropertiesComparing(criteriaCondition, leftProperty, rightProperty);
			}
			else if(leftProperty != null && rightParameter != null)
			{
				if(IsEnvironmentAttribute(rightParameter))
				{
					// Boolean and Date properties are first turned into text, so that the pattern
					// match runs on a string.
					string propertyStringRepresentation = GetPropertyStringRepresentation(leftProperty);
					string parameterIdentifier = GetParameterIdentifier(rightParameter);
					HandleLikeExpression(propertyStringRepresentation, parameterIdentifier);
				}
				else
				{
					string criteriaCondition = GetCriteriaCondition(expression);
					HandlePropertyConstantComparing(criteriaCondition, leftProperty, rightParameter);
				}
			}
			else if(leftParameter != null && rightProperty != null)
			{
				if(IsEnvironmentAttribute(leftParameter))
				{
					string parameterIdentifier = GetParameterIdentifier(leftParameter);
					string propertyStringRepresentation = GetPropertyStringRepresentation(rightProperty);

					HandleLikeExpression(parameterIdentifier, propertyStringRepresentation);
				}
				else
				{
					string criteriaCondition = GetCriteriaCondition(expression);
					HandleConstantPropertyComparing(criteriaCondition, leftParameter, rightProperty);
				}
			}
			else if(leftParameter != null && rightParameter != null)
			{
				if(IsEnvironmentAttribute(leftParameter) && IsEnvironmentAttribute(rightParameter))
				{
					string leftParameterIdentifier = GetParameterIdentifier(leftParameter);
					string rightParameterIdentifier = GetParameterIdentifier(rightParameter);
					HandleLikeExpression(leftParameterIdentifier, rightParameterIdentifier);
				}
				else if(IsEnvironmentAttribute(leftParameter))
				{
					string parameterIdentifier = GetParameterIdentifier(leftParameter);
					// A literal that is not an environment attribute is escaped and quoted as an
					// N'' Unicode string.
					string value = $"N'{SqlQueryHelper.EscapeString(rightParameter.Value)}'";
					HandleLikeExpression(parameterIdentifier, value);
				}
				else if(IsEnvironmentAttribute(rightParameter))
				{
					string value = $"N'{SqlQueryHelper.EscapeString(leftParameter.Value)}'";
					string parameterIdentifier = GetParameterIdentifier(rightParameter);
					HandleLikeExpression(value, parameterIdentifier);
				}
				else
				{
					string leftValue = $"N'{SqlQueryHelper.EscapeString(leftParameter.Value)}'";
					string rightValue = $"N'{SqlQueryHelper.EscapeString(rightParameter.Value)}'";
					HandleLikeExpression(leftValue, rightValue);
				}
			}
			else
			{
				// Reached when either operand is neither a Property nor a Constant.
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// A property goes through the property builder with condition IS and value NULL. An
		/// environment attribute becomes attribute.&lt;name&gt; IS NULL. Any other literal is
		/// quoted and tested directly. Other operand kinds throw.
		/// </summary>
		public override void Visit(qd.NullExpression expression)
		{
			if(expression == null)
			{
				throw new ArgumentNullException(nameof(expression));
			}

			var valueProperty = expression.Value as qd.Property;
			if(valueProperty != null)
			{
				// The NULL constant is passed as the criteria value, so the builder emits the IS
				// NULL test in its own syntax.
				var nullIdentifierConstant = new qd.Constant("NULL");
				HandlePropertyConstantComparing("IS", valueProperty, nullIdentifierConstant);
				return;
			}

			var valueParameter = expression.Value as qd.Constant;
			if(valueParameter != null)
			{
				if(IsEnvironmentAttribute(valueParameter))
				{
					string parameterIdentifier = GetParameterIdentifier(valueParameter);
					_fragments.Push($"{parameterIdentifier} IS NULL");
				}
				else
				{
					_fragments.Push($"N'{SqlQueryHelper.EscapeString(valueParameter.Value)}' IS NULL");
				}

				return;
			}

			throw new InvalidOperationException();
		}

		/// <summary>
		/// The provider chooses a generator for the call. The context shares _joinStatements, so
		/// any joins the generator needs land in the same set returned by ToSql.
		/// </summary>
		public override void Visit(qd.MethodCallExpression expression)
		{
			IMethodCodeGenerator methodCodeGenerator = _methodCodeGeneratorProvider.GetMethod(expression);
			var context = new MethodGeneratorContext(_joinStatements, _itemTypeInfo, _containsNotExpression);
			string expressionCode = methodCodeGenerator.Generate(expression, context);
			_fragments.Push(expressionCode);
		}

		/// <summary>
		/// Only validates the property and pushes nothing, so it does not change the fragment count
		/// that group expressions rely on. Names matching an item attribute are skipped, since they
		/// are not regular properties.
		/// </summary>
		public override void Visit(qd.Property property)
		{
			if(IsItemAttribute(property))
			{
				return;
			}
			PropertyInfo propertyInfo = ConvertToPropertyInfo(property);
			if(!SupportedDataTypes.Contains(propertyInfo.DataType) || propertyInfo.IsFederated)
			{
				string dataType = DataTypesConverter.InnDataTypesToString(propertyInfo.DataType);
				string resourceKey = propertyInfo.IsFederated ? "ac_PropertyHasUnsupportedFederatedType" : "ac_PropertyHasUnsupportedType";
				// The error text uses the property label, or the name when no label is set.
				throw new InvalidOperationException(_errorLookup.Lookup(resourceKey, propertyInfo.Label ?? propertyInfo.Name, dataType));
			}
		}

		/// <summary>
		/// Alias matching is ordinal and case-sensitive: CurrentUser maps to user and CurrentItem
		/// maps to item.
		/// </summary>
		private static string GetTableAlias(qd.QueryItem queryItem)
		{
			if(UserQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal))
			{
				return UserTableAlias;
			}

			if(ItemQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal))
			{
				return ItemTableAlias;
			}

			throw new InvalidOperationException($"Unknown alias: {queryItem.Alias}");
		}

		/// <summary>
		/// Gives a text form of the property for LIKE. Booleans become ISNULL(col, N'0'), so a
		/// missing value matches as 0. Dates use CONVERT style 126 truncated to 19 characters, i.e.
		/// yyyy-mm-ddThh:mi:ss.
		/// </summary>
		private string GetPropertyStringRepresentation(qd.Property property)
		{
			string propertyIdentifier = GetPropertyIdentifier(property);
			var propertyInfo = ConvertToPropertyInfo(property);
			string propertyStringRepresentation;
			switch(propertyInfo.DataType)
			{
				case InnovatorDataType.Boolean:
					propertyStringRepresentation = $"ISNULL({propertyIdentifier}, N'0')";
					break;
				case InnovatorDataType.Date:
					propertyStringRepresentation = $"CONVERT(NVARCHAR(19), {propertyIdentifier}, 126)";
					break;
				default:
					propertyStringRepresentation = propertyIdentifier;
					break;
			}

			return propertyStringRepresentation;
		}

		/// <summary>
		/// Returns a quoted table.column reference. For an AllowedXProperty the column lives in an
		/// xproperty values table, whose alias is derived from the base table alias. The join to
		/// that table is generated, its parameters are inlined, and the join is added to
		/// _joinStatements as a side effect.
		/// </summary>
		private string GetPropertyIdentifier(qd.Property property)
		{
			var propertyInfo = ConvertToPropertyInfo(property);
			string tableAlias = GetTableAlias(property.QueryItemProperty.QueryItem);
			string tableName;

			if(propertyInfo is AllowedXProperty)
			{
				// Join table with xproperties
				// For query builder all table aliases are the same
				tableName = _database.QuoteName(propertyInfo.GetSqlQueryBuilderInstance().GetForeignTableAlias(tableAlias));
				var joinSqlGenerationData = new DumbQueryDataInfo(ConvertToItemTypeInfo(property.QueryItemProperty.QueryItem))
				{
					// NOT conditions are wrapped with subqueries
					NotConditionsCount = _containsNotExpression ? 1 : 0
				};
				propertyInfo.GetSqlQueryBuilderInstance().AddJoinForXPropertyValuesTable(tableAlias, joinSqlGenerationData,
					setForeignKeyValue: true, database: _database);
				InnovatorDBCommandParameterCollection dbCommandParameters = joinSqlGenerationData.DbCommandParameters;
				_joinStatements.UnionWith(joinSqlGenerationData.JoinStatements
					.Select(s => _parameterReplacer.Replace(s, dbCommandParameters, propertyInfo)));
			}
			else
			{
				tableName = _database.QuoteName(tableAlias);
			}

			string columnName = _database.QuoteName(propertyInfo.Name);

			return $"{tableName}.{columnName}";
		}

		/// <summary>
		/// Drops the first character of the raw constant, which is the part IsEnvironmentAttribute
		/// accepts as the attribute marker. The rest is made a safe object name under the attribute
		/// table alias.
		/// </summary>
		private static string GetParameterIdentifier(qd.Constant parameter)
		{
			string parameterName = SqlQueryHelper.GetSafeDbObjectName(parameter.RawValue.Substring(1));

			return $"{EnvironmentAttributeTableAlias}.{parameterName}";
		}

		/// <summary>
		/// A constant counts as an environment attribute reference purely by the form of its raw
		/// text; its value is not looked up here.
		/// </summary>
		private static bool IsEnvironmentAttribute(qd.Constant constant)
		{
			return EnvironmentAttributeInfo.IsValidName(constant.RawValue);
		}

		private PropertyInfo ConvertToPropertyInfo(qd.Property property)
		{
			string itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
			string propertyName = property.QueryItemProperty.Name;

			return _xProperties.GetPropertyInfoForItemType(itemTypeId, propertyName);
		}

		/// <summary>
		/// CurrentItem yields the item type given to the constructor. CurrentUser is resolved from
		/// the item type cache by the query item's ItemTypeId.
		/// </summary>
		private ItemTypeInfo ConvertToItemTypeInfo(qd.QueryItem queryItem)
		{
			if(ItemQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal))
			{
				return _itemTypeInfo;
			}

			if(UserQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal))
			{
				return _cacheItemType.GetItemType(CriteriaType.Id, queryItem.ItemTypeId);
			}

			throw new InvalidOperationException($"Unknown alias: {queryItem.Alias}");
		}

		/// <summary>
		/// Looks the attribute up by the raw name without its first character, on each call; the
		/// result is used only for its Type.
		/// </summary>
		private EnvironmentAttributeInfo GetEnvironmentAttribute(qd.Constant parameter)
		{
			string attributeName = parameter.RawValue.Substring(1);

			return _attributeQuery.Ask(new FindEnvironmentAttributeByNameContext(attributeName));
		}

		/// <summary>
		/// Dispatches on operand kinds. Property against a literal uses the property builder with a
		/// criteria condition, so typed values are handled by the builder. Any side that is an
		/// environment attribute, and literal against literal, use a raw SQL sign. Any/All are
		/// recognised only as the second operand. A literal on the left of a property is swapped,
		/// and its condition reversed.
		/// </summary>
		private void HandleComparing(qd.BinaryExpression expression)
		{
			var leftProperty = expression.FirstOperand as qd.Property;
			var leftParameter = expression.FirstOperand as qd.Constant;
			var rightProperty = expression.SecondOperand as qd.Property;
			var rightParameter = expression.SecondOperand as qd.Constant;

			if(leftProperty != null && rightProperty != null)
			{
				string criteriaCondition = GetCriteriaCondition(expression);
				HandlePropertiesComparing(criteriaCondition, leftProperty, rightProperty);
			}
			else if(leftProperty != null && rightParameter != null)
			{
				// The criteria condition is taken before branching but is only used on the literal
				// path.
				string criteriaCondition = GetCriteriaCondition(expression);
				if(IsEnvironmentAttribute(rightParameter))
				{
					string sqlComparisonSign = GetSqlComparisonSign(expression);
					HandlePropertyParameterComparing(sqlComparisonSign, leftProperty, rightParameter);
				}
				else
				{
					HandlePropertyConstantComparing(criteriaCondition, leftProperty, rightParameter);
				}
			}
			else if(leftParameter != null && rightProperty != null)
			{
				if(IsEnvironmentAttribute(leftParameter))
				{
					string sqlComparisonSign = GetSqlComparisonSign(expression);
					HandleParameterPropertyComparing(sqlComparisonSign, leftParameter, rightProperty);
				}
				else
				{
					string criteriaCondition = GetCriteriaCondition(expression);
					HandleConstantPropertyComparing(criteriaCondition, leftParameter, rightProperty);
				}
			}
			else if(leftParameter != null && rightParameter != null)
			{
				if(IsEnvironmentAttribute(leftParameter) && IsEnvironmentAttribute(rightParameter))
				{
					string sqlComparisonSign = GetSqlComparisonSign(expression);
					HandleParameterParameterComparing(sqlComparisonSign, leftParameter, rightParameter);
				}
				else if(IsEnvironmentAttribute(leftParameter))
				{
					string sqlComparisonSign = GetSqlComparisonSign(expression);
					HandleParameterConstantComparing(sqlComparisonSign, leftParameter, rightParameter);
				}
				else if(IsEnvironmentAttribute(rightParameter))
				{
					string sqlComparisonSign = GetSqlComparisonSign(expression);
					HandleConstantParameterComparing(sqlComparisonSign, leftParameter, rightParameter);
				}
				else
				{
					string sqlComparisonSign = GetSqlComparisonSign(expression);
					HandleConstantConstantComparing(sqlComparisonSign, leftParameter, rightParameter);
				}
			}
			else if(expression.SecondOperand is qdt.Any)
			{
				string sqlComparisonSign = GetSqlComparisonSign(expression);
				var rightAny = (qdt.Any)expression.SecondOperand;
				if(leftParameter != null)
				{
					GenerateSqlQueryFromAnyCondition(sqlComparisonSign, leftParameter, rightAny);
				}
				else
				{
					GenerateSqlQueryFromAnyCondition(sqlComparisonSign, leftProperty, rightAny);
				}
			}
			else if(expression.SecondOperand is qdt.All)
			{
				string sqlComparisonSign = GetSqlComparisonSign(expression);
				var rightAll = (qdt.All)expression.SecondOperand;
				if(leftParameter != null)
				{
					GenerateSqlQueryFromAllCondition(sqlComparisonSign, leftParameter, rightAll);
				}
				else
				{
					GenerateSqlQueryFromAllCondition(sqlComparisonSign, leftProperty, rightAll);
				}
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// An aggregate with a non-empty RefIdPath targets CurrentUser; a null or empty path
		/// targets CurrentItem.
		/// </summary>
		private static CurrentEntityType GetCurrentEntityType(qd.Aggregate operand)
		{
			var currentEntity = CurrentEntityType.CurrentItem;
			if(operand.RefIdPath?.Any() ?? false)
			{
				currentEntity = CurrentEntityType.CurrentUser;
			}

			return currentEntity;
		}

		/// <summary>
		/// Produces &lt;cast literal&gt; &lt;sign&gt; ANY (&lt;item attribute subquery&gt;). The
		/// literal is cast to the item attribute's type so that it compares with the subquery's
		/// values.
		/// </summary>
		private void GenerateSqlQueryFromAnyCondition(string comparisonSign, qd.Constant leftOperand, qdt.Any rightOperand)
		{
			ItemAttributeInfo itemAttributeInfo = _cachePermissions.GetItemAttributeByName(rightOperand.PropertyName)
				?? throw new InvalidOperationException($"Item Attribute with name {rightOperand.PropertyName} is not found");
			CurrentEntityType currentEntity = GetCurrentEntityType(rightOperand);
			string itemAttributeSqlQuery = GetItemAttributeSqlQueryByItemAttribute(itemAttributeInfo, currentEntity);
			string sqlCastValue = _database.sqlCast(leftOperand.Value, itemAttributeInfo.Type);
			// For example, with = and the subquery S, the result is <cast> = ANY (S).
			_fragments.Push($"{sqlCastValue} {comparisonSign} ANY ({itemAttributeSqlQuery})");
		}

		/// <summary>
		/// Property overload: the column reference is compared directly to the subquery, with no
		/// cast; GetPropertyIdentifier may add an xproperty join.
		/// </summary>
		private void GenerateSqlQueryFromAnyCondition(string comparisonSign, qd.Property leftOperand, qdt.Any rightOperand)
		{
			CurrentEntityType currentEntity = GetCurrentEntityType(rightOperand);
			string itemAttributeSqlQuery = GetItemAttributeSqlQueryByPropertyName(rightOperand.PropertyName, currentEntity);
			string propertyIdentifier = GetPropertyIdentifier(leftOperand);
			_fragments.Push($"{propertyIdentifier} {comparisonSign} ANY ({itemAttributeSqlQuery})");
		}

		/// <summary>
		/// Same as the Any form but with ALL, so the comparison must hold for every subquery row.
		/// </summary>
		private void GenerateSqlQueryFromAllCondition(string comparisonSign, qd.Constant leftOperand, qdt.All rightOperand)
		{
			ItemAttributeInfo itemAttributeInfo = _cachePermissions.GetItemAttributeByName(rightOperand.PropertyName)
				?? throw new InvalidOperationException($"Item Attribute with name {rightOperand.PropertyName} is not found");
			CurrentEntityType currentEntity = GetCurrentEntityType(rightOperand);
			string itemAttributeSqlQuery = GetItemAttributeSqlQueryByItemAttribute(itemAttributeInfo, currentEntity);
			string sqlCastValue = _database.sqlCast(leftOperand.Value, itemAttributeInfo.Type);
			_fragments.Push($"{sqlCastValue} {comparisonSign} ALL ({itemAttributeSqlQuery})");
		}

		private void GenerateSqlQueryFromAllCondition(string comparisonSign, qd.Property leftOperand, qdt.All rightOperand)
		{
			CurrentEntityType currentEntity = GetCurrentEntityType(rightOperand);
			string itemAttributeSqlQuery = GetItemAttributeSqlQueryByPropertyName(rightOperand.PropertyName, currentEntity);
			string propertyIdentifier = GetPropertyIdentifier(leftOperand);
			_fragments.Push($"{propertyIdentifier} {comparisonSign} ALL ({itemAttributeSqlQuery})");
		}

		/// <summary>
		/// Throws when no item attribute has the given name, rather than building a subquery for
		/// it.
		/// </summary>
		private string GetItemAttributeSqlQueryByPropertyName(string propertyName, CurrentEntityType currentEntity)
		{
			ItemAttributeInfo itemAttributeInfo = _cachePermissions.GetItemAttributeByName(propertyName)
				?? throw new InvalidOperationException($"Item Attribute with name {propertyName} is not found");

			return GetItemAttributeSqlQueryByItemAttribute(itemAttributeInfo, currentEntity);
		}

		/// <summary>
		/// The subquery is always built against the checked item type, with currentEntity choosing
		/// whether it is rooted at the item or at the user.
		/// </summary>
		private string GetItemAttributeSqlQueryByItemAttribute(ItemAttributeInfo itemAttributeInfo, CurrentEntityType currentEntity)
		{
			string itemAttributeSqlQuery = _itemAttributeSqlGenerator.Generate(itemAttributeInfo, _itemTypeInfo, currentEntity);

			return itemAttributeSqlQuery;
		}

		/// <summary>
		/// Both sides are attribute table columns, so the raw SQL sign is used and no casting is
		/// done.
		/// </summary>
		private void HandleParameterParameterComparing(string comparisonSign, qd.Constant leftParameter, qd.Constant rightParameter)
		{
			string leftParameterIdentifier = GetParameterIdentifier(leftParameter);
			string rightParameterIdentifier = GetParameterIdentifier(rightParameter);
			_fragments.Push($"{leftParameterIdentifier} {comparisonSign} {rightParameterIdentifier}");
		}

		/// <summary>
		/// The literal is cast to the environment attribute's declared type, so the comparison is
		/// not done as text.
		/// </summary>
		private void HandleParameterConstantComparing(string comparisonSign, qd.Constant parameter, qd.Constant constant)
		{
			string parameterIdentifier = GetParameterIdentifier(parameter);
			EnvironmentAttributeInfo environmentAttribute = GetEnvironmentAttribute(parameter);
			string sqlCastValue = _database.sqlCast(constant.Value, environmentAttribute.Type);
			_fragments.Push($"{parameterIdentifier} {comparisonSign} {sqlCastValue}");
		}

		private void HandleConstantParameterComparing(string comparisonSign, qd.Constant constant, qd.Constant parameter)
		{
			string parameterIdentifier = GetParameterIdentifier(parameter);
			EnvironmentAttributeInfo environmentAttribute = GetEnvironmentAttribute(parameter);
			string sqlCastValue = _database.sqlCast(constant.Value, environmentAttribute.Type);
			_fragments.Push($"{sqlCastValue} {comparisonSign} {parameterIdentifier}");
		}

		/// <summary>
		/// Compares two properties, which must have identical data types or an exception is thrown.
		/// The right query item is registered as a foreign table under its own alias, so the left
		/// property's builder can refer to it. Joins and the where clause both have their DB
		/// parameters inlined before they are stored.
		/// </summary>
		private void HandlePropertiesComparing(string condition, qd.Property leftOperand, qd.Property rightOperand)
		{
			PropertyInfo leftPropertyInfo = ConvertToPropertyInfo(leftOperand);
			PropertyInfo rightPropertyInfo = ConvertToPropertyInfo(rightOperand);
			if(leftPropertyInfo.DataType != rightPropertyInfo.DataType)
			{
				throw new InvalidOperationException("Only properties with the same type can be compared");
			}

			ItemTypeInfo leftItemTypeInfo = ConvertToItemTypeInfo(leftOperand.QueryItemProperty.QueryItem);
			string rightTableAlias = GetTableAlias(rightOperand.QueryItemProperty.QueryItem);
			ItemTypeInfo rightItemTypeInfo = ConvertToItemTypeInfo(rightOperand.QueryItemProperty.QueryItem);
			var joinSqlGenerationData = new DumbQueryDataInfo(leftItemTypeInfo)
			{
				// NOT conditions are wrapped with subqueries
				NotConditionsCount = _containsNotExpression ? 1 : 0
			};
			joinSqlGenerationData.AppendFkTable(rightTableAlias, rightTableAlias, rightItemTypeInfo);

			// Values are empty because the right side is given as a property, not as a literal.
			var propertyCriteriaArgs = new PropertyCriteriaArgs(null, condition, string.Empty, string.Empty, true);

			// For query builder all table aliases are the same.
			string whereClause = leftPropertyInfo.GetSqlQueryBuilderInstance()
				.ConvertCriteriaToSqlClause(_cacheItemType, _cacheProperties, _database, _whereClauseValidator,
					GetTableAlias(leftOperand.QueryItemProperty.QueryItem), propertyCriteriaArgs, joinSqlGenerationData,
					GetTableAlias(rightOperand.QueryItemProperty.QueryItem), rightPropertyInfo);
			InnovatorDBCommandParameterCollection dbCommandParameters = joinSqlGenerationData.DbCommandParameters;
			_joinStatements.UnionWith(joinSqlGenerationData.JoinStatements
				.Select(s => _parameterReplacer.Replace(s, dbCommandParameters, leftPropertyInfo)));

			_fragments.Push(_parameterReplacer.Replace(whereClause, dbCommandParameters, leftPropertyInfo));
		}

		/// <summary>
		/// The literal goes in as the criteria value, and the builder turns it into a typed
		/// predicate. The NULL check also comes here, with condition IS. The resulting parameters
		/// are inlined into the join and where text.
		/// </summary>
		private void HandlePropertyConstantComparing(string condition, qd.Property leftOperand, qd.Constant rightOperand)
		{
			PropertyInfo leftPropertyInfo = ConvertToPropertyInfo(leftOperand);
			var joinSqlGenerationData = new DumbQueryDataInfo(ConvertToItemTypeInfo(leftOperand.QueryItemProperty.QueryItem))
			{
				// NOT conditions are wrapped with subqueries
				NotConditionsCount = _containsNotExpression ? 1 : 0
			};

			var propertyCriteriaArgs = new PropertyCriteriaArgs(null, condition, rightOperand.Value, string.Empty, true);

			// For query builder all table aliases are the same.
			string whereClause = GetSqlQueryBuilderInstance(leftPropertyInfo)
				.ConvertCriteriaToSqlClause(_cacheItemType, _cacheProperties, _database, _whereClauseValidator,
					GetTableAlias(leftOperand.QueryItemProperty.QueryItem), propertyCriteriaArgs, joinSqlGenerationData);
			InnovatorDBCommandParameterCollection dbCommandParameters = joinSqlGenerationData.DbCommandParameters;
			_joinStatements.UnionWith(joinSqlGenerationData.JoinStatements
				.Select(s => _parameterReplacer.Replace(s, dbCommandParameters, leftPropertyInfo)));

			_fragments.Push(_parameterReplacer.Replace(whereClause, dbCommandParameters, leftPropertyInfo));
		}

		/// <summary>
		/// Date properties get a builder that knows the corporate time zone; an extended date
		/// property is wrapped further. Other types use the property's own builder. Only the
		/// property-literal path calls this.
		/// </summary>
		private PropertyInfoSqlQueryBuilder GetSqlQueryBuilderInstance(PropertyInfo propertyInfo)
		{
			if(propertyInfo.DataType == InnovatorDataType.Date)
			{
				string corporateTimeZone = _corporateTimeZoneProvider.GetCorporateTimeZone();
				PropertyInfoSqlQueryBuilder sqlQueryBuilder = new DatePropertyInfoSqlQueryBuilder(propertyInfo, corporateTimeZone);
				if(propertyInfo is AllowedXProperty)
				{
					// Support for extended datetime properties
					sqlQueryBuilder = new AllowedXPropertySqlQueryBuilder(sqlQueryBuilder);
				}

				return sqlQueryBuilder;
			}

			return propertyInfo.GetSqlQueryBuilderInstance();
		}

		/// <summary>
		/// Matches on the property name alone, whatever item type the property belongs to.
		/// </summary>
		private bool IsItemAttribute(qd.Property property)
		{
			return _cachePermissions.GetItemAttributeByName(property.QueryItemProperty.Name) != null;
		}

		/// <summary>
		/// Swaps operands so the property builder sees property-op-literal. For example, 5 lt prop
		/// becomes prop gt 5, and like throws here.
		/// </summary>
		private void HandleConstantPropertyComparing(string condition, qd.Constant leftOperand, qd.Property rightOperand)
		{
			string reversedCondition = ReverseCriteriaCondition(condition);
			HandlePropertyConstantComparing(reversedCondition, rightOperand, leftOperand);
		}

		/// <summary>
		/// Fills the clause template with parameter, sign and column in that order. The template is
		/// taken before the identifier, but both read the same property.
		/// </summary>
		private void HandleParameterPropertyComparing(string comparisonSign, qd.Constant parameter, qd.Property property)
		{
			string leftParameterIdentifier = GetParameterIdentifier(parameter);
			string sqlClauseTemplate = GetPropertySqlClauseTemplate(property);
			string propertyIdentifier = GetPropertyIdentifier(property);
			_fragments.Push(string.Format(CultureInfo.InvariantCulture, sqlClauseTemplate,
				leftParameterIdentifier, comparisonSign, propertyIdentifier));
		}

		private void HandlePropertyParameterComparing(string comparisonSign, qd.Property property, qd.Constant parameter)
		{
			string sqlClauseTemplate = GetPropertySqlClauseTemplate(property);
			string propertyIdentifier = GetPropertyIdentifier(property);
			string parameterIdentifier = GetParameterIdentifier(parameter);
			_fragments.Push(string.Format(CultureInfo.InvariantCulture, sqlClauseTemplate,
				propertyIdentifier, comparisonSign, parameterIdentifier));
		}

		/// <summary>
		/// Both sides become quoted Unicode strings, so they are compared as text; for example
		/// N'10' &lt; N'9' is true.
		/// </summary>
		private void HandleConstantConstantComparing(string comparisonSign, qd.Constant leftOperand, qd.Constant rightOperand)
		{
			string leftValue = $"N'{SqlQueryHelper.EscapeString(leftOperand.Value)}'";
			string rightValue = $"N'{SqlQueryHelper.EscapeString(rightOperand.Value)}'";
			_fragments.Push($"{leftValue} {comparisonSign} {rightValue}");
		}

		/// <summary>
		/// Pops the group's fragments into a second stack, which restores their original order. For
		/// example, with A, B and C pushed, the pops give C, B, A, and enumerating the new stack
		/// yields A, B, C, so the result is (A AND B AND C). There must be at least as many
		/// fragments on the stack as the group has operands.
		/// </summary>
		private void HandleGroupExpression(qd.GroupExpression groupExpression, string @operator)
		{
			int operandCount = groupExpression.Expressions.Count;
			var operands = new Stack<string>(operandCount);
			for(int i = 0; i < operandCount; i++)
			{
				operands.Push(_fragments.Pop());
			}

			_fragments.Push($"({string.Join(" " + @operator + " ", operands)})");
		}

		/// <summary>
		/// The second argument is taken as an Innovator pattern and converted to SQL; the ESCAPE
		/// clause makes backslash the escape character of the generated pattern.
		/// </summary>
		private void HandleLikeExpression(string matchExpression, string innovatorLikePattern)
		{
			var expression = new InnovatorLikePatternToSqlExpression(innovatorLikePattern);
			_fragments.Push($"{matchExpression} LIKE {expression.ToSql()} ESCAPE '\\'");
		}

		/// <summary>
		/// Returns a "{0} {1} {2}" format for operand, sign and operand. For an extended property,
		/// the xproperty helper rewrites this template, and the flag it returns by reference is
		/// discarded.
		/// </summary>
		private string GetPropertySqlClauseTemplate(qd.Property property)
		{
			var propertyInfo = ConvertToPropertyInfo(property);
			const string defaultTemplate = "{0} {1} {2}";
			string result = defaultTemplate;
			if(propertyInfo.IsExtended)
			{
				var xPropertyInfoHelper = new XPropertyInfoHelper();
				var propertyCriteriaArgs = new PropertyCriteriaArgs(null, string.Empty, string.Empty, string.Empty, true);
				string tableAlias = GetTableAlias(property.QueryItemProperty.QueryItem);
				var joinSqlGenerationData = new DumbQueryDataInfo(ConvertToItemTypeInfo(property.QueryItemProperty.QueryItem))
				{
					// NOT conditions are wrapped with subqueries
					NotConditionsCount = _containsNotExpression ? 1 : 0
				};

				bool unused = true;
				result = ((BasePropertyInfoHelper)xPropertyInfoHelper).ConvertCriteriaToSqlClause(defaultTemplate, propertyCriteriaArgs, ref unused,
					propertyInfo, _database, tableAlias, joinSqlGenerationData);
			}

			return result;
		}

		/// <summary>
		/// Looks up by exact runtime type and throws for any expression type missing from the map.
		/// </summary>
		private static string GetCriteriaCondition(qd.BinaryExpression expression)
		{
			if(!BinaryExpressionCriteriaConditionMap.TryGetValue(expression.GetType(), out string criteriaCondition))
			{
				string expressionName = expression.GetType().Name;
				throw new InvalidOperationException($"{expressionName} isn't convertable to criteria condition.");
			}

			return criteriaCondition;
		}

		/// <summary>
		/// Throws both for unknown conditions and for those mapped to null, such as like.
		/// </summary>
		private static string ReverseCriteriaCondition(string criteriaCondition)
		{
			if(!CriteriaConditionReversedConditionMap.TryGetValue(criteriaCondition, out string reversedCondition)
				|| reversedCondition == null)
			{
				throw new InvalidOperationException($"The {criteriaCondition} doesn't have reversed condition.");
			}

			return reversedCondition;
		}

		/// <summary>
		/// Same exact-type lookup as GetCriteriaCondition, but yields the SQL operator text.
		/// </summary>
		private static string GetSqlComparisonSign(qd.BinaryExpression expression)
		{
			if(!BinaryExpressionSqlComparisonSignMap.TryGetValue(expression.GetType(), out string comparisonSign))
			{
				string expressionName = expression.GetType().Name;
				throw new InvalidOperationException($"{expressionName} isn't convertable to SQL comparison sign.");
			}

			return comparisonSign;
		}

		/// <summary>
		/// Returns IN conditions and where clauses exactly as given; the builders call it where
		/// they expect validation and escaping.
		/// </summary>
		private sealed class DumbWhereClauseValidator : IWhereClauseValidator
		{
			public string ValidateAndEscapeInCondition(string inCondition)
			{
				return inCondition;
			}

			public string ValidateAndEscapeWhereClause(string whereClause)
			{
				return whereClause;
			}
		}
	}
}
