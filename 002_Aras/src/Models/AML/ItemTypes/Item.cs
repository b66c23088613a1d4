/*
 * Base class for every AML item here: identity attributes, name, label, css, source reference and
 * child relationships, mapped by XmlSerializer under the root element Item.
 */
using Models.AML.Enums;
using Models.AML.Fields;

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class Item
    {
        public Item()
        {
            // Starts with an empty item list so relationships can be added without a null check;
            // these presets run before any derived constructor.
            Relationships = new Relationships<Item>() { Items = [] };
            Css = new NullableField { IsNull = true };
        }

        [XmlAttribute("type")]
        public ItemNodeType Type { get; set; }

        /// <summary>
        /// Checked only by DataAnnotations validation, not by XmlSerializer; null and empty pass,
        /// "Part_01" passes, "my-part" fails on the hyphen.
        /// </summary>
        [XmlAttribute("typeId")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'typeId' has invalid value")]
        public string TypeId { get; set; }

        [XmlAttribute("id")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'id' has invalid value")]
        public string Id { get; set; }

        [XmlElement("core")]
        public bool Core { get; set; }

        [XmlElement("name")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'name' has invalid value")]
        public string Name { get; set; }

        [XmlElement("keyed_name")]
        [RegularExpression("^[a-zA-Z0-9_]*$", ErrorMessage = "Property 'keyed_name' has invalid value")]
        public string KeyedName { get; set; }

        [XmlElement("css")]
        public NullableField Css { get; set; }

        [XmlElement("source_id")]
        public ItemField<Item> SourceId { get; set; }

        [XmlElement("label")]
        public LocalizeField Label { get; set; }

        [XmlElement("Relationships")]
        public Relationships<Item> Relationships { get; set; }

        /// <summary>
        /// With no XmlElement name it serializes as an IsNull element, and DefaultValue(false)
        /// makes XmlSerializer omit it whenever it is false.
        /// </summary>
        [DefaultValue(false)]
        public bool IsNull { get; set; }
    }
}
