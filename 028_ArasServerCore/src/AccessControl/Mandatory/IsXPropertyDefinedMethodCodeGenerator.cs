/*
 * Translates an is-x-property-defined call in a policy into SQL. It checks that the argument names
 * an x-property allowed for the target item type, adds the joins that reach that property's value
 * table to the shared context, and returns a not-null test on the property's $IS_DEFINED column.
 * Subclasses choose the target alias and the item type.
 */
using System;
using System.Linq;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using static System.FormattableString;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal abstract class IsXPropertyDefinedMethodCodeGenerator : IMethodCodeGenerator
	{
		private readonly IXProperties _xProperties;
		private readonly InnovatorDatabase _database;
		private readonly IErrorLookup _errorLookup;

		protected abstract string TargetTableAlias { get; }

		protected abstract ItemTypeInfo GetCallTargetItemType(MethodCallExpression expression, MethodGeneratorContext context);

		protected IsXPropertyDefinedMethodCodeGenerator(IXProperties xProperties, InnovatorDatabase database,
			IErrorLookup errorLookup)
		{
			_xProperties = xProperties;
			_database = database;
			_errorLookup = errorLookup;
		}

		public string Generate(MethodCallExpression expression, MethodGeneratorContext context)
		{
			var constant = (Constant)expression.Parameters.Single();
			var propertyName = constant.Value;
			// Two inputs raise InvalidOperationException with a localized message: a name that is
			// not an x-property name, and an x-property that is not allowed for the item type.
			if (!XProperties.IsXPropertyName(propertyName))
			{
				throw new InvalidOperationException(_errorLookup.Lookup("mp_IsXPropertyDefinedArgumentShouldBeXPropertyName", propertyName));
			}

			var callTargetItemType = GetCallTargetItemType(expression, context);
			// Allowed properties are matched by name, ignoring case; SingleOrDefault throws if two
			// of them match.
			var xProperty = _xProperties.GetAllowedXProperties(callTargetItemType.Id).SingleOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
			if (xProperty == null)
			{
				throw new InvalidOperationException(_errorLookup.Lookup("mp_XPropertyIsNotAllowedForItemType", propertyName, callTargetItemType.Name));
			}

			var propertyIsDefinedIdentifier = GetPropertyIsDefinedIdentifier(callTargetItemType, xProperty, context);

			return Invariant($"{propertyIsDefinedIdentifier} IS NOT NULL");
		}

		private string GetPropertyIsDefinedIdentifier(ItemTypeInfo itemTypeInfo, PropertyInfo propertyInfo, MethodGeneratorContext context)
		{
			// The join is built into a temporary query-data holder. Each of its join statements
			// then passes through the parameter replacer with the holder's command parameters
			// before being merged into the context's join set.
			var queryDataInfo = new DumbQueryDataInfo(itemTypeInfo);
			propertyInfo.GetSqlQueryBuilderInstance().AddJoinForXPropertyValuesTable(
				TargetTableAlias,
				queryDataInfo,
				true,
				_database);

			DbParameterReplacer parameterReplacer = new DbParameterReplacer(_database);
			var parameters = queryDataInfo.DbCommandParameters;
			context.JoinStatements.UnionWith(queryDataInfo.JoinStatements.Select(s => parameterReplacer.Replace(s, parameters, propertyInfo)));

			var foreignTableAlias = _database.QuoteName(propertyInfo.GetSqlQueryBuilderInstance().GetForeignTableAlias(TargetTableAlias));
			// The result has the form quotedForeignAlias.quoted'<property name>$IS_DEFINED', read
			// from the foreign table that the join above introduced.
			var isDefinedPropertyName = _database.QuoteName(propertyInfo.Name + "$IS_DEFINED");
			return Invariant($"{foreignTableAlias}.{isDefinedPropertyName}");
		}
	}
}
