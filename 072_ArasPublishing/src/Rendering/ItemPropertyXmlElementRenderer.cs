/*
 * Renders an item property element as XML, writing its stored value converted by data type.
 * RenderElement handles property elements itself in order: preprocessing, open tag, inner content,
 * then close tag. Other schema nodes are passed to the base renderer. Unlike the HTML item
 * property renderer, item and list values are written as stored rather than replaced by keyed
 * names or labels.
 */
using Aras.IOM;
using Aras.TDF.Base;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class ItemPropertyXmlElementRenderer : XmlElementRenderer
    {
        #region Constructors

        public ItemPropertyXmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        #endregion

        #region Methods


        public override void RenderElement(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Nothing is written when either argument is null.
            if (schemaNode == null || writer == null)
                return;

            ItemPropertyDocumentElement propertyDocumentElement = schemaNode as ItemPropertyDocumentElement;

            if (propertyDocumentElement != null)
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

        protected override void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            ItemPropertyDocumentElement propertyDocumentElement = schemaNode as ItemPropertyDocumentElement;

            if (propertyDocumentElement != null)
            {
                string value = propertyDocumentElement.GetPropertyValue();

                // A null or empty value produces no text between the tags.
                if (!string.IsNullOrEmpty(value))
                {
                    string dataType = propertyDocumentElement.GetPropertyInfo("data_type");
                    switch (dataType)
                    {
                        case "boolean":
                            // Only the exact string "1" becomes "true". Any other non-empty value,
                            // for example "0", becomes "false".
                            value = string.Equals(value, "1", System.StringComparison.Ordinal) ? "true" : "false";
                            break;
                        case "integer":
                        case "decimal":
                        case "date":
                        case "float":
                            // Numbers and dates are converted from their neutral stored form into
                            // the session's locale format, using the property's pattern metadata.
                            I18NSessionContext i18N = documentRenderer.InnovatorInstance.getI18NSessionContext();
                            string pattern = propertyDocumentElement.GetPropertyInfo("pattern");
                            value = i18N.ConvertFromNeutral(value, dataType, pattern);
                            break;
                        // Types such as item, list or text fall through here and are written
                        // unchanged.
                        default:
                            break;
                    }

                    if (writer != null)
                    {
                        writer.WriteString(value);
                    }
                }
            }
        }

        #endregion
    }
}
