/*
 * Declares the step that, where needed, changes types in an OData response to the schema's types,
 * using the request's processing context.
 */
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;
using Microsoft.OData.UriParser;
using Newtonsoft.Json.Linq;

namespace Aras.Server.ConfigurableWebServices;

internal interface IOdataResponsePostprocessor
{
    void AdjustInnovatorTypesInResponseWithSchemaTypesIfNeeded(CwsProcessingContext processingContext, IODataResponse odataResponse);
}
