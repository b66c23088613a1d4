/*
 * Tracks item changes around server actions so that derived relationship data can be
 * resynchronized when changes are flushed. BeforeAction and AfterAction queue the affected ids
 * with the synchronizer for item types under active families; BeforeAction also records one
 * ItemChange per id together with the current security state. CreateTemporaryUnidrRelationships
 * writes temporary records for an old-to-new id map at once and remembers the map. FlushTracks
 * deletes those temporary records, runs the synchronizer and persists its added and deleted
 * records together with the recorded item changes. Every public entry point returns early while a
 * build is in progress, and once FlushTracks has started, further tracked changes throw.
 */
using System.Collections.Concurrent;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Helpers;
using Aras.DerivedRelationships.Persistence;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.DerivedRelationships;

/// <summary>
/// ChangeTracker.
/// </summary>
internal class ChangeTracker : IDerivedRelationshipsChangeTracker
{
    private readonly MetadataHelper _metadataHelper;
    private readonly IQrgSynchronizer _qrgSynchronizer;
    private readonly IQrgDataSaver _qrgDataSaver;
    private readonly QueryBuilderQualifier _queryBuilderQualifier;
    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheProperties _cacheProperties;
    private readonly ILogger<ChangeTracker> _logger;
    private readonly IDerivedRelationshipsPermissionsChecker _permissionsChecker;
    private readonly IMethodEvaluator _methodEvaluator;
    private readonly IDatabase _database;
    private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyCacheInfoAggregator;
    private readonly IErrorLookup _errorLookup;
    private readonly ISecurityPermissions _secPermissions;
    private readonly BuildHelper _buildHelper;
    /// <summary>
    /// Id maps registered by CreateTemporaryUnidrRelationships; FlushTracks deletes the temporary
    /// records for each entry before synchronizing.
    /// </summary>
    private readonly List<ItemTypeChangedIds> _newIdByOldIdInfos;
    /// <summary>
    /// Item changes collected by BeforeAction and handed to the data saver in FlushTracks,
    /// alongside the synchronizer's results.
    /// </summary>
    private readonly List<Aras.Server.Core.ChangeTracker.ItemChange> _allItemChanges;
    /// <summary>
    /// Set at the start of FlushTracks. While it is set, ThrowExceptionIfTryToChangeInEventHandlers
    /// rejects any change to an item type under an active or persisting family.
    /// </summary>
    private bool _isFlushTracksInProgress;

    public ChangeTracker(
        ICacheProperties cacheProperties,
        ICacheItemType cacheItemType,
        ILogger<ChangeTracker> logger,
        IQrgSynchronizer qrgSynchronizer,
        IQrgDataSaver qrgDataSaver,
        MetadataHelper metadataHelper,
        IDerivedRelationshipsPermissionsChecker permissionsChecker,
        IMethodEvaluator methodEvaluator,
        IDatabase database,
        IRelationshipFamilyInfoAggregator relationshipFamilyCacheInfoAggregator,
        IErrorLookup errorLookup,
        ISecurityPermissions secPermissions)
    {
        _logger = logger;
        _cacheProperties = cacheProperties;
        _cacheItemType = cacheItemType;
        _metadataHelper = metadataHelper;
        _permissionsChecker = permissionsChecker;
        _methodEvaluator = methodEvaluator;
        _database = database;
        _relationshipFamilyCacheInfoAggregator = relationshipFamilyCacheInfoAggregator;
        _errorLookup = errorLookup;
        _qrgSynchronizer = qrgSynchronizer;
        _qrgDataSaver = qrgDataSaver;
        _buildHelper = new BuildHelper();
        // Built once here from the active persistent families and reused by every
        // immutable-condition check and every temporary saver this tracker creates.
        _queryBuilderQualifier = new QueryBuilderQualifier(_metadataHelper.GetActivePersistentRelationshipFamilies());
        _newIdByOldIdInfos = new List<ItemTypeChangedIds>();
        _allItemChanges = new List<Aras.Server.Core.ChangeTracker.ItemChange>();
        _secPermissions = secPermissions;
    }

