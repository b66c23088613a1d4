/*
 * Reads display details for a list of file container items and yields one tuple per container row
 * returned. It reads the FileContainerItems item type through
 * GetItemInfoFromDatabaseWithPermissionsCheck, filtered on id against the given container ids. It
 * requests the structure browser's required properties plus itemtype. Because the method is an
 * iterator, the query runs only when the caller starts enumerating, and rows are read one at a
 * time as tuples are taken.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed.DataAccess;

namespace Aras.Server.WhereUsed.Implementation.FileWhereUsed.DataAccess
{
    internal sealed class GetContainerItemInfoHandler : IActionHandler<GetContainerItemInfo, 
        IEnumerable<(string containerType, string containerId, string containerKeyedName, string containerMajorRev, string containerGeneration)>>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly Core.Abstractions.Internal.IGetItem _getItem;
        private readonly Core.Abstractions.Internal.IErrorLookup _errorLookup;

        public GetContainerItemInfoHandler(
            ICacheItemType _cacheItemType,
            Core.Abstractions.Internal.IGetItem _getItem,
            Core.Abstractions.Internal.IErrorLookup _errorLookup)
        {
            this._cacheItemType = _cacheItemType;
            this._getItem = _getItem;
            this._errorLookup = _errorLookup;
        }

        public IEnumerable<(string containerType, string containerId, string containerKeyedName, string containerMajorRev, string containerGeneration)> Invoke(GetContainerItemInfo action)
        {
            var filesContainersIdsList = action.FileContainers;
            const string propertyAttributeName = "id";

            // in case we use Polymorphic containers, need to find actual container itemtype instead of always using FileContainerItem
            List<string> itemPropToRequest = new List<string>(StructureBrowser.RequiredPropertiesToSelect);
            itemPropToRequest.Add("itemtype");

            var fileContainerItemType = _cacheItemType.GetItemType(CriteriaType.Name, "FileContainerItems");

            // The criteria receives a new list copied from the action's container ids.
            var containerItemsDataSet = _getItem.GetItemInfoFromDatabaseWithPermissionsCheck(
                fileContainerItemType,
                itemPropToRequest,
                new ItemCriteria(
                    _errorLookup,
                    propertyAttributeName,
                    new List<string>(filesContainersIdsList)));

            while (!containerItemsDataSet.Eof)
            {
                var containerItemType = containerItemsDataSet.GetValue<string>("itemtype");
                var containerId = containerItemsDataSet.GetValue<string>("id");
                var containerKeyedName = containerItemsDataSet.GetValue<string>("keyed_name");
                // major_rev and generation go through the indexer with null-conditional ToString,
                // so a null value stays null; itemtype, id and keyed_name use typed GetValue.
                var containerMajorRev = containerItemsDataSet["major_rev"]?.ToString();
                var containerGeneration = containerItemsDataSet["generation"]?.ToString();
                yield return (containerItemType, containerId, containerKeyedName,
                    containerMajorRev, containerGeneration);
                // MoveNext comes after the yield, so it runs only when the caller asks for the
                // next tuple.
                containerItemsDataSet.MoveNext();
            }
        }
    }
}
