/*
 * Wraps another property builder for x-properties of an external item. Each override first asks
 * for a join to the x-property values table on the parent query's data, then runs the usual logic
 * through the base class or the wrapped builder.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class ExternalXPropertySqlQueryBuilder : AllowedXPropertySqlQueryBuilder
	{
		internal ExternalXPropertySqlQueryBuilder(PropertyInfoSqlQueryBuilder propertyInfoSqlQueryBuilder)
			: base(propertyInfoSqlQueryBuilder)
		{
		}

		protected override string BuildPropertyReference(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string langCode, IQueryDataInfo queryDataInfo, bool ignorePermissions)
		{
			// The join is attached to the parent query's data info, not to queryDataInfo itself.
			_propertyInfoSqlQueryBuilder.AddJoinForXPropertyValuesTable(tableName, queryDataInfo.ParentQueryDataInfo, ignorePermissions, innovatorDatabase);

			//Do original logic after modification
			return base.BuildPropertyReference(innovatorDatabase, tableName, condition, langCode, queryDataInfo, ignorePermissions);
		}

		protected internal override string ConvertCriteriaToSqlClause(
			ICacheItemType cacheItemType,
			ICacheProperties cacheProperties,
			IInnovatorDatabase innovatorDatabase,
			IWhereClauseValidator whereClauseValidator,
			string tableName,
			PropertyCriteriaArgs propertyCriteriaArgs,
			IQueryDataInfo queryDataInfo)
		{
			// Both the join and the criteria conversion go through the wrapped builder, not the
			// base override.
			_propertyInfoSqlQueryBuilder.AddJoinForXPropertyValuesTable(
				tableName,
				queryDataInfo.ParentQueryDataInfo,
				propertyCriteriaArgs.IgnorePermissions,
				innovatorDatabase);

			//Do original logic after modification
			return _propertyInfoSqlQueryBuilder.ConvertCriteriaToSqlClause(
				cacheItemType,
				cacheProperties,
				innovatorDatabase,
				whereClauseValidator,
				tableName,
				propertyCriteriaArgs,
				queryDataInfo);
		}

		protected internal override string ConvertCriteriaToSqlClause(
			ICacheItemType cacheItemType,
			ICacheProperties cacheProperties,
			IInnovatorDatabase innovatorDatabase,
			IWhereClauseValidator whereClauseValidator,
			string tableName,
			PropertyCriteriaArgs propertyCriteriaArgs,
			IQueryDataInfo queryDataInfo,
			string referencedPropertyOwner,
			PropertyInfo referencedProperty)
		{
			// This overload, which also takes the referenced property owner and property, calls
			// the inherited AddJoinForXPropertyValuesTable before delegating to the wrapped
			// builder.
			AddJoinForXPropertyValuesTable(
				tableName,
				queryDataInfo.ParentQueryDataInfo,
				propertyCriteriaArgs.IgnorePermissions,
				innovatorDatabase);

			//Do original logic after modification
			return _propertyInfoSqlQueryBuilder.ConvertCriteriaToSqlClause(
				cacheItemType,
				cacheProperties,
				innovatorDatabase,
				whereClauseValidator,
				tableName,
				propertyCriteriaArgs,
				queryDataInfo,
				referencedPropertyOwner,
				referencedProperty);
		}
	}
}
