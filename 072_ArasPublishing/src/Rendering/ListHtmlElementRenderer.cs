/*
 * Renders a list element as an HTML ul element and appends a fixed list CSS class to the base
 * class string. Both the XmlNode and schema node paths open a ul and then write attributes
 * straight away. For XmlNodes, the closing tag is written only when the node is an element.
 */
using Aras.TDF.Base;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class ListHtmlElementRenderer : HtmlElementRenderer
    {
        #region Constants

        private readonly string baseCssClass = "ArasListElement";

        #endregion

        #region Constructors

        public ListHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        protected override string GetClassString(XmlNode targetNode)
        {
            return string.Concat(base.GetClassString(targetNode), " ", baseCssClass);
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement("ul");
                // Attributes are written immediately after WriteStartElement, because XmlWriter
                // accepts attributes only before any content of the open element.
                RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            // Non-element nodes get no end tag, matching a start tag that would not have produced
            // a ul element.
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                writer.WriteEndElement();
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("ul");
                RenderAttributes(schemaNode, writer);
            }
        }

        #endregion
    }
}
