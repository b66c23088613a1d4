/*
 * Writes source XML elements as HTML div elements through an XmlWriter. It handles both raw
 * XmlNode input and DocumentSchemaNode input, where the node's Origin supplies the name and
 * attributes. Each div gets a class list made of the local name, the ArasElement class and any
 * source class value, followed by the remaining attributes. Children go to the renderer the owning
 * DocumentRenderer picks and are skipped when that renderer is not an HtmlElementRenderer.
 * PreprocessElement turns a linkTarget attribute into an id.
 */
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// <see cref="HtmlElementRenderer"/> that converts <see cref="XmlElement"/>
    /// </summary>
    public class HtmlElementRenderer : XmlElementRenderer
    {
        /// <summary>
        /// Each subclass declares its own private field of this name, so this method's class string
        /// always ends in ArasElement and subclasses append their own class after it.
        /// </summary>
        private readonly string baseCssClass = "ArasElement";

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlElementRenderer"/> class.
        /// </summary>
        /// <param name="ownerDocumentRenderer">Renderer of the owner document</param>
        public HtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        /// <summary>
        /// Together with the source class value, this string becomes the class attribute in
        /// RenderAttributes.
        /// </summary>
        protected virtual string GetClassString(XmlNode targetNode)
        {
            if (targetNode == null)
            {
                return string.Empty;
            }
            // For an element named para this gives "para ArasElement".
            return targetNode.LocalName + " " + this.baseCssClass;
        }

        /// <summary>
        /// Process the element node.
        /// </summary>
        protected override void PreprocessElement(XmlNode targetNode)
        {
            if (targetNode != null)
            {
                // Base preprocessing runs before the linkTarget rewrite.
                base.PreprocessElement(targetNode);
                // Non-element nodes can have null Attributes; the null-conditional then yields
                // null and the rewrite is skipped.
                XmlAttribute linkTargetAttribute = targetNode.Attributes?["linkTarget"];
                if (null != linkTargetAttribute)
                {
                    XmlAttribute idAttribute = targetNode.OwnerDocument.CreateAttribute("id");
                    idAttribute.Value = linkTargetAttribute.Value;
                    // The linkTarget attribute is removed so it is not also written out in
                    // RenderAttributes.
                    targetNode.Attributes.Remove(linkTargetAttribute);
                    // Append replaces an existing attribute with the same name, so an element's
                    // own id is overwritten by the linkTarget value.
                    targetNode.Attributes.Append(idAttribute);
                }
            }
        }

        /// <summary>
        /// Renders the element open tag node.
        /// </summary>
        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // Every element becomes a div whatever its name; the original name survives only
                // in the class list.
                writer.WriteStartElement("div");
                this.RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderAttributes(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // The class attribute is written first and carries any source "class" value, so
                // the loop below does not write that attribute again.
                writer.WriteAttributeString("class", (this.GetClassString(targetNode) + " " + targetNode.Attributes["class"]?.Value).TrimEnd());
                // For <p class="note" lang="en"> the output is class="p ArasElement note" then
                // lang="en"; with no source class, TrimEnd removes the trailing space and the
                // class becomes "p ArasElement".
                foreach (XmlAttribute attribute in targetNode.Attributes)
                {
                    // Attributes for which DocumentationUtilities.IsDefaultNamespaceAttribute is
                    // true are left out of the div.
                    if (!DocumentationUtilities.IsDefaultNamespaceAttribute(attribute, this.documentRenderer.NamespaceManager))
                    {
                        if (!string.IsNullOrEmpty(attribute.Prefix))
                        {
                            // A prefixed attribute keeps its prefix; with a null namespace the
                            // writer resolves it from that prefix.
                            writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, null, attribute.Value);
                        }
                        else if (attribute.Name != "class")
                        {
                            writer.WriteAttributeString(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders child nodes content.
        /// </summary>
        protected override void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && targetNode.HasChildNodes)
            {
                foreach (XmlNode childNode in targetNode.ChildNodes)
                {
                    // Only element and text children are rendered; every other node type is
                    // dropped.
                    if (childNode.NodeType == XmlNodeType.Element || childNode.NodeType == XmlNodeType.Text)
                    {
                        
                        // A child whose renderer is not an HtmlElementRenderer is skipped and
                        // leaves nothing in the output.
                        if (this.documentRenderer.GetElementRenderer(childNode) is HtmlElementRenderer renderer)
                        {
                            renderer.RenderElement(childNode, writer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders the element close tag node.
        /// </summary>
        protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // A full end tag is written even for an empty div, because an HTML parser treats
                // <div/> as an open tag.
                writer.WriteFullEndElement();
            }
        }

        protected virtual string GetClassString(DocumentSchemaNode schemaNode)
        {
            if (schemaNode == null)
            {
                return string.Empty;
            }
            // Schema nodes get the same class string as their Origin node.
            return this.GetClassString(schemaNode.Origin);
        }

        /// <summary>
        /// Renders the element open tag node.
        /// </summary>
        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("div");
                this.RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                // Works like the XmlNode overload, but reads both the class value and the other
                // attributes from Origin.
                writer.WriteAttributeString("class", (this.GetClassString(schemaNode) + " " + schemaNode.Origin.Attributes["class"]?.Value).TrimEnd());
                foreach (XmlAttribute attribute in schemaNode.Origin.Attributes)
                {
                    if (!DocumentationUtilities.IsDefaultNamespaceAttribute(attribute, this.documentRenderer.NamespaceManager))
                    {
                        if (!string.IsNullOrEmpty(attribute.Prefix))
                        {
                            writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, null, attribute.Value);
                        }
                        else if (attribute.Name != "class")
                        {
                            writer.WriteAttributeString(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders child nodes content.
        /// </summary>
        protected override void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Children come from the schema node's Childs list rather than from XML child nodes,
            // and no node-type filter is applied.
            if (schemaNode != null && writer != null && schemaNode.Childs.Count > 0)
            {
                foreach (DocumentSchemaNode childNode in schemaNode.Childs)
                {
                    if (this.documentRenderer.GetElementRenderer(childNode) is HtmlElementRenderer renderer)
                    {
                        renderer.RenderElement(childNode, writer);
                    }
                }
            }
        }
    }
}
