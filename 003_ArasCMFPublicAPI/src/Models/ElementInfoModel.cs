/*
 * Holds one content element and its subtree of child elements, with their properties. It parses
 * two shapes of item. AML element items supply source_id and reference ids. API items supply
 * document_id and parent_element_id, and their properties and relationships are read per content
 * type metadata to a depth set by a levels attribute. ConvertIntoItem writes the model back as an
 * API-shaped item, nesting child elements as relationships.
 */
using Aras.IOM;
using Aras.Server.Core;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.CMF.PublicAPI.Models
{
    internal class ElementInfoModel
    {
        /// <summary>
        /// Set only by the constructor that takes it; without it, API parsing stops after the
        /// element's own fields.
        /// </summary>
        private readonly IContentTypeCache _metadataCache;
        public string DocumentId { get; set; }
        public string ElementType { get; set; }
        public string ElementId { get; set; }
        public string ParentId { get; set; }
        public string ParentReferenceId { get; set; }
        public string ReferenceId { get; set; }
        public string ElementSortOrder { get; set; }
        public string BoundElementId { get; set; }
        public string BoundElementConfigId { get; set; }
        public string TrackingMode { get; set; }
        public string ResolutionMode { get; set; }
        public List<PropertyInfoModel> Properties { get; set; }


        public Dictionary<string, string> BoundProperties { get; set; }
        public string DoGetItem { get; set; }
        public Item SourceItem { get; set; }

        #region constructors

        public ElementInfoModel()
        {
            BoundProperties = new Dictionary<string, string>();
            Properties = new List<PropertyInfoModel>();
            Relationships = new List<ElementInfoModel>();
        }

        public ElementInfoModel(string referenceId, string elementType)
            : this()
        {
            ReferenceId = referenceId;
            ElementType = elementType;
        }

        public List<ElementInfoModel> Relationships { get; set; }

        /// <summary>
        /// Children created during API parsing get this same cache, so the whole tree shares it.
        /// </summary>
        public ElementInfoModel(IContentTypeCache metadataCache)
        {
            _metadataCache = metadataCache;
            BoundProperties = new Dictionary<string, string>();
            Properties = new List<PropertyInfoModel>();
            Relationships = new List<ElementInfoModel>();
        }
        #endregion

        public void ParseFromAmlItem(Item sourceItem, ElementInfoModel elementInfo, ContentElementType elementMetaData)
        {
            // The XPath searches the whole source item for the element's type; nothing is parsed
            // unless exactly one match exists.
            var elementItem = sourceItem.getItemsByXPath("//Item[@type=\"" + elementInfo.ElementType + "\"]");
            if (elementItem.getItemCount() == 1)
            {
                elementItem = elementItem.getItemByIndex(0);
                ParseFromAmlItem(elementItem, elementInfo.ParentId);
                if (elementMetaData != null)
                {
                    // Properties are searched in the whole source item, not just the matched
                    // element.
                    ParseProperties(sourceItem, elementMetaData);
                }
            }
        }

        public void ParseFromAmlItem(Item elementItem, string parentId)
        {
            ElementId = elementItem.getAttribute("id");
            ElementType = elementItem.getAttribute("type");
            // AML items carry the document as source_id, whereas API items and ConvertIntoItem use
            // document_id.
            DocumentId = elementItem.getProperty("source_id");
            BoundElementId = elementItem.getProperty("bound_item_id");
            BoundElementConfigId = elementItem.getProperty("bound_item_config_id");
            TrackingMode = elementItem.getProperty("tracking_mode");
            ResolutionMode = elementItem.getProperty("resolution_mode");
            ElementSortOrder = elementItem.getProperty("sort_order");
            ParentReferenceId = elementItem.getProperty("parent_reference_id");
            ReferenceId = elementItem.getProperty("reference_id");
            // The parent id comes from the caller, not from the item.
            ParentId = parentId;
        }

        private void ParseProperties(Item sourceItem, ContentElementType elementMetaData)
        {
            Properties = new List<PropertyInfoModel>();
            foreach (var property in elementMetaData.ContentElementPropertyTypes)
            {
                Item propertyElement = sourceItem.getItemsByXPath("//Item[@type=\"" + property.Name + "\"]");
                if (propertyElement.getItemCount() == 1)
                {
                    PropertyInfoModel propertyInfo = new PropertyInfoModel();
                    propertyInfo.ParseFromAml(propertyElement.getItemByIndex(0));
                    Properties.Add(propertyInfo);
                }
            }
        }

        public Item ConvertIntoItem(IInnovatorContext innovator)
        {
            var res = innovator.newItem(ElementType);
            res.setAttribute("id", ElementId);
            SetProperties(res);
            res.setProperty("document_id", DocumentId);
            if (!string.IsNullOrEmpty(ParentReferenceId))
            {
                // The check is on ParentReferenceId, but the value written is ParentId.
                res.setProperty("parent_element_id", ParentId);
            }
            res.setProperty("sort_order", ElementSortOrder);
            if (!string.IsNullOrEmpty(BoundElementId))
            {
                res.setProperty("bound_item_id", BoundElementId);
                // The config id is written only together with a bound item id.
                res.setProperty("bound_item_config_id", BoundElementConfigId);
            }
            if (!string.IsNullOrEmpty(TrackingMode))
            {
                res.setProperty("tracking_mode", TrackingMode);
            }
            if (!string.IsNullOrEmpty(ResolutionMode))
            {
                res.setProperty("resolution_mode", ResolutionMode);
            }

            foreach (var child in Relationships)
            {
                // Recurses through every child, so the output mirrors the full Relationships tree.
                var childItem = child.ConvertIntoItem(innovator);
                res.addRelationship(childItem);
            }
            return res;
        }

        private void SetProperties(Item res)
        {
            foreach (var property in Properties)
            {
                if (!string.IsNullOrEmpty(property.Id))
                {
                    res.setPropertyAttribute(property.Name, "id", property.Id);
                }
                if (!string.IsNullOrEmpty(property.PermissionId))
                {
                    res.setPropertyAttribute(property.Name, "permission_id", property.PermissionId);
                }
                if (!string.IsNullOrEmpty(property.Style))
                {
                    res.setPropertyAttribute(property.Name, "style", property.Style);
                }

                // Access-denied properties get only the flag and no value; otherwise a null Value
                // is written as is_null rather than consulting IsNull.
                if (property.AccessDenied)
                {
                    res.setPropertyAttribute(property.Name, "access_denied", "1");
                }
                else
                {
                    if (property.Value != null)
                        res.setProperty(property.Name, property.Value);
                    else
                        res.setPropertyAttribute(property.Name, "is_null", "1");
                }
            }
        }

        public void ParseFromApiItem(Item item)
        {
            // Level -1 follows every relationship present in the item to any depth and adds no
            // empty placeholders.
            ParseFromApiItem(item, -1);
        }

        public void ParseFromApiItem(Item item, int currentLevel)
        {
            SourceItem = item;
            DocumentId = item.getProperty("document_id");
            ElementType = item.getAttribute("type");
            ElementId = item.getAttribute("id");
            ElementSortOrder = item.getProperty("sort_order");
            BoundElementId = item.getProperty("bound_item_id");
            ParentId = item.getProperty("parent_element_id");
            DoGetItem = item.getAttribute("doGetItem");
            var levels = item.getAttribute("levels");
            if (!string.IsNullOrEmpty(levels))
            {
                // An item's own levels attribute overrides the inherited level; non-numeric text
                // makes int.Parse throw FormatException.
                currentLevel = int.Parse(levels, CultureInfo.InvariantCulture);
            }
            if (_metadataCache == null)
            {
                return;
            }
            var contentTypeInfo = _metadataCache.GetContentTypeInfo(ElementType);
            if (contentTypeInfo == null)
            {
                // A type unknown to the metadata cache is rejected.
                throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Current action cannot be executed with type \"{0}\"", ElementType));
            }
            var contextElementType = contentTypeInfo.ContentElementTypes.FirstOrDefault(x => x.Name == ElementType);
            if (contextElementType == null)
            {
                // A known content type without a matching element type keeps only the basic
                // fields.
                return;
            }
            ParsePropertiesFromApiItem(item, contextElementType);
            ParseRelationships(item, currentLevel, contentTypeInfo, contextElementType);
        }

        private void ParseRelationships(Item item, int currentLevel, ContentTypeInfo contentTypeInfo, ContentElementType contextElementType)
        {
            // Level 0 reads no relationships; positive levels pass one less to children, and -1
            // passes -1.
            if (currentLevel != 0)
            {
                Item relatedItems = item.getRelationships();
                if (relatedItems != null && relatedItems.getItemCount() > 0)
                {
                    for (int i = 0; i < relatedItems.getItemCount(); i++)
                    {
                        var relatedItem = relatedItems.getItemByIndex(i);
                        var relatedElementInfo = new ElementInfoModel(_metadataCache);
                        relatedElementInfo.ParseFromApiItem(relatedItem, currentLevel > 0 ? currentLevel - 1 : -1);
                        Relationships.Add(relatedElementInfo);
                    }
                }
            }
            // With levels, child element types missing from the item get empty placeholders.
            // Example: levels 1 parses existing children at level 0 and adds placeholders without
            // grandchildren.
            if (currentLevel > 0)
            {
                foreach (var childElement in contentTypeInfo.ContentElementTypes.Where(x => x.ParentId == contextElementType.Id).ToList())
                {
                    if (Relationships.All(x => x.ElementType != childElement.Name))
                    {
                        var emptyChild = ParseEmptyElement(childElement, DocumentId, contentTypeInfo, currentLevel - 1);
                        Relationships.Add(emptyChild);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an element with only document id and type, and recurses through child element
        /// types until the level reaches 0.
        /// </summary>
        private ElementInfoModel ParseEmptyElement(ContentElementType contentElement, string documentId, ContentTypeInfo contentTypeInfo, int currentLevel)
        {
            var elementInfo = new ElementInfoModel(_metadataCache);
            elementInfo.DocumentId = documentId;
            elementInfo.ElementType = contentElement.Name;
            if (currentLevel > 0)
            {
                foreach (var childElement in contentTypeInfo.ContentElementTypes.Where(x => x.ParentId == contentElement.Id).ToList())
                {
                    ElementInfoModel emptyChild = ParseEmptyElement(childElement, documentId, contentTypeInfo, currentLevel - 1);
                    elementInfo.Relationships.Add(emptyChild);
                }
            }
            return elementInfo;
        }

        public void ParsePropertiesFromApiItem(Item item, ContentElementType elementMetaData)
        {
            Properties = new List<PropertyInfoModel>();
            foreach (var property in elementMetaData.ContentElementPropertyTypes)
            {
                // Property names with spaces are stored as child nodes with underscores; absent
                // nodes are skipped.
                var nodeName = property.Name.Replace(' ', '_');
                var amlNode = item.node.SelectSingleNode(nodeName);
                if (amlNode != null)
                {
                    PropertyInfoModel propertyInfo = new PropertyInfoModel();
                    propertyInfo.ParseFromApiNode(amlNode, property);
                    Properties.Add(propertyInfo);
                }
            }
        }
    }
}
