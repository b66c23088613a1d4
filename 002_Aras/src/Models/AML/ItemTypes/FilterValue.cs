/*
 * Extends Value with a filter string; the root element is still Item.
 */
using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class FilterValue : Value
    {
        [XmlElement("filter")]
        public string Filter { get; set; }
    }
}
