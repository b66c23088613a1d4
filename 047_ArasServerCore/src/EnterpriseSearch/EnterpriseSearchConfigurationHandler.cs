/*
 * Keeps the enterprise search polymorphic item types in step with changes to indexed
 * configurations. Main wraps the request item, loads the cached configurations once and then,
 * under the Administrators identity, dispatches by item type and action. Discovery path
 * relationships (ES_IndexedConfigurationType, ES_IndexedFile) change the tracking-relationship and
 * version-tracking polymorphics. ES_IndexedType changes update the indexed-items polymorphic and
 * may add an indexed_on date property to the indexed ItemType. An update is handled as a delete of
 * the old state followed by an add of the new one, and every delete checks the configuration
 * snapshot so that a type stays while other entries still count it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using IServerConnection = Aras.IOM.IServerConnection;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchConfigurationHandler : IInternalMethod
    {
        /// <summary>
        /// Ids of the three polymorphic items whose member lists are changed through
        /// PolymorphicQueue, together with the add and delete action strings below.
        /// </summary>
        private const string TrackingRelationshipsPolyId = "7E173771D11946369309D7CE7E8BD92D";
        private const string VersionTrackingPolyId = "A3CF9A03DAA64546A32EF2156A7ED79C";
        private const string IndexedItemsPolyId = "6CA4549A27714F83A0CD98F5C81CEC61";
        private const string PolyActionAdd = "add";
        private const string PolyActionDelete = "delete";
        private const string IndexedOnProp = "indexed_on";

        private readonly ICacheEnterpriseSearch _cacheEnterpriseSearch;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheProperties _cacheProperties;
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private readonly ISecurityPermissions _secPermissions;

        /// <summary>
        /// Both are set at the start of every Main call and read by all the handlers, so the
        /// private methods rely on Main having run first.
        /// </summary>
        private Innovator _innovator;
        private IndexedConfigurationList _existingConfigurations;

        public EnterpriseSearchConfigurationHandler(
            ICacheEnterpriseSearch cacheEnterpriseSearch, ICacheItemType cacheItemType,
            ICacheProperties cacheProperties, IErrorLookup errorLookup, IServerConnection serverConnection,
            ISecurityPermissions secPermissions)
        {
            _cacheEnterpriseSearch = cacheEnterpriseSearch;
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
            _secPermissions = secPermissions;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _innovator = new Innovator(_serverConnection);
            // This snapshot is taken before the requested change is applied, and the delete
            // handlers count entries in it to decide whether a type is still used elsewhere.
            _existingConfigurations = _cacheEnterpriseSearch.GetIndexedConfigurations();

            XmlElement requestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);

            // Wraps the request XML in an IOM Item so that its type, id, action and properties can
            // be read.
            Item thisItem = _innovator.newItem();
            thisItem.node = requestItem;

            string thisType = thisItem.getType();
            string thisId = thisItem.getID();
            string thisAction = thisItem.getAction();

            // Every polymorphic and ItemType change below runs under the Administrators identity,
            // and leaving the using block disposes the grant.
            using (_ = _secPermissions.GrantIdentity(SysIdentities.Administrators))
            {
                switch (thisType)
                {
                    case "ES_IndexedConfigurationType":
                    case "ES_IndexedFile":
                        switch (thisAction)
                        {
                            case "add":
                                string indexedConfigurationId = thisItem.getProperty("source_id");
                                // First throws InvalidOperationException when source_id matches no
                                // cached configuration, so the parent configuration must already
                                // be cached when a path is added.
                                IndexedConfiguration existingConfiguration = _existingConfigurations
                                    .First((ic) => ic.Id == indexedConfigurationId);
                                ItemTypeInfo indexedItemType = getIndexedItemType(thisItem);
                                string discoveryPath = thisItem.getProperty("discovery_path");
                                // The path is parsed from the configuration's root type together
                                // with the indexed item type, and the item type and property
                                // caches resolve its members.
                                ParsedDiscoveryPath parsedPath = new(existingConfiguration.RootType, indexedItemType,
                                    discoveryPath, _cacheItemType, _cacheProperties);
                                handleDiscoveryPathAdd(parsedPath);
                                break;

                            case "edit":
                            case "update":
                                handleDiscoveryPathUpdate(thisItem);
                                break;

                            case "delete":
                                string relationshipId = thisItem.getID();
                                // The old path is taken from the snapshot because the delete
                                // request is not read for discovery_path.
                                ParsedDiscoveryPath oldParsedPath = _existingConfigurations
                                    .FindIndexedItemTypeByRelationshipId(relationshipId).DiscoveryPath;
                                handleDiscoveryPathDelete(oldParsedPath);
                                break;
                        }

                        break;

                    case "ES_IndexedType":
                        switch (thisAction)
                        {
                            case "add":
                                string indexedTypeToAddId = thisItem.getProperty("indexed_type");
                                handleIndexedTypeAdd(indexedTypeToAddId);
                                break;

                            case "edit":
                            case "update":
                                handleIndexedTypeUpdate(thisItem);
                                break;

                            case "delete":
                                handleIndexedTypeDelete(thisId);
                                break;
                        }

                        break;

                    default:
                        // Any other item type throws NotSupportedException.
                        [ExcludeFromCodeCoverage] 
                        static void UnreachableCode() => throw new NotSupportedException();
                        UnreachableCode();
                        break;
                }
            }
        }

        // Handling: add/edit/update/delete relationship to ES_IndexedType/Indexed Configuration

        private void handleDiscoveryPathAdd(ParsedDiscoveryPath newParsedPath)
        {
            // Only members flagged as tracking relationships are added, each in its own call and
            // only when it is not already in the polymorphic, so a shared type is never added
            // twice.
            foreach (ParsedDiscoveryPathMember member in newParsedPath.Members)
            {
                if (!member.IsTrackingRelationship)
                    continue;

                if (!PolymorphicQueue.IsAddedToPoly(_innovator,
                    TrackingRelationshipsPolyId, member.ItemType.Id))
                {
                    PolymorphicQueue.ModifyPolymorphic(_innovator, new[] { member.ItemType.Id },
                        TrackingRelationshipsPolyId, PolyActionAdd);
                }
            }

            // Versioned item types that are not yet in the version-tracking polymorphic are
            // collected and sent in a single call, and an empty list makes no call at all.
            List<string> versionedTypesIds = new();
            foreach (ItemTypeInfo versionedItemType in newParsedPath.GetVersionedItemTypes())
            {
                if (!PolymorphicQueue.IsAddedToPoly(_innovator, VersionTrackingPolyId,
                    versionedItemType.Id))
                {
                    versionedTypesIds.Add(versionedItemType.Id);
                }
            }
            if (versionedTypesIds.Count > 0)
            {
                PolymorphicQueue.ModifyPolymorphic(_innovator, versionedTypesIds,
                    VersionTrackingPolyId, PolyActionAdd);
            }
        }

        private void handleDiscoveryPathUpdate(Item thisItem)
        {
            string relationshipId = thisItem.getID();
            string newPath = thisItem.getProperty("discovery_path");
            ParsedDiscoveryPath oldParsedPath =  _existingConfigurations
                .FindIndexedItemTypeByRelationshipId(relationshipId).DiscoveryPath;

            // A request without discovery_path leaves the polymorphics alone, for example an edit
            // that changes only other properties.
            if (newPath != null && oldParsedPath.OriginalPath != newPath)
            {
                ItemTypeInfo indexedItemType = getIndexedItemType(thisItem);
                // Reuses the old path's root type instead of looking the configuration up again.
                ParsedDiscoveryPath newParsedPath = new(oldParsedPath.RootType, indexedItemType,
                    newPath, _cacheItemType, _cacheProperties);

                // The delete runs before the add, and both run against the same snapshot, which
                // was loaded before this update.
                handleDiscoveryPathDelete(oldParsedPath);
                handleDiscoveryPathAdd(newParsedPath);
            }
            // Otherwise, the path is unchanged, no polymorphism to modify
        }

        private void handleDiscoveryPathDelete(ParsedDiscoveryPath oldParsedPath)
        {
            foreach (ParsedDiscoveryPathMember member in oldParsedPath.Members)
            {
                if (!member.IsTrackingRelationship)
                    continue;

                // The type is removed only when the snapshot counts fewer than 2 entries for it. A
                // count of 1 removes it, while a count of 2 or more leaves it in the polymorphic.
                if (_existingConfigurations.CountTrackingRelationshipEntries(member.ItemType.Id) < 2)
                {
                    PolymorphicQueue.ModifyPolymorphic(_innovator, new[] { member.ItemType.Id },
                        TrackingRelationshipsPolyId, PolyActionDelete);
                }
            }

            ICollection<ItemTypeInfo> allVerTypes = oldParsedPath.GetVersionedItemTypes();

            List<string> versionedTypesIds = new ();
            foreach (ItemTypeInfo versionedType in allVerTypes)
            {
                // The same count rule applies to versioned types, which are then removed in one
                // batched call.
                if (_existingConfigurations.CountVersionableTypeEntries(versionedType) < 2)
                {
                    versionedTypesIds.Add(versionedType.Id);
                }
            }

            if (versionedTypesIds.Count > 0)
            {
                PolymorphicQueue.ModifyPolymorphic(_innovator, versionedTypesIds,
                    VersionTrackingPolyId, PolyActionDelete);
            }
        }

        // Handling: add/update/delete ES_IndexedType

        private void handleIndexedTypeAdd(string indexedTypeId)
        {
            // indexed_on is added only when the type newly joins the polymorphic, so a type that
            // is already indexed is left untouched.
            if (!PolymorphicQueue.IsAddedToPoly(_innovator, IndexedItemsPolyId, indexedTypeId))
            {
                PolymorphicQueue.ModifyPolymorphic(_innovator, new[] { indexedTypeId },
                    IndexedItemsPolyId, PolyActionAdd);

                AddIndexedOnProperty(indexedTypeId);
            }
        }

        private void handleIndexedTypeUpdate(Item thisItem)
        {
            string thisId = thisItem.getID();
            string newIndexedTypeId = thisItem.getProperty("indexed_type");

            // An empty or unchanged indexed_type does nothing. Otherwise the old type is released
            // under the count rule before the new one is added.
            if (!string.IsNullOrEmpty(newIndexedTypeId) &&
                _existingConfigurations.FindIndexedItemTypeById(thisId).IndexedType.Id != newIndexedTypeId)
            {
                handleIndexedTypeDelete(thisId);
                handleIndexedTypeAdd(newIndexedTypeId);
            }
        }

        private void handleIndexedTypeDelete(string thisId)
        {
            // Reads the stored ES_IndexedType by id, selecting only indexed_type, to learn which
            // ItemType id it points to.
            Item indexedType = _innovator.newItem("ES_IndexedType", "get");
            indexedType.setID(thisId);
            indexedType.setAttribute("select", "indexed_type");
            string indexedTypeToRemoveId = indexedType.apply().getProperty("indexed_type");

            // The ItemType leaves the indexed-items polymorphic only when the snapshot counts
            // fewer than 2 entries for it.
            if (_existingConfigurations.CountIndexingTypeEntries(indexedTypeToRemoveId) < 2)
            {
                PolymorphicQueue.ModifyPolymorphic(_innovator, new[] { indexedTypeToRemoveId }, IndexedItemsPolyId, PolyActionDelete);
            }
        }

        private void AddIndexedOnProperty(string itemTypeId)
        {
            ItemTypeInfo indexedItemType = _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId);

            // Skips the edit when the property cache already shows indexed_on on the ItemType.
            if (indexedItemType.GetProperty(_cacheProperties, IndexedOnProp) == null) 
            {
                // Adds indexed_on as an optional date property by applying an ItemType edit that
                // carries a Property add relationship.
                Item indexedItemTypeEdit = _innovator.newItem("ItemType", "edit");
                indexedItemTypeEdit.setID(itemTypeId);
                Item indexedOnProperty = _innovator.newItem("Property", "add");
                indexedOnProperty.setProperty("name", IndexedOnProp);
                indexedOnProperty.setProperty("label", "Indexed On");
                indexedOnProperty.setProperty("data_type", "date");
                indexedOnProperty.setProperty("is_required", "0");
                indexedItemTypeEdit.addRelationship(indexedOnProperty);
                indexedItemTypeEdit.apply();
            }
        }

        private ItemTypeInfo getIndexedItemType(Item thisItem)
        {
            ItemTypeInfo indexedItemTypeInfo;
            // This is an ordinal, case-sensitive match, and any other type, such as ES_IndexedFile
            // from Main, resolves to the File ItemType.
            if (string.Equals(thisItem.getType(), "ES_IndexedConfigurationType", StringComparison.Ordinal))
            {
                string eSIndexedTypeId;
                if (string.IsNullOrEmpty(thisItem.getProperty("related_id")))
                {
                    // Configuration was already created, try to find it thru edit/delete operations
                    string relationshipId = thisItem.getID();
                    // The null-conditional operators leave the id null when the snapshot has no
                    // matching relationship or indexed type.
                    eSIndexedTypeId = _existingConfigurations.FindIndexedItemTypeByRelationshipId(relationshipId)?.IndexedType?.Id;
                }
                else
                {
                    // Configuration is creating (posting to the server)
                    Item relatedItem = _innovator.newItem("ES_IndexedType", "get");
                    relatedItem.setAttribute("select", "indexed_type");
                    relatedItem.setID(thisItem.getProperty("related_id"));
                    // The related ES_IndexedType is fetched from the server by related_id,
                    // selecting only indexed_type.
                    relatedItem = relatedItem.apply();

                    // Consider the possibility of the item coming from Commit to Server request
                    if (relatedItem.isError() || relatedItem.getItemCount() == 0)
                    {
                        // On an error or an empty result, the item nested in the request under
                        // related_id is used instead.
                        relatedItem = thisItem.getPropertyItem("related_id");
                    }

                    eSIndexedTypeId = relatedItem?.getProperty("indexed_type");
                }

                // The ItemType is resolved by id from the cache, using whichever ES_IndexedType id
                // one of the routes above produced.
                indexedItemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, eSIndexedTypeId);
            }
            else
            {
                // Configuration is creating as a result of File addition (for the indexed itemtype - File)
                indexedItemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, "File");
            }
            return indexedItemTypeInfo;
        }
    }
}
