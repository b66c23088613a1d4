/*
 * Runs before an item is deleted and decides which enterprise search index entries to queue for
 * removal. It stores the resulting Item list in request state under the item criteria's SQL
 * clause, where the after-delete step applies it. Main fills the connection, configuration, item
 * node and item type fields that every helper reads, so it must run before any of them. For each
 * configuration, the deleted type is either the root, whose entries are all queued, or a member of
 * a discovery path, whose rows first pass a dependency check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchBeforeDelete : IInternalMethod
    {
        private readonly ICacheEnterpriseSearch _cacheEnterpriseSearch;
        private readonly ICacheItemType _cacheItemType;
        private readonly IContextState _requestState;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private Innovator _innovator;
        private InnovatorDatabase _innovatorDatabase;
        private IndexedConfigurationList _existingConfigurations;
        private ItemTypeInfo _currentItemTypeInfo;
        private XmlElement _itemNd;
        /// <summary>
        /// This is the request-state key for the roots already queued with a plain Delete during
        /// this request.
        /// </summary>
        private const string ItemsToDeleteKey = "itemsToDelete";

        public EnterpriseSearchBeforeDelete(ICacheEnterpriseSearch cacheEnterpriseSearch, ICacheItemType cacheItemType, IContextState requestState, IDatabase database, IErrorLookup errorLookup, IServerConnection serverConnection)
        {
            _cacheEnterpriseSearch = cacheEnterpriseSearch;
            _cacheItemType = cacheItemType;
            _requestState = requestState;
            _database = database;
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
        }

        private List<Item> GetItemsToExecute()
        {
            List<Item> itemsToExecute = new List<Item>();

            // Configurations rooted at the deleted type take the root branch and all others take
            // the intermediate branch, which queues nothing when the type is absent from their
            // paths.
            foreach (IndexedConfiguration indexedConfiguration in _existingConfigurations)
            {
                if (indexedConfiguration.RootType.Id == _currentItemTypeInfo.Id)
                {
                    DeleteRootIndexedType(itemsToExecute, indexedConfiguration);
                }
                else
                {
                    DeleteIntermediateIndexedTypes(itemsToExecute, indexedConfiguration);
                }
            }

            return itemsToExecute;
        }

        private void DeleteRootIndexedType(List<Item> itemsToExecute, IndexedConfiguration indexedConfiguration)
        {
            // The root configuration is queued with a plain Delete, which also records each of its
            // roots as deleted for later dependency checks.
            AddItemsToDelete(itemsToExecute, indexedConfiguration.RootConfiguration, "Delete", false);

            // This keeps configurations whose discovery path has members and whose first member
            // does not link through the id property.
            var configurationsForDeletion = indexedConfiguration.AllIndexedConfigurations
             .Where(indexedType =>
                 indexedType.DiscoveryPath.Members.Any()
                 && indexedType.DiscoveryPath.Members[0].ToIndexedProperty != "id"
             )
             .ToList();

            foreach (var configurationForDeletion in configurationsForDeletion)
            {
                // Relationship types that are not the root get Delete, and everything else gets
                // Delete Root.
                var operationForRelations = configurationForDeletion.IndexedType.IsRelationship
                 && !configurationForDeletion.IsRoot
                  ? "Delete"
                  : "Delete Root";

                AddItemsToDelete(itemsToExecute, configurationForDeletion, operationForRelations, false);
            }
        }

        private void DeleteIntermediateIndexedTypes(List<Item> itemsToExecute, IndexedConfiguration indexedConfiguration)
        {
            // This selects configurations whose discovery path passes through the deleted item
            // type at any position.
            var configurationsForDeletion = indexedConfiguration.AllIndexedConfigurations
             .Where(
                indexedType => indexedType.DiscoveryPath.Members.Any(m => m.ItemType.Id == _currentItemTypeInfo.Id)
              )
             .ToList();

            foreach (var configurationForDeletion in configurationsForDeletion)
            {
                var operationForRelations = configurationForDeletion.IndexedType.IsRelationship
                 && !configurationForDeletion.IsRoot
                  ? "Delete"
                  : "Delete Root";

                // Unlike the root branch, this branch passes true, so each row is checked against
                // dependencies before it is queued.
                AddItemsToDelete(itemsToExecute, configurationForDeletion, operationForRelations, true);
            }
        }

        private void AddItemsToDelete(List<Item> itemsToExecute, ItemTypeConfiguration itemTypeConfiguration, string operationType, bool checkOnDependency)
        {
            // The criteria target the alias of the last path member of the deleted type, or the
            // indexed table alias when no member matches.
            var itemCriteria = GetItemCriteria(GetTableAlias(itemTypeConfiguration, _currentItemTypeInfo), _itemNd);
            var database = _database.InnDatabase;
            StringBuilder sql = itemTypeConfiguration.DiscoveryPath.GetItemsQuery(database, itemCriteria, null, null);
            var parameters = new InnovatorDBCommandParameterCollection(itemCriteria);
            var rs = InnovatorDatabase.ExecuteSelectCommand(database.CreateCommand(sql.ToString(), parameters));

            // Each row supplies root_id and indexed_id, and also file_type when the indexed type
            // is File.
            while (!rs.Eof)
            {
                var fileType = GetFileType(itemTypeConfiguration, rs);
                var rootId = (string)rs["root_id"];
                var indexedId = (string)rs["indexed_id"];
                var rootTypeName = itemTypeConfiguration.IndexedConfiguration.RootType.Name;

                // The check runs only on the intermediate branch and only when the root was not
                // already queued with Delete in this request; an already deleted root is queued
                // regardless.
                if (checkOnDependency && !IsRootItemDeleted(rootTypeName, rootId))
                {
                    var isItemVersionable = itemTypeConfiguration.IndexedConfiguration.RootType.IsVersionable;
                    // The single | evaluates both sides, so the tracking query runs even for
                    // versionable roots. The row is skipped when a tracking row exists or the root
                    // type is versionable.
                    if (!CheckOnItemDependency(itemTypeConfiguration, rootId, indexedId, itemCriteria) | isItemVersionable)
                    {
                        rs.MoveNext();
                        continue;
                    }
                }

                CreateIndexedQueueItem(itemsToExecute, itemTypeConfiguration, rootId, indexedId, operationType, fileType);
                rs.MoveNext();
            }
        }

        private void SetDeletedObjectToRequest(string itemTypeName, string itemId)
        {
            // The list is created on first use, and the final assignment writes the same list
            // reference back.
            if (_requestState[ItemsToDeleteKey] == null)
            {
                _requestState[ItemsToDeleteKey] = new List<EsDeletedObject>();
            }
            var deletedItems = (List<EsDeletedObject>)_requestState[ItemsToDeleteKey];
            deletedItems.Add(new EsDeletedObject { ItemTypeName = itemTypeName, ItemId = itemId });
            _requestState[ItemsToDeleteKey] = deletedItems;
        }


        private bool IsRootItemDeleted(string itemTypeName, string itemId)
        {
            // This is a linear search over the recorded deletions and returns false when no list
            // exists yet.
            return _requestState[ItemsToDeleteKey] != null
              && ((List<EsDeletedObject>)_requestState[ItemsToDeleteKey]).Any(x => x.ItemId == itemId && x.ItemTypeName == itemTypeName);
        }

        private bool CheckOnItemDependency(ItemTypeConfiguration itemTypeConfiguration, string rootId, string indexedId, ItemCriteria itemCriteria)
        {
            // The query looks for tracking relationships through the deleted type and adds @rootId
            // and @indexedId to the criteria parameters.
            StringBuilder sql = itemTypeConfiguration.DiscoveryPath.GetTrackingRelationshipIdsQuery(_innovatorDatabase, _currentItemTypeInfo, itemCriteria);
            var parameters = new InnovatorDBCommandParameterCollection(itemCriteria);
            parameters.Add("@rootId", Aras.Server.Core.InnovatorDataType.String, rootId);
            parameters.Add("@indexedId", Aras.Server.Core.InnovatorDataType.String, indexedId);

            var rootIds = new List<string>();
            var rs = Aras.Server.Core.InnovatorDatabase.ExecuteSelectCommand(_innovatorDatabase.CreateCommand(sql.ToString(), parameters));
            // Only the first row is read because only emptiness matters, and the method returns
            // true when no tracking row was found.
            if (!rs.Eof)
            {
                rootIds.Add((string)rs["root_id"]);
                rs.MoveNext();
            }

            return rootIds.Count == 0;
        }
        private static string GetFileType(ItemTypeConfiguration itemTypeConfiguration, IInnovatorDataSet rs)
        {
            string fileType = null;
            // The file type is read only when the indexed type is named File; otherwise null is
            // passed on.
            if (itemTypeConfiguration.DiscoveryPath.IndexedType.Name == "File")
            {
                fileType = rs.GetValue<string>("file_type");
            }

            return fileType;
        }

        private void CreateIndexedQueueItem(
          List<Item> itemsToExecute,
          ItemTypeConfiguration itemTypeConfiguration,
          string rootId,
          string indexedId,
          string operationType,
          string fileType
        )
        {
            itemsToExecute.Add(EsConstants.CreateIndexedQueueItem(_innovator, itemTypeConfiguration, rootId, indexedId, operationType, fileType));

            // Only plain Delete entries record their root as deleted, while Delete Root entries do
            // not.
            if (operationType == "Delete")
            {
                string rootTypeName = itemTypeConfiguration.IndexedConfiguration.RootType.Name;
                SetDeletedObjectToRequest(rootTypeName, rootId);
            }
        }

        public ItemCriteria GetItemCriteria(string tableName, XmlElement itemNd)
        {
            return new ItemCriteria(
              _errorLookup,
              $"{tableName}.[ID]",
              itemNd
            );
        }
        internal class EsDeletedObject
        {
            public string ItemTypeName { get; set; }
            public string ItemId { get; set; }
        }

        public static string GetTableAlias(ItemTypeConfiguration itemTypeConfiguration, ItemTypeInfo currentItemType)
        {
            // For a path A, B, A where A is the deleted type, the alias of the third member is
            // used.
            return itemTypeConfiguration.DiscoveryPath.Members
              .LastOrDefault(m => m.ItemType.Id == currentItemType.Id)
              ?.TableAlias ?? ParsedDiscoveryPath.IndexedTableAlias;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _innovator = new Innovator(_serverConnection);
            _innovatorDatabase = _database.InnDatabase;
            _existingConfigurations = _cacheEnterpriseSearch.GetIndexedConfigurations();
            _itemNd = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            Item item = _innovator.newItem();
            item.node = _itemNd;
            var currentItemType = _cacheItemType.GetItemType(CriteriaType.Name, item.getType());
            _currentItemTypeInfo = currentItemType;

            ItemCriteria itemCriteria = GetItemCriteria(
              _innovatorDatabase.GetTableName(currentItemType),
              _itemNd
            );

            // This overwrites any list stored earlier under the same clause in this request.
            _requestState[itemCriteria.SqlClause] = GetItemsToExecute();
        }
    }
}
