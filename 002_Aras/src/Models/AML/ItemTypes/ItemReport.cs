/*
 * Adds a sort_order kept as a string, so any text is accepted.
 */
using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class ItemReport : Item
    {
        [XmlElement("sort_order")]
        public string SortOrder { get; set; }
    }
}
