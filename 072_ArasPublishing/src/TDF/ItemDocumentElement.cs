using System.Xml;
using Aras.IOM;

namespace Aras.TDF.Base
{
    /// <summary>
    /// An element that shows an item: its "type" and "itemId" attributes name the item, which the
    /// factory fetches once.
    /// </summary>
    public class ItemDocumentElement : DocumentSchemaElement
    {
        private readonly SchemaElementFactoryBase _factory;

        public ItemDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent, SchemaElementFactoryBase factory) : base(origin, schemaType, parent)
        {
            _factory = factory;
        }

        public string ItemType => GetAttribute("type");

        public Item Item => _factory.GetItem(ItemType, GetAttribute("itemId"));
    }

    /// <summary>
    /// An element that shows the property named by its "name" attribute of the item of the nearest
    /// item element above it.
    /// </summary>
    public class ItemPropertyDocumentElement : DocumentSchemaElement
    {
        private readonly SchemaElementFactoryBase _factory;

        public ItemPropertyDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent, SchemaElementFactoryBase factory) : base(origin, schemaType, parent)
        {
            _factory = factory;
        }

        public string PropertyName => GetAttribute("name");

        public ItemDocumentElement OwnerItem
        {
            get
            {
                DocumentSchemaElement element = Parent;
                while (element != null && !(element is ItemDocumentElement))
                {
                    element = element.Parent;
                }

                return (ItemDocumentElement)element;
            }
        }

        public string GetPropertyValue()
        {
            return OwnerItem?.Item?.getProperty(PropertyName);
        }

        public string GetPropertyAttributeValue(string attributeName)
        {
            return OwnerItem?.Item?.getPropertyAttribute(PropertyName, attributeName);
        }

        /// <summary>
        /// A field of the property's definition on its item type, such as data_type or pattern.
        /// </summary>
        public string GetPropertyInfo(string infoName)
        {
            ItemDocumentElement owner = OwnerItem;
            return owner == null ? null : _factory.GetPropertyInfo(owner.ItemType, PropertyName)?.getProperty(infoName);
        }
    }
}
