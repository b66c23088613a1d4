/*
 * Request body model that binds the JSON property "parameters" to an array of
 * FileDownloadParameters.
 */
using Aras.Server.Core.BrokerService;
using Newtonsoft.Json;

namespace Aras.Server.Models.AuthenticationBroker;

class GetFilesDownloadTokensModel
{
    [JsonProperty(PropertyName = "parameters")]
    public FileDownloadParameters[] Parameters { get; set; }
}
