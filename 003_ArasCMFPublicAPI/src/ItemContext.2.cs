/*
 * Wraps an Aras IOM Item for one fixed type name and exposes its common properties through typed
 * accessors. Every accessor reads or writes the wrapped Item, so Initialize or RebindRecursive
 * must run before any of them is used. Equality and hashing are both based on the item ID.
 */
using System;
using System.Xml.Serialization;
using Aras.IOM;
using aras = Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal abstract class ItemContext
    {
        private Item _pItem;

        protected ItemContext(string typeName)
        {
            Type = typeName;
        }

        internal void Initialize(ItemObjectContext context, Item item)
        {
            Context = context;
            Item = item;
        }

        internal ItemObjectContext Context { get; private set; }

        protected Innovator Innovator { get; private set; }

        [XmlIgnore]
        public Item Item
        {
            get
            {
                return _pItem;
            }

            // Assigning a new item also replaces the cached Innovator, so both come from the same
            // item. A null value is rejected and leaves the previous item unchanged.
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                Innovator = value.getInnovator();
                _pItem = value;
            }
        }
		
	    public string ID
        {
            get
            {
                return Item.getID();
            }

            set
            {
                Item.setID(value);
            }
        }

        public string Type { get; }

        public string State
        {
            get
            {
                // A missing property reads as an empty string here, whereas OwnedById and
                // CreatedById return null when the property is absent.
                return Item.getProperty("state", string.Empty);
            }
        }

        public string KeyedName
        {
            get
            {
                return Item.getProperty("keyed_name", string.Empty);
            }
        }

        public bool IsLocked
        {
            get
            {
                // Any nonzero lock status counts as locked. LockStatus returns the same raw value
                // cast to the server enum.
                return Item.getLockStatus() != 0;
            }
        }

        public aras.LockStatus LockStatus
        {
            get
            {
                return (aras.LockStatus)Item.getLockStatus();
            }
        }

        public string ConfigID
        {
            get
            {
                return Item.getProperty("config_id", string.Empty);
            }
        }

        public string OwnedById
        {
            get
            {
                return Item.getProperty("owned_by_id", null);
            }
            set
            {
                Item.setProperty("owned_by_id", value);
            }
        }

        public string CreatedById
        {
            get
            {
                return Item.getProperty("created_by_id", null);
            }
            set
            {
                Item.setProperty("created_by_id", value);
            }
        }

        /// <summary>
        /// The base version only swaps the wrapped item.
        /// </summary>
        public virtual void RebindRecursive(Item item)
        {
            Item = item;
        }

        /// <summary>
        /// Turns an error item returned by a server call into an exception. Items that are not
        /// errors pass through untouched.
        /// </summary>
        public static void AssertItem(Item item)
        {
            if (item.isError())
            {
                throw new aras.ItemErrorException(item);
            }
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode(StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj) => this == (ItemContext)obj;
        
        public static bool operator ==(ItemContext a, ItemContext b)
        {
            // Two null references compare equal, while null compared with a non-null context
            // compares unequal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            // The IDs are compared with ordinary ordinal string equality.
            return a.ID == b.ID;
        }

        public static bool operator !=(ItemContext a, ItemContext b) => !(a == b);
    }
}
