using Aras.Mediator;
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.Helpers;
using Aras.DerivedRelationships.Persistence;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using IGetItem = Aras.Server.Core.Abstractions.Internal.IGetItem;

namespace Aras.DerivedRelationships
{
    /// <summary> Server method that executed on promote from Preliminary to Persisting state of Relationship Family item. </summary>
    internal class CreateDerivedRelationshipsConversionTasks : IInternalMethod
    {
        /// <summary>
        /// Server variable holding how many departure ids go into one conversion task. The
        /// constructor falls back to "10" when the variable is not set.
        /// </summary>
        private const string DeparturesPerConversionTaskVariableName = "dr_DepartureItemsPerConvTask";

        /// <summary> Name of the dr_RelationshipFamily item type </summary>
        protected const string RelationshipFamilyItemTypeName = "dr_RelationshipFamily";

        /// <summary> Find Departures query </summary>
        protected readonly IQuery<FindDepartureIdsByRelationshipFamilyIdContext, IReadOnlyCollection<string>> _findDepartureIds;

        /// <summary> Promote Derived Relationships command </summary>
        protected readonly ICommand<PromoteDerivedRelationshipsFamilyContext> _promoteDerivedRelationshipFamilyCommand;

        /// <summary> Create conversion task command </summary>
        protected readonly ICommand<CreateDerivedRelationshipsConversionTaskContext> _createConversionTask;

        /// <summary> Relationship family cache </summary>
        protected readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;

        /// <summary> Cache item type </summary>
        protected readonly ICacheItemType _cacheItemType;

        /// <summary> Database service </summary>
        protected readonly IDatabase _database;

        /// <summary> The method evaluator </summary>
        protected readonly IMethodEvaluator _methodEvaluator;

        /// <summary> Count of <see cref="DeparturedParentRelationshipConversionTask"/> per one <see cref="ConversionTask"/> </summary>
        protected readonly int _departuresPerConversionTask;

        /// <summary> Track departured derived relationship in system </summary>
        private readonly IDerivedRelationshipsChangeTracker _derivedRelationshipsChangeTracker;

        /// <summary> In case if we want to create <see cref="RemediationTask"/> created on value should be taken from this file. </summary>
        protected virtual string _remediationCreatedOn => string.Empty;

        /// <summary> Initializes a new instance of the <see cref="CreateDerivedRelationshipsConversionTasks"/> class </summary>
        public CreateDerivedRelationshipsConversionTasks(
            IErrorLookup errorLookup,
            IServerConnection serverConnection,
            IGetItem getItem,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties,
            II18NHelper i18NHelper,
            IPermissions permissions,
            IXProperties xProperties,
            IInnovatorVariables variables,
            ILoggerFactory loggerFactory,
            ICache cache,
            ICacheLifecycle cacheLifecycle,
            IGuidModule guid,
            IDatabase database,
            IMethodEvaluator methodEvaluator,
            IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker,
            IActionProcessor actionProcessor)
            : this(
                new FindDepartureIdsByRelationshipFamilyIdQuery(new RelationshipFamilyInfoAggregator(new CacheRelationshipFamily(cache, database), new RelationshipFamilyEventHandlerCache(cache, database), cacheLifecycle, new QueryDefinitionCacheHelper(cache, IomFactory.CreateInnovator(serverConnection), getItem, cacheProperties, guid, xProperties, errorLookup), new QueryItemCache(cache, database), new FamilyElementCache(cache, database, new FamilyElementQueryItemCache(cache, database))), new QueryBuilder.QueryBuilderExecuteMethod(errorLookup, serverConnection, guid, getItem, database, cacheItemType, cacheProperties, i18NHelper, permissions, xProperties, null, variables, loggerFactory), variables),
                new CreateDerivedRelationshipsConversionTaskCommand(IomFactory.CreateInnovator(serverConnection)),
                new PromoteDerivedRelationshipsFamilyCommand(permissions.CurrentSecurityPermissions, actionProcessor),
                new RelationshipFamilyInfoAggregator(new CacheRelationshipFamily(cache, database), new RelationshipFamilyEventHandlerCache(cache, database), cacheLifecycle, new QueryDefinitionCacheHelper(cache, IomFactory.CreateInnovator(serverConnection), getItem, cacheProperties, guid, xProperties, errorLookup), new QueryItemCache(cache, database), new FamilyElementCache(cache, database, new FamilyElementQueryItemCache(cache, database))),
                cacheItemType,
                variables,
                database,
                methodEvaluator,
                derivedRelationshipsChangeTracker)
        {

        }

        /// <summary> Initializes a new instance of the <see cref="CreateDerivedRelationshipsConversionTasks"/> class </summary>
        public CreateDerivedRelationshipsConversionTasks(
            IQuery<FindDepartureIdsByRelationshipFamilyIdContext, IReadOnlyCollection<string>> findDepartureIds,
            ICommand<CreateDerivedRelationshipsConversionTaskContext> createConversionTask,
            ICommand<PromoteDerivedRelationshipsFamilyContext> promoteDerivedRelationshipFamilyCommand,
            IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
            ICacheItemType cacheItemType,
            IInnovatorVariables variables,
            IDatabase database,
            IMethodEvaluator methodEvaluator,
            IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker)
        {
            // Queries
            _createConversionTask = createConversionTask;
            _findDepartureIds = findDepartureIds;

            // Commands
            _promoteDerivedRelationshipFamilyCommand = promoteDerivedRelationshipFamilyCommand;

            // Other services
            _departuresPerConversionTask = int.Parse(variables.GetVariableValue(DeparturesPerConversionTaskVariableName, "10"), CultureInfo.InvariantCulture);
            _derivedRelationshipsChangeTracker = derivedRelationshipsChangeTracker;
            _cacheItemType = cacheItemType;
            _database = database;
            _methodEvaluator = methodEvaluator;
            _relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
        }

