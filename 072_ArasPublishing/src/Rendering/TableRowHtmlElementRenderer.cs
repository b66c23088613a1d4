/*
 * Renders table rows as HTML tr elements and appends a fixed row CSS class to the base class
 * string. Both the XmlNode and schema node overloads start a tr and write attributes right after
 * it. Closing tags and content come from the base renderer, since they are not overridden here.
 */
using Aras.TDF.Base;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class TableRowHtmlElementRenderer : HtmlElementRenderer
    {
        #region Constants

        private readonly string baseCssClass = "ArasTableRowElement";

        #endregion

        #region Constructors

        public TableRowHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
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
                writer.WriteStartElement("tr");
                // Attributes are written straight after the start tag, before any cell content, as
                // XmlWriter requires.
                RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("tr");
                RenderAttributes(schemaNode, writer);
            }
        }

        #endregion
    }
}
