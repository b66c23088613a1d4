/*
 * Remediates a relationship family that is persistent and active. It first checks the request,
 * then promotes the family to Persisting. It then collects the departure ids whose universal
 * relationships need regenerating and splits them into conversion tasks, returning the
 * comma-joined task ids as the SOAP result. Of the three constructors, the public wiring one
 * builds the query, promote command and aggregator graph. The private one adds the task-creation
 * command bound to the same Innovator. The last one hands everything to the base class. Main sets
 * a flag in the shared request state before promoting, so anything run during that promotion can
 * read it.
 */
using Aras.ConversionFramework.Models;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Loggers;
using Aras.DerivedRelationships.Persistence;
using Aras.IOM;
using Aras.I18NUtils;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.Mediator;
using IGetItem = Aras.Server.Core.Abstractions.Internal.IGetItem;

namespace Aras.DerivedRelationships
{
  internal sealed class CreateRemediateDerivedRelationshipsConversionTasks
    : CreateDerivedRelationshipsConversionTasks
  {
    private readonly IContextState _requestState;
    private readonly Innovator _innovator;
    private readonly IErrorLookup _errorLookup;
    private readonly RemediationProcessLogger _remediationProcessLogger;

    /// <summary>
    /// Computed on every read, so each access yields the current UTC time converted by
    /// DateTimeConverter.ToLocalString rather than a value fixed at construction.
    /// </summary>
    protected override string _remediationCreatedOn
    {
      get
      {
        return DateTimeConverter.ToLocalString(null, DateTime.UtcNow);
      }
    }

    /// <summary>
    /// Builds two separate RelationshipFamilyInfoAggregator instances over the same cache and
    /// database: one is used inside the departure-id query, the other is passed on to the base
    /// class.
    /// </summary>
    public CreateRemediateDerivedRelationshipsConversionTasks(
        IErrorLookup errorLookup,
        IServerConnection serverConnection,
        IGetItem getItem,
        ICacheItemType cacheItemType,
        ICacheProperties cacheProperties,
        II18NHelper i18NHelper,
        IPermissions permissions,
        IXProperties xProperties,
        IInnovatorVariables variables,
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory,
        ICache cache,
        ICacheLifecycle cacheLifecycle,
        IGuidModule guid,
        IDatabase database,
        IContextState requestState,
        IMethodEvaluator methodEvaluator,
        IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker,
        IActionProcessor actionProcessor)
        : this(
            IomFactory.CreateInnovator(serverConnection),
            new FindDepartureIdsByRelationshipFamilyIdQuery(
                new RelationshipFamilyInfoAggregator(
                    new CacheRelationshipFamily(cache, database),
                    new RelationshipFamilyEventHandlerCache(cache, database),
                    cacheLifecycle,
                    new QueryDefinitionCacheHelper(cache, IomFactory.CreateInnovator(serverConnection), getItem, cacheProperties, guid, xProperties, errorLookup),
                    new QueryItemCache(cache, database),
                    new FamilyElementCache(cache, database, new FamilyElementQueryItemCache(cache, database))),
                new QueryBuilderExecuteMethod(
                    errorLookup,
                    serverConnection,
                    guid,
                    getItem,
                    database,
                    cacheItemType,
                    cacheProperties,
                    i18NHelper,
                    permissions,
                    xProperties,
                    null,
                    variables,
                    loggerFactory),
                variables),
            new PromoteDerivedRelationshipsFamilyCommand(permissions.CurrentSecurityPermissions, actionProcessor),
            new RelationshipFamilyInfoAggregator(
                    new CacheRelationshipFamily(cache, database),
                    new RelationshipFamilyEventHandlerCache(cache, database),
                    cacheLifecycle,
                    new QueryDefinitionCacheHelper(cache, IomFactory.CreateInnovator(serverConnection), getItem, cacheProperties, guid, xProperties, errorLookup),
                    new QueryItemCache(cache, database),
                    new FamilyElementCache(cache, database, new FamilyElementQueryItemCache(cache, database))),
            variables,
            errorLookup,
            requestState,
            database,
            cacheItemType,
            methodEvaluator,
            derivedRelationshipsChangeTracker,
            new RemediationProcessLogger(loggerFactory, variables))
    { }

    /// <summary>
    /// Creates the task-creation command from the same Innovator that is stored in _innovator, so
    /// tasks and the request's own item reads go through one connection.
    /// </summary>
    private CreateRemediateDerivedRelationshipsConversionTasks(
      Innovator innovator,
      FindDepartureIdsByRelationshipFamilyIdQuery findDepartureIds,
      PromoteDerivedRelationshipsFamilyCommand promoteDerivedRelationshipsFamilyCommand,
      IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
      IInnovatorVariables variables,
      IErrorLookup errorLookup,
      IContextState requestState,
      IDatabase database,
      ICacheItemType cacheItemType,
      IMethodEvaluator methodEvaluator,
      IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker,
      RemediationProcessLogger remediationProcessLogger)
      : this(
          findDepartureIds,
          new CreateDerivedRelationshipsConversionTaskCommand(innovator),
          promoteDerivedRelationshipsFamilyCommand,
          relationshipFamilyInfoAggregator,
          variables,
          errorLookup,
          requestState,
          database,
          innovator,
          cacheItemType,
          methodEvaluator,
          derivedRelationshipsChangeTracker,
          remediationProcessLogger)
    { }

    public CreateRemediateDerivedRelationshipsConversionTasks(
      IQuery<FindDepartureIdsByRelationshipFamilyIdContext, IReadOnlyCollection<string>> findDepartureIds,
      ICommand<CreateDerivedRelationshipsConversionTaskContext> createConversionTask,
      ICommand<PromoteDerivedRelationshipsFamilyContext> promoteDerivedRelationshipFamilyCommand,
      IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
      IInnovatorVariables variables,
      IErrorLookup errorLookup,
      IContextState requestState,
      IDatabase database,
      Innovator innovator,
      ICacheItemType cacheItemType,
      IMethodEvaluator methodEvaluator,
      IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker,
      RemediationProcessLogger remediationProcessLogger)
      : base(
          findDepartureIds,
          createConversionTask,
          promoteDerivedRelationshipFamilyCommand,
          relationshipFamilyInfoAggregator,
          cacheItemType,
          variables,
          database,
          methodEvaluator,
          derivedRelationshipsChangeTracker)
    {
      _requestState = requestState;
      _innovator = innovator;
      _remediationProcessLogger = remediationProcessLogger;
      _errorLookup = errorLookup;
    }

    public override void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      XmlElement notNullRequestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      Item derivedRelationshipFamilyItem = _innovator.newItem();
      derivedRelationshipFamilyItem.dom = inDom;
      derivedRelationshipFamilyItem.node = notNullRequestItem;
      // The family id comes from the incoming request item; state and persistent type are then
      // read fresh from the database rather than trusted from the request.
      string derivedRelationshipFamilyItemId = derivedRelationshipFamilyItem.getID();

      Item getItem = _innovator.newItem(RelationshipFamilyItemTypeName, "get");
      getItem.setID(derivedRelationshipFamilyItemId);
      getItem.setAttribute("select", "state, drs_persistent_type");
      Item derivedRelationshipFamilyDatabaseInfo = getItem.apply();
      string value = derivedRelationshipFamilyDatabaseInfo.getProperty("state");
      // Persistent type is checked before state, so a non-persistent family in any state reports
      // the persistent-type error.
      if (! string.Equals(derivedRelationshipFamilyDatabaseInfo.getProperty("drs_persistent_type"), "Persistent", StringComparison.OrdinalIgnoreCase))
      {
        throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("dr_RemediationAllowedForPersistentTypeOnly")));
      }
      if (! string.Equals(value, RelationshipFamilyLifeCycleState.Active, StringComparison.OrdinalIgnoreCase))
      {
        throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("dr_RemediationAllowedForActiveStateOnly")));
      }
      // departure_ids is read from the request, not the database; it is either "*" or a
      // comma-separated id list, and an absent or empty value is rejected before any promotion
      // happens.
      string value2 = derivedRelationshipFamilyItem.getProperty("departure_ids", string.Empty);
      if (string.IsNullOrEmpty(value2))
      {
        throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("dr_InvalidRemediationDepartureIds")));
      }
      // Only the exact string "1" turns auto-remediation on; "true" or " 1" count as off.
      bool isAutoRemediation = string.Equals(derivedRelationshipFamilyItem.getProperty("is_auto_remediation"), "1", StringComparison.Ordinal);

      // Promotion happens after all request checks pass, so an invalid request leaves the family
      // state untouched.
      PromoteToPersisting(derivedRelationshipFamilyItemId);

      List<string> departureIds = new List<string>();
      IReadOnlyCollection<string> activeDepartureIds = FetchDepartureIds(derivedRelationshipFamilyItemId);
      List<string> tasksIds;
      // For "*", every active departure id is taken, plus ids that have universal relationship
      // rows for this family but are not among the active ones, which is the NOT IN form of the
      // query.
      if (string.Equals(value2, "*", StringComparison.Ordinal))
      {
        departureIds = activeDepartureIds.ToList();
        List<string> otherDepartureIds = GetPotentiallyWrongUniversalRelationships(departureIds, derivedRelationshipFamilyItemId, true);
        departureIds.AddRange(otherDepartureIds);
      }
      else
      {
        // Split keeps entries exactly as sent, so spaces or empty entries from "a,,b" stay in the
        // list. Ids the caller passed that are not active are checked against existing universal
        // relationship rows, and the combined list is de-duplicated.
        string[] passedDepartureIds = value2.Split(',');
        List<string> missedDepartureIds = passedDepartureIds.Except(activeDepartureIds).ToList();
        List<string> invalidDepartureIds = GetPotentiallyWrongUniversalRelationships(missedDepartureIds, derivedRelationshipFamilyItemId, false);
        departureIds.AddRange(passedDepartureIds);
        departureIds.AddRange(invalidDepartureIds);
        departureIds = departureIds.Distinct().ToList();
      }

      tasksIds = new List<string>();
      if (departureIds.Any())
      {
        // Ids are numbered and bucketed by integer division of the index. For example, with 250
        // ids and a batch size of 100, indexes 0–99, 100–199 and 200–249 form three groups, giving
        // three GenerateConversionTasks calls and three task ids.
        tasksIds.AddRange(
          departureIds
            .Select((departureId, i) => new { DeparturedId = departureId, Index = i })
            .GroupBy(x => x.Index / _departuresPerConversionTask, x => x.DeparturedId)
            .Select(
              departuresGroup => GenerateConversionTasks(
                derivedRelationshipFamilyItemId,
                departuresGroup,
                isAutoRemediation)
            )
          );
      }
      else
      {
        // With nothing to remediate, the family is promoted straight back to Active and the result
        // is an empty string.
        PromoteToActive(derivedRelationshipFamilyItemId);
      }

      Soap.SetResult(outDom, string.Join(",", tasksIds));
    }

    protected override IQrgDataSaver CreateQrgDataSaver(string relationshipFamilyId)
    {
      // The empty-record provider resolves the database lazily through a Lazy wrapper, so
      // InnDatabase is not touched until the provider first asks for it.
      return new RemediationQrgDataSaver(
        new EmptyUnidrRecordProvider(
          new Lazy<IInnovatorDatabase>(() => _database.InnDatabase),
          new List<string>()),
        null,
        _methodEvaluator,
        _relationshipFamilyInfoAggregator,
        _cacheItemType,
        relationshipFamilyId);
    }

    private void PromoteToPersisting(string relationshipFamilyId)
    {
      // The flag goes into the shared request state before the promote command executes, so it is
      // already present while the promotion runs.
      _requestState.Add("dr_isPromotionAllowed", "1");

      var context = new PromoteDerivedRelationshipsFamilyContext(
        relationshipFamilyId,
        RelationshipFamilyLifeCycleState.Persisting);
      _promoteDerivedRelationshipFamilyCommand.Execute(context);
    }

    /// <summary>
    /// Returns distinct departure ids of unidr_Relationship rows tied to this family through its
    /// dr_FamilyElement entries. deleteAll true keeps ids outside the given list; false keeps ids
    /// inside it.
    /// </summary>
    private List<string> GetPotentiallyWrongUniversalRelationships(IReadOnlyCollection<string> departureIds, string derivedRelationshipFamilyId, bool deleteAll)
    {
      string selectQuery = @"SELECT DISTINCT u.DEPARTURE_ID FROM innovator.unidr_Relationship u
WHERE DR_RELATIONSHIP_ID IN (SELECT dr_relationship_id FROM innovator.dr_FamilyElement WHERE source_id = @relationshipFamilyId)";

      string departureIdsCondition = "DEPARTURE_ID IN (SELECT ID FROM [innovator].[GenerateTableOfIDs](@departureIds))";
      if (deleteAll)
      {
        departureIdsCondition = "NOT(" + departureIdsCondition + ")";
      }
      selectQuery = selectQuery + " AND " + departureIdsCondition;

      var parameters = new InnovatorDBCommandParameterCollection();
      // The ids travel as one comma-joined string parameter and are expanded server-side by
      // GenerateTableOfIDs, so the SQL text does not grow with the list length.
      parameters.Add("@departureIds", InnovatorDataType.String, string.Join(",", departureIds));
      parameters.Add("@relationshipFamilyId", InnovatorDataType.Id, derivedRelationshipFamilyId);

      IInnovatorDataSet rs = _database.InnDatabase.ExecuteSelectCommand(selectQuery, parameters);
      // Each step of Enumerate advances the data set's current row, and GetValue reads
      // DEPARTURE_ID from that row.
      return rs.Enumerate().Select(s => rs.GetValue<string>("DEPARTURE_ID")).ToList();
    }
  }
}
