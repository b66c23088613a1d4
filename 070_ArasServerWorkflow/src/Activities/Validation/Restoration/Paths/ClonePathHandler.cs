/*
 * Clones one workflow process path as a new item. The original row is read from the database and
 * copied into a new item XML that has its own id. The copy is re-pointed to the given source and
 * related activities and gets copies of the original's pre and post condition relationships. It is
 * then added, and its new id is returned.
 */
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths
{
    internal sealed class ClonePathHandler : IActionHandler<ClonePath, string>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IGetItem _getItem;
        private readonly ICacheProperties _cacheProperties;
        private readonly IErrorLookup _errorLookup;
        private readonly IGuidModule _guid;
        private readonly IActionProcessor _actionProcessor;
        private readonly IAddItem _addItem;
        public ClonePathHandler(ICacheItemType cacheItemType, IGetItem getItem, ICacheProperties cacheProperties, IErrorLookup errorLookup, IGuidModule guid, IActionProcessor actionProcessor, IAddItem addItem)
        {
            _cacheItemType = cacheItemType;
            _getItem = getItem;
            _cacheProperties = cacheProperties;
            _errorLookup = errorLookup;
            _guid = guid;
            _actionProcessor = actionProcessor;
            _addItem = addItem;
        }

        #region Implementation of IHandler<ClonePath,string>

        public string Invoke(ClonePath action)
        {
            var itemType = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process Path");
            // Only properties that can be selected from the database are read, while the proxy
            // below is built from the full property list.
            var selectedProperties = itemType.GetProperties(_cacheProperties)
                .Where(p => p.CanBeSelectedFromDatabase).Select(p => p.Name).ToList();

            var pathInfo = _getItem.GetItemInfoFromDatabase
                (itemType, selectedProperties, new ItemCriteria(_errorLookup, "id", action.Path.Id));

            XmlDocument doc = BaseXml.CreateNewXMLDocument();
            var itemProperties = itemType.GetProperties(_cacheProperties);
            XmlElement xmlItemProxy = XmlItem.CreateNewItem(doc, itemType, itemProperties, _guid);
            // The new id comes from the freshly created proxy before it is filled, so the clone
            // never takes the original's id. The original id is kept in currentId to find the
            // template's relationships.
            var newId = xmlItemProxy.GetAttribute("id");
            var currentId = pathInfo.GetValue<string>("id");
            _actionProcessor.Process(new FillNodeWithNonSystemProps((InnovatorDataSet)pathInfo, itemType, xmlItemProxy));
            
            //update clone info
            XmlItem.SetItemProperty(xmlItemProxy, "sort_order", pathInfo["sort_order"]?.ToString());
            // The clone always starts incomplete and is linked to the caller's activities instead
            // of the original ones. Sort_order is copied explicitly, as null when the original has
            // none.
            XmlItem.SetItemProperty(xmlItemProxy, "is_complete", "0");
            XmlItem.SetItemProperty(xmlItemProxy, "source_id", action.SourceActivityId);
            XmlItem.SetItemProperty(xmlItemProxy, "related_id", action.RelatedActivityId);
            //remove management
            XmlItem.RemoveItemProperty(xmlItemProxy, "act_permission_id");
            //post and pre conditions
            var itemPre = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process Path Pre");
            // Pre and post conditions are copied from the original path (currentId) into the proxy
            // before the add, so they are stored together with the new path.
            _actionProcessor.Process
                (new CopyRelationshipsFromTemplate(xmlItemProxy, currentId, itemPre, "Workflow Process Path Pre", string.Empty));
            var itemPost = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process Path Post");
            _actionProcessor.Process
                (new CopyRelationshipsFromTemplate(xmlItemProxy, currentId, itemPost, "Workflow Process Path Post", string.Empty));

            XmlDocument response = BaseXml.CreateNewXMLDocument();
            _addItem.AddItem(doc, response);

            //robust failure
            if (Soap.HasNonZeroFault(response))
            {
                throw new InnovatorServerException(response);
            }

            return newId;
        }

        #endregion
    }
}