        /// <summary> Main method for current type of running of method. </summary>
        /// <param name="inDom">Input XmlDocument. Document with a data used by the method in its operation.</param>
        /// <param name="outDom">Output XmlDocument. Method modifies this for output.</param>
        /// <param name="eventData">Event data that can be associated with the service method execution.</param>
        public virtual void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // Only families whose transition goes from Preliminary to Persisting are handled.
            // Other transitions in the same promote event are ignored. The sequence is lazy and is
            // enumerated once, by the loop below.
            var relationshipFamilyIds =
                ((OnAfterPromoteEventArgs)eventData).ItemTransitions
                .Select(x => new { x.Key, x.Value })
                .Where(x => IsPromotedFromPreliminaryToPersisting(x.Value))
                .Select(x => x.Key);

            // Preliminary -> Persisting
            // collection of new relationship ids. By this ids will create tasks.
            var newItemIds = new List<string>();
            foreach (var relationshipFamilyId in relationshipFamilyIds)
            {
                // Departure ids are the relationships of the family that were affected. They
                // decide between creating batched conversion tasks and activating the family
                // straight away.
                var departureIds = FetchDepartureIds(relationshipFamilyId);
                if (departureIds.Any())
                {
                    // Departures are split into consecutive batches by index divided by the batch
                    // size, and one conversion task is created per batch. For example, 25 ids with
                    // a batch size of 10 give groups 0, 1 and 2, of sizes 10, 10 and 5, which
                    // means three tasks. The order of the ids is kept inside each batch.
                    newItemIds.AddRange(departureIds
                        .Select((departureId, i) => new { Index = i, DeparturedId = departureId })
                        .GroupBy(x => x.Index / _departuresPerConversionTask, x => x.DeparturedId)
                        .Select(departuresGroup => GenerateConversionTasks(relationshipFamilyId, departuresGroup, false)));
                }
                else
                {
                    // actually, there are no changed relationships of the family, so could promote it right now
                    PromoteToActive(relationshipFamilyId);
                }
            }

            // The result is a comma-separated list of the created conversion task ids across all
            // promoted families. It is empty when every family was activated directly.
            Soap.SetResult(outDom, string.Join(",", newItemIds));
        }

        /// <summary>
        /// Checks transition is from Preliminary to Persisting
        /// </summary>
        private static bool IsPromotedFromPreliminaryToPersisting(LifeCycleTransitionInfo transition) =>
            transition.FromState.Name == RelationshipFamilyLifeCycleState.Preliminary &&
            transition.ToState.Name == RelationshipFamilyLifeCycleState.Persisting;

        /// <summary> Fetch departure ids </summary>
        protected IReadOnlyCollection<string> FetchDepartureIds(string relationshipFamilyId)
        {
            // Wraps the family id in the context expected by the departure query.
            var context = new FindDepartureIdsByRelationshipFamilyIdContext(relationshipFamilyId);
            return _findDepartureIds.Ask(context);
        }

        /// <summary> Generate conversion task </summary>
        /// <param name="isAutoRemediation"> Detect if tasks were automatically created during remediation. </param>
        protected string GenerateConversionTasks(string relationshipFamilyId, IEnumerable<string> departureIds, bool isAutoRemediation)
        {
            // The batch is copied into a list, so the lazy group is enumerated only once. The
            // created-on value comes from the overridable property, and it is empty in this class.
            // The flag tells the task whether it was created during remediation; the normal
            // promote path passes false.
            var context = new CreateDerivedRelationshipsConversionTaskContext(relationshipFamilyId, departureIds.ToList(), _remediationCreatedOn, isAutoRemediation);
            _createConversionTask.Execute(context);
            // The command fills in the created task id on the context, and it is read back only
            // after Execute has run.
            return context.CreatedConversionTaskId;
        }

        /// <summary>
        /// Promote to active close to instant
        /// </summary>
        protected void PromoteToActive(string relationshipFamilyId)
        {
            // need to flush derived relationships cache
            // in other case previous state of DRs will be saved on cache-to-database synchro
            _derivedRelationshipsChangeTracker.FlushTracks();

            // even we don't have any tracked DRs, we need to activate Unifier DRs with their update methods
            var activationQrgDataSaver = CreateQrgDataSaver(relationshipFamilyId);
            // Persist is called with no records. This still runs activation for families that have
            // no tracked changes, so their Unifier relationships get their update methods
            // activated.
            activationQrgDataSaver.Persist(null, null, null);

            // The family is promoted to Active only after the cache flush and the activation save.
            // Doing it earlier would let stale cached state be written back on cache-to-database
            // synchronisation.
            var context = new PromoteDerivedRelationshipsFamilyContext(
                relationshipFamilyId,
                RelationshipFamilyLifeCycleState.Active);
            // The command runs with the security permissions captured when this method was
            // constructed.
            _promoteDerivedRelationshipFamilyCommand.Execute(context);
        }

        /// <summary> Create QRGDataSaver instance. </summary>
        /// <remarks> Use <see cref="PersistAfterMigrationCreateDerivedRelationshipsConversionTasks"/> descendant of this method. </remarks>
        protected virtual IQrgDataSaver CreateQrgDataSaver(string relationshipFamilyId) => new ActivationQrgDataSaver(new EmptyUnidrRecordProvider(new Lazy<IInnovatorDatabase>(() => _database.InnDatabase), new List<string>()), null, _methodEvaluator, _relationshipFamilyInfoAggregator, _cacheItemType, relationshipFamilyId);
    }
}
