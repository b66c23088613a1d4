using Aras.IOM;
using Aras.Server.Core;
using System;
using System.Xml;

namespace Aras.CMF.PublicAPI.Models
{
    internal class PropertyInfoModel
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Id { get; set; }
        public string PermissionId { get; set; }
        public string Style { get; set; }
        public string Value { get; set; }
        public string ElementReferenceId { get; set; }
        public bool AccessDenied { get; set; }
        public bool IsNull { get; set; }
        public string Condition { get; set; }

        public void ParseFromAml(Item sourceItem)
        {
            TypeName = sourceItem.getAttribute("type");
            // Spaces become underscores so Name matches the node names used in API items.
            Name = TypeName.Replace(' ', '_');
            Id = sourceItem.getAttribute("id");
            PermissionId = sourceItem.getProperty("permission_id");
            Style = sourceItem.getProperty("cmf_style");
            Value = sourceItem.getProperty("value");
            ElementReferenceId = sourceItem.getProperty("element_reference_id");

            // Only the value property's is_null attribute sets IsNull; AccessDenied is never set
            // on this path.
            var isNull = sourceItem.getPropertyAttribute("value", "is_null");
            if(!string.IsNullOrEmpty(isNull) && string.Equals(isNull, "1", StringComparison.OrdinalIgnoreCase))
            {
                IsNull = true;
            }
        }

        public void ParseFromApiNode(XmlNode sourceItem, ContentElementPropertyType propertyMetadata)
        {
            TypeName = propertyMetadata.Name;
            // Name keeps the node name, while TypeName comes from the metadata.
            Name = sourceItem.Name;
            Id = GetAttributeValue(sourceItem, "id");
            PermissionId = GetAttributeValue(sourceItem, "permission_id");
            Style = GetAttributeValue(sourceItem, "style");

            if (sourceItem.Attributes["is_null"] != null && sourceItem.Attributes["is_null"].Value == "1")
            {
                IsNull = true;
            }
            if (sourceItem.Attributes["access_denied"] != null && sourceItem.Attributes["access_denied"].Value == "1")
            {
                AccessDenied = true;
            }
            Condition = GetAttributeValue(sourceItem, "condition");
            // Value is the node's full text content.
            Value = sourceItem.InnerText;
        }

        private static string GetAttributeValue(XmlNode sourceItem, string attributeName)
        {
            return sourceItem.Attributes[attributeName]?.Value;
        }

        /// <summary>
        /// Loads the style into the given item, so on success that item holds the parsed style.
        /// Load failures, errors, collections, a count other than one and any type other than
        /// cmf_Style (case-insensitive) all throw the invalid style exception.
        /// </summary>
        public static void CheckStyleFormat(Item cmfStyleItem, string inputStyle, string propertyName, IExceptionModule exceptionModule)
        {
            try
            {
                cmfStyleItem.loadAML("<AML>" + inputStyle + "</AML>");
            }
            catch (XmlException)
            {
                throw exceptionModule.GetInvalidStyleFormatException(propertyName);
            }
            if (!cmfStyleItem.isError() && !cmfStyleItem.isCollection() && cmfStyleItem.getItemCount() == 1)
            {
                var itemType = cmfStyleItem.node.GetAttribute("type");
                if (!"cmf_Style".Equals(itemType, StringComparison.OrdinalIgnoreCase))
                {
                    throw exceptionModule.GetInvalidStyleFormatException(propertyName);
                }
            }
            else
            {
                throw exceptionModule.GetInvalidStyleFormatException(propertyName);
            }
        }
    }
}