    /// <inheritdoc/>
    public void AfterAction(ChangeType changeType, ItemTypeInfo itemType, string[] idlist)
    {
        // Null input is ignored rather than treated as an error.
        if (idlist == null || itemType == null)
        {
            return;
        }

        // Changes made during a build, and changes to the derived relationship metadata item types
        // themselves, are not tracked.
        if (_buildHelper.IsBuildInProgress(_cacheItemType, _cacheProperties) ||
            ChangeTracker.IsDerivedRelationshipMetaInfoChange(itemType))
        {
            return;
        }

        this.AddToProcessList(idlist, itemType.Id, beforeDataChange: false, changeType);
    }

    /// <inheritdoc/>
    public void BeforeAction(string actionName, ChangeType changeType, ItemTypeInfo itemType, string[] idlist)
    {
        if (idlist == null || itemType == null)
        {
            return;
        }

        if (_buildHelper.IsBuildInProgress(_cacheItemType, _cacheProperties) ||
            ChangeTracker.IsDerivedRelationshipMetaInfoChange(itemType))
        {
            return;
        }

        // Item types used by a family in persisting state can't be modified at all. During a
        // flush, the localized error from the helper is thrown instead of the generic message.
        if (_metadataHelper.ItemTypeIdsUnderPersistingFamilies.Value.Contains(itemType.Id))
        {
            ThrowExceptionIfTryToChangeInEventHandlers(itemType.Name);
            throw new InvalidOperationException("Item can not be modified when is used by Relationship Family in Persisting state.");
        }

        // Queues the ids for the before-change pass, then records one ItemChange per id that
        // carries the security state captured before the change is applied.
        this.AddToProcessList(idlist, itemType.Id, beforeDataChange: true, changeType);
        var (idsInitial, identityGrantById) = _secPermissions.GetState();
        _allItemChanges.AddRange(idlist.Select(id => new Aras.Server.Core.ChangeTracker.ItemChange(
            id,
            itemType.Id,
            actionName,
            idsInitial,
            identityGrantById)));
    }

    private void ThrowExceptionIfTryToChangeInEventHandlers(string itemTypeName)
    {
        if (_isFlushTracksInProgress)
        {
            throw new InvalidOperationException(_errorLookup.Lookup("dr_EventsChangesForbiddenInActiveOrPersistentDrf", itemTypeName));
        }
    }

    /// <summary>
    /// Only item types under active families are queued. Before a change, every kind except Add is
    /// queued; after a change, every kind except Delete. For example, an Update is queued twice
    /// (beforeDataChange true, then false), a Delete only before and an Add only after.
    /// </summary>
    private void AddToProcessList(string[] idlist, string itemTypeId, bool beforeDataChange, ChangeType changeType)
    {
        if (!_metadataHelper.ItemTypeIdsUnderActiveFamilies.Value.Contains(itemTypeId))
        {
            return;
        }

        // This check is reached only for types under active families, so during a flush, changes
        // to unrelated types still pass.
        this.ThrowExceptionIfTryToChangeInEventHandlers(_cacheItemType.GetItemType(CriteriaType.Id, itemTypeId).Name);
        // Despite its name, this list holds one ItemInfo per id for every queued change type, not
        // only for deletes.
        var relationshipIdsToDelete = new List<ItemInfo>();
        if ((beforeDataChange && changeType != ChangeType.Add) || (!beforeDataChange && changeType != ChangeType.Delete))
        {
            // The immutability check applies to both the before and the after call of an Update,
            // so neither pass is queued.
            if (changeType == ChangeType.Update && _metadataHelper.IsAllConditionedPropertiesImmutable(itemTypeId, _queryBuilderQualifier))
            {
                _logger.LogDebug("Persisting, skipped Item Type Id : {ItemTypeId} for performance", itemTypeId);

                // Skip items whose properties participates in conditions are immutable by declaration
                return;
            }

            foreach (string idl in idlist)
            {
                relationshipIdsToDelete.Add(new ItemInfo { ItemId = idl, ItemTypeId = itemTypeId });
            }

            _qrgSynchronizer.AddToProcessList(relationshipIdsToDelete, beforeDataChange);
        }
    }

