using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MetaDataInfo.PropertyInfo.ServiceLocator;

namespace Aras.Server.Core
{
    /// <summary>
    /// Writes the SQL of a get for one property: its column in the select list, the condition on
    /// its column, and for an extended property the join of its storage table. Values go into
    /// parameters of the query data.
    /// </summary>
    internal class PropertyInfoSqlQueryBuilder
    {
        /// <summary>The clause of a comparison: {0} the property, {1} the sign, {2} the value's parameter.</summary>
        private const string ComparisonTemplate = "{0} {1} {2}";

        private static readonly Dictionary<string, string> ComparisonSigns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "eq", "=" },
            { "ne", "<>" },
            { "gt", ">" },
            { "ge", ">=" },
            { "lt", "<" },
            { "le", "<=" },
            { "like", "LIKE" },
            { "not like", "NOT LIKE" },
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
        public virtual void AddJoinForXPropertyValuesTable(string tableAlias, IQueryDataInfo queryDataInfo, bool setForeignKeyValue, IInnovatorDatabase database)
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

        /// <summary>
        /// Puts the property's column, under the table alias, into the select list as propertyAlias.
        /// An item property also brings the keyed name of the item it points at, as
        /// "propertyAlias$keyed_name", from the pointed item type's table (its secured function
        /// unless permissions are ignored).
        /// </summary>
        public virtual void PopulateQueryDataInfo(string tableAlias, string propertyAlias, Core.QueryDataInfo queryDataInfo, bool ignorePermissions,
            SelectedColumnInfo selectedColumnInfo, ICacheItemType cacheItemType, ICacheProperties cacheProperties, IDatabase database,
            string langCode, IPermissions permissions)
        {
            var innovatorDatabase = database.InnDatabase;
            queryDataInfo.SelectStatements.Add(BuildPropertyReference(innovatorDatabase, tableAlias, null, langCode, queryDataInfo, ignorePermissions)
                + " AS " + innovatorDatabase.QuoteName(propertyAlias));

            ItemTypeInfo target = PropertyInfo.DataType == InnovatorDataType.Item && !string.IsNullOrEmpty(PropertyInfo.DataSource)
                ? cacheItemType.TryGetItemType(CriteriaType.Id, PropertyInfo.DataSource)
                : null;
            if (target == null)
            {
                return;
            }

            string targetAlias = innovatorDatabase.QuoteName(tableAlias + "$" + propertyAlias);
            string targetTable = ignorePermissions
                ? innovatorDatabase.GetTableName(target)
                : permissions.GetSecuredFunctionClauseForItemType("can_discover", target, queryDataInfo);
            string join = "LEFT OUTER JOIN " + targetTable + " AS " + targetAlias + " ON " + targetAlias + ".[ID] = "
                + innovatorDatabase.QuoteName(GetForeignTableAlias(tableAlias)) + "." + innovatorDatabase.QuoteName(PropertyInfo.Name);
            queryDataInfo.JoinStatements.Add(join);
            queryDataInfo.SelectStatements.Add(targetAlias + ".[KEYED_NAME] AS " + innovatorDatabase.QuoteName(propertyAlias + "$keyed_name"));
        }

        /// <summary>The condition on the property's column under the table alias.</summary>
        protected internal virtual string ConvertCriteriaToSqlClause(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IInnovatorDatabase innovatorDatabase,
            IWhereClauseValidator whereClauseValidator, string tableName, PropertyCriteriaArgs propertyCriteriaArgs, IQueryDataInfo queryDataInfo)
        {
            return ConvertCriteriaToSqlClause(cacheItemType, cacheProperties, innovatorDatabase, whereClauseValidator, tableName, propertyCriteriaArgs, queryDataInfo, null, null);
        }

