/*
 * Lists AML item type names as they appear in XML, each tied by XmlEnum to its exact string, such
 * as FormEvent to "Form Event". No member has an explicit number, so ItemType is zero and is the
 * default, and the other values follow declaration order. Reordering changes the numbers but not
 * the serialized strings.
 */
using System.Xml.Serialization;

namespace Models.AML.Enums
{
    public enum ItemNodeType
    {
        [XmlEnum("ItemType")]      ItemType,
        [XmlEnum("Form")]          Form,
        [XmlEnum("Body")]          Body,
        [XmlEnum("Field")]         Field,
        [XmlEnum("Method")]        Method,
        /// <summary>
        /// The serialized text keeps the spaces that the code names drop.
        /// </summary>
        [XmlEnum("Form Event")]    FormEvent,
        [XmlEnum("Field Event")]   FieldEvent,
        [XmlEnum("Property")]      Property,
        [XmlEnum("Item Report")]   ItemReport,
        [XmlEnum("Report")]        Report,
        [XmlEnum("View")]          View,
        [XmlEnum("Identity")]      Identity,
        [XmlEnum("RelationshipType")] RelationshipType,
        [XmlEnum("Relationship View")] RelationshipView,
        [XmlEnum("Relationship Grid Event")] RelationshipGridEvent,
        [XmlEnum("Language")]      Language,
        [XmlEnum("ITPresentationConfiguration")] ITPresentationConfiguration,
        [XmlEnum("List")]          List,
        [XmlEnum("Value")]         Value,
        [XmlEnum("Item Action")]   ItemAction,
        [XmlEnum("Life Cycle State")] LifeCycleState,
        [XmlEnum("User")]          User,
        [XmlEnum("Permission")]    Permission,
        [XmlEnum("Grid Event")]    GridEvent,
        [XmlEnum("Client Event")]  ClientEvent,
        [XmlEnum("Filter Value")]  FilterValue,
        /// <summary>
        /// Serialized as "TOC View"; the code name uses TocView casing.
        /// </summary>
        [XmlEnum("TOC View")]      TocView,
        [XmlEnum("Morphae")]       Morphae,
        [XmlEnum("DiscussionTemplate")] DiscussionTemplate,
        [XmlEnum("xItemTypeAllowedProperty")] XItemTypeAllowedProperty,
        [XmlEnum("xPropertyDefinition")] XPropertyDefinition,
        /// <summary>
        /// The underscore stays in the string but is removed from the code name.
        /// </summary>
        [XmlEnum("ItemType_xPropertyDefinition")] ItemTypeXPropertyDefinition,
        [XmlEnum("Can Add")]       CanAdd
    }
}
