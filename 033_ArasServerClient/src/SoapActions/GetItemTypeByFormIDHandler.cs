/*
 * Finds which ItemType uses a given form. The request item's id is taken as the form id, and View
 * items whose related_id equals it are queried with a permission check. The output receives an
 * Item of type ItemType whose id is the first returned row's source_id.
 */
using Autofac;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;
using Aras.Server.Client.Abstractions.Internal;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GetItemTypeByFormIDHandler : IActionHandler<GetItemTypeByFormID>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IGetItem _getItem;
        private readonly ICacheItemType _cacheItemType;

        public GetItemTypeByFormIDHandler(IErrorLookup errorLookup, IGetItem getItem, ICacheItemType cacheItemType)
        {
            _errorLookup = errorLookup;
            _getItem = getItem;
            _cacheItemType = cacheItemType;
        }

        public void Invoke(GetItemTypeByFormID action)
        {
            XmlDocument outDom = action.OutDom;
            XmlElement inItem = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);
            string formID = XmlItem.GetNotEmptyId(inItem, _errorLookup);
            // The View item type is looked up by name from the cache. Only source_id is selected,
            // so column 0 of the data set is that value.
            IInnovatorDataSet dataSet = _getItem.GetItemInfoFromDatabaseWithPermissionsCheck(_cacheItemType.GetItemType(CriteriaType.Name, "View"), new[] { "source_id" }, new ItemCriteria(_errorLookup, "related_id", formID));
            var resultItem = (XmlElement)Soap.MakeBordersImplementation(outDom).AppendChild(outDom.CreateElement("Item"));
            resultItem.SetAttribute("type", "ItemType");
            // Only the current row's first column is read, so when several views reference the
            // form, just one ItemType id is returned.
            resultItem.SetAttribute("id", dataSet.GetValue<string>(0));
        }
    }
}