        /// <summary>
        /// The condition on the property's column under the table alias: against the value of the
        /// criteria (eq, ne, gt, ge, lt, le, like, not like, in, not in, between, not between, is
        /// null, is not null), or, given a right property, against that property's column under its alias.
        /// </summary>
        protected internal virtual string ConvertCriteriaToSqlClause(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IInnovatorDatabase innovatorDatabase,
            IWhereClauseValidator whereClauseValidator, string tableName, PropertyCriteriaArgs propertyCriteriaArgs, IQueryDataInfo queryDataInfo,
            string rightTableName, PropertyInfo rightPropertyInfo)
        {
            string condition = string.IsNullOrEmpty(propertyCriteriaArgs.Condition) ? "eq" : Regex.Replace(propertyCriteriaArgs.Condition.Trim(), @"\s+", " ").ToLowerInvariant();
            string langCode = propertyCriteriaArgs.LangCode;

            if (rightPropertyInfo != null)
            {
                string rightReference = rightPropertyInfo.GetSqlQueryBuilderInstance().GetPropertyReference(innovatorDatabase, rightTableName, condition,
                    langCode, queryDataInfo, propertyCriteriaArgs.IgnorePermissions);
                return BuildPropertyReference(innovatorDatabase, tableName, condition, langCode, queryDataInfo, propertyCriteriaArgs.IgnorePermissions)
                    + " " + GetSignByCondition(condition) + " " + rightReference;
            }

            switch (condition)
            {
                case "is null":
                case "is not null":
                    return BuildPropertyReference(innovatorDatabase, tableName, condition, langCode, queryDataInfo, propertyCriteriaArgs.IgnorePermissions)
                        + (condition == "is null" ? " IS NULL" : " IS NOT NULL");
                case "is":
                    return ConvertCriteriaToSqlClause(cacheItemType, cacheProperties, innovatorDatabase, whereClauseValidator, tableName,
                        new PropertyCriteriaArgs(propertyCriteriaArgs.PropertyNode, "is " + propertyCriteriaArgs.Value, null, langCode, propertyCriteriaArgs.IgnorePermissions),
                        queryDataInfo);
                case "in":
                case "not in":
                    return BuildPropertyReference(innovatorDatabase, tableName, condition, langCode, queryDataInfo, propertyCriteriaArgs.IgnorePermissions)
                        + (condition == "in" ? " IN (" : " NOT IN (") + whereClauseValidator.ValidateAndEscapeInCondition(propertyCriteriaArgs.Value) + ")";
                case "between":
                case "not between":
                    string[] range = Regex.Split(propertyCriteriaArgs.Value ?? string.Empty, @"\s+and\s+", RegexOptions.IgnoreCase);
                    if (range.Length != 2)
                    {
                        throw new InnovatorServerException("The value of a '" + condition + "' condition is two values joined by 'and'.");
                    }

                    string from = queryDataInfo.DbCommandParameters.AddUnique(ParameterBaseName, GetParameterDataType(), ConvertValue(range[0].Trim()));
                    string to = queryDataInfo.DbCommandParameters.AddUnique(ParameterBaseName, GetParameterDataType(), ConvertValue(range[1].Trim()));
                    return BuildPropertyReference(innovatorDatabase, tableName, condition, langCode, queryDataInfo, propertyCriteriaArgs.IgnorePermissions)
                        + (condition == "between" ? " BETWEEN " : " NOT BETWEEN ") + from + " AND " + to;
                case "like":
                case "not like":
                    string pattern = queryDataInfo.DbCommandParameters.AddUnique(ParameterBaseName, InnovatorDataType.String,
                        new InnovatorLikePatternToSqlExpression(propertyCriteriaArgs.Value ?? string.Empty).ToSqlPattern());
                    return FormSqlClause(innovatorDatabase, tableName, condition, langCode, queryDataInfo.DbCommandParameters, ComparisonTemplate + " ESCAPE '\\'", pattern);
                default:
                    // "exists" (the query builder's exists property) takes no value.
                    string value = condition == "exists" ? string.Empty
                        : queryDataInfo.DbCommandParameters.AddUnique(ParameterBaseName, GetParameterDataType(), ConvertValue(propertyCriteriaArgs.Value));
                    return FormSqlClause(innovatorDatabase, tableName, condition, langCode, queryDataInfo.DbCommandParameters, ComparisonTemplate, value);
            }
        }

