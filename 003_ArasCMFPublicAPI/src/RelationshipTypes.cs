/*
 * Wraps three relationship items that hang off an ItemType: allowed permissions, Can Add entries
 * and client events. Each reads and writes stored properties on its underlying item, converting
 * flags through the "1"/"0" helpers, and reaches its parent ItemType through SourceID. ClientEvent
 * also turns its related item into a Method wrapper and caches it until a new method is assigned
 * or the object is rebuilt.
 */
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    /// <summary>Item type permission.</summary>
    internal class AllowedPermission : RelationshipItemContext<ItemType>
    {
        /// <summary>Constructor.</summary>
        public AllowedPermission() : base("Allowed Permission")
        {
        }

        /// <summary>Gets or sets if it's default permission.</summary>
        public bool IsDefault
        {
            // Throws if is_default is missing, because the empty default fails String2Bool.
            get { return Item.getProperty("is_default", string.Empty).String2Bool(); }
            set { Item.setProperty("is_default", value.Bool2String()); }
        }

        /// <summary>Gets or sets permission identification.</summary>
        public string RelatedId
        {
            // Returns the raw related_id string, or empty when absent; no permission item is
            // looked up here.
            get { return Item.getProperty("related_id", string.Empty); }
            set { Item.setProperty("related_id", value); }
        }

        /// <summary>Gets <see cref="ItemType"/> object.</summary>
        public ItemType SourceType
        {
            get { return SourceID; }
        }
    }

    /// <summary>Item type permission.</summary>
    internal class CanAdd : RelationshipItemContext<ItemType>
    {
        /// <summary>Constructor.</summary>
        public CanAdd() : base("Can Add")
        {
        }

        /// <summary>Gets or sets "Can add" status.</summary>
        public bool Enable
        {
            // Throws when can_add is absent or holds anything other than "1" or "0".
            get { return Item.getProperty("can_add", string.Empty).String2Bool(); }
            set { Item.setProperty("can_add", value.Bool2String()); }
        }

        /// <summary>Gets or sets Item Type related to.</summary>
        public string RelatedId
        {
            get { return Item.getProperty("related_id", string.Empty); }
            set { Item.setProperty("related_id", value); }
        }

        /// <summary>Gets <see cref="ItemType"/> object.</summary>
        public ItemType SourceType
        {
            get { return SourceID; }
        }
    }

    /// <summary>Client event.</summary>
    internal class ClientEvent : RelationshipItemContext<ItemType>
    {
        /// <summary>
        /// Caches the wrapper built from related_id and is cleared whenever Method is set.
        /// </summary>
        private Method _method;

        /// <summary>Gets or sets event name.</summary>
        public string Event
        {
            get { return Item.getProperty("client_event", string.Empty); }
            set { Item.setProperty("client_event", value); }
        }

        /// <summary>Gets function client identification.</summary>
        public string RelatedId
        {
            get { return Item.getProperty("related_id", string.Empty); }
            // Uses the same related_id property as Method, so setting either one changes what the
            // other reads.
            set { Item.setProperty("related_id", value); }
        }

        /// <summary>Gets the method.</summary>
        public Method Method
        {
            get { return _method ?? (_method = GetMethod()); }
            set
            {
                // Clearing the cache first makes the next get build a wrapper over the newly set
                // item instead of returning the old one.
                _method = null;
                Item.setPropertyItem("related_id", value.Item);
            }
        }

        private Method GetMethod()
        {
            var method = Item.getPropertyItem("related_id");
            // When related_id yields no item, Method is null, so callers must check it before
            // reading Name.
            return method != null ? Context.New<Method>(method) : null;
        }

        /// <summary>Constructor.</summary>
        public ClientEvent() : base("Client Event")
        {
        }
    }
}
