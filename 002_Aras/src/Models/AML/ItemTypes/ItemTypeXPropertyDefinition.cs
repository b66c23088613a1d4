/*
 * Links an ItemType to an XPropertyDefinition with an int sort order; XmlType renames the type to
 * ItemType_xPropertyDefinition while the root element stays Item.
 */
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    [XmlType("ItemType_xPropertyDefinition")]
    public class ItemTypeXPropertyDefinition : Item
    {
        [XmlElement("related_id")]
        public ItemField<XPropertyDefinition> RelatedId { get; set; }

        [XmlElement("sort_order")]
        public int SortOrder { get; set; }
    }
}
