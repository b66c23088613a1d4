using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Aras.TDF.Base
{
    /// <summary>
    /// Tells the kind of a document element from the document's schema compiled with the aras
    /// schema: the "aras" prefix maps to the aras schema, the empty prefix to the document schema.
    /// </summary>
    public class XmlSchemaValidatorHelper
    {
        private readonly Dictionary<XmlQualifiedName, SchemaNodeDataTypes> _schemaTypesHash = new Dictionary<XmlQualifiedName, SchemaNodeDataTypes>();
        private readonly XmlSchemaSet _schemaSet = new XmlSchemaSet();
        private readonly XmlNamespaceManager _namespaceManager = new XmlNamespaceManager(new NameTable());

        /// <summary>
        /// Compiling throws an XmlSchemaException when the document schema does not fit the aras
        /// schema.
        /// </summary>
        public XmlSchemaValidatorHelper(XmlSchema defaultSchema, XmlSchema arasSchema)
        {
            _schemaSet.Add(arasSchema);
            _schemaSet.Add(defaultSchema);
            _schemaSet.Compile();
            _namespaceManager.AddNamespace("aras", arasSchema.TargetNamespace);
            _namespaceManager.AddNamespace(string.Empty, defaultSchema.TargetNamespace ?? string.Empty);
        }

        /// <summary>
        /// Splits "prefix:name"; a name without prefix is in the document schema's namespace.
        /// </summary>
        public XmlQualifiedName GetXmlQualifiedNameByNodeName(string nodeNameWithPrefix)
        {
            int idx = nodeNameWithPrefix.IndexOf(':');
            string prefix = idx < 0 ? string.Empty : nodeNameWithPrefix.Substring(0, idx);
            return new XmlQualifiedName(nodeNameWithPrefix.Substring(idx + 1), _namespaceManager.LookupNamespace(prefix));
        }

        /// <summary>
        /// The aras "block" element is a block; any other global element gets the kind of the
        /// aras type its type derives from. Names with no global element are Undefined.
        /// </summary>
        public SchemaNodeDataTypes GetXmlSchemaTypeByNodeName(XmlQualifiedName nodeName)
        {
            if (_schemaTypesHash.TryGetValue(nodeName, out SchemaNodeDataTypes nodeType))
            {
                return nodeType;
            }

            string arasNamespace = _namespaceManager.LookupNamespace("aras");
            if (_schemaSet.GlobalElements[nodeName] is XmlSchemaElement element)
            {
                if (nodeName.Namespace == arasNamespace && nodeName.Name == "block")
                {
                    nodeType |= SchemaNodeDataTypes.block;
                }

                for (XmlSchemaType type = element.ElementSchemaType; type != null; type = type.BaseXmlSchemaType)
                {
                    if (type.QualifiedName.Namespace == arasNamespace)
                    {
                        nodeType |= GetArasTypeKind(type.QualifiedName.Name);
                    }
                }
            }

            _schemaTypesHash.Add(nodeName, nodeType);
            return nodeType;
        }

        private static SchemaNodeDataTypes GetArasTypeKind(string typeName)
        {
            switch (typeName)
            {
                case "text": return SchemaNodeDataTypes.textElement;
                case "string": return SchemaNodeDataTypes.stringElement;
                case "list": return SchemaNodeDataTypes.listElement;
                case "listitemType": return SchemaNodeDataTypes.listItemElement;
                case "imageType": return SchemaNodeDataTypes.imageElement;
                case "itemType": return SchemaNodeDataTypes.itemElement;
                case "itemProperty": return SchemaNodeDataTypes.itemPropertyElement;
                case "table": return SchemaNodeDataTypes.tableElement;
                case "tr": return SchemaNodeDataTypes.tableRowElement;
                case "td": return SchemaNodeDataTypes.tableCellElement;
                default: return SchemaNodeDataTypes.Undefined;
            }
        }
    }
}
