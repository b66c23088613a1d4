/*
 * Adds an EnqueueRange extension to Queue that appends items in enumeration order. A null queue or
 * a null sequence throws ArgumentNullException before anything is enqueued.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Aras.Server.EffectivityServices
{
    internal static class QueueExtensions
    {
        internal static void EnqueueRange<T>(this Queue<T> queue, IEnumerable<T> items)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (T item in items)
            {
                queue.Enqueue(item);
            }
        }
    }
}
