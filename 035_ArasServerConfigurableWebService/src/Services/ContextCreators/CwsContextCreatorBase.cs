/*
 * Generic base for context creators: CreateContextAsync makes a new TContext with only Request
 * set, and derived creators override it, call base, then fill in their own fields.
 */
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices.Services.ContextCreators;

internal abstract class CwsContextCreatorBase<TContext> where TContext : CwsContextBase, new()
{
    internal virtual async Task<TContext> CreateContextAsync(CwsRequestData requestData)
    {
        var processingContext = new TContext
        {
            Request = requestData,
        };

        return await Task.FromResult(processingContext);
    }
}
