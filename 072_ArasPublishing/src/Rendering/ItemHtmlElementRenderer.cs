/*
 * Renders item elements as divs carrying the extra ArasItemElement class while dropping their own
 * inner content. Both the string path and the writer path produce no inner content for raw nodes;
 * schema nodes lose theirs only when they are ItemDocumentElement instances.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// <see cref="ItemHtmlElementRenderer"/> that converts <see cref="XmlElement"/>
    /// </summary>
    public class ItemHtmlElementRenderer : HtmlElementRenderer
    {
        private readonly string baseCssClass = "ArasItemElement";

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemHtmlElementRenderer"/> class.
        /// </summary>
        /// <param name="ownerDocumentRenderer">Renderer of the owner document</param>
        public ItemHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        protected override string GetClassString(XmlNode targetNode)
        {
            // For an element named item this gives "item ArasElement ArasItemElement".
            return base.GetClassString(targetNode) + " " + this.baseCssClass;
        }

        protected override string RenderInnerContent(XmlNode targetNode)
        {
            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        protected override string RenderChildsContent(XmlNode targetNode)
        {
            return "";
        }

        protected override void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
        }

        protected override void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Schema nodes of other types still get the base inner content.
            if (schemaNode != null && writer != null && !(schemaNode is ItemDocumentElement))
            {
                base.RenderInnerContent(schemaNode, writer);
            }
        }
    }
}
