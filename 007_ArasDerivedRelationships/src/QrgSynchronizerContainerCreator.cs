/*
 * Assembles a QRG synchronizer and its persisting data saver from the server services it is
 * constructed with. CreateQrgSynchronizerContainer picks a UnidrRecordProvider by persistence kind
 * and builds a query builder qualifier scoped either to one family or to all active persistent
 * families. It gives the same provider and qualifier to both the data loader that feeds the
 * synchronizer and the saver, so the loader and saver work from shared inputs.
 */
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Loggers;
using Aras.DerivedRelationships.Persistence;
using Aras.DerivedRelationships.Synchronization;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.IOM;
using Microsoft.Extensions.Logging;
using IGetItem = Aras.Server.Core.Abstractions.Internal.IGetItem;

namespace Aras.DerivedRelationships
{
    internal class QrgSynchronizerContainerCreator : IQrgSynchronizerContainerCreator
    {
        private readonly IDerivedRelationshipsPermissionsChecker _permissionsChecker;

        private readonly IServerConnection _serverConnection;

        private readonly IGetItem _getItem;

        private readonly ICacheProperties _cacheProperties;

        private readonly IXProperties _xProperties;

        private readonly IGuidModule _guidModule;

        private readonly IDatabase _database;

        private readonly IErrorLookup _errorLookup;

        private readonly ICacheItemType _cacheItemType;

        private readonly II18NHelper _i18NHelper;

        private readonly IPermissions _permissions;

        private readonly IRevisions _revisions;

        private readonly ILogonUserInfo _logonUserInfo;

        private readonly IInnovatorVariables _variables;

        private readonly ILoggerFactory _loggerFactory;

        private readonly IMethodEvaluator _methodEvaluator; 
        
        private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;

        private readonly IVersioningDisciplineFactory _versioningDisciplineFactory;
        
        /// <summary>
        /// The constructor only stores the services; nothing is queried until
        /// CreateQrgSynchronizerContainer runs.
        /// </summary>
        internal QrgSynchronizerContainerCreator(IDerivedRelationshipsPermissionsChecker permissionsChecker,
            IServerConnection serverConnection, IGetItem getItem, ICacheProperties cacheProperties, IXProperties xProperties,
            IGuidModule guidModule, IDatabase database, IErrorLookup errorLookup, ICacheItemType cacheItemType, II18NHelper i18NHelper,
            IPermissions permissions, IRevisions revisions, ILogonUserInfo logonUserInfo, IInnovatorVariables variables,
            ILoggerFactory loggerFactory, IMethodEvaluator methodEvaluator, IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
            IVersioningDisciplineFactory versioningDisciplineFactory)
        {
            _permissionsChecker = permissionsChecker;
            _serverConnection = serverConnection;
            _getItem = getItem;
            _cacheProperties = cacheProperties;
            _xProperties = xProperties;
            _guidModule = guidModule;
            _database = database;
            _errorLookup = errorLookup;
            _cacheItemType = cacheItemType;
            _i18NHelper = i18NHelper;
            _permissions = permissions;
            _revisions = revisions;
            _logonUserInfo = logonUserInfo;
            _variables = variables;
            _loggerFactory = loggerFactory;
            _methodEvaluator = methodEvaluator;
            _relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
            _versioningDisciplineFactory = versioningDisciplineFactory;
        }

