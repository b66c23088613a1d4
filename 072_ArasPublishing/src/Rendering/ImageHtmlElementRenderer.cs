/*
 * Renders elements as img tags instead of divs. It reuses the attribute writing of
 * HtmlElementRenderer, so source attributes become img attributes and ArasImageElement is appended
 * to the class list.
 */
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// <see cref="ImageHtmlElementRenderer"/> that converts <see cref="XmlElement"/>
    /// </summary>
    public class ImageHtmlElementRenderer : HtmlElementRenderer
    {
        private readonly string baseCssClass = "ArasImageElement";

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageHtmlElementRenderer"/> class.
        /// </summary>
        /// <param name="ownerDocumentRenderer">Renderer of the owner document</param>
        public ImageHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        protected override string GetClassString(XmlNode targetNode)
        {
            // For a figure element this gives "figure ArasElement ArasImageElement".
            return base.GetClassString(targetNode) + " " + this.baseCssClass;
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                // The same attributes as for a div are written here, so the source attributes go
                // onto the img tag.
                writer.WriteStartElement("img");
                this.RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // WriteEndElement writes a self-closing <img/> when nothing was written inside,
                // which suits HTML's void img element.
                writer.WriteEndElement();
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (null != schemaNode && writer != null)
            {
                writer.WriteStartElement("img");
                this.RenderAttributes(schemaNode, writer);
            }
        }
    }
}
