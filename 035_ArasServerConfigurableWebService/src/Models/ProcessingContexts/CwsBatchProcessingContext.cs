/*
 * Context for a batch: the batch request and whether processing goes on after a failed request.
 */
using Aras.Server.OData;

namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsBatchProcessingContext : CwsProcessingContextBase
    {
        public BatchRequest BatchRequest { get; set; }

        public bool ContinueOnError { get; set; }
    }
}
