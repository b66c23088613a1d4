/*
 * Declares rewriting a request's JSON body with its relationship aliases replaced, returning the
 * new body text.
 */
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Newtonsoft.Json.Linq;

namespace Aras.Server.ConfigurableWebServices;

internal interface IJsonRequestPreprocessor
{
    string ReplaceRelationshipsAliasesInBody(CwsProcessingContext processingContext);
}