    /// <inheritdoc/>
    public void FlushTracks()
    {
        if (_buildHelper.IsBuildInProgress(_cacheItemType, _cacheProperties))
        {
            return;
        }

        // Set before the temporary cleanup and the synchronization run. From this point, tracked
        // BeforeAction and AfterAction calls throw.
        _isFlushTracksInProgress = true;

        // Iterates over a copy, so the loop is not disturbed if _newIdByOldIdInfos changes while
        // records are being deleted.
        foreach (ItemTypeChangedIds itemTypeChangedIds in new List<ItemTypeChangedIds>(_newIdByOldIdInfos))
        {
            this.DeleteTemporaryUnidrRelationships(itemTypeChangedIds.ItemTypeInfo, itemTypeChangedIds.NewIdByOldId);
        }

        // Synchronization runs only after the temporary records are removed. Its add and delete
        // sets and all recorded item changes go to a single Persist call.
        QrgSynchronizationResult result = _qrgSynchronizer.Execute();
        _qrgDataSaver.Persist(result.UnidrInfosToAdd, result.UnidrInfosToDelete, _allItemChanges);
    }

    /// <inheritdoc/>
    public void CreateTemporaryUnidrRelationships(ItemTypeInfo itemType, IReadOnlyDictionary<string, string> newIdByOldId)
    {
        if (itemType == null || newIdByOldId == null)
        {
            return;
        }

        if (_buildHelper.IsBuildInProgress(_cacheItemType, _cacheProperties))
        {
            return;
        }

        // Registers the new ids with the shared permissions checker so that it skips permission
        // checks for them.
        _permissionsChecker.AddToSkipCheckPermissionIds(newIdByOldId.Values.ToArray());
        // Remembered so that FlushTracks deletes the same temporary records later. The cast
        // requires callers to pass an actual Dictionary<string, string>.
        _newIdByOldIdInfos.Add(new ItemTypeChangedIds(itemType, (Dictionary<string, string>)newIdByOldId));
        // The temporary records are written immediately with AddSystemTemporary; the matching
        // DeleteSystemTemporary pass happens in FlushTracks.
        this
            .CreateTemporaryUnidrQrgDataSaver(itemType, newIdByOldId, Api.PersistenceKind.AddSystemTemporary)
            .Persist(null, null, null);
    }

    private void DeleteTemporaryUnidrRelationships(ItemTypeInfo itemType, IReadOnlyDictionary<string, string> newIdByOldId)
    {
        this
            .CreateTemporaryUnidrQrgDataSaver(itemType, newIdByOldId, Api.PersistenceKind.DeleteSystemTemporary)
            .Persist(null, null, null);
    }

    /// <summary>
    /// Builds a saver over an empty record provider whose database is resolved lazily, on first use
    /// of InnDatabase. Only persistenceKind differs between the add path and the delete path.
    /// </summary>
    private TemporaryUnidrQrgDataSaver CreateTemporaryUnidrQrgDataSaver(
        ItemTypeInfo itemType,
        IReadOnlyDictionary<string, string> newIdByOldId,
        Api.PersistenceKind persistenceKind)
    {
        return new (
            new EmptyUnidrRecordProvider(new Lazy<IInnovatorDatabase>(() => _database.InnDatabase), new List<string>()),
            _queryBuilderQualifier,
            _methodEvaluator,
            _relationshipFamilyCacheInfoAggregator,
            newIdByOldId,
            itemType.Id,
            _cacheItemType,
            persistenceKind);
    }

    /// <summary>
    /// Compares InstanceData case-insensitively against six metadata item type names; changes to
    /// items of these types are never tracked.
    /// </summary>
    private static bool IsDerivedRelationshipMetaInfoChange(ItemTypeInfo itemTypeInfo)
    {
        return
            string.Equals(itemTypeInfo.InstanceData, "dr_Relationship", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(itemTypeInfo.InstanceData, "unidr_Relationship", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(itemTypeInfo.InstanceData, "dr_FamilyElement", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(itemTypeInfo.InstanceData, "dr_FamilyElement_qry_QueryItem", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(itemTypeInfo.InstanceData, "dr_FamilyEventHandler", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(itemTypeInfo.InstanceData, "dr_RelationshipFamily", StringComparison.OrdinalIgnoreCase);
    }
}
