/*
 * Writes a classification tree, together with its classes, their property definitions and its
 * allowed item types, as nested Item elements into an existing XML node. Serialize builds the tree
 * Item, and SerializeXClass and SerializeXTreeItemType fill its Relationships. Each class's own
 * properties go through SerializeXClassProperty, which nests the full definition built by
 * SerializeXProperty under related_id. Classes and properties are read through the injected cache.
 * Every property value passes through SetItemProperty, so empty values are written as null
 * properties.
 */
using System.Xml;
using Aras.Server.Core;

namespace Aras.Server.Services.Metadata
{
    // ReSharper disable once ClassNeverInstantiated.Global
    // instantiated in DI 
    internal class XTreeSerializer : IXTreeSerializer
    {
        // ReSharper disable InconsistentNaming
        private const string XClassificationTreeTypeId = "BE722B4824314594AA4AFC3CC9A18CCA";
        /// <summary>
        /// Like the constant above, these ids are written verbatim into the typeId attribute of
        /// Items of the matching type.
        /// </summary>
        private const string XClassificationTreeItemTypeTypeId = "7E3F5B16139B4CD0822E54C25E24EF26";

        private const string XClassTypeId = "903F54E4E13D41528A561CD01BAF31F6";
        private const string XClassXPropertyDefinitionTypeId = "530CECDD66045388585563E5BFCF59A2";
        private const string XPropertyDefinitionTypeId = "D8ABB7FA44534D19A638297CDA0DD323";
        // ReSharper restore InconsistentNaming
        
        private readonly ICacheXProperties _cacheXProperties;
        
        /// <param name="cache">Requires primed cache</param>
        public XTreeSerializer(ICacheXProperties cache)
        {
            _cacheXProperties = cache;
        }
        
        public void Serialize(XClassificationTreeInfo xTree, XmlNode targetNode)
        {
            // Elements are created from targetNode's OwnerDocument because AppendChild rejects
            // nodes made by another document.
            var xClassificationTreeNode = targetNode.OwnerDocument.CreateElement("Item");
            xClassificationTreeNode.SetAttribute("type", "xClassificationTree");
            xClassificationTreeNode.SetAttribute("typeId", XClassificationTreeTypeId);
            // The id is written both as an attribute and, below, as an id property element.
            xClassificationTreeNode.SetAttribute("id", xTree.Id);

            SetItemProperty(xClassificationTreeNode, "id", xTree.Id);
            SetItemProperty(xClassificationTreeNode, "name", xTree.Name);
            SetItemProperty(xClassificationTreeNode, "label", xTree.Label);
            SetItemProperty(xClassificationTreeNode, "classification_hierarchy", xTree.ClassificationHierarchy);
            SetItemProperty(xClassificationTreeNode, "item_number", xTree.ItemNumber);
            // Booleans are written as "1" or "0".
            SetItemProperty(xClassificationTreeNode, "select_only_leaf_class", xTree.SelectOnlyLeafClass ? "1" : "0");
            SetItemProperty(xClassificationTreeNode, "select_only_single_class", xTree.SelectOnlySingleClass ? "1" : "0");

            var xClasses = xTree.GetXClasses(_cacheXProperties);
            // A Relationships element is added only when there is at least one class or allowed
            // item type, so a tree with neither gets no Relationships child.
            if (xClasses.Count > 0 || xTree.AllowedItemTypes.Count > 0)
            {
                var relationshipsNode = targetNode.OwnerDocument.CreateElement("Relationships");
                // Classes are written before allowed item types, all as sibling Items in the same
                // Relationships element.
                foreach (var xClass in xClasses)
                {
                    SerializeXClass(relationshipsNode, xClass, targetNode);
                }
                
                foreach (var allowedItemType in xTree.AllowedItemTypes)
                {
                    SerializeXTreeItemType(xTree.Id, relationshipsNode, allowedItemType);
                }

                xClassificationTreeNode.AppendChild(relationshipsNode);
            }

            targetNode.AppendChild(xClassificationTreeNode);
        }
        
        private static void SerializeXTreeItemType(string treeId, XmlNode parentNode, XClassificationTreeItemType allowedItemType)
        {
            var xTreeItemTypeNode = parentNode.OwnerDocument.CreateElement("Item");
            xTreeItemTypeNode.SetAttribute("type", "xClassificationTree_ItemType");
            xTreeItemTypeNode.SetAttribute("typeId", XClassificationTreeItemTypeTypeId);
            xTreeItemTypeNode.SetAttribute("id", allowedItemType.Id);

            // source_id points back at the tree and related_id at the allowed item type, while the
            // Item's own id is that of the relationship entry.
            SetItemProperty(xTreeItemTypeNode, "source_id", treeId);
            SetItemProperty(xTreeItemTypeNode, "related_id", allowedItemType.ItemTypeId);
            
            parentNode.AppendChild(xTreeItemTypeNode);
        }
        
