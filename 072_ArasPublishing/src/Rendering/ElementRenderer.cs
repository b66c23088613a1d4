/*
 * Renders an XML node to plain text by joining an open tag, the node's own text, its children and
 * a close tag, each produced by a virtual method that subclasses override. An element contributes
 * its local name and a colon, a text node contributes its value, and every node ends with CRLF.
 * Element and text children go to whichever renderer the owning DocumentRenderer picks, so the
 * output recurses through the tree.
 */
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// Base <see cref="ElementRenderer"/> that converts <see cref="XmlElement"/> 
    /// </summary>
    public class ElementRenderer
    {
        /// <summary>
        /// Written as the close tag of every node, text nodes included.
        /// </summary>
        private const string NewLine = "\r\n";

        /// <summary>
        /// Document renderer. 
        /// </summary>
        protected DocumentRenderer documentRenderer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementRenderer"/> class.
        /// </summary>
        /// <param name="ownerDocumentRenderer">Renderer of the owner document</param>
        public ElementRenderer(DocumentRenderer ownerDocumentRenderer)
        {
            this.documentRenderer = ownerDocumentRenderer;
        }
        /// <summary>
        /// Render the element node.
        /// </summary>
        /// <param name="targetNode">The element node to computing.</param>
        [ExcludeFromCodeCoverage]
        public virtual string RenderElement(XmlNode targetNode)
        {
            // With the base renderer throughout, <a>hi<b/></a> gives "a:" then "hi\r\n" for the
            // text, "b:\r\n" for b and a final "\r\n", so the result is "a:hi\r\nb:\r\n\r\n".
            StringBuilder builder = new StringBuilder();
            builder.Append(this.RenderOpenTag(targetNode));
            builder.Append(this.RenderInnerContent(targetNode));
            builder.Append(this.RenderChildsContent(targetNode));
            builder.Append(this.RenderCloseTag(targetNode));
            return builder.ToString();
        }
        [ExcludeFromCodeCoverage]
        protected virtual string RenderOpenTag(XmlNode targetNode)
        {
            // Only elements produce a tag; null and non-element nodes give an empty string.
            return targetNode == null || targetNode.NodeType != XmlNodeType.Element ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0}:", targetNode.LocalName);
        }

        [ExcludeFromCodeCoverage]
        protected virtual string RenderInnerContent(XmlNode targetNode)
        {
            // Only text nodes give their value here; an element's text comes out through its text
            // children.
            return targetNode == null || targetNode.NodeType != XmlNodeType.Text ? string.Empty : targetNode.Value;
        }

        [ExcludeFromCodeCoverage]
        protected virtual string RenderAttributes(XmlNode targetNode)
        {
            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        protected virtual string RenderChildsContent(XmlNode targetNode)
        {
            if (targetNode != null && targetNode.HasChildNodes)
            {
                StringBuilder builder = new StringBuilder();
                foreach (XmlNode childNode in targetNode.ChildNodes)
                {
                    // Comments, whitespace, CDATA and processing instructions are skipped, along
                    // with every node type other than element and text.
                    if (childNode.NodeType == XmlNodeType.Element || childNode.NodeType == XmlNodeType.Text)
                    {
                        // The owning document renderer picks the renderer for each child, so
                        // children can come out in a different form from their parent.
                        var childRenderer = this.documentRenderer.GetElementRenderer(childNode);
                        builder.Append(childRenderer.RenderElement(childNode));
                    }
                }
                return builder.ToString();
            }
            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        protected virtual string RenderCloseTag(XmlNode targetNode)
        {
            return NewLine;
        }
    }
}
