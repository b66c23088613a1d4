/*
 * Renders an item property element as HTML, writing its stored value converted into display text
 * according to the property's data type. RenderElement handles property elements itself in a fixed
 * order: preprocessing, open tag, converted inner content, then close tag. Any other schema node
 * goes to the base renderer. The CSS class string is the base class string followed by one space
 * and a fixed class name.
 */
using Aras.IOM;
using Aras.TDF.Base;
using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class ItemPropertyHtmlElementRenderer : HtmlElementRenderer
    {
        #region Constants

        /// <summary>
        /// Class name appended after the base class string, separated by a single space.
        /// </summary>
        private readonly string baseCssClass = "ArasItemPropertyElement";

        #endregion

        #region Constructors

        public ItemPropertyHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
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

                // A null or empty value writes no text, so the element's tags are written with
                // nothing between them.
                if (!string.IsNullOrEmpty(value))
                {
                    string dataType = propertyDocumentElement.GetPropertyInfo("data_type");
                    switch (dataType)
                    {
                        case "boolean":
                            // Only the exact string "1" becomes "true". Any other non-empty value,
                            // such as "0" or "yes", becomes "false".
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
                        case "item":
                            string keyedName = propertyDocumentElement.GetPropertyAttributeValue("keyed_name");
                            // Item references show the keyed_name attribute when it is present and
                            // not empty; otherwise the raw stored value is shown.
                            value = string.IsNullOrEmpty(keyedName) ? value : keyedName;
                            break;
                        case "list":
                        case "filter list":
                            string listName = propertyDocumentElement.GetPropertyInfo("data_source");
                            // List values are replaced by the label of the matching entry in the
                            // list named by the property's data_source.
                            value = documentRenderer.MetadataProvider.getListValueLabel(listName, value, dataType);
                            break;
                        // Any other data type is written exactly as stored.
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
