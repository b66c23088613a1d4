/*
 * Bundles what the validation rules read for one request: the OData URI and path, the schema, the
 * raw request data, the logger and the item-type caches. The body is parsed on first use and the
 * document is kept for later calls, so all rules share one JsonDocument. Dispose releases it,
 * after which JsonElements taken from it can no longer be used.
 */
using System;
using System.Text.Json;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Microsoft.Extensions.Logging;
using Microsoft.OData;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// A context for CWS request validation.
    /// </summary>
    internal sealed class ValidationContext : IDisposable
    {
        private JsonDocument _bodyJsonDocument;

        internal ODataUri ODataUri { get; }
        
        /// <summary>
        /// Null when ODataUri is null.
        /// </summary>
        internal ODataPath ODataPath => ODataUri?.Path;
        internal SchemaDefinition SchemaDefinition { get; }
        internal CwsRequestData RequestData { get; }
        internal ILogger Logger { get; }
        internal Aras.Server.Core.ICacheItemType CacheItemType { get; }
        internal Aras.Server.Core.ICacheProperties CacheProperties { get; }

        /// <summary>
        /// Values are copied from the processing context once and are read-only afterwards.
        /// </summary>
        internal ValidationContext(CwsProcessingContextBase processingContext, Aras.Server.Core.ICacheItemType cacheItemType, Aras.Server.Core.ICacheProperties cacheProperties, ILogger logger = null)
        {
            ODataUri = processingContext.ODataUri;
            SchemaDefinition = processingContext.SchemaDefinition;
            CacheItemType = cacheItemType;
            CacheProperties = cacheProperties;
            RequestData = processingContext.Request;
            Logger = logger;
        }

        /// <summary>
        /// Returns request body parsed into a JsonDocument.
        /// </summary>
        internal JsonDocument GetBodyAsJsonDocument()
        {
            // A null parse result is not stored, so each later call parses the body again.
            return _bodyJsonDocument ??= JsonBodyParser.Parse(RequestData.Body, Logger);
        }

        /// <summary>
        /// Returns request body JSON root element.
        /// </summary>
        internal bool TryGetRootBodyElement(out JsonElement jsonRoot)
        {
            // Returns false only when the body did not parse; the root may still be any JSON kind,
            // which callers check.
            var jsonDocument = GetBodyAsJsonDocument();
            if (jsonDocument != null)
            {
                jsonRoot = jsonDocument.RootElement;
                return true;
            }

            jsonRoot = default;
            return false;
        }

        public void Dispose()
        {
            // Disposes the document only if it was actually parsed.
            _bodyJsonDocument?.Dispose();
        }
    }
}
