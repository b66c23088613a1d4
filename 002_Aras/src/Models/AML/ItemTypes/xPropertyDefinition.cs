/*
 * Maps a property-definition item whose constructor presets the data_source reference and marks
 * prec, scale and stored_length as is_null.
 */
using System;
using Models.AML.Fields;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class XPropertyDefinition : Item
    {
        public XPropertyDefinition()
            : base()
        {
            // XmlSerializer calls this parameterless constructor. Elements absent from the input
            // therefore keep these presets, and new instances serialize these fields instead of
            // omitting them.
            DataSource = new ItemField<Item>();
            Prec = new NullableField() { IsNull = true };
            Scale = new NullableField() { IsNull = true };
            StoredLength = new NullableField() { IsNull = true };
        }

        [XmlElement("data_source")]
        public ItemField<Item> DataSource { get; set; }

        [XmlElement("data_type")]
        public string DataType { get; set; }

        [XmlElement("prec")]
        public NullableField Prec { get; set; }

        [XmlElement("scale")]
        public NullableField Scale { get; set; }

        [XmlElement("stored_length")]
        public NullableField StoredLength { get; set; }
    }
}
