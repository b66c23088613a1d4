/*
 * Removes from the items list each entry whose item node has an id property equal to a key in the
 * processed-ids collection.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Attributes;
using Aras.Server.Core;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsForAggregation
{
    [ArasSingleExecution]
    internal sealed class CleanItemsListHandler : IActionHandler<CleanItemsList>
    {
        public void Invoke(CleanItemsList action)
        {
            var itemsList = action.ItemsList;

            // Each processed id picks only the first matching entry; a miss yields the default
            // pair, whose null key the Where step drops, so ids not in the list change nothing.
            foreach (
                var processedItem in
                    action.ProcessedItemsIds.Select(
                        processedItem =>
                            itemsList.FirstOrDefault(
                                itm => processedItem.Key == XmlItem.GetItemProperty(itm.Value, @"id")))
                        .Where(processedItem => !string.IsNullOrEmpty(processedItem.Key)))
                itemsList.Remove(processedItem.Key);
        }
    }
}
