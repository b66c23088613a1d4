using System.Linq;
using System.Xml;

namespace Aras.TDF.Base
{
    /// <summary>
    /// A string element; one with a "link" attribute is a link to its "url".
    /// </summary>
    public class StringDocumentElement : DocumentSchemaElement
    {
        public StringDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        public bool IsLink => Origin.Attributes["link"] != null;

        public string Text => Origin.InnerText;
    }

    /// <summary>
    /// A string element that holds an element instead of text.
    /// </summary>
    public class ElementStringDocumentElement : DocumentSchemaElement
    {
        public ElementStringDocumentElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        public DocumentSchemaNode Element => Childs.FirstOrDefault(child => child is DocumentSchemaElement);
    }
}
