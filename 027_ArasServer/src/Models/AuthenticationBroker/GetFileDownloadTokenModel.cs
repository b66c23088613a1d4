/*
 * Request body model that binds the JSON property "param" to one FileDownloadParameters object.
 */
using Aras.Server.Core.BrokerService;
using Newtonsoft.Json;

namespace Aras.Server.Models.AuthenticationBroker;

class GetFileDownloadTokenModel
{
    [JsonProperty(PropertyName = "param")]
    public FileDownloadParameters Parameters { get; set; }
}
