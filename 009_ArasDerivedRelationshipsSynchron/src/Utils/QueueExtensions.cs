/*
 * Adds nodes to a queue, skipping any whose qualified item is already queued.
 */
using Aras.DerivedRelationships.Synchronization.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships.Synchronization.Utils
{
    internal static class QueueExtensions
    {
        internal static void EnsureExists(this Queue<QrgNode> queue, IEnumerable<QrgNode> items)
        {
            if (queue == null)
            {
                throw new ArgumentNullException(nameof(queue));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var item in items)
            {
                // A linear scan over the whole queue for each item. Items enqueued earlier in this
                // same loop are also found, so duplicates within items are added once. For
                // example, for queue [A] and items [B, A, B], only one B is enqueued.
                var queueContainsEqualItem = queue.Any(itemInQueue => itemInQueue.QualifiedItem == item.QualifiedItem);
                if (!queueContainsEqualItem)
                {
                    queue.Enqueue(item);
                }
            }
        }
    }
}
