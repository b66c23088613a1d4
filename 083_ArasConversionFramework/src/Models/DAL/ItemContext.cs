/*
 * Base for the model classes, each of which wraps one IOM Item and reads or writes its properties
 * directly. Setting Item also captures that item's Innovator, which subclasses use to create items
 * and read the session time zone, so Item must be set before any of that. Apply sends a copy of
 * the item's AML with the given action and discards the reply, while Apply<T> sends the item
 * itself and wraps the reply in a new context. Both throw ItemErrorException on a server error.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Aras.ConversionFramework.Exceptions;
using Aras.IOM;

namespace Aras.ConversionFramework.Models.DAL
{
    public abstract class ItemContext
    {
        private Item _pItem;

        protected Innovator Innovator { get; private set; }

        [XmlIgnore]
        public Item Item
        {
            get => _pItem;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                Innovator = value.getInnovator();
                _pItem = value;
            }
        }

        public string ID { get => Item.getID(); set => Item.setID(value); }
        internal string Type { get => Item.getType(); }

        internal LockStatus GetLockStatus() => (LockStatus)Item.fetchLockStatus();

        internal string ConfigID { get => Item.getProperty("config_id", string.Empty); }

        internal void Apply(string action)
        {
            var newItem = Innovator.newItem();
            newItem.loadAML(Item.node.OuterXml);
            newItem.setAction(action);
            newItem.setAttribute("doGetItem", "0");
            AssertItem(newItem.apply());
        }

        internal T Apply<T>(string action) where T : ItemContext, new()
        {
            Item.setAction(action);
            var item = Item.apply();
            AssertItem(item);

            var context = new T();
            context.Item = item;
            return context;
        }

        internal static void AssertItem(Item item)
        {
            if (item.isError())
            {
                Trace.WriteLine(item.getErrorDetail());
                throw new ItemErrorException(item);
            }
        }
    }

    /// <summary>
    /// Related type for relationships that have no related item; constructing it always throws.
    /// </summary>
    class NoRelated : ItemContext
    {
        public NoRelated()
        {
            throw new InvalidOperationException($"{nameof(NoRelated)} relationship can't have related item");
        }
    }
}
