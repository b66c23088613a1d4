/*
 * Describes an AML ItemType definition: icons, versioning, paging, search and access flags, and
 * implementation settings, mapped by XmlSerializer under the root element Item. Its constructor
 * presets its five NullableField values as null. Its string values carry DataAnnotations rules
 * that only a validator call checks.
 */
using Models.AML.Fields;

using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class ItemType : Item
    {
        /// <summary>
        /// Presets run after the base constructor; an element absent from the XML leaves its field
        /// flagged IsNull rather than a null reference.
        /// </summary>
        public ItemType() : base()
        {
            ClassStructure = new NullableField { IsNull = true };
            DefaultPageSize = new NullableField { IsNull = true };
            HistoryTemplate = new NullableField { IsNull = true };
            ManualVersioning = new NullableField { IsNull = true };
            MaxRecords = new NullableField { IsNull = true };
        }

        [XmlElement("allow_private_permission")]
        public bool AllowPrivatePermission { get; set; }

        [XmlElement("auto_search")]
        public bool AutoSearch { get; set; }

        [XmlElement("class_structure")]
        public NullableField ClassStructure { get; set; }

        [XmlElement("default_page_size")]
        public NullableField DefaultPageSize { get; set; }

        [XmlElement("history_template")]
        public NullableField HistoryTemplate { get; set; }

        /// <summary>
        /// Only letters, digits and underscores pass validation, so a value with a space or hyphen
        /// fails; null or empty passes.
        /// </summary>
        [XmlElement("implementation_type")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'implementation_type' has invalid value")]
        public string ImplementationType { get; set; }

        [XmlElement("instance_data")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'instance_data' has invalid value")]
        public string InstanceData { get; set; }

        /// <summary>
        /// A missing bool element reads as false.
        /// </summary>
        [XmlElement("is_dependent")]
        public bool IsDependent { get; set; }

        [XmlElement("is_relationship")]
        public bool IsRelationship { get; set; }

        [XmlElement("is_versionable")]
        public bool IsVersionable { get; set; }

        /// <summary>
        /// UrlAttribute accepts null, otherwise requires an http, https or ftp scheme prefix, so a
        /// relative icon path fails validation.
        /// </summary>
        [XmlElement("large_icon")]
        [Url(ErrorMessage = "Property 'large_icon' has invalid value")]
        public string LargeIcon { get; set; }

        [XmlElement("manual_versioning")]
        public NullableField ManualVersioning { get; set; }

        [XmlElement("maxrecords")]
        public NullableField MaxRecords { get; set; }

        [XmlElement("open_icon")]
        [Url(ErrorMessage = "Property 'open_icon' has invalid value")]
        public string OpenIcon { get; set; }

        [XmlElement("show_parameters_tab")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'show_parameters_tab' has invalid value")]
        public string ShowParametersTab { get; set; }

        [XmlElement("structure_view")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'structure_view' has invalid value")]
        public string StructureView { get; set; }

        [XmlElement("use_src_access")]
        public bool UseSrcAccess { get; set; }
    }
}