        /// <summary>
        /// The comparison of the property with the value in the parameter dbCmdParamName (already
        /// among dbCmdParams), written by sqlClause: {0} the property, {1} the sign, {2} the
        /// parameter. An empty sign or parameter name leaves its place out.
        /// </summary>
        protected internal virtual string FormSqlClause(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string langCode,
            InnovatorDBCommandParameterCollection dbCmdParams, string sqlClause, string dbCmdParamName)
        {
            string sign = GetSignByCondition(condition);
            string clause = string.Format(CultureInfo.InvariantCulture, sqlClause,
                GetPropertyName(innovatorDatabase, tableName, condition, langCode, dbCmdParams), sign, dbCmdParamName);
            return Regex.Replace(clause, " {2,}", " ").Trim();
        }

        /// <summary>The SQL comparison sign of a condition; an unknown condition is refused.</summary>
        protected virtual string GetSignByCondition(string condition)
        {
            return ComparisonSigns.TryGetValue(condition, out string sign)
                ? sign
                : throw new NotSupportedException("The condition '" + condition + "' is not supported.");
        }

        /// <summary>The property's value as SQL under the table alias, such as its column.</summary>
        protected virtual string BuildPropertyReference(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string langCode,
            IQueryDataInfo queryDataInfo, bool ignorePermissions)
        {
            return GetPropertyName(innovatorDatabase, tableName, condition, langCode, queryDataInfo.DbCommandParameters);
        }

        /// <summary>What BuildPropertyReference writes, for the builders of other properties.</summary>
        internal string GetPropertyReference(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string langCode,
            IQueryDataInfo queryDataInfo, bool ignorePermissions)
        {
            return BuildPropertyReference(innovatorDatabase, tableName, condition, langCode, queryDataInfo, ignorePermissions);
        }

        /// <summary>
        /// The quoted column of the property under the table alias. A multilingual property reads
        /// its column in the session's language, else in the default language.
        /// </summary>
        internal virtual string GetPropertyName(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string languageCode,
            InnovatorDBCommandParameterCollection dbCmdParams)
        {
            string table = innovatorDatabase.QuoteName(GetForeignTableAlias(tableName)) + ".";
            var i18nContext = PropertyInfoSqlBuilderFactoryConfigurator.SessionI18nContext;
            if (PropertyInfo.DataType != InnovatorDataType.MultilingualString || PropertyInfo.IsTranslation || i18nContext == null)
            {
                return table + innovatorDatabase.QuoteName(PropertyInfo.Name);
            }

            string session = table + innovatorDatabase.QuoteName(I18NHelperStatic.GetRealColumnNm(PropertyInfo.Name, i18nContext));
            string fallback = table + innovatorDatabase.QuoteName(I18NHelperStatic.GetDefaultColumnNm(PropertyInfo.Name, i18nContext));
            return session == fallback ? session : "ISNULL(" + session + ", " + fallback + ")";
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
    }

    /// <summary>
    /// An integer property: its condition values stay the text of the request in an integer
    /// parameter (the query builder's count reads a "0" there).
    /// </summary>
    internal class IntegerPropertyInfoSqlQueryBuilder : PropertyInfoSqlQueryBuilder
    {
        public IntegerPropertyInfoSqlQueryBuilder(PropertyInfo propertyInfo) : base(propertyInfo)
        {
        }
    }

    /// <summary>A property whose values are whole numbers, as the query builder's aggregates are.</summary>
    public class IntegerPropertyInfo : PropertyInfo
    {
        public IntegerPropertyInfo()
        {
            DataType = InnovatorDataType.Integer;
        }
    }
}
