/*
 * Writes into the output document a flat list of items that reference the requested item, one Item
 * element per referencing id with id and type attributes. It resolves the requested item's type
 * and asks GetItemTypesWhereItemTypeUsed for candidate parent types as name pairs. For each pair,
 * it resolves the parent type by name and asks GetItemsWhereItemUsed for the ids that point at the
 * requested id. Ids already written are skipped, so each id appears once, typed with the first
 * parent type that returned it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.WhereUsed.Abstractions.Internal.Legacy;

namespace Aras.Server.WhereUsed.Legacy
{
    internal sealed class GetItemWhereUsedLegacyHandler
        : IActionHandler<GetItemWhereUsedLegacy>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheItemType _cacheItemType;
        private readonly IDatabase _database;
        private readonly IActionProcessor _actionProcessor;

        public GetItemWhereUsedLegacyHandler(
            IErrorLookup _errorLookup,
            ICacheItemType _cacheItemType,
            IDatabase _database,
            IActionProcessor _actionProcessor)
        {
            this._errorLookup = _errorLookup;
            this._cacheItemType = _cacheItemType;
            this._database = _database;
            this._actionProcessor = _actionProcessor;
        }

        public void Invoke(GetItemWhereUsedLegacy action)
        {
            XmlDocument inDom = action.InDom;
            XmlDocument outDom = action.OutDom;
            if (inDom == null) throw new InvalidOperationException("'InDom' property is null.");
            if (outDom == null) throw new InvalidOperationException("'OutDom' property is null.");
            _ = _database.InnDatabase;

            //find information about xItem
            XmlElement requestItem = inDom.GetNotNullRequestItem(_errorLookup);
            ItemTypeInfo itemType = _cacheItemType.GetItemType(requestItem);

            //try to find parent
            IEnumerable<(string typeName, string typeId)> itemTypes
                = _actionProcessor.Process(new GetItemTypesWhereItemTypeUsed(itemType));

            //build an answer
            XmlElement outRoot = outDom.MakeBordersImplementation();
            // The id is read after the parent types are fetched but before any per-type lookup,
            // which all search for this same referenced id.
            string referencedId = requestItem.GetNotEmptyId(_errorLookup);
            // Holds every id written so far, across all parent types, so the same id returned for
            // two types is written only once.
            List<string> foundChilds = new List<string>();

            foreach ((string itemTypeName, string itemTypeIdOrName) in itemTypes)
            {
                // The parent type is resolved by its name. The second tuple element is passed on
                // unchanged to GetItemsWhereItemUsed.
                ItemTypeInfo possibleParentType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);


                IEnumerable<string> itemIdsWhereItemUsed = _actionProcessor
                    .Process(new GetItemsWhereItemUsed(possibleParentType, itemTypeIdOrName, referencedId));

                foreach (string foundChildId in itemIdsWhereItemUsed)
                {
                    if (!foundChilds.Contains(foundChildId))
                    {
                        foundChilds.Add(foundChildId);
                        XmlElement child = outDom.CreateElement("Item");
                        child.SetAttribute("id", foundChildId);
                        child.SetAttribute("type", itemTypeName);
                        // New Item elements are appended under the element returned by
                        // MakeBordersImplementation, in the order the ids were found.
                        outRoot.AppendChild(child);
                    }
                }
            }
        }
    }
}
