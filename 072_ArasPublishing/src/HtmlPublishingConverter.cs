/*
 * Specializes the publishing conversion so that documents are written as HTML and each one carries
 * the CSS it should be styled with. The base class drives the run: it calls ApplySchemaSettings on
 * a document before rendering it, and then calls ConvertDocument or ConvertDocumentGroup. Here
 * that step builds the CSS, and the two convert methods stream the HtmlDocumentRenderer output
 * through an XmlWriter into the target file.
 */
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Aras.Publishing.Properties;
using System.Configuration;
using System.Text;
using System.Xml;

namespace Aras.Publishing
{
    public class HtmlPublishingConverter : PublishingConverter
    {
        /// <summary>
        /// Output has no XML declaration and uses CRLF line breaks, so each file starts directly
        /// with the rendered markup.
        /// </summary>
        private readonly XmlWriterSettings _writerSettings = new XmlWriterSettings { OmitXmlDeclaration = true, NewLineChars = "\r\n" };

        public HtmlPublishingConverter() {}

        public HtmlPublishingConverter(VaultManager vaultManager, System.Configuration.Configuration configuration) : base(vaultManager, configuration)
        {
        }

        /// <summary>
        /// Sealed, so no further subclass can override it. The license is still consumed for
        /// FeatureName by the base implementation.
        /// </summary>
        protected sealed override void CheckFeatureLicense()
        {
            base.CheckFeatureLicense();
        }

        protected override Rendering.DocumentRenderer CreateDocumentRenderer(Innovator innovatorInstance)
        {
            return new Rendering.HtmlDocumentRenderer(innovatorInstance);
        }

        protected override void ConvertDocument(string filePath, DocumentConversionInfo documentInfo)
        {
            if (documentInfo != null)
            {
                // If DocumentRenderer is not the HTML renderer, no file is written and no error is
                // raised.
                var htmlRenderer = DocumentRenderer as Rendering.HtmlDocumentRenderer;

                if (htmlRenderer != null)
                {
                    using (XmlWriter writer = XmlWriter.Create(filePath, _writerSettings))
                    {
                        htmlRenderer.Render(documentInfo, writer);
                    }
                }
            }
        }

        protected override void ConvertDocumentGroup(string filePath, System.Collections.Generic.IList<DocumentConversionInfo> conversionList)
        {
            if (conversionList != null)
            {
                var htmlRenderer = DocumentRenderer as Rendering.HtmlDocumentRenderer;

                if (htmlRenderer != null)
                {
                    using (XmlWriter writer = XmlWriter.Create(filePath, _writerSettings))
                    {
                        htmlRenderer.RenderGroup(conversionList, writer);
                    }
                }
            }
        }

        protected override void ApplySchemaSettings(DocumentConversionInfo documentInfo)
        {
            if (documentInfo == null)
            {
                return;
            }

            // The built-in stylesheet always comes first. A schema stylesheet chain appended after
            // it can override its rules.
            StringBuilder cssContentBuilder = new StringBuilder();

            cssContentBuilder.Append("\n/* Base Css Styles */\n");

            cssContentBuilder.Append(Encoding.UTF8.GetString(Resources.HtmlOutputStyles));

            Item schemaSetting = documentInfo.GetSchemaOutputSetting();

            // The stylesheet chain is used only when exactly one schema output setting item is
            // returned. With zero or several, only the base styles are stored.
            if (schemaSetting.getItemCount() == 1)
            {
                Item styleSheetItem = schemaSetting.getPropertyItem("stylesheet_id");
                string styleSheetContent = GetStyleContent(styleSheetItem);
                cssContentBuilder.Append(styleSheetContent);
            }

            if (cssContentBuilder.Length > 0)
            {
                documentInfo.AdditionalSettings.Add("HtmlCssStyles", cssContentBuilder.ToString());
            }
        }
    }
}
