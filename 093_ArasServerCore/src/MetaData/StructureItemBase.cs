/*
 * Holds one node of an item tree and writes it as an AML Item element. When requested, the whole
 * subtree is written below it. Subclasses supply Create.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Aras.Server.Core
{
    /// <summary>
    /// One item of a structure tree (where-used, structure browser) with the items below it.
    /// </summary>
    public abstract class StructureItemBase
    {
        public string Id { get; set; }
        public string ConfigId { get; set; }
        public string MajorRev { get; set; }
        public string Generation { get; set; }
        public virtual string KeyedName { get; set; }
        public string ItemTypeName { get; set; }
        public string ItemTypeLabel { get; set; }
        public string Icon { get; set; }
        public bool Loaded { get; set; }
        public List<StructureItemBase> Nodes { get; } = new List<StructureItemBase>();

        public abstract StructureItemBase Create();

        /// <summary>
        /// The item as an AML &lt;Item&gt; element; with withNodes its nodes follow, nested, under
        /// &lt;relatedItems&gt;.
        /// </summary>
        public string ToString(bool withNodes)
        {
            // Each call builds a throwaway document, and only the element's markup is returned.
            var doc = new XmlDocument();
            return AppendTo(doc, withNodes).OuterXml;
        }

        public override string ToString() => ToString(false);

        private XmlElement AppendTo(XmlDocument doc, bool withNodes)
        {
            var node = doc.CreateElement("Item");
            node.SetAttribute("type", ItemTypeName);
            node.SetAttribute("id", Id);
            node.SetAttribute("icon", Icon);
            // The loaded attribute is written only when Loaded is true, never as "0".
            if (Loaded)
            {
                node.SetAttribute("loaded", "1");
            }

            // For ItemTypeName "Part", KeyedName "P-100", MajorRev "A" and Generation "3", this
            // gives "Part - P-100 - A.3". Null parts become empty text.
            node.SetAttribute("keyed_name", string.Format(CultureInfo.InvariantCulture, "{0} - {1} - {2}.{3}",
                ItemTypeName, KeyedName, MajorRev, Generation));
            // Recurses with withNodes true, so every level below nests under its parent's
            // relatedItems element. A node without children gets no relatedItems element.
            if (withNodes && Nodes.Count != 0)
            {
                var related = doc.CreateElement("relatedItems");
                node.AppendChild(related);
                foreach (var child in Nodes)
                {
                    related.AppendChild(child.AppendTo(doc, true));
                }
            }

            return node;
        }
    }
}
