/*
 * Reads and writes the children of a Relationships element through IXmlSerializable. ReadXml walks
 * the child elements and hands each Item subtree to an XmlSerializer built for the class
 * GetItemClass picks, then casts the result to T. GetItemClass matches the type attribute against
 * the XmlEnum names on ItemNodeType's public static fields, then looks for a class named after the
 * matching field in Item's namespace and assembly. WriteXml writes each item with a serializer for
 * its runtime type and writes no wrapper element of its own.
 */
using Models.AML.Enums;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    /// <summary>
    /// The Relationships element of an item. Each child Item is read as the class its type
    /// attribute names (type="Language" gives a Language), or as T when no such class exists.
    /// </summary>
    [Serializable]
    public class Relationships<T> : IXmlSerializable where T : Item
    {
        public List<T> Items { get; set; }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            // Items is replaced on every read, so an empty element yields an empty list rather
            // than null.
            Items = [];
            if (reader.IsEmptyElement)
            {
                // A self-closing element has no end tag, so it is consumed here and ReadEndElement
                // is never reached.
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.LocalName == "Item")
                {
                    // ReadSubtree keeps the serializer inside this one Item element. The outer
                    // reader stays on that element's start tag, so the Skip below is what moves
                    // past it; Skip also steps over children that are not Item.
                    Items.Add((T)new XmlSerializer(GetItemClass(reader.GetAttribute("type"))).Deserialize(reader.ReadSubtree()));
                }

                reader.Skip();
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var item in Items ?? [])
            {
                new XmlSerializer(item.GetType()).Serialize(writer, item);
            }
        }

        private static Type GetItemClass(string typeName)
        {
            foreach (var field in typeof(ItemNodeType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetCustomAttribute<XmlEnumAttribute>()?.Name == typeName)
                {
                    var itemClass = typeof(Item).Assembly.GetType(typeof(Item).Namespace + "." + field.Name);
                    // A class that exists but does not derive from T also falls back to T, so the
                    // cast in ReadXml cannot fail on the chosen class.
                    return itemClass != null && typeof(T).IsAssignableFrom(itemClass) ? itemClass : typeof(T);
                }
            }

            return typeof(T);
        }
    }
}
