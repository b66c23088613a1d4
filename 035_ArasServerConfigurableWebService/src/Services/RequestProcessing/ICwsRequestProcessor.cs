/*
 * Declares processing a request either from a web service name, version and optional request data,
 * or from a context already made.
 */
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.OData;

namespace Aras.Server.ConfigurableWebServices.Services.RequestProcessing;

internal interface ICwsRequestProcessor<TContext>
{
    Task<IODataResponse> ProcessAsync(string wsName, int wsVersion, CwsRequestData requestData = null);

    Task<IODataResponse> ProcessAsync(TContext processingContext);
}
