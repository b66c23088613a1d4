/*
 * Holds a language's code, collation, direction and suffix; with no presets, a missing direction
 * or suffix stays null and is omitted when serializing.
 */
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class Language : Item
    {
        [XmlElement("code")]
        public string Code { get; set; }

        [XmlElement("collation")]
        public string Collation { get; set; }

        [XmlElement("direction")]
        public NullableField Direction { get; set; }

        [XmlElement("suffix")]
        public NullableField Suffix { get; set; }
    }
}
