using Aras.Server.Core;
using System.Globalization;
using System.Linq;

namespace Aras.CMF.PublicAPI
{
    /// <summary>Content item type element binding.</summary>
    internal class DocumentElementBindingType : RelationshipItemContext<DocumentElementType>
    {
        private ItemType _referenceType;

        /// <summary>Gets or sets track mode.</summary>
        public TrackingMode TrackingMode
        {
            // Passing string.Empty as the none value makes Enum.Parse throw on an empty field, so
            // tracking_mode must always be set before it is read.
            get { return MethodUtils.GetEnumByValue<TrackingMode>(Item.getProperty("tracking_mode", string.Empty), string.Empty); }
            // The enum member name is stored verbatim, so renaming a member breaks values that are
            // already saved.
            set { Item.setProperty("tracking_mode", value.ToString()); }
        }

        /// <summary>Gets or sets synchronization direction.</summary>
        public SynchonizationDirection SynchonizationDirection
        {
            get { return MethodUtils.GetEnumByValue<SynchonizationDirection>(Item.getProperty("synchronization_direction", string.Empty), string.Empty); }
            set { Item.setProperty("synchronization_direction", value.ToString()); }
        }

        /// <summary>Gets or sets when to add a new row in a grid widget, if the document contains a bound element that is ready to be resolved, but was not resolved in the current context. <see cref="NewRowMode"/></summary>
        public NewRowMode NewRowMode
        {
            get { return MethodUtils.GetEnumByValue<NewRowMode>(Item.getProperty("new_row_mode", string.Empty), string.Empty); }
            set { Item.setProperty("new_row_mode", value.ToString()); }
        }

        /// <summary>Gets or sets whether an item needs to be referenced by the element.</summary>
        public bool ReferenceRequired
        {
            get { return Item.getProperty("reference_required", string.Empty).String2Bool(); }
            set { Item.setProperty("reference_required", value.Bool2String()); }
        }

        /// <summary>Gets or sets cascade delete behavior of the element's item.</summary>
        public ItemDeleteBehavior ItemDeleteBehavior
        {
            get { return MethodUtils.GetEnumByValue<ItemDeleteBehavior>(Item.getProperty("item_delete_behavior", string.Empty), string.Empty); }
            set { Item.setProperty("item_delete_behavior", value.ToString()); }
        }

        /// <summary>The type of item to which the element binds.</summary>
        public ItemType ReferenceType
        {
            // The reference type is cached after the first lookup. The setter and RebindRecursive
            // both clear the cache so a stale wrapper is never returned.
            get { return _referenceType ?? (_referenceType = GetReferenceType()); }
            set
            {
                _referenceType = null;
                Item.setPropertyItem("reference_type", value.Item);
            }
        }

        private ItemType GetReferenceType()
        {
            var item = Item.getPropertyItem("reference_type");
            return item == null ? null : Context.New<ItemType>(item);
        }

        /// <summary>Binded element.</summary>
        public DocumentElementType Element
        {
            get { return SourceID; }
        }

        /// <summary>Property bindings.</summary>
        public RelationshipItemCollection<DocumentElementPropertyBindingType, DocumentElementBindingType> Properties { get; private set; }

        /// <summary>Construct the relationship.</summary>
        public DocumentElementBindingType()
            : base("cmf_ElementBinding")
        {
            Properties = new RelationshipItemCollection<DocumentElementPropertyBindingType, DocumentElementBindingType>(this, "cmf_PropertyBinding");
        }

        /// <summary>Rebind items of <see cref="ItemContext"/> object recursively.</summary>
        /// <param name="item">The item to rebind.</param>
        public override void RebindRecursive(Aras.IOM.Item item)
        {
            base.RebindRecursive(item);
            Properties.RebindRecursive(item);
            // The cached reference type belongs to the old item, so it is dropped and read again
            // after the rebind.
            _referenceType = null;
        }

        /// <summary>Adds element binding to generated type.</summary>
        public void AddBinding()
        {
            // Adds the four binding columns to the generated type. Calling this twice queues
            // duplicate "add" properties with the same names.
            ItemType generatedType = Element.GeneratedType;
            generatedType.Properties.Add(Context.New<Property>("add", a =>
            {
                a.Name = "bound_item_id";
                a.Label = "Bound Item ID";
                a.DataType = "string";
                // 32 characters fits an id produced like MethodUtils.NewId, for example 32 hex
                // characters.
                a.StoredLength = 32;
                // All four columns share one required flag, which UpdateBinding relies on by
                // checking only the first of them.
                a.IsRequired = ReferenceRequired;
            }));
            generatedType.Properties.Add(Context.New<Property>("add", a =>
            {
                a.Name = "bound_item_config_id";
                a.Label = "Bound Item Configuration ID";
                a.DataType = "string";
                a.StoredLength = 32;
                a.IsRequired = ReferenceRequired;
            }));
            generatedType.Properties.Add(Context.New<Property>("add", a =>
            {
                a.Name = "tracking_mode";
                a.Label = "Tracking Mode";
                a.DataType = "list";
                a.DataSource = "6198581CB5374300A5EA2BF2F628C546";
                a.IsRequired = ReferenceRequired;
            }));
            generatedType.Properties.Add(Context.New<Property>("add", a =>
            {
                a.Name = "resolution_mode";
                a.Label = "Resolution Mode";
                a.DataType = "list";
                a.DataSource = "7F4942C965574C6D9D939FDA1C170F06";
                a.IsRequired = ReferenceRequired;
            }));
        }

