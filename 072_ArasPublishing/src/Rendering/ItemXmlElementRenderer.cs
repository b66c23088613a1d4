/*
 * Renders an item element as an XML element that carries only its local name and no content. The
 * string overloads return just an open tag and empty content. The writer overloads start an
 * element by local name and write nothing inside it. For schema nodes, inner content is suppressed
 * only when the node is an item element; other schema nodes still go through the base inner
 * rendering.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class ItemXmlElementRenderer : XmlElementRenderer
    {
        #region Constructors

        public ItemXmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        protected override string RenderOpenTag(XmlNode targetNode)
        {
            // Non-element nodes, such as text or comments, yield an empty string. An element whose
            // local name is Part yields "<Part>", with no attributes and no namespace prefix.
            return targetNode == null || targetNode.NodeType != XmlNodeType.Element
                ? string.Empty 
                : string.Format(CultureInfo.InvariantCulture, "<{0}>", targetNode.LocalName);
        }

        protected override string RenderInnerContent(XmlNode targetNode)
        {
            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        protected override string RenderChildsContent(XmlNode targetNode)
        {
            return string.Empty;
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null)
            {
                // Only the local name is used, and no attributes are written on the started
                // element.
                writer?.WriteStartElement(targetNode.LocalName);
            }
        }

        protected override void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
        }

        [ExcludeFromCodeCoverage]
        protected override void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {
        }

        protected override void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Item elements write nothing inside their tag. Any other schema node keeps the base
            // inner content.
            if (schemaNode != null && writer != null && !(schemaNode is ItemDocumentElement))
            {
                base.RenderInnerContent(schemaNode, writer);
            }
        }

        #endregion
    }
}
