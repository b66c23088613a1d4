/*
 * Builds a new, fully wired ChangeTracker each time it is asked for one. CreateChangeTracker
 * creates one PermissionsChecker and one RelationshipFamilyInfoAggregator and passes each of them
 * both to the synchronizer container and to the tracker. As a result, the synchronizer works with
 * the same checker the tracker registers skip ids on, and with the same family metadata the
 * tracker's MetadataHelper reads. The aggregator is backed by a query definition cache helper
 * built over an IOM Innovator for the server connection. Each tracker returned keeps its own
 * pending changes and flush state.
 */
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Synchronization;
using Aras.IOM;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Domain;
using Microsoft.Extensions.Logging;

namespace Aras.DerivedRelationships;

/// <summary>
/// ChangeTrackerCreator.
/// </summary>
internal class ChangeTrackerCreator : IDerivedRelationshipsChangeTrackerCreator
{
    private readonly ICache _cache;
    private readonly ICacheProperties _cacheProperties;
    private readonly ICacheLifecycle _cacheLifecycle;
    private readonly IGuidModule _guidModule;
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;
    private readonly ICacheItemType _cacheItemType;
    private readonly II18NHelper _i18NHelper;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogonUserInfo _logonUserInfo;
    private readonly ICacheQueryItem _cacheQueryItem;
    private readonly ICacheFamilyElement _cacheFamilyElement;
    private readonly ICacheRelationshipFamily _cacheRelationshipFamily;
    private readonly ICacheRelationshipFamilyEventHandler _cacheRelationshipFamilyEventHandler;
    /// <summary>
    /// Query for derived relationship info under domain access control. It is handed only to the
    /// PermissionsChecker.
    /// </summary>
    private readonly IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>> _accessControlQuery;
    private readonly IServerConnection _serverConnection;
    private readonly IGetItem _getItem;
    private readonly IXProperties _xProperties;
    private readonly IPermissions _permissions;
    private readonly IRevisions _revisions;
    private readonly IInnovatorVariables _variables;
    private readonly IMethodEvaluator _methodEvaluator;

    public ChangeTrackerCreator(
        ICache cache,
        ICacheProperties cacheProperties,
        ICacheLifecycle cacheLifecycle,
        IGuidModule guidModule,
        IDatabase database,
        IErrorLookup errorLookup,
        ICacheItemType cacheItemType,
        II18NHelper i18NHelper,
        ILoggerFactory loggerFactory,
        ILogonUserInfo logonUserInfo,
        ICacheQueryItem cacheQueryItem,
        ICacheFamilyElement cacheFamilyElement,
        ICacheRelationshipFamily cacheRelationshipFamily,
        ICacheRelationshipFamilyEventHandler cacheRelationshipFamilyEventHandler,
        IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>> accessControlQuery,
        IServerConnection serverConnection,
        IGetItem getItem,
        IXProperties xProperties,
        IPermissions permissions,
        IRevisions revisions,
        IInnovatorVariables variables,
        IMethodEvaluator methodEvaluator)
    {
        _cache = cache;
        _cacheProperties = cacheProperties;
        _cacheLifecycle = cacheLifecycle;
        _guidModule = guidModule;
        _database = database;
        _errorLookup = errorLookup;
        _cacheItemType = cacheItemType;
        _i18NHelper = i18NHelper;
        _loggerFactory = loggerFactory;
        _logonUserInfo = logonUserInfo;
        _cacheQueryItem = cacheQueryItem;
        _cacheFamilyElement = cacheFamilyElement;
        _cacheRelationshipFamily = cacheRelationshipFamily;
        _cacheRelationshipFamilyEventHandler = cacheRelationshipFamilyEventHandler;
        _accessControlQuery = accessControlQuery;
        _serverConnection = serverConnection;
        _getItem = getItem;
        _xProperties = xProperties;
        _permissions = permissions;
        _revisions = revisions;
        _variables = variables;
        _methodEvaluator = methodEvaluator;
    }

    /// <inheritdoc/>
    public IDerivedRelationshipsChangeTracker CreateChangeTracker()
    {
        // A new checker per tracker, so skip ids registered by one tracker stay out of other
        // trackers. This same instance goes to the synchronizer container and to the tracker.
        var permissionsChecker = new PermissionsChecker(_permissions, _cacheItemType, _accessControlQuery, _errorLookup);
        // Shared by the container creator, the MetadataHelper and the tracker, so all of them read
        // family data from one source.
        var aggregator = this.CreateAggregator(_serverConnection, _getItem, _xProperties);
        var qrgSynchronizerContainerCreator = new QrgSynchronizerContainerCreator(
            permissionsChecker,
            _serverConnection,
            _getItem,
            _cacheProperties,
            _xProperties,
            _guidModule,
            _database,
            _errorLookup,
            _cacheItemType,
            _i18NHelper,
            _permissions,
            _revisions,
            _logonUserInfo,
            _variables,
            _loggerFactory,
            _methodEvaluator,
            aggregator,
            new VersioningDisciplineFactory());
        // The synchronizer and the data saver are taken from the same container, so both are built
        // from identical dependencies.
        QrgSynchronizerContainer qrgSynchronizerContainer = qrgSynchronizerContainerCreator.CreateQrgSynchronizerContainer();
        // MetadataHelper derives its active and persisting item type id sets from the shared
        // aggregator.
        var metadataHelper = new MetadataHelper(aggregator);
        return new ChangeTracker(
            _cacheProperties,
            _cacheItemType,
            _loggerFactory.CreateLogger<ChangeTracker>(),
            qrgSynchronizerContainer.QrgSynchronizer,
            qrgSynchronizerContainer.QrgDataSaver,
            metadataHelper,
            permissionsChecker,
            _methodEvaluator,
            _database,
            aggregator,
            _errorLookup,
            _permissions.CurrentSecurityPermissions);
    }

    /// <summary>
    /// Combines the cached relationship families, event handlers, lifecycle, query items and family
    /// elements with a query definition store into one aggregator.
    /// </summary>
    private RelationshipFamilyInfoAggregator CreateAggregator(IServerConnection serverConnection, IGetItem getItem, IXProperties xProperties)
    {
        // The query definition helper needs an IOM Innovator, which is created from the given
        // server connection each time an aggregator is built.
        var queryDefinitionStore = new QueryDefinitionCacheHelper(
            _cache,
            IomFactory.CreateInnovator(serverConnection),
            getItem,
            _cacheProperties,
            _guidModule,
            xProperties,
            _errorLookup);

        return new RelationshipFamilyInfoAggregator(
            _cacheRelationshipFamily,
            _cacheRelationshipFamilyEventHandler,
            _cacheLifecycle,
            queryDefinitionStore,
            _cacheQueryItem,
            _cacheFamilyElement);
    }
}
