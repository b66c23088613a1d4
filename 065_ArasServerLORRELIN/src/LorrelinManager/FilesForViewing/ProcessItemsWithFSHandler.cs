/*
 * Groups one item's XML node under each distinct file selector id of the requested type, adding to
 * the dictionary and list that the action carries, so callers can collect results across many
 * items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Aras.Mediator;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Lorrelin.LorrelinManager.FilesForViewing
{
    internal sealed class ProcessItemsWithFSHandler : IActionHandler<ProcessItemsWithFS>
    {
        public void Invoke(ProcessItemsWithFS action)
        {
            var aggrDataItem = action.AggrDataItem;
            var fsType = action.FsType;
            var itemsDict = action.ItemsDict;
            var fileSelectorsIds = action.FileSelectorsIds;

            var itemFsTypeIds = new List<string>();

            // The type match is case-sensitive (text compare false), and Distinct keeps the node
            // from being added twice under one id.
            itemFsTypeIds.AddRange(aggrDataItem.FileSelectors.Where(fs => Operators.CompareString(fs.FileSelectorType, fsType, false) == 0).Select(fs => fs.FileSelectorId).Distinct());

            foreach (var itemFsId in itemFsTypeIds)
            {
                if (itemsDict.ContainsKey(itemFsId))
                {
                    itemsDict[itemFsId].Add(aggrDataItem.ItemNode);
                }
                else
                {
                    var newList = new List<XmlNode> { aggrDataItem.ItemNode };
                    itemsDict.Add(itemFsId, newList);
                }
            }

            if (itemFsTypeIds.Any())
            {
                // Records the item's ids as one comma-joined entry, e.g. ids A and B give "A,B";
                // an item with no matching selector adds nothing.
                fileSelectorsIds.Add(string.Join(",", itemFsTypeIds));
            }
        }
    }
}
