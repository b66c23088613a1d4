/*
 * Holds an AML Method's code text, type, comments and the item allowed to run it; these references
 * are not preset, so absent elements leave them null.
 */
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class Method : Item
    {
        [XmlElement("comments")]
        public NullableField Comments { get; set; }

        [XmlElement("execution_allowed_to")]
        public ItemField<Item> ExecutionAllowedTo { get; set; }

        [XmlElement("method_code")]
        public string MethodCode { get; set; }

        [XmlElement("method_type")]
        public string MethodType { get; set; }
    }
}
