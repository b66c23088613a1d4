/*
 * Adds no members; it reuses every Item property under the root element Item.
 */
using System;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    [Serializable]
    [XmlRoot("Item")]
    public class CanAdd : Item
    {
        public CanAdd() : base() { }
    }
}
