/*
 * Renders document text nodes as HTML span elements that hold their text. RenderElement handles
 * text nodes itself in order: preprocess, open span, write text, then close. Other schema nodes go
 * to the base renderer. The span carries only a class attribute, and it is closed with a full end
 * tag, so even empty text gives an explicit closing tag.
 */
using Aras.TDF.Base;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class TextHtmlNodeRenderer : HtmlElementRenderer
    {
        #region Constants

        private readonly string baseCssClass = "ArasTextNode";

        #endregion

        #region Constructors

        public TextHtmlNodeRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        protected override string GetClassString(XmlNode targetNode)
        {
            return string.Concat(base.GetClassString(targetNode), " ", baseCssClass);
        }

        public override void RenderElement(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Nothing is written when either argument is null.
            if (schemaNode == null || writer == null)
                return;

            DocumentTextNode textNode = schemaNode as DocumentTextNode;

            if (textNode != null)
            {
                PreprocessElement(schemaNode);
                RenderOpenTag(schemaNode, writer);
                RenderInnerContent(schemaNode, writer);
                RenderCloseTag(schemaNode, writer);
            }
            else
            {
                base.RenderElement(schemaNode, writer);
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("span");
                RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null)
            {
                // Only the class attribute is written; no other attributes of the node are
                // rendered.
                writer?.WriteAttributeString("class", GetClassString(schemaNode));
            }
        }

        protected override void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            DocumentTextNode textNode = schemaNode as DocumentTextNode;
            if (textNode != null && writer != null)
            {
                // WriteString escapes characters such as < and &, so the text is written as
                // literal text and never as markup.
                writer.WriteString(textNode.Text);
            }
        }

        protected override void RenderCloseTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                // WriteFullEndElement writes </span> even when no text was written, instead of a
                // self-closing <span />, which HTML parsers do not treat as closed.
                writer.WriteFullEndElement();
            }
        }

        #endregion
    }
}
