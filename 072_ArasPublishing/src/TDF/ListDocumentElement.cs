/*
 * Schema elements for lists and their items. A list reports its ListType attribute, and an item
 * reaches its list through its parent.
 */
using System.Xml;

namespace Aras.TDF.Base
{
    /// <summary>
    /// A list; its "ListType" attribute, such as "ordered", names the kind of its items.
    /// </summary>
    public class ListDocumentElement : DocumentSchemaElement
    {
        public ListDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        public string ListType
        {
            get
            {
                string listType = GetAttribute("ListType");
                // A missing or empty attribute reads as "default".
                return string.IsNullOrEmpty(listType) ? "default" : listType;
            }
        }
    }

    public class ListItemDocumentElement : DocumentSchemaElement
    {
        public ListItemDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        /// <summary>
        /// Null when the parent is not a list element.
        /// </summary>
        public ListDocumentElement List => Parent as ListDocumentElement;
    }
}
