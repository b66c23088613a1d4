/*
 * Runs after an item is deleted and applies the search index queue items that the before-delete
 * step stored in request state. Both steps build an ItemCriteria on the item type table's ID
 * column, and its SQL clause serves as the request-state key. The two steps must therefore derive
 * the key the same way, or the stored list is not found.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchAfterDelete : IInternalMethod
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IContextState _requestState;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private readonly ISecurityPermissions _secPermissions;
        private Innovator _innovator;
        private IInnovatorDatabase _innovatorDatabase;

        public EnterpriseSearchAfterDelete(ICacheItemType cacheItemType, IContextState requestState, IDatabase database, IErrorLookup errorLookup, IServerConnection serverConnection, ISecurityPermissions secPermissions)
        {
            _cacheItemType = cacheItemType;
            _requestState = requestState;
            _database = database;
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
            _secPermissions = secPermissions;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _innovator = new Innovator(_serverConnection);
            _innovatorDatabase = _database.InnDatabase;
            XmlElement itemNd = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            Item item = _innovator.newItem();
            item.node = itemNd;

            ItemTypeInfo currentItemType = _cacheItemType.GetItemType(CriteriaType.Name, item.getType());
            ItemCriteria itemCriteria = new ItemCriteria(
              _errorLookup,
              $"{_innovatorDatabase.GetTableName(currentItemType)}.[ID]",
              itemNd
            );

            // When nothing is stored under this clause, for example because no before-delete list
            // was saved, the method does nothing.
            if (_requestState.Contains(itemCriteria.SqlClause))
            {
                // Each queued item is applied under the enterprise search administrator identity,
                // which is released when the using block ends.
                using (_secPermissions.GrantIdentity(SysIdentities.EsAdministrator))
                {
                    foreach (Item itemToExecute in (List<Item>)_requestState[itemCriteria.SqlClause])
                    {
                        itemToExecute.apply();
                    }
                    // Removing the entry means a later call with the same clause finds nothing and
                    // applies nothing.
                    _requestState.Remove(itemCriteria.SqlClause);
                }
            }
        }
    }
}
