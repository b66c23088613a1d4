/*
 * Maps an Item element for a relationship type, extending ItemType with relationship settings. The
 * flags map to bool elements. Occurrence limits are NullableField so their is_null attribute is
 * kept, and related_id and relationship_id are item references.
 */
using System;
using System.Xml.Serialization;
using Models.AML.Fields;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot(ElementName = "Item")]
    public class RelationshipType : ItemType
    {
        [XmlElement("copy_permissions")]
        public bool CopyPermissions { get; set; }
        [XmlElement("create_related")]
        public bool CreateRelated { get; set; }
        [XmlElement("description")]
        public NullableField Description { get; set; }
        [XmlElement("grid_view")]
        public NullableField GridView { get; set; }
        [XmlElement("hide_in_all")]
        public bool HideInAll { get; set; }
        [XmlElement("inc_rel_key_name")]
        public bool IncRelKeyName { get; set; }
        [XmlElement("inc_related_key_name")]
        public bool IncRelatedKeyName { get; set; }
        [XmlElement("is_list_type")]
        public bool IsListType { get; set; }
        /// <summary>
        /// Using a NullableField instead of a number keeps an is_null value intact on a round trip.
        /// </summary>
        [XmlElement("max_occurs")]
        public NullableField MaxOccurs { get; set; }
        [XmlElement("min_occurs")]
        public NullableField MinOccurs { get; set; }
        [XmlElement("new_show_related")]
        public bool NewShowRelated { get; set; }
        [XmlElement("related_id")]
        public ItemField<Item> RelatedId { get; set; }
        [XmlElement("related_notnull")]
        public bool RelatedNotNull { get; set; }
        /// <summary>
        /// Text that is not an integer makes deserialization fail.
        /// </summary>
        [XmlElement("related_option")]
        public int RelatedOption { get; set; }
        [XmlElement("relationship_id")]
        public ItemField<Item> RelationshipId { get; set; }
    }
}
