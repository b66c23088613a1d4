using Aras.IOM;
using Aras.TDF.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Xml;

namespace Aras.Publishing
{
    /// <summary>
    /// The class holds Document XML for conversion and other usefull conversion information
    /// </summary>
    public class DocumentConversionInfo
    {
        #region Private vars

        /// <summary>
        /// The Innovator instance is needed after construction by both AML requests issued from
        /// Initialize.
        /// </summary>
        private readonly Innovator InnovatorInstance;
        /// <summary>
        /// This holds the tp_XmlSchemaOutputSetting relationships of the document's schema. It
        /// stays null when no document id was given, and the output-setting lookups then fail.
        /// </summary>
        private Item _schemaSettings;

        #endregion Private vars

        #region Public constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="innovator">Innovator instance</param>
        /// <param name="documentId">Document Id</param>
        /// <param name="languageCode">Language Code</param>
        public DocumentConversionInfo(Innovator innovator, string documentId, string languageCode) : this(innovator, documentId, languageCode, null, 0)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="innovator">Innovator instance</param>
        /// <param name="documentId">Document Id</param>
        /// <param name="languageCode">Language Code</param>
        /// <param name="linksCount">Number of links</param>
        public DocumentConversionInfo(Innovator innovator, string documentId, string languageCode, int linksCount) : this(innovator, documentId, languageCode, null, linksCount)
        { }

        /// <summary>
        /// Constructor that creates an object based on provided settings parameter.
        /// </summary>
        /// <param name="innovator">Innovator instance</param>
        /// <param name="conversionSettings">Conversion settings</param>
        public DocumentConversionInfo(Innovator innovator, ConversionSettings conversionSettings) : this(innovator, conversionSettings?.DocumentId, conversionSettings?.LanguageCode, conversionSettings, 0)
        { }

        /// <summary>
        /// Constructor that creates an object based on provided settings parameter.
        /// </summary>
        /// <param name="innovator">Innovator instance</param>
        /// <param name="conversionSettings">Conversion settings</param>
        /// <param name="linksCount">Number of links</param>
        public DocumentConversionInfo(Innovator innovator, ConversionSettings conversionSettings, int linksCount) : this(innovator, conversionSettings?.DocumentId, conversionSettings?.LanguageCode, conversionSettings, linksCount)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="innovator">Innovator instance</param>
        /// <param name="documentId">Document Id</param>
        /// <param name="languageCode">Language Code</param>
        /// <param name="conversionSettings">Conversion settings</param>
        /// <param name="linksCount">Number of links</param>
        public DocumentConversionInfo(Innovator innovator, string documentId, string languageCode, ConversionSettings conversionSettings, int linksCount)
        {
            InnovatorInstance = innovator;
            LinksCount = linksCount;
            AdditionalSettings = new Dictionary<string, object>();
            // A null settings object is replaced by defaults, so ConversionSettings is never null
            // afterwards.
            ConversionSettings = conversionSettings ?? new ConversionSettings();
            // An explicit id argument wins over the settings' DocumentId, which is used only when
            // the argument is null or empty.
            documentId = string.IsNullOrEmpty(documentId) ? ConversionSettings.DocumentId : documentId;

            // With no id at all, nothing is loaded: IsInitialized stays false and DocumentId,
            // LanguageCode, Item and Xml stay null.
            if (!string.IsNullOrEmpty(documentId))
            {
                DocumentId = documentId;
                // An explicit language argument wins over the settings' LanguageCode, which
                // defaults to "en".
                LanguageCode = !string.IsNullOrEmpty(languageCode) ? languageCode : ConversionSettings.LanguageCode;
                Initialize();
            }
        }

        #endregion Public constructors

        #region Public properties

        /// <summary>
        /// Document ID
        /// </summary>
        public string DocumentId { get; }

        /// <summary>
        /// The Classification value of the document.
        /// </summary>
        public string Classification { get; private set; }

        /// <summary>
        /// Document language ISO code
        /// </summary>
        public string LanguageCode { get; }

        /// <summary>
        /// Document item (value returned by tp_DocumentGet method)
        /// </summary>
        public Item Item { get; private set; }

        /// <summary>
        /// The Id of schema related to document.
        /// </summary>
        public string SchemaId { get; private set; }

        /// <summary>
        /// Document XML
        /// </summary>
        public XmlDocument Xml { get; private set; }

        /// <summary>
        /// Document XML namespaces manager.
        /// </summary>
        public XmlNamespaceManager NamespaceManager { get; private set; }

        /// <summary>
        /// Is Document initialized by document provider from <see cref="IDocumentConversionHandler"/>.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Number of found links.
        /// </summary>
        public int LinksCount { get; private set; }

        /// <summary>
        /// Conversion settings.
        /// </summary>
        public ConversionSettings ConversionSettings { get; }

        /// <summary>
        /// Additional settings.
        /// </summary>
        public Dictionary<string, object> AdditionalSettings { get; }

