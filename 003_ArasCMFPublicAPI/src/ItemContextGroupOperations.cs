/*
 * Runs batch server operations on lists of item wrappers. Delete, lock, unlock, promote and update
 * first split the list into groups through InvokeActionByGroup, by Type for most of them and by
 * the named property values for ApplyUpdate, and then send requests per group. Delete, lock,
 * unlock and promote send one request per group, with every member's ID in a comma-separated
 * idlist attribute. Versioning and copying instead loop over the items and call the single-item
 * operations in ItemContextOperations, one request per item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.IOM;
using System.Diagnostics.CodeAnalysis;

namespace Aras.CMF.PublicAPI
{
    internal static class ItemContextGroupOperations
    {
        /// <summary>
        /// Deletes the relationships matching predicate on the server, then detaches each one
        /// locally from its source item's relationships and from items. A null predicate makes
        /// Where throw ArgumentNullException.
        /// </summary>
        public static void Delete<TRelationship, TSource>(this RelationshipItemCollection<TRelationship, TSource> items, Func<TRelationship, bool> predicate)
            where TRelationship : RelationshipItemContext<TSource>, new()
            where TSource : ItemContext, new()
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // Takes a snapshot of the matches, so the later removals from items do not alter the
            // sequence being walked.
            var itemsToDelete = items.Where(predicate).Select(item => item).ToList();

            // The server deletes run before the local removals below, so items still holds every
            // match while the requests are sent.
            itemsToDelete.InvokeActionByGroup(
                item => item.Type,
                groupItems =>
                {
                    groupItems.DeleteImpl();
                });

            foreach (var item in itemsToDelete)
            {
                // Removes the relationship from the in-memory source item, so the source no longer
                // lists what the request above deleted.
                item.SourceID.Item.removeRelationship(item.Item);
                items.Remove(item);
            }
        }

        /// <summary>
        /// Sends one delete request per distinct Type; an empty list sends nothing.
        /// </summary>
        public static void Delete<TSource>(this IList<TSource> items) where TSource : ItemContext
        {
            items.InvokeActionByGroup(
                item => item.Type,
                groupItems =>
                {
                    groupItems.DeleteImpl();
                });
        }

        /// <summary>
        /// Sends a single delete for the whole group, with all IDs in idlist; the type is taken
        /// from the first item, which every caller here groups by Type. Example: IDs A1 and B2 give
        /// idlist "A1,B2".
        /// </summary>
        private static void DeleteImpl<TSource>(this IList<TSource> items) where TSource : ItemContext
        {
            if (items.Count == 0)
            {
                return;
            }

            var itemIds = items.Select(item => item.ID).ToArray();

            var itemType = items.First().Type;
            var item = items.First().Context.Innovator.newItem(itemType, "delete");
            var ids = string.Join(",", itemIds);
            item.setAttribute("idlist", ids);
            ItemContext.AssertItem(item.apply());
        }

        public static void Promote<TSource>(this IList<TSource> items, string nextStatus) where TSource : ItemContext
        {
            items.InvokeActionByGroup(
                item => item.Type,
                groupItems =>
                {
                    groupItems.PromoteImpl(nextStatus);
                });
        }

        public static IList<TSource> Version<TSource>(this IList<TSource> items)
            where TSource : ItemContext, new()
        {
            return items.Version((sourceItem, versionItem) => { });
        }

        /// <summary>
        /// Versions each item with a separate request through the single-item Version and returns
        /// the new versions in input order; initialize runs for each source/version pair before
        /// that pair's request is sent.
        /// </summary>
        public static IList<TSource> Version<TSource>(this IList<TSource> items, Action<TSource, TSource> initialize)
            where TSource : ItemContext, new()
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            var result = new TSource[items.Count];

            // Maps each ID to its input index, e.g. IDs [X, Y, Z] give {X:0, Y:1, Z:2}, so each
            // version lands in its source's slot; a repeated ID makes ToDictionary throw
            // ArgumentException before any request is sent.
            var positions = items
                .Select((templateItem, index) => index)
                .ToDictionary(index => items[index].ID);

            foreach (var item in items)
            {
                var itemVersion = item.Version(initialize);
                var position = positions[item.ID];
                result[position] = itemVersion;
            }

            return result.ToList();
        }

        public static void Unlock<TSource>(this IList<TSource> items) where TSource : ItemContext
        {
            items.InvokeActionByGroup(item => item.Type, UnlockImpl);
        }

        public static void Lock<TSource>(this IList<TSource> items) where TSource : ItemContext
        {
            items.InvokeActionByGroup(item => item.Type, LockImpl);
        }

        /// <summary>
        /// Splits items recursively by each named property in turn, then sends one update carrying
        /// all IDs of each final group. Example: with names ["state", "owner"], each state/owner
        /// combination gets one request, with values copied from its first item.
        /// </summary>
        private static void GroupByMany<TSource>(this IList<TSource> items, string[] updateParameterNames, int paramIndex) where TSource : ItemContext
        {
            if (paramIndex < updateParameterNames.Length)
            {
                foreach(var groupItems in items.GroupBy(item => item.Item.getProperty(updateParameterNames[paramIndex], string.Empty)))
                {
                    GroupByMany(groupItems.ToList(), updateParameterNames, paramIndex + 1);
                }

                return;
            }

            var idlistParameter = items
                .Select(item => item.ID)
                .ToArray();

            var first = items.First();

            var item = first.Context.Innovator.newItem(first.Type);
            item.setAttribute("idlist", string.Join(",", idlistParameter));
            // version 0 asks the server to update in place rather than create a new generation,
            // and doGetItem 0 tells it not to return the updated item.
            item.setAttribute("version", "0");
            item.setAttribute("doGetItem", "0");
            foreach (string parameterName in updateParameterNames)
            {
                item.setProperty(parameterName, items.First().Item.getProperty(parameterName, string.Empty));
            }

            ItemContext.AssertItem(item.apply("update"));
        }

        /// <summary>
        /// Writes the named properties of every item back to the server using the in-memory values;
        /// an empty list sends no request.
        /// </summary>
        public static void ApplyUpdate<TSource>(this IList<TSource> items, params string[] updateParameterNames) where TSource : ItemContext
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (!items.Any())
            {
                return;
            }

            // group by instance in each update parameter
            items.InvokeActionByGroup(
                item =>
                {
                    // The group key joins the length and exact value of every parameter value, e.g.
                    // "3:abc2:de". Items get the same key only when all their values are equal.
                    var groupPart = string.Empty;
                    foreach (var param in updateParameterNames)
                    {
                        var groupPartValue = item.Item.getProperty(param, string.Empty);
                        // The length prefix keeps value lists apart: without it ("a", "bc") and
                        // ("ab", "c") would both give "abc"; with it they give "1:a2:bc" and
                        // "2:ab1:c".
                        groupPart += groupPartValue.Length.ToString(CultureInfo.InvariantCulture) + ":" + groupPartValue;
                    }

                    return groupPart;
                },
                groupItems =>
                {
                    groupItems.ApplyUpdateImpl(updateParameterNames);
                });
        }

        /// <summary>
        /// Sends one update per ID, with the group's shared property values read from the first
        /// item; the request type is the first item's, since the group key does not include Type.
        /// </summary>
        private static void ApplyUpdateImpl<TSource>(this IList<TSource> items, string[] updateParameterNames) where TSource : ItemContext
        {
            if (items.Count == 0)
            {
                return;
            }

            var idlistParameter = items
                .Select(item => item.ID)
                .ToArray();

            var first = items.First();

            foreach (var itemId in idlistParameter)
            {
                var newItem = first.Context.Innovator.newItem(first.Type, "update");
                newItem.setAttribute("version", "0");
                newItem.setAttribute("doGetItem", "0");
                newItem.setAttribute("id", itemId);
                foreach (var parameterName in updateParameterNames)
                {
                    newItem.setProperty(parameterName, first.Item.getProperty(parameterName, string.Empty));
                }

                ItemContext.AssertItem(newItem.apply());
            }
        }

        /// <summary>
        /// Copies each item as new, one request per item, and returns the copies in input order; an
        /// empty input is returned as the same instance.
        /// </summary>
        public static IList<TSource> Copy<TSource>(this IList<TSource> items) where TSource : ItemContext
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (!items.Any())
            {
                return items;
            }

            var result = new List<TSource>();
            foreach (var item in items)
            {
                var itemVersion = item.ApplyCopy<TSource>();
                result.Add(itemVersion);
            }

            return result;
        }

        /// <summary>
        /// Promotes the whole group with one request listing every ID, passing a fixed comment
        /// text.
        /// </summary>
        private static void PromoteImpl<TSource>(this IList<TSource> items, string nextStatus) where TSource : ItemContext
        {
            if (!items.Any())
            {
                return;
            }

            var itemIds = items.Select(item => item.ID).ToArray();

            var first = items.First();

            var item = first.Context.Innovator.newItem(first.Type);
            item.setAttribute("idlist", string.Join(",", itemIds));
            ItemContext.AssertItem(item.promote(nextStatus, "Promote set"));
        }

        /// <summary>
        /// Versions the group in one request and wraps each returned item with Context.New, in
        /// response order; an empty list is returned unchanged.
        /// </summary>
        private static IList<TSource> VersionImpl<TSource>(this IList<TSource> items) where TSource : ItemContext, new()
        {
            if (!items.Any())
            {
                return items;
            }

            var itemIds = items.Select(item => item.ID).ToArray();

            var first = items.First();

            var item = first.Context.Innovator.newItem(first.Type, "version");
            item.setAttribute("idlist", string.Join(",", itemIds));
            var response = item.apply();

            ItemContext.AssertItem(response);

            var result = new List<TSource>();
            for (int i = 0, resultsCount = response.getItemCount(); i < resultsCount; i++)
            {
                var newItem = response.getItemByIndex(i);
                var newElementType = first.Context.New<TSource>(newItem);
                result.Add(newElementType);
            }

            return result;
        }

        /// <summary>
        /// Unlocks the group with one request listing every ID, using the first item's type.
        /// </summary>
        private static void UnlockImpl<TSource>(this IList<TSource> items) where TSource : ItemContext
        {
            if (!items.Any())
            {
                return;
            }

            var itemIds = items.Select(item => item.ID).ToArray();

            var first = items.First();
            var item = first.Context.Innovator.newItem(first.Type, "unlock");
            item.setAttribute("idlist", string.Join(",", itemIds));
            ItemContext.AssertItem(item.apply());
        }

        /// <summary>
        /// Locks the group with one request listing every ID, using the first item's type.
        /// </summary>
        private static void LockImpl<TSource>(this IList<TSource> items) where TSource : ItemContext
        {
            if (!items.Any())
            {
                return;
            }

            var itemIds = items.Select(item => item.ID).ToArray();

            var first = items.First();
            var item = first.Context.Innovator.newItem(first.Type, "lock");
            item.setAttribute("idlist", string.Join(",", itemIds));
            ItemContext.AssertItem(item.apply());
        }

        /// <summary>
        /// Runs operationAction once per group, passing a new list. GroupBy keeps groups in the
        /// order their keys first appear and keeps members in input order, so requests go out one
        /// after another in that order.
        /// </summary>
        private static void InvokeActionByGroup<TKey, TSource>(this IList<TSource> items, Func<TSource, TKey> groupFunc, Action<IList<TSource>> operationAction) where TSource : ItemContext
        {
            foreach (var group in items.GroupBy(groupFunc, item => item))
            {
                operationAction.Invoke(group.ToList());
            }
        }
    }
}
