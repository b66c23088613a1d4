/*
 * Maps an AML Body item's background settings to elements of an Item root for XmlSerializer.
 */
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class Body : Item
    {
        /// <summary>
        /// XmlSerializer calls this before reading elements, so each background element absent from
        /// the XML stays a NullableField flagged IsNull, not null.
        /// </summary>
        public Body() : base()
        {
            BGAttach = new NullableField { IsNull = true };
            BGColor = new NullableField { IsNull = true };
            BGImage = new NullableField { IsNull = true };
            BGRepeat = new NullableField { IsNull = true };
        }

        [XmlElement("bg_attach")]
        public NullableField BGAttach { get; set; }

        [XmlElement("bg_color")]
        public NullableField BGColor { get; set; }

        [XmlElement("bg_image")]
        public NullableField BGImage { get; set; }

        [XmlElement("bg_repeat")]
        public NullableField BGRepeat { get; set; }
    }
}
