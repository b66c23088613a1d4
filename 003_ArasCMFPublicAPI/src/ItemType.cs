using Aras.Server.Core;
using System;
using System.Linq;

namespace Aras.CMF.PublicAPI
{
    /// <summary>Item type definition.</summary>
    internal class ItemType : ItemContext
    {
        /// <summary>Thrown when the item type doesn't have cmf_OnShowContainer as its single OnShowItem event handler.</summary>
        public class ShowItemHandlerMismatchException : Exception
        {
            /// <summary>Initializes a new instance of the <see cref="ShowItemHandlerMismatchException"/> class.</summary>
            public ShowItemHandlerMismatchException() : base("Content Item Type must have method cmf_OnShowContainer as single OnShowItem event handler.")
            {
            }

            /// <summary>Initializes a new instance of the <see cref="ShowItemHandlerMismatchException"/> class.</summary>
            /// <param name="message">Exception message.</param>
            public ShowItemHandlerMismatchException(string message) : base(message)
            {
            }

            /// <summary>Initializes a new instance of the <see cref="ShowItemHandlerMismatchException"/> class.</summary>
            /// <param name="message">Exception message.</param>
            /// <param name="ex">Inner exception.</param>
            public ShowItemHandlerMismatchException(string message, Exception ex) : base(message, ex)
            {
            }
        }

        /// <summary>Gets or sets item type name.</summary>
        public string Name
        {
            get { return Item.getProperty("name", string.Empty); }
            set { Item.setProperty("name", value); }
        }

        /// <summary>Gets or sets item type label.</summary>
        public string Label
        {
            get { return Item.getProperty("label", string.Empty); }
            set { Item.setProperty("label", value); }
        }

        /// <summary>Gets or sets item type plural label.</summary>
        public string PluralLabel
        {
            get { return Item.getProperty("label_plural", string.Empty); }
            set { Item.setProperty("label_plural", value); }
        }

        /// <summary>Gets or sets whether source access is used.</summary>
        public bool UseSourceAccess
        {
            // Stored as "1" or "0", and an empty or missing value makes String2Bool throw instead
            // of reading as false.
            get { return Item.getProperty("use_src_access", string.Empty).String2Bool(); }
            set { Item.setProperty("use_src_access", value.Bool2String()); }
        }

        /// <summary>Gets or sets whether discovery is enforced.</summary>
        public bool EnforceDiscovery
        {
            get { return Item.getProperty("enforce_discovery", string.Empty).String2Bool(); }
            set { Item.setProperty("enforce_discovery", value.Bool2String()); }
        }

        /// <summary>Gets or sets whether the item type is a relationship.</summary>
        public bool IsRelationship
        {
            get { return Item.getProperty("is_relationship", string.Empty).String2Bool(); }
            set { Item.setProperty("is_relationship", value.Bool2String()); }
        }

        /// <summary>Properties of the item type.</summary>
        public RelationshipItemCollection<Property, ItemType> Properties { get; private set; }

        /// <summary>Relationship types of the item type.</summary>
        public RelationshipItemCollection<RelationshipType, ItemType> RelationshipTypes { get; private set; }

        /// <summary>Allowed permissions of the item type.</summary>
        public RelationshipItemCollection<AllowedPermission, ItemType> Permissions { get; private set; }

        /// <summary>"Can Add" relationships of the item type.</summary>
        public RelationshipItemCollection<CanAdd, ItemType> CanAdd { get; private set; }

        /// <summary>Item actions of the item type.</summary>
        public RelationshipItemCollection<ItemAction, ItemType> Actions { get; private set; }

        /// <summary>Gets or sets whether private permissions are allowed.</summary>
        public bool AllowPrivatePermission
        {
            get { return Item.getProperty("allow_private_permission", string.Empty).String2Bool(); }
            set { Item.setProperty("allow_private_permission", value.Bool2String()); }
        }

        /// <summary>Client events of the item type.</summary>
        public RelationshipItemCollection<ClientEvent, ItemType> ClientEvents { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="ItemType"/> class.</summary>
        public ItemType() : base("ItemType")
        {
            // Each string is the relationship item type name the collection reads and writes, so
            // it must match the server schema exactly.
            Properties = new RelationshipItemCollection<Property, ItemType>(this, "Property");
            RelationshipTypes = new RelationshipItemCollection<RelationshipType, ItemType>(this, "RelationshipType");
            Permissions = new RelationshipItemCollection<AllowedPermission, ItemType>(this, "Allowed Permission");
            CanAdd = new RelationshipItemCollection<CanAdd, ItemType>(this, "Can Add");
            ClientEvents = new RelationshipItemCollection<ClientEvent, ItemType>(this, "Client Event");
            Actions = new RelationshipItemCollection<ItemAction, ItemType>(this, "Item Action");
        }

        /// <summary>Rebind items of <see cref="ItemContext"/> object recursively.</summary>
        /// <param name="item">The item to rebind.</param>
        public override void RebindRecursive(Aras.IOM.Item item)
        {
            // The base item is rebound first and then each child collection, so each collection
            // rebinds against the new item.
            base.RebindRecursive(item);
            Properties.RebindRecursive(item);
            RelationshipTypes.RebindRecursive(item);
            Permissions.RebindRecursive(item);
            CanAdd.RebindRecursive(item);
            ClientEvents.RebindRecursive(item);
            Actions.RebindRecursive(item);
        }

        internal void CheckUpdateItemActions(ItemObjectContext context)
        {
            // An "update" item action is added only when no relationship already points at this
            // fixed id, so repeated calls never create duplicates.
            ItemAction updateAction = Actions
                .FirstOrDefault(a => (a.RelatedId == "AC5F2546AF2145158A28047A54577D0A"));
            if (updateAction == null)
            {
                // The relationship is queued with the "add" action and is written only when the
                // owning item type is applied.
                Actions.Add(context.New<ItemAction>("add", action =>
                {
                    action.RelatedId = "AC5F2546AF2145158A28047A54577D0A";
                }));
            }
        }

        internal void CheckUpdateClientEvents(ItemObjectContext context)
        {
            // This handler is managed only for the OnShowItem event, and every other client event
            // is left untouched.
            var showEvents = ClientEvents.Where(e => (e.Event == "OnShowItem")).ToList();
            // With no OnShowItem handler, cmf_OnShowContainer is attached by name through a "get",
            // so that method must already exist in the database.
            if (showEvents.Count == 0)
            {
                ClientEvents.Add(context.New<ClientEvent>("add", a =>
                    {
                        a.Event = "OnShowItem";
                        a.Method = context.New<Method>("get", __ => { __.Name = "cmf_OnShowContainer"; });
                    })
                );
            }
            else if (showEvents.Count > 1
                || showEvents[0].Method.Name != "cmf_OnShowContainer")
            {
                // Two or more OnShowItem handlers, or a single handler with any other method name,
                // is rejected and is never silently replaced.
                throw new ShowItemHandlerMismatchException();
            }
        }
    }
}
