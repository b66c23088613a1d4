/*
 * Writes XML to an XmlWriter, either from an XmlNode tree or from a DocumentSchemaNode tree whose
 * nodes each wrap an XmlNode in Origin. Both RenderElement overloads run the same fixed sequence:
 * preprocess, open tag, inner text, children, close tag. That order ensures each WriteStartElement
 * is matched by WriteEndElement before the next sibling starts. Children are dispatched through
 * the shared documentRenderer, which picks a renderer for each child, so other renderers it
 * returns can handle parts of the tree. The string-returning tag methods only build tag text and
 * write nothing to the writer.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// The inherited documentRenderer supplies both the namespace manager and the per-child
    /// renderer lookup used while recursing.
    /// </summary>
    public class XmlElementRenderer : ElementRenderer
    {
        public XmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        /// <summary>
        /// Schema nodes are preprocessed through their Origin node, so both trees get the same
        /// attribute handling.
        /// </summary>
        protected virtual void PreprocessElement(DocumentSchemaNode schemaNode)
        {
            if (schemaNode != null)
            {
                PreprocessElement(schemaNode.Origin);
            }
        }

        /// <summary>
        /// This runs before the open tag is written, so any attributes the utility removes for the
        /// prefix aras are already gone when RenderAttributes iterates the node.
        /// </summary>
        protected virtual void PreprocessElement(XmlNode targetNode)
        {
            DocumentationUtilities.RemoveNodeAttributesByPrefix(targetNode, "aras", documentRenderer.NamespaceManager);
        }

        protected override string RenderOpenTag(XmlNode targetNode)
        {
            if ((targetNode != null) && (targetNode.NodeType == XmlNodeType.Element))
            {
                // Because RenderAttributes returns an empty string, an element named para yields
                // "<para >", with a space before the closing bracket.
                return string.Format(CultureInfo.InvariantCulture, "<{0} {1}>", targetNode.LocalName, RenderAttributes(targetNode));
            }

            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        protected override string RenderAttributes(XmlNode targetNode)
        {
            return string.Empty;
        }

        protected override string RenderCloseTag(XmlNode targetNode)
        {
            // Text and other non-element nodes get no closing tag, while an element named para
            // yields "</para>".
            if ((targetNode == null) || (targetNode.NodeType != XmlNodeType.Element))
            {
                return string.Empty;
            }

            return string.Format(CultureInfo.InvariantCulture, "</{0}>", targetNode.LocalName);
        }

        public virtual void RenderElement(XmlNode targetNode, XmlWriter writer)
        {
            if ((targetNode != null) && (writer != null))
            {
                // Preprocessing must come before the open tag because attributes are read as they
                // stand at that moment. Each of the four calls checks the node type itself, so for
                // a text node only RenderInnerContent writes anything.
                PreprocessElement(targetNode);

                RenderOpenTag(targetNode, writer);
                RenderInnerContent(targetNode, writer);
                RenderChildsContent(targetNode, writer);
                RenderCloseTag(targetNode, writer);
            }
        }

        protected virtual void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if ((targetNode != null) && (writer != null) && (targetNode.NodeType == XmlNodeType.Element))
            {
                // Only the document's root element is written in the namespace manager's default
                // namespace. Other elements pass no namespace, so the writer gives them the
                // default namespace already in scope, normally the one inherited from the root.
                if (targetNode == targetNode.OwnerDocument.DocumentElement)
                {
                    writer.WriteStartElement(targetNode.LocalName, documentRenderer.NamespaceManager.DefaultNamespace);
                }
                else
                {
                    writer.WriteStartElement(targetNode.LocalName);
                }

                RenderAttributes(targetNode, writer);
            }
        }

        protected virtual void RenderAttributes(XmlNode targetNode, XmlWriter writer)
        {
            if ((targetNode != null) && (writer != null) && (targetNode.NodeType == XmlNodeType.Element))
            {
                foreach (XmlAttribute attribute in targetNode.Attributes)
                {
                    // The default-namespace declaration is left out here because the root's
                    // namespace is already set by WriteStartElement.
                    if (!DocumentationUtilities.IsDefaultNamespaceAttribute(attribute, documentRenderer.NamespaceManager))
                    {
                        if (!string.IsNullOrEmpty(attribute.Prefix))
                        {
                            // With a null namespace, the writer resolves the prefix from
                            // namespaces already in scope. An xmlns-prefixed attribute is written
                            // as a namespace declaration instead.
                            writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, null, attribute.Value);
                        }
                        else
                        {
                            writer.WriteAttributeString(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
        }

        protected virtual void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
            if ((targetNode != null) && (writer != null) && (targetNode.NodeType == XmlNodeType.Text))
            {
                // WriteString escapes markup characters, so text a<b is written as a&lt;b.
                writer.WriteString(targetNode.Value);
            }
        }

        protected virtual void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {
            if ((targetNode != null) && (writer != null) && targetNode.HasChildNodes)
            {
                foreach (XmlNode child in targetNode.ChildNodes)
                {
                    // Only element and text children are rendered, so comments, CDATA sections,
                    // whitespace nodes and processing instructions are dropped. If the renderer
                    // returned for a child is not an XmlElementRenderer, the cast yields null and
                    // that child is skipped with its whole subtree.
                    if ((child.NodeType == XmlNodeType.Element) || (child.NodeType == XmlNodeType.Text))
                    {
                        (documentRenderer.GetElementRenderer(child) as XmlElementRenderer)?.RenderElement(child, writer);
                    }
                }
            }
        }

        protected virtual void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if ((targetNode != null) && (writer != null) && (targetNode.NodeType == XmlNodeType.Element))
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Rendering here follows the schema tree. Tags and text come from each node's Origin, but
        /// the children come from Childs rather than from Origin's child nodes.
        /// </summary>
        public virtual void RenderElement(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if ((schemaNode != null) && (writer != null))
            {
                if (schemaNode is DocumentSchemaElement schemaElement)
                {
                    // A blocked element is skipped together with all of its descendants, and
                    // nothing is written for it.
                    if (!schemaElement.IsBlocked)
                    {
                        // Preprocess element
                        PreprocessElement(schemaNode);

                        RenderOpenTag(schemaNode, writer);
                        RenderInnerContent(schemaNode, writer);
                        RenderChildsContent(schemaNode, writer);
                        RenderCloseTag(schemaNode, writer);
                    }
                }
                else
                {
                    // Non-element schema nodes produce only inner content, which is written only
                    // when Origin is a text node.
                    RenderInnerContent(schemaNode, writer);
                }
            }
        }

        protected virtual void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if ((schemaNode != null) && (writer != null))
            {
                var targetNode = schemaNode.Origin;
                // The open and close tags are written only when Origin is an element. For any
                // other node type, this method and RenderCloseTag write nothing.
                if (targetNode.NodeType == XmlNodeType.Element)
                {
                    if (targetNode == targetNode.OwnerDocument.DocumentElement)
                    {
                        writer.WriteStartElement(targetNode.LocalName, documentRenderer.NamespaceManager.DefaultNamespace);
                    }
                    else
                    {
                        writer.WriteStartElement(targetNode.LocalName);
                    }

                    RenderAttributes(schemaNode, writer);
                }
            }
        }

        protected virtual void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if ((schemaNode != null) && (writer != null))
            {
                RenderAttributes(schemaNode.Origin, writer);
            }
        }

        protected virtual void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if ((schemaNode != null) && (writer != null))
            {
                RenderInnerContent(schemaNode.Origin, writer);
            }
        }

        protected virtual void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // An empty Childs list writes nothing, even if Origin itself has child nodes.
            if ((schemaNode != null) && (writer != null) && (schemaNode.Childs.Count > 0))
            {
                foreach (var child in schemaNode.Childs)
                {
                    (documentRenderer.GetElementRenderer(child) as XmlElementRenderer)?.RenderElement(child, writer);
                }
            }
        }

        protected virtual void RenderCloseTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if ((schemaNode != null) && (writer != null))
            {
                // This delegates to the XmlNode overload, which calls WriteEndElement only for
                // element origins, matching the open-tag check.
                RenderCloseTag(schemaNode.Origin, writer);
            }
        }
    }
}
