namespace Aras.Server.Core
{
    /// <summary>
    /// An extended property's SQL: what the wrapped builder writes for its data type, with the
    /// column read from the property's storage table, whose join it adds.
    /// </summary>
    internal class AllowedXPropertySqlQueryBuilder : PropertyInfoSqlQueryBuilder
    {
        protected readonly PropertyInfoSqlQueryBuilder _propertyInfoSqlQueryBuilder;

        public AllowedXPropertySqlQueryBuilder(PropertyInfoSqlQueryBuilder propertyInfoSqlQueryBuilder) : base(propertyInfoSqlQueryBuilder.PropertyInfo)
        {
            _propertyInfoSqlQueryBuilder = propertyInfoSqlQueryBuilder;
        }

        protected internal override string BuildPropertyReference(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string langCode,
            QueryDataInfo queryDataInfo, bool ignorePermissions)
        {
            _propertyInfoSqlQueryBuilder.AddJoinForXPropertyValuesTable(tableName, queryDataInfo, true, innovatorDatabase);
            return _propertyInfoSqlQueryBuilder.BuildPropertyReference(innovatorDatabase, GetForeignTableAlias(tableName), condition, langCode, queryDataInfo, ignorePermissions);
        }

        protected internal override object ConvertValue(string value)
        {
            return _propertyInfoSqlQueryBuilder.ConvertValue(value);
        }
    }
}