        /// <summary>
        /// Indicates whether the document was blocked for conversion.
        /// </summary>
        public bool IsBlocked { get; private set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Increase link counter
        /// </summary>
        public void IncreaseLinkCounter()
        {
            LinksCount++;
        }

        #endregion Public methods

        #region Private methods

        private void Initialize()
        {
            // The document item must be loaded first, because InitDocumentXml depends on the
            // IsBlocked value it sets.
            InitDocumentItem();
            InitDocumentXml();

            // This is reached only if neither request threw, so a true value means both steps
            // succeeded, even when Xml was skipped for a blocked document.
            IsInitialized = true;
        }

        private void InitDocumentItem()
        {
            // All three values are escaped with SecurityElement.Escape so that quotes or angle
            // brackets cannot break out of the single-quoted AML attributes.
            Item documentItem =
                InnovatorInstance.applyAML(
                    String.Format(CultureInfo.InvariantCulture, @"<AML><Item action='{0}' type='{1}' id='{2}'/></AML>", SecurityElement.Escape(ConversionSettings.DocumentWithSchemaBuilderMethod), SecurityElement.Escape(ConversionSettings.DocumentItemType), SecurityElement.Escape(DocumentId)));
            if (!documentItem.isError())
            {
                Item = documentItem;
                // A discover_only attribute of "1" marks the document as blocked, and its XML
                // content is then not fetched.
                IsBlocked = (documentItem.getAttribute("discover_only") == "1");
                Classification = documentItem.getProperty("classification");
                // This assumes the returned item carries an xml_schema property item.
                Item xmlSchemaItem = documentItem.getPropertyItem("xml_schema");
                SchemaId = xmlSchemaItem.getID();
                _schemaSettings = xmlSchemaItem.getItemsByXPath("./Relationships/Item[@type=\"tp_XmlSchemaOutputSetting\"]");
            }
            else
            {
                // A server error is surfaced as an exception, so the constructor throws rather
                // than leaving a partially initialized object.
                throw new InvalidOperationException(documentItem.getErrorString());
            }
        }

        /// <summary>
        /// Retrives output setting associated with the current document. 
        /// </summary>
        /// <returns>tp_XmlSchemaOutputSetting item</returns>
        public Item GetSchemaOutputSetting()
        {
            // An explicitly configured output setting id takes precedence. If the id is empty or
            // matches nothing, the Editor setting for the document is used instead.
            return GetSchemaOutputSettingById(ConversionSettings.OutputSettingId) ?? GetEditorOutputSetting();
        }

        /// <summary>
        /// Retrives output setting associated with the current document by provided id.
        /// </summary>
        /// <param name="outputSettingId">Output setting id</param>
        /// <returns>tp_XmlSchemaOutputSetting item</returns>
        public Item GetSchemaOutputSettingById(string outputSettingId)
        {
            if (string.IsNullOrEmpty(outputSettingId))
            {
                return null;
            }

            // The id is wrapped as an XPath literal so that quotes inside it cannot alter the
            // expression.
            var xpath = "descendant-or-self::Item[@type=\"tp_XmlSchemaOutputSetting\" and id=" + ToXPathLiteral(outputSettingId) + "]";
            var outputSetting = _schemaSettings.getItemsByXPath(xpath);
            // An empty match is turned into null so the caller's ?? fallback takes effect.
            return (outputSetting.getItemCount() == 0) ? null : outputSetting;
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape sequence, so the value is wrapped in whichever
        /// quote it lacks. When it holds both kinds, it is split with concat(): a"b'c becomes
        /// concat("a", '"', "b'c").
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        private Item GetEditorOutputSetting()
        {
            var xpath = "descendant-or-self::Item[@type=\"tp_XmlSchemaOutputSetting\" and classification=\"Editor\"]";
            var settings = _schemaSettings.getItemsByXPath(xpath); 
            // With zero or one Editor setting, the whole result is returned unchanged, whether
            // empty or a single item.
            var defItem = settings;
            if (settings.getItemCount() > 1)
            {
                // Among several Editor settings, the first one whose target_classification equals
                // the document Classification is chosen.
                for (int i = 0; i < settings.getItemCount(); i++)
                {
                    // If none matches, the loop leaves defItem on the last setting, which is then
                    // returned.
                    defItem = settings.getItemByIndex(i);  
                    if (defItem.getProperty("target_classification") == Classification)
                    {
                        break;
                    }
                }
            }

            return defItem;
        }

        private void InitDocumentXml()
        {
            // Blocked documents skip the content request, so Xml and NamespaceManager stay null
            // for them.
            if (!IsBlocked)
            {
                Item documentItem = InnovatorInstance.newItem();
                // The language attribute requests the content in the resolved language code. The
                // by-reference value is sent to the content method unchanged.
                documentItem.loadAML(
                    String.Format(
                        CultureInfo.InvariantCulture,
                        @"<AML><Item action='{0}' type='{1}' id='{2}' language='{3}' by-reference='internal'/></AML>", SecurityElement.Escape(ConversionSettings.ContentBuilderMethod),
                    SecurityElement.Escape(ConversionSettings.DocumentItemType),
                    SecurityElement.Escape(DocumentId),
                    SecurityElement.Escape(LanguageCode)));
                documentItem = documentItem.apply();
                if (!documentItem.isError())
                {
                    XmlDocument documenXml = new XmlDocument();
                    // The whole result string is parsed as XML, so a result that is not
                    // well-formed makes LoadXml throw an XmlException.
                    documenXml.LoadXml(documentItem.getResult());
                    Xml = documenXml;
                    NamespaceManager = DocumentationUtilities.CreateNamespaceManager(documenXml);
                }
                else
                {
                    throw new InvalidOperationException(documentItem.getErrorString());
                }
            }
        }

        #endregion Private methods
    }
}
