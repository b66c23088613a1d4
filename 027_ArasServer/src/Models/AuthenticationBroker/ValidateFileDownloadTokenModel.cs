/*
 * Request body model that carries a token string under "token" and one FileDownloadParameters
 * object under "param".
 */
using Aras.Server.Core.BrokerService;
using Newtonsoft.Json;

namespace Aras.Server.Models.AuthenticationBroker;
class ValidateFileDownloadTokenModel
{
    [JsonProperty(PropertyName = "token")]
    public string Token { get; set; }

    [JsonProperty(PropertyName = "param")]
    public FileDownloadParameters Parameters { get; set; }
}
