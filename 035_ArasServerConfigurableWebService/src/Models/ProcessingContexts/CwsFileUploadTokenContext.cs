/*
 * Context for issuing a file upload token: the token request's data and the token issued for it.
 */
using Aras.ConfigurableWebServices.Models;

namespace Aras.Server.ConfigurableWebServices.Models.ProcessingContexts
{
    internal record CwsFileUploadTokenContext : CwsContextBase
    {
        public CwsFileUploadTokenRequestData RequestTokenData { get; set; }

        public string FileUploadAccessToken { get; set; }
    }
}