        private void SerializeXClass(XmlNode parentNode, XClassInfo xClass, XmlNode targetNode)
        {
            var xClassNode = parentNode.OwnerDocument.CreateElement("Item");
            xClassNode.SetAttribute("type", "xClass");
            xClassNode.SetAttribute("typeId", XClassTypeId);
            xClassNode.SetAttribute("id", xClass.Id);

            SetItemProperty(xClassNode, "id", xClass.Id);
            SetItemProperty(xClassNode, "ref_id", xClass.RefId);
            SetItemProperty(xClassNode, "name", xClass.Name);
            SetItemProperty(xClassNode, "label", xClass.Label);
            SetItemProperty(xClassNode, "xproperties_sort_order", xClass.XPropertiesSortOrder);
            SetItemProperty(xClassNode, "source_id", xClass.SourceId);

            // Only the class's own properties are taken, as GetOwnClassProperties returns them
            // from the cache.
            var xProperties = xClass.GetOwnClassProperties(_cacheXProperties);
            XmlNode xClassXPropertiesNode = null;
            foreach (var xProperty in xProperties)
            {
                // Relationships is created lazily on the first property, so a class with no own
                // properties gets no empty Relationships child.
                if (xClassXPropertiesNode == null)
                {
                    xClassXPropertiesNode = targetNode.OwnerDocument.CreateElement("Relationships");
                }
                
                // The relationship entry supplies the per-class label, default and flags, and its
                // XPropertyDefinitionInfo supplies the definition nested under related_id.
                SerializeXClassProperty(xClass.Id, xClassXPropertiesNode, xProperty, xProperty.XPropertyDefinitionInfo);
            }

            if (xClassXPropertiesNode != null)
            {
                xClassNode.AppendChild(xClassXPropertiesNode);
            }

            parentNode.AppendChild(xClassNode);
        }
        
        private static void SerializeXClassProperty(string classId, XmlNode parentNode, ClassAllowedXProperty classProperty, PropertyInfo xProperty)
        {
            var xClassXPropertyNode = parentNode.OwnerDocument.CreateElement("Item");
            xClassXPropertyNode.SetAttribute("type", "xClass_xPropertyDefinition");
            xClassXPropertyNode.SetAttribute("typeId", XClassXPropertyDefinitionTypeId);
            // The Item id is the relationship id, not the property definition id; the definition
            // keeps its own id inside related_id.
            xClassXPropertyNode.SetAttribute("id", classProperty.RelationshipId);

            SetItemProperty(xClassXPropertyNode, "id", classProperty.RelationshipId);
            SetItemProperty(xClassXPropertyNode, "source_id", classId);
            SetItemProperty(xClassXPropertyNode, "inactive", classProperty.IsInactive ? "1" : "0");
            SetItemProperty(xClassXPropertyNode, "label", classProperty.Label);
            SetItemProperty(xClassXPropertyNode, "default_value", classProperty.DefaultValue);
            SetItemProperty(xClassXPropertyNode, "readonly", classProperty.Readonly ? "1" : "0");
            SetItemProperty(xClassXPropertyNode, "is_required", classProperty.IsRequired ? "1" : "0");

            // related_id holds a complete nested xPropertyDefinition Item rather than a plain id
            // string.
            var xClassXPropertyRelatedNode = parentNode.OwnerDocument.CreateElement("related_id");
            SerializeXProperty(xClassXPropertyRelatedNode, xProperty);
            xClassXPropertyNode.AppendChild(xClassXPropertyRelatedNode);

            parentNode.AppendChild(xClassXPropertyNode);
        }

        private static void SerializeXProperty(XmlNode parentNode, PropertyInfo xProperty)
        {
            var xPropertyNode = parentNode.OwnerDocument.CreateElement("Item");
            xPropertyNode.SetAttribute("type", "xPropertyDefinition");
            xPropertyNode.SetAttribute("typeId", XPropertyDefinitionTypeId);
            xPropertyNode.SetAttribute("id", xProperty.Id);

            SetItemProperty(xPropertyNode, "id", xProperty.Id);
            SetItemProperty(xPropertyNode, "column_alignment", xProperty.ColumnAlignment);
            // Numeric fields are written through ToString, and data_type is converted to text by
            // DataTypesConverter.
            SetItemProperty(xPropertyNode, "column_width", xProperty.ColumnWidth.ToString());
            SetItemProperty(xPropertyNode, "data_source", xProperty.DataSource);
            SetItemProperty(xPropertyNode, "data_type", DataTypesConverter.InnDataTypesToString(xProperty.DataType));
            SetItemProperty(xPropertyNode, "default_value", xProperty.DefaultValue);
            SetItemProperty(xPropertyNode, "is_required", xProperty.IsRequired ? "1" : "0");
            SetItemProperty(xPropertyNode, "label", xProperty.Label);
            SetItemProperty(xPropertyNode, "name", xProperty.Name);
            SetItemProperty(xPropertyNode, "pattern", xProperty.Pattern);
            SetItemProperty(xPropertyNode, "prec", xProperty.Prec.ToString());
            SetItemProperty(xPropertyNode, "readonly", xProperty.Readonly ? "1" : "0");
            SetItemProperty(xPropertyNode, "scale", xProperty.Scale.ToString());
            SetItemProperty(xPropertyNode, "stored_length", xProperty.StoredLength.ToString());
            SetItemProperty(xPropertyNode, "private_permission_behavior", xProperty.PrivatePermissionBehavior);

            parentNode.AppendChild(xPropertyNode);
        }

        private static void SetItemProperty(XmlElement node, string name, string value)
        {
            // Null or empty values go to SetItemPropertyNull instead of becoming an empty element,
            // so callers need not check each value.
            if (string.IsNullOrEmpty(value))
            {
                XmlItem.SetItemPropertyNull(node, name, true);
            }
            else
            {
                XmlItem.SetItemProperty(node, name, value);
            }
        }
    }
}
