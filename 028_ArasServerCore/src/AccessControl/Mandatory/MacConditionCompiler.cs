/*
 * Turns a mandatory access control condition into the result of a SQL-generating visitor for one
 * item type. Compile first parses the condition through MacConditionParser. It then runs a visitor
 * pass that only detects NOT expressions. Finally it passes that flag, the item type and every
 * injected cache and service to GetItemSqlGeneratorVisitor, and a second traversal with that
 * visitor builds the result. An empty condition, one that fails to parse, or one that parses with
 * errors yields an empty string set and the always-true fragment instead.
 */
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal class MacConditionCompiler : IMacConditionCompiler
    {
        /// <summary>
        /// Always-true SQL predicate, returned as the fallback whenever there is nothing usable to
        /// compile.
        /// </summary>
        private const string TrueCondition = "1 = 1";
        private readonly MacConditionParser _parser;
        private readonly InnovatorDatabase _database;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheProperties _cacheProperties;
        private readonly ICachePermissions _cachePermissions;
        private readonly IXProperties _xProperties;
        private readonly ICacheXProperties _cacheXProperties;
        private readonly IQuery<FindEnvironmentAttributeByNameContext, EnvironmentAttributeInfo> _findEnvironmentAttributeByName;
        private readonly ICacheIdentity _cacheIdentity;
        private readonly IErrorLookup _errorLookup;
        private readonly Innovator _innovator;
        private readonly ICorporateTimeZoneProvider _corporateTimeZoneProvider;
        private readonly IQueryItemToItemTypeConverter _queryItemToItemTypeConverter;

        public MacConditionCompiler(
            MacConditionParser parser,
            InnovatorDatabase database,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties,
            ICachePermissions cachePermissions,
            ICacheIdentity cacheIdentity,
            IErrorLookup errorLookup,
            IXProperties xProperties,
            ICacheXProperties cacheXProperties,
            Innovator innovator,
            ICorporateTimeZoneProvider corporateTimeZoneProvider,
            IQueryItemToItemTypeConverter queryItemToItemTypeConverter)
        {
            _parser = parser;
            _database = database;
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _cachePermissions = cachePermissions;
            _xProperties = xProperties;
            _cacheXProperties = cacheXProperties;
            _innovator = innovator;
            _corporateTimeZoneProvider = corporateTimeZoneProvider;
            // This query is built here rather than injected, from the same permissions cache and
            // error lookup passed to the constructor.
            _findEnvironmentAttributeByName = new FindEnvironmentAttributeByNameQuery(cachePermissions, errorLookup);
            _cacheIdentity = cacheIdentity;
            _errorLookup = errorLookup;
            _queryItemToItemTypeConverter = queryItemToItemTypeConverter;
        }

        public GetItemVisitorResult Compile(MacCondition condition, ItemTypeInfo itemTypeInfo)
        {
            // A null condition object and an empty condition string both return before the parser
            // runs.
            if (string.IsNullOrEmpty(condition?.Condition))
            {
                return new GetItemVisitorResult(new HashSet<string>(), TrueCondition);
            }

            var parsedExpression = _parser.Parse(condition, out var errors);
            // Any parser error causes the fallback, even when an expression tree was also
            // returned. The error texts are not reported from this method.
            if (parsedExpression == null || errors.Any())
            {
                return new GetItemVisitorResult(new HashSet<string>(), TrueCondition);
            }

            ContainsNotExpressionInPolicyVisitor notExpressionVisitor = new ContainsNotExpressionInPolicyVisitor();
            // This pass must finish before the SQL visitor is built, because its
            // ContainsNotExpression result is a constructor argument of that visitor.
            parsedExpression.Accept(notExpressionVisitor);

            // A new visitor is created for each call because it takes this condition's item type
            // and NOT flag.
            GetItemSqlGeneratorVisitor sqlGenerationVisitor = new GetItemSqlGeneratorVisitor(
                _database, 
                _cacheItemType, 
                _cacheProperties, 
                _xProperties,
                _cacheXProperties,
                _cacheIdentity, 
                _errorLookup, 
                _findEnvironmentAttributeByName, 
                itemTypeInfo, 
                notExpressionVisitor.ContainsNotExpression,
                _cachePermissions, 
                _parser.Parser, 
                _innovator,
                _corporateTimeZoneProvider,
                _queryItemToItemTypeConverter);

            parsedExpression.Accept(sqlGenerationVisitor);

            // ToSql is read only after Accept has walked the whole tree.
            return sqlGenerationVisitor.ToSql();
        }
    }
}
