/*
 * Runs single-item server operations on an item wrapper. Most build a fresh request item from the
 * wrapper's Type and ID with the wanted action, apply it and pass the response to
 * ItemContext.AssertItem, leaving the wrapper's own item unchanged. Apply<T> instead sets the
 * action on the wrapper's own item and applies that item. Version chains steps: it builds a
 * version request, wraps it, lets the caller initialise it and then sends it through Apply<T>.
 */
using System;
using Aras.IOM;
using System.Diagnostics.CodeAnalysis;

namespace Aras.CMF.PublicAPI
{
    internal static class ItemContextOperations
    {
        /// <summary>
        /// Copies the item as new and builds TCopy by calling its constructor with the response
        /// Item; a TCopy without such a public constructor makes Activator throw
        /// MissingMethodException.
        /// </summary>
        public static TCopy ApplyCopy<TCopy>(this ItemContext itemContext)
            where TCopy : ItemContext
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            var item = itemContext.Context.Innovator.newItem(itemContext.Type, "copyAsNew");
            item.setID(itemContext.ID);
            var copyItem = item.apply();
            ItemContext.AssertItem(copyItem);

            return (TCopy) Activator.CreateInstance(typeof(TCopy), copyItem);
        }

        public static void Lock(this ItemContext itemContext)
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            var item = itemContext.Context.Innovator.newItem(itemContext.Type, "lock");
            item.setID(itemContext.ID);
            ItemContext.AssertItem(item.apply());
        }

        public static void Unlock(this ItemContext itemContext)
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            var item = itemContext.Context.Innovator.newItem(itemContext.Type, "unlock");
            item.setID(itemContext.ID);
            ItemContext.AssertItem(item.apply());
        }

        public static void Promote(this ItemContext itemContext, string nextStatus)
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            var item = itemContext.Context.Innovator.newItem(itemContext.Type);
            item.setID(itemContext.ID);
            ItemContext.AssertItem(item.promote(nextStatus, "PromoteItem Affected item"));
        }

        [SuppressMessage("Aras.Security", "IA1000:Improper escaping of Special Elements used in an AML Query", Justification = "Item loaded from another Item")]
        public static void Apply(this ItemContext itemContext, string action)
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            var item = itemContext.Context.Innovator.newItem();
            item.loadAML(itemContext.Item.node.OuterXml);
            item.setAction(action);
            item.setAttribute("doGetItem", "0");
            ItemContext.AssertItem(item.apply());
        }

        /// <summary>
        /// Updates only the listed properties with their in-memory values; a property the item
        /// lacks is sent as an empty string, and an empty list sends an update with no properties.
        /// </summary>
        public static void ApplyUpdate(this ItemContext itemContext, params string[] propertyNames)
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            if (propertyNames == null)
            {
                throw new ArgumentNullException("propertyNames");
            }

            var item = itemContext.Context.Innovator.newItem(itemContext.Type);
            item.setAction("update");
            item.setAttribute("doGetItem", "0");
            item.setAttribute("version", "0");

            item.setID(itemContext.ID);
            foreach (var propertyName in propertyNames)
            {
                item.setProperty(propertyName, itemContext.Item.getProperty(propertyName, string.Empty));
            }

            ItemContext.AssertItem(item.apply());
        }

        /// <summary>
        /// Unlike Apply, this changes the action on the wrapper's own item, sends that item and
        /// wraps the server response as a new T.
        /// </summary>
        public static T Apply<T>(this ItemContext itemContext, string action) where T : ItemContext, new()
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            itemContext.Item.setAction(action);
            var item = itemContext.Item.apply();
            ItemContext.AssertItem(item);

            return itemContext.Context.New<T>(item);
        }

        public static T Version<T>(this ItemContext itemContext) where T : ItemContext, new()
        {
            return itemContext.Version<T>((sourceItem, versionItem) => { });
        }

        /// <summary>
        /// initialize receives the source cast to T and the unsent version wrapper, so properties
        /// it sets go out with the version request; a source that is not a T makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static T Version<T>(this ItemContext itemContext, Action<T, T> initialize) where T : ItemContext, new()
        {
            if (itemContext == null)
            {
                throw new ArgumentNullException("itemContext");
            }

            if (initialize == null)
            {
                throw new ArgumentNullException("initialize");
            }

            var item = itemContext.Context.Innovator.newItem(itemContext.Type, "version");
            item.setID(itemContext.ID);
            var itemVersion = itemContext.Context.New<T>(item);
            initialize((T) itemContext, itemVersion);
            return itemVersion.Apply<T>("version");
        }

        /// <summary>
        /// Fetches the item sharing this config_id that is flagged is_current, and wraps the
        /// response as T.
        /// </summary>
        public static T GetLatestGeneration<T>(this T itemContext) where T : ItemContext, new()
        {
            var item = itemContext.Context.Innovator.newItem(itemContext.Type, "get");
            item.setProperty("config_id", itemContext.ConfigID);
            item.setProperty("is_current", MethodUtils.Bool2String(true));
            item = item.apply();
            ItemContext.AssertItem(item);
            return itemContext.Context.New<T>(item);
        }
    }
}
