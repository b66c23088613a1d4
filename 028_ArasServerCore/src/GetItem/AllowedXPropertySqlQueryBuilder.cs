/*
 * Wraps another PropertyInfoSqlQueryBuilder for an extended property, sharing its PropertyInfo and
 * forwarding naming and value conversion to it. Before a property reference or a criteria clause
 * is produced, it asks the wrapped builder to add the join to the extended property values table
 * for the given table name.
 */
namespace Aras.Server.Core
{
    /// <summary>
    /// An extended property's SQL: what the wrapped builder writes for its data type, with the
    /// column read from the property's storage table, whose join it adds.
    /// </summary>
    internal class AllowedXPropertySqlQueryBuilder : PropertyInfoSqlQueryBuilder
    {
        /// <summary>
        /// This is the builder that data-type work is forwarded to, and also the one whose join
        /// method is called.
        /// </summary>
        protected readonly PropertyInfoSqlQueryBuilder _propertyInfoSqlQueryBuilder;

        public AllowedXPropertySqlQueryBuilder(PropertyInfoSqlQueryBuilder propertyInfoSqlQueryBuilder) : base(propertyInfoSqlQueryBuilder.PropertyInfo)
        {
            _propertyInfoSqlQueryBuilder = propertyInfoSqlQueryBuilder;
        }

        protected override string BuildPropertyReference(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string langCode,
            IQueryDataInfo queryDataInfo, bool ignorePermissions)
        {
            // The join is requested first, then the wrapped builder produces the reference for the
            // same table and language.
            _propertyInfoSqlQueryBuilder.AddJoinForXPropertyValuesTable(tableName, queryDataInfo, true, innovatorDatabase);
            return _propertyInfoSqlQueryBuilder.GetPropertyReference(innovatorDatabase, tableName, condition, langCode, queryDataInfo, ignorePermissions);
        }

        protected internal override string ConvertCriteriaToSqlClause(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IInnovatorDatabase innovatorDatabase,
            IWhereClauseValidator whereClauseValidator, string tableName, PropertyCriteriaArgs propertyCriteriaArgs, IQueryDataInfo queryDataInfo,
            string rightTableName, PropertyInfo rightPropertyInfo)
        {
            _propertyInfoSqlQueryBuilder.AddJoinForXPropertyValuesTable(tableName, queryDataInfo, true, innovatorDatabase);
            // The clause itself comes from this class's base implementation, not from the wrapped
            // builder. Only the join is taken from the wrapped builder.
            return base.ConvertCriteriaToSqlClause(cacheItemType, cacheProperties, innovatorDatabase, whereClauseValidator, tableName, propertyCriteriaArgs,
                queryDataInfo, rightTableName, rightPropertyInfo);
        }

        internal override string GetPropertyName(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string languageCode,
            InnovatorDBCommandParameterCollection dbCmdParams)
        {
            // Naming and value conversion go straight to the wrapped builder, and neither adds a
            // join.
            return _propertyInfoSqlQueryBuilder.GetPropertyName(innovatorDatabase, tableName, condition, languageCode, dbCmdParams);
        }

        protected internal override object ConvertValue(string value)
        {
            return _propertyInfoSqlQueryBuilder.ConvertValue(value);
        }
    }
}
