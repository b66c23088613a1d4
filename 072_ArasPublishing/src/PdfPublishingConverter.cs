/*
 * Converts publishing documents to PDF by rendering them to HTML and passing that HTML, with CSS
 * style sheets, to a Prince wrapper. Convert initializes the base converter and registers the root
 * document. It then builds the wrapper from the configured tool path and the license key stored by
 * CheckFeatureLicense, and runs ExecuteConversion. ExecuteConversion either converts each
 * unblocked document on its own and zips the PDFs, or renders the whole group into one in-memory
 * HTML stream that becomes a single file; either result is uploaded to the vault.
 * ApplySchemaSettings has to run before each wrapper conversion because it resets the style sheets
 * the wrapper uses.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Linq;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Exceptions;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Aras.Publishing.Rendering;
using Aras.Publishing.Properties;
using ICSharpCode.SharpZipLib.Zip;
using PrinceXML.Wrapper;
using PrinceXML.Wrapper.Enums;
using Config=Aras.Publishing.Configuration;

namespace Aras.Publishing
{
    /// <summary>
    /// This class provides converting from PubML to PDF format via Prince converter
    /// </summary>
    public class PdfPublishingConverter : PublishingConverter
    {
        /// <summary>
        /// Holds the key read by CheckFeatureLicense and handed to the wrapper in Convert; it stays
        /// null until CheckFeatureLicense has run.
        /// </summary>
        private string ConversionToolLicenseKey;

        /// <summary>
        /// Gets feature name form license.xml.
        /// </summary>
        internal override string FeatureName
        {
            get
            {
                // Passed to the license manager in CheckFeatureLicense to choose which feature
                // license is consumed and which key is read.
                return "Aras.HTMLtoPDFConverter";
            }
        }

        /// <summary>
        /// Gets or sets configured wrapper object for conversion.
        /// </summary>
        protected Prince ConversionTool { get; set; }

        /// <summary>
        /// Initialize a new instance of the PdfPublishingConverter class.
        /// </summary>
        public PdfPublishingConverter() : base()
        {
            // Only the parameterless constructor sets this; the constructor taking a vault manager
            // and configuration keeps the base default.
            this.UseInternalInnovatorUrls = true;
        }

        /// <summary>
        /// Initialize a new instance of the PdfPublishingConverter class.
        /// </summary>
        /// <param name="vaultManager">The vault manager.</param>
        /// <param name="configuration">configuration instance for Converter</param>
        public PdfPublishingConverter(VaultManager vaultManager, System.Configuration.Configuration configuration) : base(vaultManager, configuration)
        {
        }

        /// <summary>
        /// Read licence for current Converter
        /// </summary>
        protected sealed override void CheckFeatureLicense()
        {
            // GetLicenseData consumes the license and then reads its extra data. It returns an
            // empty string when there is no extra data or no matching key node, and throws
            // PrinceLicenseException when the server answers with an error.
            ILicenseManager licenseManager = new PrinceLicenseManager(this.InnovatorInstance);
            this.ConversionToolLicenseKey = licenseManager.GetLicenseData(this.FeatureName);
        }

        /// <summary>
        /// Converts the specified file.
        /// </summary>
        /// <param name="context">Context of file to convert.</param>
        /// <returns>The resulting converted file.</returns>
        public override IList<FileConversionResult> Convert(ConversionContext context)
        {
            IList<FileConversionResult> fileList = new List<FileConversionResult>();
            // When Initialize returns false, nothing is converted and the empty list is returned.
            if (this.Initialize(context))
            {
                DocumentConversionInfo rootDocument = new DocumentConversionInfo(this.InnovatorInstance, this.ConversionSettings.DocumentId, this.ConversionSettings.LanguageCode, this.ConversionSettings, 1);
                // ExecuteConversion reads the conversion group back through GetConversionList, so
                // the root has to be registered before it runs.
                this.AddToConversionGroup(rootDocument);

                // The section must exist at this path in the converter configuration, and the cast
                // expects it to be a PdfConverterConfig.
                Config.PdfConverterConfig config = (Config.PdfConverterConfig)this.ConverterConfiguration.GetSection("ConverterSettings/PdfPublishingConverter");
                // Html input matches the markup that HtmlDocumentRenderer writes in
                // ConvertDocument and ConvertDocumentGroup.
                Prince prince = new Prince(config.ConvertionTool.Path)
                {
                    LicenseKey = this.ConversionToolLicenseKey,
                    InputType = InputType.Html
                };
                // Set before ExecuteConversion because ApplySchemaSettings and both conversion
                // paths work on ConversionTool.
                this.ConversionTool = prince;
                string outputFile = this.ExecuteConversion();
                // An empty upload path leaves the list empty rather than adding a result without a
                // file.
                if (!string.IsNullOrEmpty(outputFile))
                {
                    fileList.Add(new FileConversionResult(outputFile, "success"));
                }
            }
            return fileList;
        }

        /// <summary>
        /// Execute the documentation conversion.
        /// </summary>
        /// <returns>The path to a generated documentation.</returns>
        protected override string ExecuteConversion()
        {
            IList<DocumentConversionInfo> conversionList = this.GetConversionList();
            // Separate allocation produces one PDF per document packed in a zip; any other
            // allocation produces one combined file with the configured extension.
            bool separateConversion = this.ConversionSettings.DocumentAllocation == LinkedDocumentAllocationType.Separate;
            // The final file is named from the root document's id and language in both modes; only
            // the extension differs, ".zip" for separate output.
            string outputFilePath = this.GenerateConversionFilePath(string.Empty, this.ConversionSettings.DocumentId, this.ConversionSettings.LanguageCode, separateConversion ? ".zip" : this.ConversionSettings.FileExtension);
            if (separateConversion)
            {
                // A new GUID-named folder keeps this run's PDFs apart from other files in the
                // conversion directory, and the whole folder is what gets zipped.
                string outputDirectoryPath = Path.Combine(this.ConversionDirectory.FullName, Guid.NewGuid().ToString());
                Directory.CreateDirectory(outputDirectoryPath);
                foreach (DocumentConversionInfo documentInfo in conversionList)
                {
                    // Blocked documents get no HTML, no PDF and no entry in the zip.
                    if (!documentInfo.IsBlocked)
                    {
                        string destinationPath = this.GenerateConversionFilePath(string.Empty, documentInfo.DocumentId, this.ConversionSettings.LanguageCode, this.ConversionSettings.FileExtension);
                        // This intermediate HTML path is built from the same id and language as
                        // the PDF path; only the extension passed differs.
                        string internalDestinationFile = this.GenerateConversionFilePath(string.Empty, documentInfo.DocumentId, this.ConversionSettings.LanguageCode, ".html");
                        // Style sheets are reset for each document, so each PDF uses the
                        // stylesheet from its own schema output setting.
                        this.ApplySchemaSettings(documentInfo);
                        this.ConvertDocument(internalDestinationFile, documentInfo);
                        this.ConversionTool.Convert(internalDestinationFile, destinationPath);
                        FileInfo fileInfo = new FileInfo(destinationPath);
                        // The copy overwrites an existing file of the same name in the output
                        // folder.
                        fileInfo.CopyTo(Path.Combine(outputDirectoryPath, fileInfo.Name), true);
                    }
                }
                if (this.ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone)
                {
                    // Standalone resources are copied next to the PDFs, so the zip carries them
                    // too.
                    this.CopyDirectory(this.ResourceDirectory.FullName, outputDirectoryPath);
                }
                // The zip is built recursively, so subfolders copied from the resource directory
                // are included, and CreateEmptyDirectories keeps empty folders.
                new FastZip() { CreateEmptyDirectories = true }.CreateZip(outputFilePath, outputDirectoryPath, true, string.Empty);
            }
            else
            {
                // In combined mode only the first document's schema settings apply, so the whole
                // PDF uses that document's stylesheet.
                this.ApplySchemaSettings(conversionList[0]);
                this.ConvertDocumentGroup(outputFilePath, conversionList);
            }
            // The caller receives the path returned by the upload, not the local file path.
            return this.UploadFileOnVault(outputFilePath);
        }

        /// <summary>
        /// Creates document renderer instance.
        /// </summary>
        /// <param name="innovatorInstance">Innovator instance.</param>
        protected override DocumentRenderer CreateDocumentRenderer(Innovator innovatorInstance)
        {
            // ConvertDocument and ConvertDocumentGroup do their work only when DocumentRenderer is
            // an HtmlDocumentRenderer, which this factory supplies.
            return new HtmlDocumentRenderer(innovatorInstance);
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
                // With any other renderer type, no file is written.
                HtmlDocumentRenderer renderer = this.DocumentRenderer as HtmlDocumentRenderer;
                if (renderer != null)
                {
                    // Disposing the writer flushes and closes the HTML file before
                    // ExecuteConversion hands it to the wrapper.
                    using (XmlWriter writer = XmlWriter.Create(filePath))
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
                HtmlDocumentRenderer renderer = this.DocumentRenderer as HtmlDocumentRenderer;
                if (renderer != null)
                {
                    // FileMode.Create overwrites an existing output file; the HTML itself never
                    // reaches disk and stays in the memory stream.
                    using (FileStream outputStream = new FileStream(filePath, System.IO.FileMode.Create))
                    using (MemoryStream inputStream = new MemoryStream())
                    using (XmlWriter writer = XmlWriter.Create(inputStream))
                    {
                        this.ApplySchemaSettings(conversionList[0]);
                        renderer.RenderGroup(conversionList, writer);
                        // Without this flush, the memory stream could lack the end of the rendered
                        // HTML when the wrapper reads it.
                        writer.Flush();

                        // Rewinds the stream so the wrapper reads the HTML from the start and not
                        // from the end where writing stopped.
                        inputStream.Seek(0, SeekOrigin.Begin);
                        this.ConversionTool.Convert(inputStream, outputStream);
                    }

                }
            }
        }

        /// <summary>
        /// Applies schema output settings to converter and renderer'c components
        /// </summary>
        /// <param name="documentInfo">Base information related to the document.</param>
        protected override void ApplySchemaSettings(DocumentConversionInfo documentInfo)
        {
            if (documentInfo == null)
            {
                return;
            }

            // Clearing first stops style sheets from piling up across calls, because the wrapper
            // is reused for every document.
            this.ConversionTool.StyleSheets.Clear();
            // Each call uses a new file id, so a fresh copy of the built-in styles is written
            // every time.
            string styleFilePath = GenerateConversionFilePath(String.Empty, GenerateFileId(), String.Empty, ".css");
            using (FileStream stream = new FileStream(styleFilePath, FileMode.Create))
            {
                // The embedded resource bytes are written to the file exactly as stored.
                stream.Write(Resources.HtmlOutputStyles, 0, Resources.HtmlOutputStyles.Length);
            }
            // The built-in styles are added before the schema stylesheet, so under the CSS cascade
            // the schema's rules win at equal specificity.
            this.ConversionTool.StyleSheets.Add(styleFilePath);
            
            Item schemaOutputSetting = documentInfo.GetSchemaOutputSetting();
            // The schema stylesheet is used only when exactly one output setting is found; with
            // zero or several, only the built-in styles apply.
            if (schemaOutputSetting.getItemCount() == 1)
            {
                Item relatedStyle = schemaOutputSetting.getPropertyItem("stylesheet_id");
                string styleContent = GetStyleContent(relatedStyle);
                if (!string.IsNullOrEmpty(styleContent))
                {
                    // The file is named after the stylesheet item's id, so documents that share a
                    // stylesheet share one file.
                    string relatedStyleFilePath = GenerateConversionFilePath(String.Empty, relatedStyle.getID(), String.Empty, ".css");
                    // An existing file is kept as it is, so content from the first write is
                    // reused; this if governs only the using block.
                    if(!File.Exists(relatedStyleFilePath))
                    using (StreamWriter writer = new StreamWriter(relatedStyleFilePath)) {
                            writer.Write(styleContent);
                        }
                    // The stylesheet is added whether or not it was written in this call.
                    this.ConversionTool.StyleSheets.Add(relatedStyleFilePath);
                }
            }
        }
    }
}
