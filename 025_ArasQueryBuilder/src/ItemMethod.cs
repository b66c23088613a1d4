/*
 * Base for server methods that answer a query builder request. Main checks the output document,
 * wraps the request item, builds a formatter tied to a fresh GetItem proxy and hands everything to
 * the subclass's Execute. The static constructor registers SQL builder factories for count, max,
 * min, exists and external x-properties with the property info service locator, once for the type.
 * CreateGetItem builds a new cache-properties wrapper and GetItem proxy on every call.
 */
using System;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MetaDataInfo.PropertyInfo.ServiceLocator;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder;

internal abstract class ItemMethod : IInternalMethod
{
    protected readonly Aras.Server.Core.Abstractions.Internal.IGetItem _getItem;
    protected readonly GetItemProxy.ServerCoreObjects _serverCoreObjects;
    protected readonly IErrorLookup _errorLookup;
    protected readonly IInnovatorVariables _variables;
    protected readonly ILoggerFactory _loggerFactory;
    protected Innovator Innovator;

    static ItemMethod()
    {
        var providerReg = PropertyInfoServiceLocator.PropertyInfoSqlQueryBuilderFactoryProvider;

        var countFactory = new GetItemProxy.AggregatePropertyInfoSqlQueryBuilderFactory<GetItemProxy.CountProperty, GetItemProxy.CountPropertyInfoSqlQueryBuilder>(p => new(p));
        providerReg.RegisterFactory<GetItemProxy.CountProperty>(countFactory);

        var maxFactory = new GetItemProxy.AggregatePropertyInfoSqlQueryBuilderFactory<GetItemProxy.MaxProperty, GetItemProxy.MaxPropertyInfoSqlQueryBuilder>(p => new(p));
        providerReg.RegisterFactory<GetItemProxy.MaxProperty>(maxFactory);

        var minFactory = new GetItemProxy.AggregatePropertyInfoSqlQueryBuilderFactory<GetItemProxy.MinProperty, GetItemProxy.MinPropertyInfoSqlQueryBuilder>(p => new(p));
        providerReg.RegisterFactory<GetItemProxy.MinProperty>(minFactory);

        var existsFactory = new GetItemProxy.AggregatePropertyInfoSqlQueryBuilderFactory<GetItemProxy.ExistsProperty, GetItemProxy.ExistsPropertyInfoSqlQueryBuilder>(p => new(p));
        providerReg.RegisterFactory<GetItemProxy.ExistsProperty>(existsFactory);

        var externalXFactory = new AllowedXPropertyInfoSqlQueryBuilderFactory<GetItemProxy.ExternalXPropertySqlQueryBuilder>(providerReg, p => new(p));
        providerReg.RegisterFactory<GetItemProxy.ExternalXProperty>(externalXFactory);
    }

    protected ItemMethod(IErrorLookup errorLookup, Aras.Server.Core.Abstractions.Internal.IGetItem getItem,
        GetItemProxy.ServerCoreObjects serverCoreObjects,
        IServerConnection serverConnection, IInnovatorVariables variables, ILoggerFactory loggerFactory)
    {
        this._errorLookup = errorLookup;
        this._serverCoreObjects = serverCoreObjects;
        this.Innovator = IomFactory.CreateInnovator(serverConnection);
        this._getItem = getItem;
        this._variables = variables;
        this._loggerFactory = loggerFactory;
    }

    public void Main(
        XmlDocument inDom,
        XmlDocument outDom,
        object eventData)
    {
        if (outDom == null) throw new ArgumentNullException(nameof(outDom));
        var item = Soap.GetNotNullRequestItem(inDom, this._errorLookup);
        // Wraps the request node in an Item that shares inDom, so getProperty reads straight from
        // the request.
        var xml = this.Innovator.newItem();
        xml.dom = inDom;
        xml.node = item;

        // The result element is expected three levels down, as in Envelope/Body/Result, and its
        // name is checked case-insensitively.
        var resultElement = (XmlElement)outDom.SelectSingleNode("/*/*/*");
        if (!resultElement.Name.Equals("result", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("resultElement does not have appropriate name");

        var variableStorage = new VariableStorage();
        // The formatter gets its own GetItem proxy; the cache-properties wrapper created with it
        // is not needed here, hence the discard.
        var getItem = this.CreateGetItem(variableStorage, out _);
        var formatter = Factory.CreateFormatter(xml.getProperty("output_format_info"), resultElement, getItem);
        this.Execute(xml, resultElement, formatter, variableStorage, eventData, this._variables);
    }

    public abstract void Execute(Item item,
        XmlElement resultElement,
        BaseFormatter formatter,
        VariableStorage variableStorage,
        object eventData,
        IInnovatorVariables variables);

    /// <summary>
    /// The wrapper around the server's property cache is created first. It is shared by the shallow
    /// copy of the internal GetItem and by the proxy's ServerCoreObjects, and returned through the
    /// out parameter so callers reach the same instance. _getItem must be a GetItemInternal, or the
    /// cast throws InvalidCastException. doGetWithoutOrderBy is passed to the proxy unchanged.
    /// </summary>
    internal virtual IGetItem CreateGetItem(VariableStorage variableStorage, out ICacheProperties cacheProperties, bool doGetWithoutOrderBy = false)
    {
        cacheProperties = new GetItemProxy.CacheProperties(this._serverCoreObjects.CacheProperties);
        var getItem = ((GetItemInternal)this._getItem).ShallowCopy(cacheProperties);
        return new GetItemProxy.GetItem(this.Innovator, getItem, (GetItemProxy.CacheProperties)cacheProperties,
            new(
                _serverCoreObjects.DbInnDatabase,
                _serverCoreObjects.CacheItemType,
                cacheProperties,
                _serverCoreObjects.I18NHelper,
                _serverCoreObjects.Permissions,
                _serverCoreObjects.XProperties
            ), variableStorage, this._variables, this._loggerFactory
            , doGetWithoutOrderBy);
    }
}
