namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    /// <summary>
    /// The request data that every processing context carries.
    /// </summary>
    internal record CwsContextBase
    {
        public CwsRequestData Request { get; init; }
    }
}
