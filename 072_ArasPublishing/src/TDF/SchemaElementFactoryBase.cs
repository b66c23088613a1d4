/*
 * Builds typed document trees for one XML schema item. The constructor reads the schema item's
 * content and the embedded aras schema, and compiles them into a validator helper that maps
 * element names to schema kinds. ParseDocument walks the XML from the first element under
 * aras:content, and CreateElement picks the element class for each node's kind. Item and
 * item-property elements get this factory passed in, so they can use GetItem and GetPropertyInfo.
 * Those lookups cache every result, null included, so each item or property is fetched once per
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Schema;
using Aras.IOM;

namespace Aras.TDF.Base
{
    /// <summary>
    /// Builds the document tree for one XML schema: the schema item's content, compiled with the
    /// aras schema, tells the kind of each element. Items and property definitions that item
    /// elements show are fetched once and kept.
    /// </summary>
    public class SchemaElementFactoryBase
    {
        private readonly Innovator _innovator;
        /// <summary>
        /// Keyed "itemType/itemId".
        /// </summary>
        private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        /// <summary>
        /// Keyed "itemType/propertyName"; the value is null when the read failed.
        /// </summary>
        private readonly Dictionary<string, Item> _propertyInfos = new Dictionary<string, Item>();

        public SchemaElementFactoryBase(Innovator innovator, string schemaId)
        {
            _innovator = innovator;
            // A schema item that cannot be read throws right away, before anything else is built.
            Item schemaItem = innovator.getItemById("tp_XmlSchema", schemaId);
            if (schemaItem == null)
            {
                throw new InvalidOperationException("The XML schema " + schemaId + " cannot be read.");
            }

            // The aras schema is an embedded resource of this assembly; a missing content property
            // reads as an empty string.
            using (Stream arasSchema = typeof(SchemaElementFactoryBase).Assembly.GetManifestResourceStream("Aras.TDF.Base.Aras.xsd"))
            using (StringReader defaultSchema = new StringReader(schemaItem.getProperty("content", string.Empty)))
            {
                ValidationHelper = new XmlSchemaValidatorHelper(XmlSchema.Read(defaultSchema, null), XmlSchema.Read(arasSchema, null));
            }
        }

        public XmlSchemaValidatorHelper ValidationHelper { get; }

        /// <summary>
        /// The tree of the first element under aras:content, or null when there is none.
        /// </summary>
        public DocumentSchemaNode ParseDocument(XmlDocument document)
        {
            XmlNamespaceManager namespaceManager = DocumentationUtilities.CreateNamespaceManager(document);
            // Takes the first element child of aras:content; a document without a root element or
            // without content gives null.
            XmlElement root = document.DocumentElement?.SelectSingleNode("aras:content/*", namespaceManager) as XmlElement;
            return root == null ? null : CreateNode(root, null);
        }

        private DocumentSchemaNode CreateNode(XmlNode node, DocumentSchemaElement parent)
        {
            // Text nodes become leaf nodes and are not looked up in the schema.
            if (node.NodeType == XmlNodeType.Text)
            {
                return new DocumentTextNode(node, parent);
            }

            // The node's qualified name is resolved through the schemas, and its kind comes from
            // that name.
            SchemaNodeDataTypes schemaType = ValidationHelper.GetXmlSchemaTypeByNodeName(ValidationHelper.GetXmlQualifiedNameByNodeName(node.Name));
            DocumentSchemaElement element = CreateElement((XmlElement)node, schemaType, parent);
            foreach (XmlNode child in node.ChildNodes)
            {
                // Only element and text children are kept; comments, CDATA and whitespace nodes do
                // not become tree nodes.
                if (child.NodeType == XmlNodeType.Element || child.NodeType == XmlNodeType.Text)
                {
                    element.Childs.Add(CreateNode(child, element));
                }
            }

            return element;
        }

        /// <summary>
        /// Flags are tested in order and the first match wins, so an item flag outranks every other
        /// flag.
        /// </summary>
        protected virtual DocumentSchemaElement CreateElement(XmlElement node, SchemaNodeDataTypes schemaType, DocumentSchemaElement parent)
        {
            if (schemaType.HasFlag(SchemaNodeDataTypes.itemElement))
            {
                return new ItemDocumentElement(node, schemaType, parent, this);
            }
            if (schemaType.HasFlag(SchemaNodeDataTypes.itemPropertyElement))
            {
                return new ItemPropertyDocumentElement(node, schemaType, parent, this);
            }
            if (schemaType.HasFlag(SchemaNodeDataTypes.tableElement))
            {
                return new TableDocumentElement(node, schemaType, parent);
            }
            if (schemaType.HasFlag(SchemaNodeDataTypes.tableRowElement))
            {
                return new TableRowDocumentElement(node, schemaType, parent);
            }
            if (schemaType.HasFlag(SchemaNodeDataTypes.tableCellElement))
            {
                return new TableCellDocumentElement(node, schemaType, parent);
            }
            if (schemaType.HasFlag(SchemaNodeDataTypes.listElement))
            {
                return new ListDocumentElement(node, schemaType, parent);
            }
            if (schemaType.HasFlag(SchemaNodeDataTypes.listItemElement))
            {
                return new ListItemDocumentElement(node, schemaType, parent);
            }
            if (schemaType.HasFlag(SchemaNodeDataTypes.stringElement))
            {
                // A string element that has child elements gets the element-string variant; plain
                // text content gets the simple one.
                return node.SelectSingleNode("*") != null
                    ? new ElementStringDocumentElement(node, schemaType, parent)
                    : new StringDocumentElement(node, schemaType, parent);
            }

            return new DocumentSchemaElement(node, schemaType, parent);
        }

        internal Item GetItem(string itemType, string itemId)
        {
            string key = itemType + "/" + itemId;
            // A null result from getItemById is cached too, so a missing item is not read again.
            if (!_items.TryGetValue(key, out Item item))
            {
                item = _innovator.getItemById(itemType, itemId);
                _items.Add(key, item);
            }

            return item;
        }

        internal Item GetPropertyInfo(string itemType, string propertyName)
        {
            string key = itemType + "/" + propertyName;
            if (!_propertyInfos.TryGetValue(key, out Item property))
            {
                // Names are escaped with SecurityElement.Escape before they go into the AML, so
                // quotes and angle brackets cannot break the request.
                property = _innovator.applyAML(string.Format(CultureInfo.InvariantCulture,
                    "<AML><Item type='Property' action='get' select='data_type,pattern,data_source'><name>{0}</name><source_id><Item type='ItemType' action='get'><name>{1}</name></Item></source_id></Item></AML>",
                    SecurityElement.Escape(propertyName), SecurityElement.Escape(itemType)));
                // An error answer, including one that finds nothing, is stored as null.
                property = property.isError() ? null : property;
                _propertyInfos.Add(key, property);
            }

            return property;
        }
    }
}
