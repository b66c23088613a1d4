/*
 * Wraps any payload so that Json.NET serializes it under a single property named "d", as in {"d":
 * ...}.
 */
using Newtonsoft.Json;

namespace Aras.Server.Models.AuthenticationBroker
{
    class AuthenticationBrokerResponseModel
    {
        [JsonProperty(PropertyName = "d")]
        public object ResponseData { get; set; }

        public AuthenticationBrokerResponseModel (object responseData)
        {
            ResponseData = responseData;
        }
    }
}
