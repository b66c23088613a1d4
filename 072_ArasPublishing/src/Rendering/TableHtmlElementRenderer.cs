/*
 * Renders tables as HTML table elements with a fixed CSS class and an optional colgroup. The
 * colgroup comes from a ColWidth attribute that holds percentages separated by '|'. That attribute
 * is read from the XmlNode itself, or from the schema node's origin. For schema nodes, the
 * MergeMatrix attribute is removed before attributes are written.
 */
using Aras.TDF.Base;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class TableHtmlElementRenderer : HtmlElementRenderer
    {
        #region Constants

        private readonly string baseCssClass = "ArasTableElement";
        /// <summary>
        /// Attribute read by RenderColumnGroup. Its value lists column widths as bare numbers; a
        /// percent sign is appended to each one.
        /// </summary>
        private readonly string columnWidthAttribute = "ColWidth";

        #endregion

        #region Constructors

        public TableHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        protected override string GetClassString(XmlNode targetNode)
        {
            return string.Concat(base.GetClassString(targetNode), " ", baseCssClass);
        }

        protected virtual void RenderColumnGroup(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode?.Attributes != null && writer != null)
            {
                XmlAttribute aw = targetNode.Attributes[columnWidthAttribute];
                if (aw != null)
                {
                    // A value of "30|70" writes two col elements, with widths "30%" and "70%".
                    string[] widths = aw.Value.Split('|');
                    writer.WriteStartElement("colgroup");
                    for (int i = 0; i < widths.Length; i++)
                    {
                        writer.WriteStartElement("col");
                        writer.WriteAttributeString("width", string.Concat(widths[i], "%"));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement("table");
                RenderAttributes(targetNode, writer);
                // The colgroup is written after the attributes, because attributes must come
                // before any child content of the open table element.
                RenderColumnGroup(targetNode, writer);
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("table");
                RenderAttributes(schemaNode, writer);
                RenderColumnGroup(schemaNode.Origin, writer);
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            (schemaNode as DocumentSchemaElement)?.RemoveAttribute("MergeMatrix");
            base.RenderAttributes(schemaNode, writer);
        }

        #endregion
    }
}
