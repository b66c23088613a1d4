/*
 * Renders string elements as HTML span elements, or as a elements when they are links, and writes
 * their text. For an XmlNode, a link is marked by a link attribute, and its url attribute becomes
 * the href. For a string schema element, the IsLink flag decides, and the url and linktype
 * attributes are used in the same way. URLs whose scheme is javascript or vbscript get no href at
 * all. Element-string schema nodes render as a span, and their content is delegated to the
 * renderer the document renderer returns for the wrapped element.
 */
using Aras.TDF.Base;
using System.Text;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class StringHtmlElementRenderer : HtmlElementRenderer
    {
        #region Constants

        private readonly string baseCssClass = "ArasStringElement";
        private readonly string baseLinkCssClass = "ArasLinkStringElement";

        #endregion

        #region Constructors

        public StringHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods

        protected static bool IsLinkNode(XmlNode targetNode)
        {
            // Only the presence of the attribute matters; a link attribute with any value, even an
            // empty one, marks the node as a link.
            return targetNode?.Attributes["link"] != null;
        }

        /// <summary>
        /// Treats the characters before the first colon as the scheme, skipping whitespace and
        /// control characters and comparing in lower case. For example, " Java Script:x" reads as
        /// "javascript" and returns true. Scanning stops without a match at '/', '?' or '#', so
        /// "page.html?a=b:c" returns false.
        /// </summary>
        private static bool IsScriptUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            StringBuilder scheme = new StringBuilder();
            foreach (char c in url)
            {
                if (c == ':')
                {
                    string name = scheme.ToString().ToLowerInvariant();
                    return name == "javascript" || name == "vbscript";
                }
                if (c == '/' || c == '?' || c == '#')
                    break;
                if (!char.IsWhiteSpace(c) && !char.IsControl(c))
                    scheme.Append(c);
            }
            return false;
        }

        private static void WriteHref(XmlWriter writer, string url)
        {
            // When the URL is rejected, the a element is written with no href attribute.
            if (!IsScriptUrl(url))
                writer.WriteAttributeString("href", url);
        }

        protected override string GetClassString(XmlNode targetNode)
        {
            StringBuilder classStringBuilder = new StringBuilder();
            classStringBuilder.Append(base.GetClassString(targetNode))
                .Append(' ')
                .Append(baseCssClass);

            // The link class is appended only for link nodes, after the base and string classes.
            if (IsLinkNode(targetNode))
                classStringBuilder.Append(' ').Append(baseLinkCssClass);

            return classStringBuilder.ToString();
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement(IsLinkNode(targetNode) ? "a" : "span");
                RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderAttributes(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                if (IsLinkNode(targetNode))
                {
                    XmlAttribute urlAttribute = targetNode.Attributes["url"];
                    // The url attribute is removed from the source node after the href is written.
                    // This happens before the base attribute pass runs, and it changes the node
                    // itself.
                    WriteHref(writer, urlAttribute.Value);
                    targetNode.Attributes.Remove(urlAttribute);
                }

                base.RenderAttributes(targetNode, writer);
            }
        }

        /// <summary>
        /// Writes nothing here; the text is written by the child content rendering instead.
        /// </summary>
        protected override void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
        }

        protected override void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.HasChildNodes)
            {
                foreach (XmlNode child in targetNode.ChildNodes)
                {
                    // Only direct text children are written. Child elements, CDATA and whitespace
                    // nodes are skipped.
                    if (child.NodeType == XmlNodeType.Text)
                        writer.WriteString(child.Value);
                }
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                StringDocumentElement stringElement = schemaNode as StringDocumentElement;
                if (stringElement != null)
                {
                    writer.WriteStartElement(stringElement.IsLink ? "a" : "span");
                    RenderAttributes(stringElement, writer);
                }
                else
                {
                    ElementStringDocumentElement elementStringDocumentElement = schemaNode as ElementStringDocumentElement;
                    if (elementStringDocumentElement != null)
                    {
                        writer.WriteStartElement("span");
                        RenderAttributes(elementStringDocumentElement, writer);
                    }
                    else
                    {
                        // A schema node of neither string kind falls back to the XmlNode open tag
                        // for its origin node.
                        RenderOpenTag(schemaNode.Origin, writer);
                    }
                }
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                StringDocumentElement stringElement = schemaNode as StringDocumentElement;
                if (stringElement != null && stringElement.IsLink)
                {
                    WriteHref(writer, stringElement.GetAttribute("url"));
                    // The url and linktype attributes are removed from the schema element before
                    // the base attribute pass runs.
                    stringElement.RemoveAttribute("url");
                    stringElement.RemoveAttribute("linktype");
                }

                base.RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                StringDocumentElement stringElement = schemaNode as StringDocumentElement;
                if (stringElement != null)
                {
                    writer.WriteString(stringElement.Text);
                }
                else
                {
                    ElementStringDocumentElement elementStringDocumentElement = schemaNode as ElementStringDocumentElement;
                    // The wrapped element is rendered inside the span by the renderer the document
                    // renderer returns for it. If that renderer is not an HTML renderer, the span
                    // stays empty.
                    if (elementStringDocumentElement != null)
                    {
                        (documentRenderer.GetElementRenderer(elementStringDocumentElement.Element) as HtmlElementRenderer)?.RenderElement(elementStringDocumentElement.Element, writer);
                    }
                }
            }
        }

        #endregion
    }
}