        /// <summary>Updates element binding in generated type.</summary>
        public void UpdateBinding()
        {
            // First throws InvalidOperationException if AddBinding has not added these properties.
            Property property1 = Element.GeneratedType.Properties.First(p => p.Name == "bound_item_id");
            Property property2 = Element.GeneratedType.Properties.First(p => p.Name == "bound_item_config_id");
            Property property3 = Element.GeneratedType.Properties.First(p => p.Name == "tracking_mode");
            Property property4 = Element.GeneratedType.Properties.First(p => p.Name == "resolution_mode");
            // Only bound_item_id is compared. The other three columns are assumed to carry the
            // same required flag, as AddBinding sets them.
            if (property1.IsRequired != ReferenceRequired)
            {
                property1.IsRequired = property2.IsRequired = property3.IsRequired = property4.IsRequired = ReferenceRequired;
                // Each property is marked "edit" so that only changed properties are sent when the
                // type is saved.
                property1.Item.setAction("edit");
                property2.Item.setAction("edit");
                property3.Item.setAction("edit");
                property4.Item.setAction("edit");
            }
        }

        /// <summary>Removes element binding from the generated type.</summary>
        /// <param name="generatedType">The generated item type.</param>
        public static void RemoveBinding(ItemType generatedType)
        {
            generatedType.Properties.Delete(p => p.Name == "bound_item_id");
            generatedType.Properties.Delete(p => p.Name == "bound_item_config_id");
            generatedType.Properties.Delete(p => p.Name == "tracking_mode");
            generatedType.Properties.Delete(p => p.Name == "resolution_mode");
            // The type itself is marked "edit" so that the queued property deletions are applied
            // when it is saved.
            generatedType.Item.setAction("edit");
        }

        /// <summary>Converts the values of this instance to its equivalent string representation.</summary>
        /// <returns>A string representation of value of the current instance.</returns>
        public override string ToString()
        {
            // A missing reference type is formatted as an empty name, giving Element binding to
            // "".
            return string.Format(CultureInfo.InvariantCulture, "Element binding to \"{0}\".", ReferenceType != null ? ReferenceType.Name : null);
        }
    }

    /// <summary>Document element property binding type. The rule of such binding is to designate some property should be mapped to <see cref="ReferenceTypeProperty"/></summary>
    internal class DocumentElementPropertyBindingType : RelationshipItemContext<DocumentElementBindingType>
    {
        private Property _referenceTypeProperty;
        private DocumentElementPropertyType _property;

        /// <summary>Constructor.</summary>
        public DocumentElementPropertyBindingType()
            : base("cmf_PropertyBinding")
        { }

        /// <summary>Gets or sets read only flag.</summary>
        public bool ReadOnly
        {
            get { return Item.getProperty("read_only", string.Empty).String2Bool(); }
            set { Item.setProperty("read_only", value.Bool2String()); }
        }

        /// <summary>The property on the document's referenced item to which this property binds.</summary>
        public Property ReferenceTypeProperty
        {
            // The referenced property is loaded lazily and cached. The setter and rebind clear the
            // cache.
            get { return _referenceTypeProperty ?? (_referenceTypeProperty = GetReferenceTypeProperty()); }
            set
            {
                _referenceTypeProperty = null;
                Item.setPropertyItem("reference_type_property_id", value.Item);
            }
        }

        private Property GetReferenceTypeProperty()
        {
            var item = Item.getPropertyItem("reference_type_property_id");
            return item == null ? null : Context.New<Property>(item);
        }

        /// <summary>The element's property in the document content item type definition to which the reference type property binds.</summary>
        public DocumentElementPropertyType Property
        {
            get { return _property ?? (_property = GetProperty()); }
            set
            {
                _property = null;
                Item.setPropertyItem("property", value.Item);
            }
        }

        private DocumentElementPropertyType GetProperty()
        {
            var item = Item.getPropertyItem("property");
            return item == null ? null : Context.New<DocumentElementPropertyType>(item);
        }

        /// <summary>The element binding to which this property belongs.</summary>
        public DocumentElementBindingType ElementBinding
        {
            get { return SourceID; }
        }

        /// <summary>Rebind items of <see cref="ItemContext"/> object recursively.</summary>
        /// <param name="item">The item to rebind.</param>
        public override void RebindRecursive(Aras.IOM.Item item)
        {
            base.RebindRecursive(item);
            // Both cached wrappers belong to the previous item and would be stale after the
            // rebind.
            _referenceTypeProperty = null;
            _property = null;
        }

        /// <summary>Converts the values of this instance to its equivalent string representation.</summary>
        /// <returns>A string representation of value of the current instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Property binding to \"{0}\".", (Property != null ? Property.Name : null));
        }
    }
}
