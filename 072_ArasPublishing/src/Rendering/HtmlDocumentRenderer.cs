/*
 * Writes one or more documents as a single HTML page. The head gets a UTF-8 meta tag and optional
 * CSS taken from the first document's settings. Each document that has aras:content is parsed into
 * its schema tree and written by the HTML renderer for its root element's kind.
 * CreateElementRenderer decides which renderer class handles each schema node kind.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    /// <summary>
    /// Renders documents as one HTML page, each element through the HTML renderer of its schema
    /// kind.
    /// </summary>
    public class HtmlDocumentRenderer : DocumentRenderer
    {
        public HtmlDocumentRenderer(Innovator innovator) : base(innovator)
        {
        }

        public HtmlDocumentRenderer(Innovator innovator, ConversionSettings settings) : base(innovator, settings)
        {
        }

        public virtual void Render(DocumentConversionInfo documentInfo, XmlWriter writer)
        {
            // A single document goes through the same group path as a list of one.
            RenderGroup(new List<DocumentConversionInfo> { documentInfo }, writer);
        }

        /// <summary>
        /// The page's style element holds the "HtmlCssStyles" setting of the first document, which
        /// the HTML converter fills; documents without aras:content are skipped.
        /// </summary>
        public virtual void RenderGroup(IList<DocumentConversionInfo> conversionList, XmlWriter writer)
        {
            // Either argument null: nothing at all is written.
            if (conversionList == null || writer == null)
            {
                return;
            }

            writer.WriteStartElement("html");
            writer.WriteStartElement("head");
            writer.WriteStartElement("meta");
            writer.WriteAttributeString("charset", "utf-8");
            writer.WriteEndElement();
            // Only the first document's settings are read for styles; the styles of later
            // documents in the group are ignored.
            if (conversionList.Count > 0 && conversionList[0].AdditionalSettings.TryGetValue("HtmlCssStyles", out object styles))
            {
                // The cast assumes the setting holds a string.
                writer.WriteElementString("style", (string)styles);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("body");
            foreach (DocumentConversionInfo info in conversionList)
            {
                // The check uses the document's own namespace manager, so the aras prefix resolves
                // for each document.
                if (info.Xml.DocumentElement.SelectSingleNode("aras:content", info.NamespaceManager) == null)
                {
                    continue;
                }

                // Init runs before parsing, so each document is prepared before its tree is built.
                Init(info);
                DocumentSchemaNode documentNode = ElementFactory.ParseDocument(info.Xml);
                // The root is written only when it parses to a node and its renderer is an HTML
                // renderer; otherwise the document adds nothing to the body.
                if (documentNode != null && GetElementRenderer(documentNode) is HtmlElementRenderer renderer)
                {
                    renderer.RenderElement(documentNode, writer);
                }
            }
            // WriteFullEndElement writes an explicit body end tag, even when no document wrote
            // anything into the body.
            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Flags are tested in this order and the first match wins; a kind flagged both itemElement
        /// and tableElement gets ItemHtmlElementRenderer.
        /// </summary>
        protected override ElementRenderer CreateElementRenderer(SchemaNodeDataTypes schemaNodeType)
        {
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.textNode))
            {
                return new TextHtmlNodeRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.itemElement))
            {
                return new ItemHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.itemPropertyElement))
            {
                return new ItemPropertyHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.imageElement))
            {
                return new ImageHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.tableElement))
            {
                return new TableHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.tableRowElement))
            {
                return new TableRowHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.tableCellElement))
            {
                return new TableCellHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.listElement))
            {
                return new ListHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.listItemElement))
            {
                return new ListItemHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.stringElement))
            {
                return new StringHtmlElementRenderer(this);
            }
            if (schemaNodeType.HasFlag(SchemaNodeDataTypes.textElement))
            {
                return new TextHtmlElementRenderer(this);
            }

            // A kind matching none of the flags gets the plain HTML element renderer.
            return new HtmlElementRenderer(this);
        }
    }
}
