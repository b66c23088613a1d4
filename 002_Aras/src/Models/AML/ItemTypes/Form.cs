/*
 * Holds the header properties of an AML Form item: related-item references, audit dates, revision
 * and lock state, stylesheet and size, mapped by XmlSerializer under the root Item. With no
 * constructor of its own, only the base presets apply and other references stay null until the XML
 * supplies them.
 */
using Models.AML.Fields;

using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class Form : Item
    {
        /// <summary>
        /// ConfigId refers back to a Form, so a nested config item is read with this same class.
        /// </summary>
        [XmlElement("config_id")]
        public ItemField<Form> ConfigId { get; set; }

        [XmlElement("created_by_id")]
        public ItemField<Item> CreatedById { get; set; }

        /// <summary>
        /// Element text must be an xs:dateTime; a missing element leaves DateTime.MinValue.
        /// </summary>
        [XmlElement("created_on")]
        public DateTime CreatedOn { get; set; }

        [XmlElement("current_state")]
        public ItemField<Item> CurrentState { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("generation")]
        public string Generation { get; set; }

        [XmlElement("height")]
        public string Height { get; set; }

        [XmlElement("is_current")]
        public bool IsCurrent { get; set; }

        [XmlElement("is_released")]
        public bool IsReleased { get; set; }

        [XmlElement("major_rev")]
        public string MajorRev { get; set; }

        [XmlElement("modified_by_id")]
        public ItemField<Item> ModifiedById { get; set; }

        [XmlElement("modified_on")]
        public DateTime ModifiedOn { get; set; }

        [XmlElement("new_version")]
        public string NewVersion { get; set; }

        [XmlElement("not_lockable")]
        public string NotLockable { get; set; }

        [XmlElement("permission_id")]
        public ItemField<Item> PermissionId { get; set; }

        [XmlElement("state")]
        public string State { get; set; }

        [XmlElement("stylesheet")]
        public string StyleSheet { get; set; }

        [XmlElement("width")]
        public string Width { get; set; }
    }
}
