namespace Aras.Server.Core
{
    internal static class PropertyInfoExtensions
    {
        /// <summary>The SQL builder of the property: an extended property's reads its storage table.</summary>
        public static PropertyInfoSqlQueryBuilder GetSqlQueryBuilderInstance(this PropertyInfo propertyInfo)
        {
            var builder = new PropertyInfoSqlQueryBuilder(propertyInfo);
            return propertyInfo is AllowedXProperty ? new AllowedXPropertySqlQueryBuilder(builder) : builder;
        }
    }
}
