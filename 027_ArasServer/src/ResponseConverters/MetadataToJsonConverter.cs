/*
 * Writes a metadata response whose payload is JSON text stored inside the XML, passing it to the
 * output as a parsed token.
 */
namespace Aras.Server.ResponseConverters
{
    using System;
    using System.Globalization;
    using Aras.Server.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal class MetadataToJsonConverter : JsonConverter<MetadataResponse>
    {
        public override void WriteJson(JsonWriter writer, MetadataResponse value, JsonSerializer serializer)
        {
            // Takes the first Result element nested in another Result; a missing or blank one
            // throws ArgumentException.
            var resultNode = value.Response.SelectSingleNode("//*/Result/Result");

            if (resultNode == null || string.IsNullOrWhiteSpace(resultNode.InnerText))
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Json value result node that contain metadata not found",
                        Array.Empty<object>()),
                    "value");
            }

            var jsonText = resultNode.InnerText;
            // DateParseHandling.None keeps date-like strings as strings, so they are written back
            // exactly as received.
            var json = JsonConvert.DeserializeObject(
                jsonText,
                new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.None,
                }) as JToken;

            // Written raw, so the JSON text re-serialized from the token goes straight to the
            // output.
            writer.WriteRaw(JsonConvert.SerializeObject(json));
        }

        public override MetadataResponse ReadJson(JsonReader reader, Type objectType, MetadataResponse existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
