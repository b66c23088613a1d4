using Aras.CMF.PublicAPI.Aquiring;
using Aras.CMF.PublicAPI.Environment;
using Aras.IOM;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

#pragma warning disable 1591

namespace Aras.CMF.PublicAPI
{
    /// <summary>
    /// Base class for work with items.
    /// </summary>
    internal class ItemContext
    {
        /// <summary>
        /// Gets the object associated with this specific context.
        /// </summary>
        public ItemObjectContext Context { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="typeName"></param>
        public ItemContext(string typeName)
        {
            // Expected item type name that CheckItemType compares against when an item is bound.
            this.Type = typeName;
        }

        /// <summary>
        /// Connection to Aras Innovator DB, could be retrieved from Context programmatically.
        /// </summary>
        protected Innovator conn;

        /// <summary>
        /// Gets type name.
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Gets inner item object.
        /// </summary>
        public Item Item { get; private set; }

        /// <summary>
        /// Bind to specifed item.
        /// </summary>
        /// <param name="item">Item object.</param>
        public virtual void RebindRecursive(Item item)
        {
            // Null is rejected here with an explicit argument name, before the type check runs.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Validates before assigning, so a rejected item leaves the previous Item bound.
            this.RequireItemTypeRecursive(item);

            this.Item = item;
        }

        /// <summary>
        /// Assigns inner values.
        /// </summary>
        /// <param name="context">Context the object should be created in. Sets the <see cref="Context"/> property.</param>
        /// <param name="item">Item object. Sets the <see cref="Item"/> property.</param>
        public void Initialize(ItemObjectContext context, Item item)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Context and conn must be set before rebinding, because overrides such as
            // RelationshipType.GetItemType read Context lazily.
            this.Context = context;
            this.conn = context.Innovator;

            this.RebindRecursive(item);
        }

        /// <summary>
        /// Check type.
        /// </summary>
        /// <param name="item"></param>
        protected void RequireItemTypeRecursive(Item item)
        {
            if (!this.CheckItemType(item))
            {
                throw new ArgumentException("item should be " + this.Type);
            }
        }

        /// <summary>
        /// Checks that the item is item-like and has no type or the expected type.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected bool CheckItemType(Item item)
        {
            // An item with an empty type name is accepted as well, so untyped items can be
            // wrapped.
            return item != null && item.isItemLike && (item.getType() == "" || item.getType() == this.Type);
        }
    }
}

#pragma warning restore 1591
