/*
 * Loads the root item of a where-used tree by id through the permission-checked item read,
 * selecting the structure browser's required properties. The result is marked Loaded and given the
 * root item type's name, open icon and label. These are the same display fields that
 * GetReferencedStructureItemsHandler sets on the referencing rows.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess
{
    internal sealed class GetStructureItemHandler : IActionHandler<GetStructureItem, WhereUsedItem>
    {
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;

        public GetStructureItemHandler(IGetItem _getItem, IErrorLookup _errorLookup)
        {
            this._getItem = _getItem;
            this._errorLookup = _errorLookup;
        }

        public WhereUsedItem Invoke(GetStructureItem action)
        {
            var rootItemTypeInfo = action.RootItemTypeInfo;
            var id = action.Id;
            var rootStructureItemInfo = new WhereUsedItem(_getItem.GetItemInfoFromDatabaseWithPermissionsCheck(rootItemTypeInfo, Aras.Server.Core.StructureBrowser.RequiredPropertiesToSelect, new ItemCriteria(_errorLookup, "id", new[] { id })));
            rootStructureItemInfo.Loaded = true;
            rootStructureItemInfo.ItemTypeName = rootItemTypeInfo.Name;
            rootStructureItemInfo.Icon = rootItemTypeInfo.OpenIcon;
            rootStructureItemInfo.ItemTypeLabel = rootItemTypeInfo.Label;
            return rootStructureItemInfo;
        }
    }
}
