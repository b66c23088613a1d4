/*
 * Turns the AML response held in a processing context into an OData JSON response. A JSONBuilder
 * is created on each call from the context's OData rules and metadata. Action requests are handed,
 * with that builder, to the injected action response builder; every other request is parsed by the
 * builder itself.
 */
using Aras.Server.ConfigurableWebServices.Extensions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.Core;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices
{
    internal class JsonResponseBuilder : IJsonResponseBuilder
    {
        private readonly JSONBuilderOptions _builderOptions;
        private readonly IActionResponseBuilder _actionResponseBuilder;
        private readonly ILogger _logger;
        private readonly ISessionI18nProvider _sessionI18NProvider;

        public JsonResponseBuilder(IActionResponseBuilder actionResponseBuilder, ILogger<JsonResponseBuilder> logger, ISessionI18nProvider sessionI18NProvider)
        {
            _actionResponseBuilder = actionResponseBuilder;
            _logger = logger;
            _sessionI18NProvider = sessionI18NProvider;
            // The options are fixed once per instance; the time zone is read from the session's
            // i18n context at construction time and is null when no provider is injected.
            _builderOptions = new JSONBuilderOptions(true, true, _sessionI18NProvider?.GetSessionI18nContext().GetTimeZone());
        }

        public IODataResponse BuildJsonResponse(CwsProcessingContext processingContext)
        {
            var jsonBuilder = new JSONBuilder(processingContext.ODataRules!, processingContext.ODataMetadata, _builderOptions);
            // Precondition: ODataUri must already be set on the context, since its path decides
            // between the two branches.
            if (processingContext.ODataUri!.Path.IsActionRequest())
            {
                _logger.LogActionExecution("Build JSON response for action request started");
                return _actionResponseBuilder.BuildActionResponse(processingContext.AmlResponse, jsonBuilder, processingContext.ODataUri.Path, processingContext.SchemaDefinition!);
            }

            _logger.LogActionExecution("Build JSON response for request started");
            return jsonBuilder.Parse(processingContext.AmlResponse!);
        }
    }
}
