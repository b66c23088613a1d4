/*
 * Groups item elements by their type attribute, collecting each one's id into a list per type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class SortItemsByItemTypeHandler : IActionHandler<SortItemsByItemType, Dictionary<string, ArrayList>>
    {
        public Dictionary<string, ArrayList> Invoke(SortItemsByItemType action)
        {
            var itemElements = action.Nodes;
            Dictionary<string, ArrayList> itemsPerType = new Dictionary<string, ArrayList>();

            foreach (XmlElement node in itemElements)
            {
                string itemTypeName = node.GetAttribute("type");
                string itemID = node.GetAttribute("id");
                // Elements missing either attribute are skipped. For Part:1, Doc:5, Part:2 the
                // result is Part with 1 and 2, and Doc with 5. Repeated ids are added again, not
                // merged.
                if (!string.IsNullOrEmpty(itemTypeName) && !string.IsNullOrEmpty(itemID))
                {
                    if (itemsPerType.ContainsKey(itemTypeName))
                    {
                        itemsPerType[itemTypeName].Add(itemID);
                    }
                    else
                    {
                        itemsPerType.Add(itemTypeName, new ArrayList { itemID });
                    }
                }
            }
            return itemsPerType;
        }


    }
}
