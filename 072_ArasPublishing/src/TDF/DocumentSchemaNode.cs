using System.Collections.Generic;
using System.Xml;

namespace Aras.TDF.Base
{
    /// <summary>
    /// A node of the document tree that the schema element factory builds over the document XML:
    /// the XML node it stands for, its kind by the schema, and its element and text children.
    /// </summary>
    public class DocumentSchemaNode
    {
        public DocumentSchemaNode(XmlNode origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent)
        {
            Origin = origin;
            SchemaType = schemaType;
            Parent = parent;
        }

        public XmlNode Origin { get; }

        public SchemaNodeDataTypes SchemaType { get; }

        public DocumentSchemaElement Parent { get; }

        public IList<DocumentSchemaNode> Childs { get; } = new List<DocumentSchemaNode>();
    }

    public class DocumentTextNode : DocumentSchemaNode
    {
        public DocumentTextNode(XmlNode origin, DocumentSchemaElement parent) : base(origin, SchemaNodeDataTypes.textNode, parent)
        {
        }

        public string Text => Origin.Value;
    }

    public class DocumentSchemaElement : DocumentSchemaNode
    {
        public DocumentSchemaElement(XmlElement origin, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent) : base(origin, schemaType, parent)
        {
        }

        /// <summary>
        /// An element marked aras:blocked="1" is left out of the output with all it holds.
        /// </summary>
        public bool IsBlocked => GetAttribute("aras:blocked") == "1";

        public string GetAttribute(string name)
        {
            return ((XmlElement)Origin).GetAttribute(name);
        }

        public void RemoveAttribute(string name)
        {
            ((XmlElement)Origin).RemoveAttribute(name);
        }
    }
}
