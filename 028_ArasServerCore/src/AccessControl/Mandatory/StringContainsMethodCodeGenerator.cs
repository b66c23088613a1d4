/*
 * Generates the SQL condition for the string Contains policy method, registered for each pairing
 * of constant and string-property arguments. Each argument becomes a SQL expression: a Unicode
 * literal, an attribute-table column for environment attribute names, or a table-qualified column
 * for properties. The two expressions are combined with CHARINDEX. The condition then passes once
 * through the x-property criteria conversion for every x-property argument. Joins needed for
 * x-property values are added to the context's shared JoinStatements set while arguments are
 * converted, so the caller reads that set after Generate returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;
using Aras.Server.Core.DBClasses;
using static Aras.Server.Core.XProperties;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class StringContainsMethodCodeGenerator : IMethodCodeGenerator
	{
		/// <summary>
		/// All four definitions share one name and differ only in which argument is a constant and
		/// which is a string property; the provider maps each of them to one instance of this
		/// class.
		/// </summary>
		public static MethodDefinition ConstantsDefinition
		{
			get; } =
			new MethodDefinition("MacPolicy.String.Contains", ConstantType.Instance, ConstantType.Instance);

		public static MethodDefinition PropertiesDefinition
		{
			get; } =
			new MethodDefinition("MacPolicy.String.Contains", PropertyType.String, PropertyType.String);

		public static MethodDefinition ConstantPropertyDefinition
		{
			get; } =
			new MethodDefinition("MacPolicy.String.Contains", ConstantType.Instance, PropertyType.String);

		public static MethodDefinition PropertyConstantDefinition
		{
			get; } =
			new MethodDefinition("MacPolicy.String.Contains", PropertyType.String, ConstantType.Instance);

		private readonly IXProperties _xProperties;
		private readonly IQueryItemToItemTypeConverter _queryItemToItemTypeConverter;
		private readonly InnovatorDatabase _database;
		private readonly DbParameterReplacer _parameterReplacer;

		/// <summary>
		/// These aliases must match the ones accepted by the item type converter; GetTableAlias
		/// maps them to the SQL table aliases user and item.
		/// </summary>
		private const string UserQueryItemAlias = "CurrentUser";
		private const string ItemQueryItemAlias = "CurrentItem";
		private const string UserTableAlias = "user";
		private const string ItemTableAlias = "item";
		private const string EnvironmentAttributeTableAlias = "attribute";

		public StringContainsMethodCodeGenerator(
			IQueryItemToItemTypeConverter queryItemToItemTypeConverter,
			IXProperties xProperties,
			InnovatorDatabase database)
		{
			_queryItemToItemTypeConverter = queryItemToItemTypeConverter;
			_xProperties = xProperties;
			_database = database;
			_parameterReplacer = new DbParameterReplacer(database);
		}

		public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
		{
			// Only the first two parameters are read; a call with fewer would fail on the index.
			var firstParameter = expression.Parameters[0];
			var secondParameter = expression.Parameters[1];

			var firstParameterClause = GetSqlClauseForArgument(firstParameter, context);
			var secondParameterClause = GetSqlClauseForArgument(secondParameter, context);

			// CHARINDEX takes the search text first, so the second argument is looked for inside
			// the first. For example, a property first and the constant ab second gives
			// CHARINDEX(N'ab', <column>) > 0, true when the column value contains ab.
			var stringContainsSqlClause = FormattableString.Invariant($@"CHARINDEX({secondParameterClause}, {firstParameterClause}) > 0");

			return DecorateWithIsXPropertyDefinedCheck(stringContainsSqlClause, expression.Parameters, context);
		}

		/// <summary>
		/// Calls ConvertCriteriaToSqlClause once per x-property argument, feeding each call the
		/// clause produced by the previous one. With no x-property arguments, the clause comes back
		/// unchanged.
		/// </summary>
		private string DecorateWithIsXPropertyDefinedCheck(string stringContainsSqlClause, IEnumerable<Value> parameters, MethodGeneratorContext context)
		{
			stringContainsSqlClause = parameters.OfType<Property>()
				.Where(p => IsXPropertyName(p.QueryItemProperty.Name))
				.Aggregate(stringContainsSqlClause, (sqlClause, p) =>
				{
					var xProperty = ConvertToPropertyInfo(p);
					var xPropertyHelper = new XPropertyInfoHelper();
					var criteriaArgs = new PropertyCriteriaArgs(null, string.Empty, string.Empty, string.Empty, true);
					var queryItem = p.QueryItemProperty.QueryItem;
					// The query data info records one NOT condition when the policy expression
					// contains any NotExpression, otherwise none.
					var info = new DumbQueryDataInfo(_queryItemToItemTypeConverter.ConvertToItemTypeInfo(queryItem.Alias, queryItem.ItemTypeId, context))
					{
						NotConditionsCount = context.ContainsNotExpression ? 1 : 0
					};
					var hasMoreThanOneProperty = true;

					return xPropertyHelper.ConvertCriteriaToSqlClause(
						sqlClause, criteriaArgs, ref hasMoreThanOneProperty, xProperty,
						_database, GetTableAlias(queryItem), info);
				});
			return stringContainsSqlClause;
		}

		private string GetSqlClauseForArgument(Value argValue, MethodGeneratorContext context)
		{
			// A constant whose raw value is a valid environment attribute name becomes a column
			// reference instead of a literal. Every other constant becomes an N'...' literal, with
			// its value passed through EscapeString.
			if (argValue is Constant c)
			{
				if (IsEnvironmentAttribute(c))
				{
					return GetParameterIdentifier(c);
				}

				return FormattableString.Invariant($@"N'{c.Value.EscapeString()}'");
			}

			if (argValue is Property p)
			{
				return GetPropertyIdentifier(p, context);
			}

			throw new InvalidOperationException(FormattableString.Invariant($"Unsupported argument type: {argValue.GetType()}"));
		}

		private static bool IsEnvironmentAttribute(Constant constant)
		{
			return EnvironmentAttributeInfo.IsValidName(constant.RawValue);
		}

		private static string GetParameterIdentifier(Constant parameter)
		{
			// Drops the first character of the raw value, makes the rest a safe database object
			// name, and qualifies it with the attribute table alias.
			var parameterName = parameter.RawValue.Substring(1).GetSafeDbObjectName();
			return FormattableString.Invariant($"{EnvironmentAttributeTableAlias}.{parameterName}");
		}

		private PropertyInfo ConvertToPropertyInfo(Property property)
		{
			var itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
			var propertyName = property.QueryItemProperty.Name;

			return _xProperties.GetPropertyInfoForItemType(itemTypeId, propertyName);
		}

		private static string GetTableAlias(QueryItem queryItem)
		{
			if (UserQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal))
			{
				return UserTableAlias;
			}

			if (ItemQueryItemAlias.Equals(queryItem.Alias, StringComparison.Ordinal))
			{
				return ItemTableAlias;
			}

			throw new InvalidOperationException(FormattableString.Invariant($"Unknown alias: {queryItem.Alias}"));
		}

		private string GetPropertyIdentifier(Property property, MethodGeneratorContext context)
		{
			var propertyInfo = ConvertToPropertyInfo(property);
			var queryItem = property.QueryItemProperty.QueryItem;
			var itemTypeInfo = _queryItemToItemTypeConverter.ConvertToItemTypeInfo(queryItem.Alias, queryItem.ItemTypeId, context);

			string tableName;
			string tableAlias = GetTableAlias(property.QueryItemProperty.QueryItem);

			// An allowed x-property's value lives in a joined table. The column is qualified with
			// the foreign table alias derived from the user or item alias, and the needed join is
			// built into a temporary query data info.
			if (propertyInfo is AllowedXProperty)
			{
				tableName = _database.QuoteName(propertyInfo.GetSqlQueryBuilderInstance().GetForeignTableAlias(tableAlias));

				var info = new DumbQueryDataInfo(itemTypeInfo);
				propertyInfo.GetSqlQueryBuilderInstance().AddJoinForXPropertyValuesTable(tableAlias, info, true, _database);

				var parameters = info.DbCommandParameters;

				// Each join goes through the parameter replacer with that info's command
				// parameters before entering the shared set. Because the set is a HashSet, two
				// arguments that need the same join text add it only once.
				context.JoinStatements.UnionWith(info.JoinStatements.Select(s => _parameterReplacer.Replace(s, parameters, propertyInfo)));
			}
			else
			{
				// An ordinary property is read straight from the user or item table alias.
				tableName = _database.QuoteName(tableAlias);
			}

			// The column is the quoted property name, whichever table qualifies it.
			var columnName = _database.QuoteName(propertyInfo.Name);

			return FormattableString.Invariant($"{tableName}.{columnName}");
		}
	}
}
