/*
 * The property is named ValueField because C# forbids a member named like its enclosing type; it
 * still maps to the "value" element.
 */
using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class Value : Item
    {
        [XmlElement("sort_order")]
        public string SortOrder { get; set; }
        [XmlElement("value")]
        public string ValueField { get; set; }
        [XmlElement("inactive")]
        public bool Inactive { get; set; }
    }
}
