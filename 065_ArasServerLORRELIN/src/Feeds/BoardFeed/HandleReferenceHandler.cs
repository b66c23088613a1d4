/*
 * Resolves the items a feed reference points to. For 'this' it returns the given items themselves;
 * otherwise it runs GetItemsByReference with the type of the first item and the ids of all items,
 * returning null when that query gives null, which the execute handler treats as nothing to add.
 */
namespace Aras.Server.Lorrelin.Feeds.BoardFeed
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Xml;
    using Aras.Mediator;
    using Aras.Server.Lorrelin.LorrelinManager;
    using Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;
    using static Aras.Server.Core.XmlItem;

    internal sealed class HandleReferenceHandler : IActionHandler<HandleReference, IEnumerable<XmlNode>>
    {
        private readonly IActionProcessor _actionProcessor;

        public HandleReferenceHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public IEnumerable<XmlNode> Invoke(HandleReference action)
        {
            var itemList = action.ItemList;
            var reference = action.Reference;
            var isReferenceThis = action.IsReferenceThis;
            var referenceResult = new List<XmlNode>();
            if (isReferenceThis)
            {
                referenceResult = itemList.Select(x => x.Value).ToList();
            }
            else
            {
                // The type comes from the first item only, so all items in the list are taken to
                // share it.
                var itemType = ((XmlElement)itemList.FirstOrDefault().Value).GetAttribute("type");
                // Ids keep the order of the item list.
                var idList = itemList.Select(x => GetItemProperty(x.Value, "id")).ToList();
                var xmlNodeList = _actionProcessor.Process(new GetItemsByReference(reference, string.Empty, itemType, idList, true));

                referenceResult = xmlNodeList?.Cast<XmlNode>().ToList();
            }

            return referenceResult;
        }
    }
}
