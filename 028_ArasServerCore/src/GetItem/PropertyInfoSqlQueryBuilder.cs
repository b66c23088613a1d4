using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Aras.Server.Core
{
    /// <summary>
    /// Writes the SQL of a get for one property: the condition on its column, and for an extended
    /// property the join of its storage table. Values go into parameters of the query data.
    /// </summary>
    internal class PropertyInfoSqlQueryBuilder
    {
        private static readonly Dictionary<string, string> ComparisonSigns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "eq", "=" },
            { "ne", "<>" },
            { "gt", ">" },
            { "ge", ">=" },
            { "lt", "<" },
            { "le", "<=" },
        };

        public PropertyInfoSqlQueryBuilder(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo;
        }

        protected internal PropertyInfo PropertyInfo { get; }

        /// <summary>The alias the property's column is read under: the storage table's for an extended property.</summary>
        public virtual string GetForeignTableAlias(string tableAlias)
        {
            return PropertyInfo.IsExtended ? tableAlias + "_" + PropertyInfo.StorageTable : tableAlias;
        }

        /// <summary>
        /// Adds the join of an extended property's storage table (once) to the rows under the table
        /// alias, for the query's item type; with setForeignKeyValue the table is registered among the
        /// query's joined tables. A property of the table itself needs no join.
        /// </summary>
        public virtual void AddJoinForXPropertyValuesTable(string tableAlias, QueryDataInfo queryDataInfo, bool setForeignKeyValue, IInnovatorDatabase database)
        {
            if (!PropertyInfo.IsExtended)
            {
                return;
            }

            string foreignTableAlias = GetForeignTableAlias(tableAlias);
            string storage = database.QuoteName(foreignTableAlias);
            if (queryDataInfo.JoinStatements.Any(j => j.Contains(" AS " + storage + " ON ", StringComparison.Ordinal)))
            {
                return;
            }

            string itemTypeParameter = queryDataInfo.DbCommandParameters.AddUnique("xp_itemtype_id", InnovatorDataType.Id, queryDataInfo.ItemType.Id);
            string join = "LEFT OUTER JOIN " + database.GetTableName(PropertyInfo.StorageTable) + " AS " + storage
                + " ON " + storage + ".[SOURCE_ID] = " + database.QuoteName(tableAlias) + ".[ID]"
                + " AND " + storage + ".[ITEMTYPE_ID] = " + itemTypeParameter;
            queryDataInfo.JoinStatements.Add(join);
            if (setForeignKeyValue)
            {
                queryDataInfo.AppendFkTable(foreignTableAlias, PropertyInfo.StorageTable, queryDataInfo.ItemType);
            }
        }

        /// <summary>The condition on the property's column under the table alias.</summary>
        protected internal virtual string ConvertCriteriaToSqlClause(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IInnovatorDatabase innovatorDatabase,
            IWhereClauseValidator whereClauseValidator, string tableName, PropertyCriteriaArgs propertyCriteriaArgs, QueryDataInfo queryDataInfo)
        {
            return ConvertCriteriaToSqlClause(cacheItemType, cacheProperties, innovatorDatabase, whereClauseValidator, tableName, propertyCriteriaArgs, queryDataInfo, null, null);
        }

        /// <summary>
        /// The condition on the property's column under the table alias: against the value of the
        /// criteria, or, given a right property, against that property's column under its alias.
        /// </summary>
        protected internal virtual string ConvertCriteriaToSqlClause(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IInnovatorDatabase innovatorDatabase,
            IWhereClauseValidator whereClauseValidator, string tableName, PropertyCriteriaArgs propertyCriteriaArgs, QueryDataInfo queryDataInfo,
            string rightTableName, PropertyInfo rightPropertyInfo)
        {
            string condition = string.IsNullOrEmpty(propertyCriteriaArgs.Condition) ? "eq" : propertyCriteriaArgs.Condition.Trim();
            string propertyReference = BuildPropertyReference(innovatorDatabase, tableName, condition, propertyCriteriaArgs.LangCode, queryDataInfo, propertyCriteriaArgs.IgnorePermissions);

            if (rightPropertyInfo != null)
            {
                string rightReference = rightPropertyInfo.GetSqlQueryBuilderInstance().BuildPropertyReference(innovatorDatabase, rightTableName, condition,
                    propertyCriteriaArgs.LangCode, queryDataInfo, propertyCriteriaArgs.IgnorePermissions);
                return propertyReference + " " + GetComparisonSign(condition) + " " + rightReference;
            }

            switch (condition.ToLowerInvariant())
            {
                case "is null":
                    return propertyReference + " IS NULL";
                case "is not null":
                    return propertyReference + " IS NOT NULL";
                case "in":
                    return propertyReference + " IN (" + whereClauseValidator.ValidateAndEscapeInCondition(propertyCriteriaArgs.Value) + ")";
                case "like":
                    string pattern = queryDataInfo.DbCommandParameters.AddUnique(ParameterBaseName, InnovatorDataType.String,
                        new InnovatorLikePatternToSqlExpression(propertyCriteriaArgs.Value).ToSqlPattern());
                    return propertyReference + " LIKE " + pattern + " ESCAPE '\\'";
                default:
                    string value = queryDataInfo.DbCommandParameters.AddUnique(ParameterBaseName, GetParameterDataType(), ConvertValue(propertyCriteriaArgs.Value));
                    return propertyReference + " " + GetComparisonSign(condition) + " " + value;
            }
        }

        /// <summary>The quoted column of the property under the table alias.</summary>
        protected internal virtual string BuildPropertyReference(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string langCode,
            QueryDataInfo queryDataInfo, bool ignorePermissions)
        {
            return innovatorDatabase.QuoteName(tableName) + "." + innovatorDatabase.QuoteName(PropertyInfo.Name);
        }

        /// <summary>The value of a condition as the property's data type holds it; booleans stay "0"/"1".</summary>
        protected internal virtual object ConvertValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            switch (PropertyInfo.DataType)
            {
                case InnovatorDataType.Integer: return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case InnovatorDataType.Float: return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                case InnovatorDataType.Decimal: return decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
                case InnovatorDataType.Date: return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.None);
                default: return value;
            }
        }

        /// <summary>The property's name made a parameter name: "xp-color" gives xp_color.</summary>
        private string ParameterBaseName => Regex.Replace(PropertyInfo.Name, @"\W", "_");

        private InnovatorDataType GetParameterDataType()
        {
            switch (PropertyInfo.DataType)
            {
                case InnovatorDataType.Integer:
                case InnovatorDataType.Float:
                case InnovatorDataType.Decimal:
                case InnovatorDataType.Date:
                case InnovatorDataType.Boolean:
                case InnovatorDataType.Item:
                    return PropertyInfo.DataType;
                case InnovatorDataType.Text:
                    return InnovatorDataType.Text;
                default:
                    return InnovatorDataType.String;
            }
        }

        private static string GetComparisonSign(string condition)
        {
            return ComparisonSigns.TryGetValue(condition, out string sign)
                ? sign
                : throw new NotSupportedException("The condition '" + condition + "' is not supported.");
        }
    }
}
