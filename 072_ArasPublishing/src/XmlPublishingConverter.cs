using System.Configuration;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Aras.ConversionFramework.Converter;
using Aras.Publishing.Rendering;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;

namespace Aras.Publishing
{
    /// <summary>
    /// This class provides converting from document data in PubML to XML format.
    /// </summary>
    public class XmlPublishingConverter : PublishingConverter
    {
        /// <summary>
        /// Starts with default writer settings; ApplySchemaSettings replaces the whole object each
        /// time it runs.
        /// </summary>
        private XmlWriterSettings _writerSettings = new XmlWriterSettings();

        /// <summary>
        /// Initialize a new instance of the XmlPublishingConverter class.
        /// </summary>
        public XmlPublishingConverter() : base()
        {
        }

        /// <summary>
        /// Initialize a new instance of the XmlPublishingConverter class.
        /// </summary>
        /// <param name="vaultManager">The vault manager.</param>
        /// <param name="configuration">configuration instance for Converter</param>
        public XmlPublishingConverter(VaultManager vaultManager, System.Configuration.Configuration configuration) : base(vaultManager, configuration)
        {
        }

        /// <summary>
        /// Sealed so subclasses cannot change the license check; the base behaviour is kept as it
        /// is.
        /// </summary>
        protected sealed override void CheckFeatureLicense()
        {
            base.CheckFeatureLicense();
        }

        /// <summary>
        /// Creates document renderer instance.
        /// </summary>
        /// <param name="innovatorInstance">Innovator instance.</param>
        protected override DocumentRenderer CreateDocumentRenderer(Innovator innovatorInstance)
        {
            return new XmlDocumentRenderer(innovatorInstance);
        }

        /// <summary>
        /// Converts source document to the markup file.
        /// </summary>
        /// <param name="filePath">Output file path.</param>
        /// <param name="documentInfo">Instance of the DocumentConversionInfo class.</param>
        protected override void ConvertDocument(string filePath, DocumentConversionInfo documentInfo)
        {
            if (documentInfo != null)
            {
                XmlDocumentRenderer renderer = this.DocumentRenderer as XmlDocumentRenderer;
                if (renderer != null)
                {
                    // Uses the settings from the most recent ApplySchemaSettings call, so that
                    // call must come first to affect output.
                    using (XmlWriter writer = XmlWriter.Create(filePath, this._writerSettings))
                    {
                        renderer.Render(documentInfo, writer);
                    }
                }
            }
        }

        /// <summary>
        /// Converts source documents to the markup file.
        /// </summary>
        /// <param name="filePath">Output file path.</param>
        /// <param name="conversionList">Instance of the IList&lt;DocumentConversionInfo&gt; class.</param>
        protected override void ConvertDocumentGroup(string filePath, IList<DocumentConversionInfo> conversionList)
        {
            if (conversionList != null)
            {
                XmlDocumentRenderer renderer = this.DocumentRenderer as XmlDocumentRenderer;
                if (renderer != null)
                {
                    using (XmlWriter writer = XmlWriter.Create(filePath, this._writerSettings))
                    {
                        renderer.RenderGroup(conversionList, writer);
                    }
                }
            }
        }

        /// <summary>
        /// Applies schema output settings to renderer'c components
        /// </summary>
        /// <param name="documentInfo">Base information related to the document.</param>
        protected override void ApplySchemaSettings(DocumentConversionInfo documentInfo)
        {
            if (documentInfo == null)
            {
                return;
            }
            // A fresh settings object means options from a previous document never carry over.
            XmlWriterSettings settings = new XmlWriterSettings();
            // Looked up by the configured output setting id, unlike the PDF converter, which uses
            // the document's own setting.
            Item schemaOutputSetting = documentInfo.GetSchemaOutputSettingById(this.ConversionSettings.OutputSettingId);
            // Without exactly one matching setting the writer keeps .NET defaults: declaration
            // written, no indentation.
            if (schemaOutputSetting != null && schemaOutputSetting.getItemCount() == 1)
            {
                // Only the exact string "1" turns a flag on; any other value, or a missing one,
                // leaves it off.
                settings.OmitXmlDeclaration = schemaOutputSetting.getProperty("omit_xml_declaration") == "1";
                settings.Indent = schemaOutputSetting.getProperty("indentation") == "1";
            }
            this._writerSettings = settings;
        }
    }
}
