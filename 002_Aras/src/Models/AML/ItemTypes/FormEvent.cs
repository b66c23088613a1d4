/*
 * Links a form event name to the Method item run for it; sort_order is an int, so non-numeric text
 * fails deserialization.
 */
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class FormEvent : Item
    {
        [XmlElement("form_event")]
        public string Event { get; set; }

        [XmlElement("related_id")]
        public ItemField<Method> RelatedId { get; set; }

        [XmlElement("sort_order")]
        public int SortOrder { get; set; }
    }
}
