using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Aras.Publishing
{
    /// <summary>
    /// Class of settings for conversions
    /// </summary>
    public class ConversionSettings
    {
        #region Public properties

        /// <summary>
        /// Published document item Id (Documentation/Document section).
        /// </summary>
        [DefaultValue("")]
        public string DocumentId { get; private set; } = string.Empty;

        /// <summary>
        /// Published document item Type.
        /// </summary>
        [DefaultValue("")]
        public string DocumentItemType { get; private set; } = "tp_Block";

        /// <summary>
        /// Filter document content according to criteria.
        /// </summary>
        [DefaultValue("")]
        public string FilterCondition { get; private set; } = string.Empty;

        /// <summary>
        /// ISO country code.
        /// </summary>
        [DefaultValue("en")]
        public string LanguageCode { get; private set; } = "en";

        /// <summary>
        /// Linked document allocation type <see cref="LinkedDocumentAllocationType"/> .
        /// </summary>
        [DefaultValue(LinkedDocumentAllocationType.Join)]
        public LinkedDocumentAllocationType DocumentAllocation { get; private set; } = LinkedDocumentAllocationType.Join;

        /// <summary>
        /// Linked resource allocation type <see cref="ResourceAllocationType"/>.
        /// </summary>
        [DefaultValue(ResourceAllocationType.FromSource)]
        public ResourceAllocationType ResourceAllocation { get; private set; } = ResourceAllocationType.FromSource;

        /// <summary>
        /// A built-in method to retrieve a document content.
        /// </summary>
        [DefaultValue("tp_DocumentGet")]
        public string ContentBuilderMethod { get; private set; } = "tp_DocumentGet";

        /// <summary>
        /// The name of the built-in method to get document with schema settings.
        /// </summary>
        [DefaultValue("tp_GetDocumentWithSchemaSettings")]
        public string DocumentWithSchemaBuilderMethod { get; private set; } = "tp_GetDocumentWithSchemaSettings";

        /// <summary>
        /// The resulting file extension, for instance &quot;.txt&quot;.
        /// </summary>
        [DefaultValue(".txt")]
        public string FileExtension { get; private set; } = ".txt";

        /// <summary>
        /// Id of the XML Schema Output Setting item.
        /// </summary>
        public string OutputSettingId { get; private set; } = string.Empty;

        #endregion

        #region Public methods

        /// <summary>
        /// Creates <see cref="ConversionSettings"/> from json string
        /// </summary>
        /// <param name="jsonData">The json data</param>
        /// <returns><see cref="ConversionSettings"/> instance</returns>
        public static ConversionSettings FromJson(string jsonData)
        {
            // A JSON null or empty input gives a null dictionary, which FromDictionary rejects
            // with ArgumentNullException. Every value must be a string, so a number or boolean
            // here fails deserialization.
            var tempSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
            return FromDictionary(tempSettings);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Try to get settings from jsonData (or key-value dictionary)
        /// </summary>
        /// <param name="settings">Dictionary representation of settings</param>
        /// <returns><see cref="ConversionSettings"/> instance</returns>
        internal static ConversionSettings FromDictionary(Dictionary<string, string> settings)
        {
            // Keys are matched exactly and case-sensitively, so "DocumentId" is ignored. Any
            // missing key keeps the property's initializer default.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // The [DefaultValue] attributes do not always match the initializers: DocumentItemType
            // starts as "tp_Block", not empty.
            var readSettings = new ConversionSettings();
            // A present key overwrites the default even when its value is empty or null. Only
            // fileExtension guards against that.
            if (settings.TryGetValue("documentId", out string docIdValue))
            {
                readSettings.DocumentId = docIdValue;
            }

            if (settings.TryGetValue("documentItemType", out string docItemTypeValue))
            {
                readSettings.DocumentItemType = docItemTypeValue;
            }

            if (settings.TryGetValue("languageCode", out string langValue))
            {
                readSettings.LanguageCode = langValue;
            }

            if (settings.TryGetValue("filterCondition", out string filterValue))
            {
                readSettings.FilterCondition = filterValue;
            }

            // An unrecognized value becomes Unknown rather than keeping the default Join, so a
            // typo changes behaviour instead of being ignored.
            if (settings.TryGetValue("documentAllocation", out string docAllocationValue))
            {
                readSettings.DocumentAllocation = ParseDocumentAllocation(docAllocationValue);
            }

            // An unrecognized value becomes Unknown rather than keeping the default FromSource.
            if (settings.TryGetValue("resourceAllocation", out string resAllocationValue))
            {
                readSettings.ResourceAllocation = ParseResourceAllocation(resAllocationValue);
            }

            if (settings.TryGetValue("fileExtension", out string fileExtValue))
            {
                // The return value is not used here. SetExtension is called only for its effect on
                // FileExtension.
                readSettings.SetExtension(fileExtValue);
            }

            if (settings.TryGetValue("contentBuilderMethod", out string contentBuilderMethodValue))
            {
                readSettings.ContentBuilderMethod = contentBuilderMethodValue;
            }

            if (settings.TryGetValue("documentWithSchemaBuilderMethod", out string documentWithSchemaMethodValue))
            {
                readSettings.DocumentWithSchemaBuilderMethod = documentWithSchemaMethodValue;
            }

            if (settings.TryGetValue("outputSettingId", out string outputSettingIdValue))
            {
                readSettings.OutputSettingId = outputSettingIdValue;
            }

            return readSettings;
        }

        /// <summary>
        /// Initialize file extension
        /// </summary>
        /// <param name="fileExtension">The extension</param>
        /// <returns>Initialized extension</returns>
        private string SetExtension(string fileExtension)
        {
            // A null or empty extension keeps the current value, ".txt" by default, instead of
            // clearing it.
            if (!string.IsNullOrEmpty(fileExtension))
            {
                // A leading dot is added when missing, so "pdf" becomes ".pdf" and ".pdf" stays
                // ".pdf". The ordinal comparison keeps culture rules out of the check.
                FileExtension = fileExtension.StartsWith(".", StringComparison.Ordinal) ? fileExtension : "." + fileExtension;
            }

            return FileExtension;
        }

        /// <summary>
        /// Parse strin with document allocation type to <see cref="LinkedDocumentAllocationType"/>
        /// </summary>
        /// <param name="allocationType">The string value of allocation type</param>
        /// <returns><see cref="LinkedDocumentAllocationType"/> value</returns>
        public static LinkedDocumentAllocationType ParseDocumentAllocation(string allocationType)
        {
            // Matching is exact and case-sensitive: "Join" or " join" yields Unknown, and null
            // also yields Unknown.
            switch (allocationType)
            {
                case "separate":
                    return LinkedDocumentAllocationType.Separate;
                case "join":
                    return LinkedDocumentAllocationType.Join;
                case "skip":
                    return LinkedDocumentAllocationType.Skip;
                default:
                    return LinkedDocumentAllocationType.Unknown;
            }
        }

        /// <summary>
        /// Parse strin with resource allocation type to <see cref="ResourceAllocationType"/>
        /// </summary>
        /// <param name="allocationType">The string value of allocation type</param>
        /// <returns><see cref="ResourceAllocationType"/> value</returns>
        public static ResourceAllocationType ParseResourceAllocation(string allocationType)
        {
            // Only lowercase "standalone" and "source" are recognized. Everything else, including
            // null, yields Unknown.
            switch (allocationType)
            {
                case "standalone":
                    return ResourceAllocationType.Standalone;
                case "source":
                    return ResourceAllocationType.FromSource;
                default:
                    return ResourceAllocationType.Unknown;
            }
        }
        #endregion
    }
}
