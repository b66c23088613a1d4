/*
 * Builds the SQL for an aggregate property as a parenthesised scalar subquery that can stand where
 * a column expression is expected. GetPropertyName resolves the query reference named by the
 * property's ref id path. It then builds a separate GetItemAggregateProperty over its own
 * CacheProperties wrapper and an empty <AML/> document, and wraps that in a QueryExecutor. It
 * passes these pieces and the SQL template to AggregatePropertySqlHelper, which fills the template
 * and adds the subquery's parameters to dbCmdParams. CreateGetItem and GetSqlTemplate are virtual,
 * so derived builders can change the query object or the SQL shape.
 */
using System;
using System.Linq;
using System.Xml;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.QueryBuilder.GetItemProxy
{
    /// <summary>
    /// The class is responsible for the generation of the sql clause for aggregate property
    /// </summary>
    /// <typeparam name="T">Has to be derived from AggregateProperty</typeparam>
    internal class AggregatePropertyInfoSqlQueryBuilder<T> : IntegerPropertyInfoSqlQueryBuilder
        where T : AggregateProperty
    {
        #region Fields

        /// <summary>
        /// Aggregate Property that contains all the necessary fields (Query Item, ServerCoreObjects etc.)
        /// </summary>
        protected readonly T _aggregateProperty;

        /// <summary>
        /// Aggregate function name (SQL), e.g. count, sum,..
        /// </summary>
        protected string _sqlAggregateName;

        #endregion

        #region Constructors

        internal AggregatePropertyInfoSqlQueryBuilder(T aggregateProperty) : base(aggregateProperty)
        {
            _aggregateProperty = aggregateProperty;
        }

        #endregion

        #region Methods

        internal override string GetPropertyName(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string languageCode, InnovatorDBCommandParameterCollection dbCmdParams)
        {
            // dbCmdParams is checked before any work because the helper adds the renamed subquery
            // parameters to this collection.
            if (dbCmdParams == null)
            {
                throw new ArgumentNullException("dbCmdParams");
            }

            // Only the first entry of TargetQueryItemRefIdPath selects the reference; if no
            // outgoing reference of the parent query item matches it, the helper throws
            // InvalidOperationException.
            QueryReference queryReference = AggregatePropertySqlHelper.GetQueryReference(_aggregateProperty.Property.QueryItemProperty,
                _aggregateProperty.TargetQueryItemRefIdPath);

            // A fresh wrapper layers aggregate properties over the server's property cache, so
            // whatever is added while building this subquery stays out of the shared cache.
            CacheProperties cacheProperties = new CacheProperties(_aggregateProperty.ServerCoreObjects.CacheProperties);
            GetItemInternal getItemInternal = _aggregateProperty.GetItemInternal.ShallowCopy(cacheProperties);
            GetItemAggregateProperty getItem = CreateGetItem(getItemInternal, cacheProperties);

            // The executor needs a formatter; here it is a StructuredXml rooted at an empty <AML/>
            // element that serves only this subquery.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<AML/>");
            StructuredXml structuredXml = new StructuredXml(doc.DocumentElement, getItem);

            var executor = new QueryExecutor(
                _aggregateProperty.ServerCoreObjects.CacheItemType,
                structuredXml, 
                _aggregateProperty.VariableStorage,
                _aggregateProperty.LoggerFactory,
                _aggregateProperty.Variables);

            AggregatePropertySqlTemplate sqlTemplate = GetSqlTemplate();
            var aggregatePropertySqlHelper = new AggregatePropertySqlHelper(_aggregateProperty.ServerCoreObjects, _aggregateProperty.VariableStorage);
            return aggregatePropertySqlHelper.GetPropertyName(dbCmdParams, sqlTemplate, getItem, queryReference, executor);
        }

        protected virtual GetItemAggregateProperty CreateGetItem(GetItemInternal getItemInternal, CacheProperties cacheProperties)
        {
            return new GetItemAggregateProperty(_aggregateProperty.Innovator, getItemInternal,
                cacheProperties, _aggregateProperty.ServerCoreObjects,
                _aggregateProperty.VariableStorage, _aggregateProperty.Variables, _aggregateProperty.LoggerFactory, false);
        }

        protected virtual AggregatePropertySqlTemplate GetSqlTemplate()
        {
            InnovatorDatabase innRdbms = _aggregateProperty.ServerCoreObjects.DbInnDatabase.InnDatabase;
            // The placeholder {2} is quoted like an identifier before formatting, so string.Format
            // later puts the child table alias inside the quotes; {0} and {1} stay bare for the
            // table clause and the WHERE clause.
            string tableAliasQuoted = innRdbms.QuoteName("{2}");

            // _sqlAggregateName is spliced in verbatim as the function name; with count the body
            // reads SELECT count(<alias>.<target column>) FROM {0} WHERE {1}.
            string template = @"(
					SELECT " + _sqlAggregateName + @"(" + tableAliasQuoted + "." + innRdbms.QuoteName(_aggregateProperty.TargetPropertyName) + @")
					FROM {0}
					WHERE {1}
				)";

            // false keeps the child alias argument, so Format fills all three placeholders.
            return new AggregatePropertySqlTemplate(template, false);
        }

        protected internal override string ConvertCriteriaToSqlClause(ICacheItemType cacheItemType, ICacheProperties cacheProperties, IInnovatorDatabase innovatorDatabase, IWhereClauseValidator whereClauseValidator, string tableName, PropertyCriteriaArgs propertyCriteriaArgs, IQueryDataInfo queryDataInfo)
        {
            // The query data info is stored before the base conversion runs and stays in the
            // variable storage afterwards; this builder does not remove it.
            _aggregateProperty.VariableStorage.SetVariable(VariableStorage.ExternalQueryDataInfo,
                                                           queryDataInfo);
            return base.ConvertCriteriaToSqlClause(cacheItemType, cacheProperties, innovatorDatabase,
                                                   whereClauseValidator, tableName, propertyCriteriaArgs, queryDataInfo);
        }
        #endregion
    }
}
