/*
 * Context for a metadata request, holding the metadata as one string.
 */
namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsMetadataProcessingContext : CwsProcessingContextBase
    {
        public string Metadata { get; set; }
    }
}
