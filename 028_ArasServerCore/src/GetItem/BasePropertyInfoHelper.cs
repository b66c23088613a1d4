namespace Aras.Server.Core
{
    /// <summary>
    /// Completes the SQL condition written for a property with what its kind of property needs
    /// around it.
    /// </summary>
    internal abstract class BasePropertyInfoHelper
    {
        /// <summary>
        /// The condition (a finished clause or a format template) completed for the property under
        /// the table alias. With hasMoreThanOneProperty the result is parenthesized to stand beside
        /// other conditions; the flag is set once a condition is written.
        /// </summary>
        public abstract string ConvertCriteriaToSqlClause(string sqlClause, PropertyCriteriaArgs propertyCriteriaArgs, ref bool hasMoreThanOneProperty,
            PropertyInfo propertyInfo, IInnovatorDatabase database, string tableAlias, QueryDataInfo queryDataInfo);
    }

    /// <summary>
    /// An extended property's condition holds only where the item defines the property: its
    /// storage row's IS_DEFINED column is set.
    /// </summary>
    internal sealed class XPropertyInfoHelper : BasePropertyInfoHelper
    {
        public override string ConvertCriteriaToSqlClause(string sqlClause, PropertyCriteriaArgs propertyCriteriaArgs, ref bool hasMoreThanOneProperty,
            PropertyInfo propertyInfo, IInnovatorDatabase database, string tableAlias, QueryDataInfo queryDataInfo)
        {
            string foreignTableAlias = propertyInfo.GetSqlQueryBuilderInstance().GetForeignTableAlias(tableAlias);
            string clause = database.QuoteName(foreignTableAlias) + "." + database.QuoteName(propertyInfo.Name + "$IS_DEFINED") + " IS NOT NULL AND " + sqlClause;
            bool parenthesize = hasMoreThanOneProperty;
            hasMoreThanOneProperty = true;
            return parenthesize ? "(" + clause + ")" : clause;
        }
    }
}
