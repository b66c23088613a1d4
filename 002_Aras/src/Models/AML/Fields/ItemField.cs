/*
 * Defines the XML shape of a reference to another item. The keyed_name, type, name and
 * origPermission attributes become properties, the element's text becomes Value, and an optional
 * nested Item element is deserialized as T.
 */
using Models.AML.Enums;
using Models.AML.ItemTypes;
using System;
using System.Xml.Serialization;

namespace Models.AML.Fields
{
    [Serializable]
    public class ItemField<T> where T : Item
    {
        [XmlAttribute("keyed_name")]
        public string KeyedName { get; set; }
        [XmlAttribute("type")]
        public ItemNodeType NodeType { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("origPermission")]
        public string OrigPermission { get; set; }
        [XmlText]
        public string Value { get; set; }
        [XmlElement("Item")]
        public T Item { get; set; }
    }
}
