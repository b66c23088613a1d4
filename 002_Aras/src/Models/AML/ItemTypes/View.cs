/*
 * Maps an Item element for a view. related_id references a Form, role is a generic item reference,
 * and sort_order is parsed as an int.
 */
using System;
using System.Xml.Serialization;
using Models.AML.Fields;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class View : Item
    {
        [XmlElement("display_priority")]
        public NullableField DisplayPriority { get; set; }
        [XmlElement("form_classification")]
        public NullableField FormClassification { get; set; }
        [XmlElement("related_id")]
        public ItemField<Form> RelatedId { get; set; }
        [XmlElement("role")]
        public ItemField<Item> Role { get; set; }
        [XmlElement("sort_order")]
        public int SortOrder { get; set; }
    }
}
