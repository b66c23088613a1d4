/*
 * Runs a query definition item: it parses the item into a QueryDefinition, then runs that
 * definition through a QueryExecutor that writes through the given formatter. Parsing builds a
 * PropertyInfoPropertiesProvider seeded with the formatter's specific properties. When a method
 * evaluator is present, the extended parser is used so an OnBeforeExecute step can supply the
 * definition item. ExecuteAndIgnorePermissions runs the same execution under the super user
 * identity.
 */
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.IOM;
using Aras.QueryBuilder.Formatters;
using Aras.QueryBuilder.GetItemProxy;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder;

class QueryBuilderExecuteMethod : ItemMethod
{
    private readonly IGuidModule _guidModule;
    private readonly IMethodEvaluator _methodEvaluator;
    private readonly ISecurityPermissions _secPermissons;

    public QueryBuilderExecuteMethod(IErrorLookup errorLookup, IServerConnection serverConnection, IGuidModule guidModule, Aras.Server.Core.Abstractions.Internal.IGetItem getItem,
        IDatabase dbInnDatabase, ICacheItemType cacheItemType, ICacheProperties cacheProperties, II18NHelper i18NHelper,
        IPermissions permissions, IXProperties xProperties, IMethodEvaluator methodEvaluator, IInnovatorVariables variables, ILoggerFactory loggerFactory)
    : base(errorLookup, getItem, new ServerCoreObjects(dbInnDatabase, cacheItemType, cacheProperties, i18NHelper, permissions, xProperties), serverConnection, variables, loggerFactory)
    {
        _guidModule = guidModule;
        _methodEvaluator = methodEvaluator;
        // The current security permissions object is captured once at construction and is used
        // later only by ExecuteAndIgnorePermissions.
        _secPermissons = permissions.CurrentSecurityPermissions;
    }

    public override void Execute(Item item, XmlElement resultElement, BaseFormatter formatter, VariableStorage variablesStorage, object eventData, IInnovatorVariables variables)
    {
        var queryItem = ParseQueryDefinitionItem(item, formatter);
        Execute(queryItem, formatter, variablesStorage, variables);
    }

    internal QueryDefinition ParseQueryDefinitionItem(Item item, BaseFormatter formatter)
    {
        // The formatter's specific properties are passed as outer properties, so they appear after
        // the item type's own properties during parsing.
        var specificProperties = formatter.GetSpecificProperties();

        var propertiesProvider = new PropertyInfoPropertiesProvider(_serverCoreObjects.CacheProperties, _guidModule, _errorLookup, _serverCoreObjects.XProperties, specificProperties);

        // Without an evaluator there is no OnBeforeExecute step, and the plain parser is used.
        var queryDefinitionParser = _methodEvaluator == null
            ? new QueryDefinitionParser(propertiesProvider)
            : new QueryDefinitionParserExtended(propertiesProvider, new OnBeforeExecuteEvaluator(_methodEvaluator, _getItem));

        return queryDefinitionParser.Parse(item);
    }

    internal void ExecuteAndIgnorePermissions(QueryDefinition queryItem, BaseFormatter resultFormatter, VariableStorage variablesStorage, IInnovatorVariables variables)
    {
        // The object returned by GrantIdentity is disposed when the block ends, even if Execute
        // throws.
        using (_secPermissons.GrantIdentity(SysIdentities.SuperUser))
        {
            Execute(queryItem, resultFormatter, variablesStorage, variables);
        }
    }

    public void Execute(QueryDefinition queryItem, BaseFormatter resultFormatter, VariableStorage variablesStorage, IInnovatorVariables variables)
    {
        // A new executor is created for each call, sharing only the cached item types, the
        // formatter and the variables passed in.
        var queryExecutor = new QueryExecutor(_serverCoreObjects.CacheItemType, resultFormatter, variablesStorage, _loggerFactory, variables);
        queryExecutor.Execute(queryItem);
    }
}
