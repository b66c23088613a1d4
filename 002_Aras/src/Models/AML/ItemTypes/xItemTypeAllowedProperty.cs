/*
 * Maps a relationship item whose related_id references an XPropertyDefinition. XmlType names the
 * XML type xItemTypeAllowedProperty while the root element stays Item.
 */
using System;
using Models.AML.Fields;
using System.Xml.Serialization;
namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    [XmlType("xItemTypeAllowedProperty")]
    public class XItemTypeAllowedProperty : Item
    {
        [XmlElement("related_id")]
        public ItemField<XPropertyDefinition> RelatedId { get; set; }
    }
}
