/*
 * Server method that recalculates derived relationships for a list of departure items of one
 * relationship family. Main reads the request item's departure_ids, family ID and remediation
 * flags, and resolves the family's item type. It then creates a synchronizer and data saver for
 * that family, queues one ItemInfo per departure ID, runs the synchronizer and persists the
 * relationship infos it reports to add and delete. The public wide constructor builds the
 * relationship family aggregator from caches. The private constructor builds the synchronizer
 * container creator on top of it, and the last constructor only stores the collaborators. Only
 * remediation runs write a result into outDom.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.Persistence;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.IOM;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.DerivedRelationships;

internal class GenerateDerivedRelationships : IInternalMethod
{
	private readonly IErrorLookup _errorLookup;
	private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;
	private readonly IQrgSynchronizerContainerCreator _qrgSynchronizerContainerCreator;
	private readonly ICacheItemType _cacheItemType;
	private readonly IDerivedRelationshipsChangeTracker _derivedRelationshipsChangeTracker;

	/// <summary>
	/// Builds a RelationshipFamilyInfoAggregator from the shared cache and database. The private
	/// constructor passes this same aggregator instance to the synchronizer container creator and
	/// to the storing constructor, so Main and the synchronizer see one aggregator.
	/// </summary>
	public GenerateDerivedRelationships(
		IErrorLookup errorLookup, IServerConnection serverConnection, ICache cache, IGetItem getItem, ICacheProperties cacheProperties, IXProperties xProperties, ICacheLifecycle cacheLifecycle,
		IGuidModule guidModule, IDatabase database, ICacheItemType cacheItemType, IRevisions revisions, ILogonUserInfo logonUserInfo, ILoggerFactory loggerFactory, II18NHelper i18Helper,
		IPermissions permissions, IInnovatorVariables variables, IMethodEvaluator methodEvaluator, IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker)
		: this(errorLookup, serverConnection, getItem, cacheProperties, xProperties, guidModule, database, cacheItemType, revisions, logonUserInfo, loggerFactory, i18Helper, permissions, variables,
			methodEvaluator, derivedRelationshipsChangeTracker,
			new RelationshipFamilyInfoAggregator(
				new CacheRelationshipFamily(cache, database),
				new RelationshipFamilyEventHandlerCache(cache, database),
				cacheLifecycle,
				new QueryDefinitionCacheHelper(cache, IomFactory.CreateInnovator(serverConnection), getItem, cacheProperties, guidModule, xProperties, errorLookup),
				new QueryItemCache(cache, database),
				new FamilyElementCache(cache, database, new FamilyElementQueryItemCache(cache, database))))
	{
	}

	/// <summary>
	/// Creates the QrgSynchronizerContainerCreator with the given aggregator and a new
	/// VersioningDisciplineFactory, then delegates to the storing constructor.
	/// </summary>
	private GenerateDerivedRelationships(
		IErrorLookup errorLookup, IServerConnection serverConnection, IGetItem getItem, ICacheProperties cacheProperties, IXProperties xProperties, IGuidModule guidModule, IDatabase database,
		ICacheItemType cacheItemType, IRevisions revisions, ILogonUserInfo logonUserInfo, ILoggerFactory loggerFactory, II18NHelper i18Helper, IPermissions permissions, IInnovatorVariables variables,
		IMethodEvaluator methodEvaluator, IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker,
		IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator)
		: this(errorLookup, cacheItemType, derivedRelationshipsChangeTracker, relationshipFamilyInfoAggregator,
			new QrgSynchronizerContainerCreator(null, serverConnection, getItem, cacheProperties, xProperties, guidModule, database, errorLookup, cacheItemType, i18Helper, permissions, revisions, logonUserInfo, variables,
				loggerFactory, methodEvaluator, relationshipFamilyInfoAggregator, new VersioningDisciplineFactory()))
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="GenerateDerivedRelationships" /> class.
	/// </summary>
	/// <param name="errorLookup">The error lookup.</param>
	/// <param name="relationshipFamilyInfoAggregator">The relationship family information aggregator.</param>
	/// <param name="qrgSynchronizerContainerCreator">The QRG synchronizer container creator.</param>
	public GenerateDerivedRelationships(IErrorLookup errorLookup, ICacheItemType cacheItemType, IDerivedRelationshipsChangeTracker derivedRelationshipsChangeTracker,
		IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator, IQrgSynchronizerContainerCreator qrgSynchronizerContainerCreator)
	{
		_errorLookup = errorLookup;
		_relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
		_qrgSynchronizerContainerCreator = qrgSynchronizerContainerCreator;
		_cacheItemType = cacheItemType;
		_derivedRelationshipsChangeTracker = derivedRelationshipsChangeTracker;
	}

	public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
	{
		XmlElement reqItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
		// The comma-separated list is split without trimming or dropping blanks, so "a,b" gives
		// two IDs and an empty value gives a single empty ID. Duplicates are kept and each one
		// becomes its own ItemInfo below.
		string[] itemIds = reqItem.GetItemProperty("departure_ids").Split(',');
		// Any non-empty remediation_created_on switches the run to remediation persistence. Only
		// its presence is checked; the value itself is not read here.
		PersistenceKind persistenceKind = !string.IsNullOrEmpty(reqItem.GetItemProperty("remediation_created_on"))
			? PersistenceKind.Remediate
			: PersistenceKind.Regular;
		string relationshipFamilyId = reqItem.GetNotEmptyId(_errorLookup);
		// First throws if no persistent family has this ID. The family's query item supplies the
		// item type that every departure item is given below.
		string itemTypeId = _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent)
			.First(f => f.Id == relationshipFamilyId).QueryDefinition.QueryItem.ItemTypeId;
		// Only the exact string "1" enables auto remediation. Any other value, including "true" or
		// an empty value, counts as false.
		bool isAutoRemediation = string.Equals(reqItem.GetItemProperty("is_auto_remediation"), "1", StringComparison.Ordinal);

		QrgSynchronizerContainer qrgSynchronizerContainer = CreateQrgSynchronizerContainer(relationshipFamilyId, persistenceKind, itemIds.ToList(), isAutoRemediation);
		IQrgSynchronizer qrgSynchronizer = qrgSynchronizerContainer.QrgSynchronizer;
		IQrgDataSaver qrgDataSaver = qrgSynchronizerContainer.QrgDataSaver;

		ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId);

		var itemsInfo = new List<ItemInfo>();
		// One ItemInfo is built per split ID, all carrying the ID of the cached item type, and the
		// whole list is queued in a single call.
		foreach (string itemId in itemIds)
		{
			itemsInfo.Add(new ItemInfo
			{
				ItemId = itemId,
				ItemTypeId = itemTypeInfo.Id
			});
		}

		// The steps run in this sequence: tracked changes are flushed, the items are queued,
		// Execute computes the relationship infos to add and delete, and Persist writes both lists
		// taken from that result.
		_derivedRelationshipsChangeTracker.FlushTracks();
		qrgSynchronizer.AddToProcessList(itemsInfo, false);
		QrgSynchronizationResult qrgSynchronizationResult = qrgSynchronizer.Execute();
		qrgDataSaver.Persist(qrgSynchronizationResult.UnidrInfosToAdd, qrgSynchronizationResult.UnidrInfosToDelete, null);
		// Remediation runs report the saver's counters as, for example,
		// "added_count:3;removed_count:1". Regular runs leave outDom untouched.
		if (persistenceKind == PersistenceKind.Remediate)
		{
			Soap.SetResult(outDom, $"added_count:{qrgDataSaver.RemediationAddedUnidrsCount.ToString(CultureInfo.InvariantCulture)}" +
					   $";removed_count:{qrgDataSaver.RemediationRemovedUnidrsCount}");
		}
	}

	/// <summary>
	/// Passes the departure list and flags straight on to the injected creator, which decides how
	/// the container is assembled.
	/// </summary>
	private QrgSynchronizerContainer CreateQrgSynchronizerContainer(string relationshipFamilyId, PersistenceKind persistenceKind, List<string> departureIds, bool isAutoRemediation)
	{
		return _qrgSynchronizerContainerCreator.CreateQrgSynchronizerContainer(relationshipFamilyId, persistenceKind, departureIds, isAutoRemediation);
	}
}