        /// <summary>
        /// Every argument is optional. With the defaults, the Regular kind is used across all
        /// active persistent families with null departure ids. Each call builds a fresh object
        /// graph, and nothing is kept between calls.
        /// </summary>
        public QrgSynchronizerContainer CreateQrgSynchronizerContainer(string relationshipFamilyId = null,
            PersistenceKind persistenceKind = PersistenceKind.Regular, List<string> departureIds = null,
            bool isAutoRemediation = false)
        {
            UnidrRecordProvider unidrRecordProvider;
            switch (persistenceKind)
            {
                // Remediation needs both a family id and a departure id list. For example, an
                // empty family id or null departureIds throws NotSupportedException before
                // anything else is built.
                case PersistenceKind.Remediate:
                    if (string.IsNullOrEmpty(relationshipFamilyId) || departureIds == null)
                    {
                        throw new System.NotSupportedException();
                    }

                    // The database is wrapped in Lazy, so _database.InnDatabase is read only when
                    // the provider first needs it.
                    unidrRecordProvider = new RemediationUnidrRecordProvider(
                        new System.Lazy<IInnovatorDatabase>(() => _database.InnDatabase), relationshipFamilyId,
                        departureIds);
                    break;
                case PersistenceKind.Activate:
                    // Activate uses EmptyUnidrRecordProvider with the departure ids and no
                    // permissions checker.
                    unidrRecordProvider = new EmptyUnidrRecordProvider(
                        new System.Lazy<IInnovatorDatabase>(() => _database.InnDatabase), departureIds);
                    break;
                case PersistenceKind.Regular:
                    // Regular is the only kind whose provider receives the permissions checker.
                    unidrRecordProvider = new UnidrRecordProvider(
                        new System.Lazy<IInnovatorDatabase>(() => _database.InnDatabase), _permissionsChecker,
                        departureIds);
                    break;
                default:
                    // Any other enum value is rejected.
                    throw new System.NotSupportedException();
            }           

            // This single qualifier instance goes to both the loader and the saver.
            var queryBuilderQualifier = CreateQueryBuilderQualifier(relationshipFamilyId);
            QrgDataLoader dataLoader = CreateDataLoader(queryBuilderQualifier, unidrRecordProvider);        
            var unidrRecordbulkDataAccess = new UnidrRecordBulkDataAccess(_cacheItemType, _cacheProperties, _revisions, _database, _logonUserInfo, _versioningDisciplineFactory);
            // The saver also receives the persistence kind, family id and auto-remediation flag,
            // the same inputs that chose the record provider, along with the method evaluator.
            IQrgDataSaver qrgDataSaver = new PersistingQrgDataSaver(unidrRecordProvider, queryBuilderQualifier, unidrRecordbulkDataAccess,
                _methodEvaluator, _relationshipFamilyInfoAggregator, _cacheItemType, _loggerFactory, _variables, persistenceKind, relationshipFamilyId, isAutoRemediation);
            var qrgSynchronizerObject = CreateQrgSynchronizerObject(dataLoader);
            return new QrgSynchronizerContainer(qrgSynchronizerObject, qrgDataSaver);
        }

        private QueryBuilderQualifier CreateQueryBuilderQualifier(string relationshipFamilyId)
        {
            var metadataHelper = new MetadataHelper(_relationshipFamilyInfoAggregator);

            // Example: a non-empty id yields a qualifier for just that family through
            // GetRelationshipFamilyById, while null or "" falls back to every active persistent
            // family.
            if (!string.IsNullOrEmpty(relationshipFamilyId))
            {
                return new QueryBuilderQualifier(metadataHelper.GetRelationshipFamilyById(relationshipFamilyId));
            }
            else
            {
                return new QueryBuilderQualifier(metadataHelper.GetActivePersistentRelationshipFamilies());
            }
        }

        private QrgDataLoader CreateDataLoader(QueryBuilderQualifier queryBuilderQualifier, UnidrRecordProvider unidrRecordProvider)
        {
            // The query builder here is created with a null method evaluator, unlike the saver,
            // which gets _methodEvaluator.
            var queryBuilderCommonData = new QueryBuilderExecuteMethod(_errorLookup, _serverConnection, _guidModule, 
            _getItem, _database, _cacheItemType, _cacheProperties, _i18NHelper, _permissions, _xProperties,
            methodEvaluator: null, _variables, _loggerFactory);
            var queryBuilderExecutor = new QbExecutor(queryBuilderCommonData, queryBuilderQualifier, _variables);
            // The loader gets the executor together with the same qualifier and record provider
            // that the saver uses.
            var dataLoader = new QrgDataLoader(queryBuilderQualifier, queryBuilderExecutor, unidrRecordProvider);
            return dataLoader;
        }

        private QrgSynchronizer CreateQrgSynchronizerObject(IQrgDataLoader dataLoader)
        {
            // The logger is lazy, so QrgLogger is constructed only when something first reads the
            // value.
            System.Lazy<IQrgLogger> qrgLogger = new System.Lazy<IQrgLogger>(() => new QrgLogger(_loggerFactory));
            IQrgNodesToProcessCollection nodesStoredForLaterProcessing = new QrgNodesToProcessDict();
            // One working set is shared by the node creator and the synchronizer. One locking
            // behavior, chosen from the Innovator variables, is shared by the node processor and
            // the synchronizer.
            var qrgWorkingSet = new QrgWorkingSet();
            IQrgNodeCreator nodeCreator = new QrgNodeCreator(qrgWorkingSet, dataLoader);
            IQrgLockingBehavior qrgLockingBehavior = QrgLockingBehavior.QrgLockingBehaviorCreator.CreateQrgLockingBehavior(_variables);
            IQrgNodeProcessor nodeProcessor = new QrgNodeProcessor(qrgLockingBehavior, nodeCreator);
            QrgSynchronizer newQrgSynchronizer = new QrgSynchronizer(qrgWorkingSet, dataLoader, qrgLockingBehavior,
                nodesStoredForLaterProcessing, nodeCreator, nodeProcessor, qrgLogger);
            return newQrgSynchronizer;
        }
    }
}
