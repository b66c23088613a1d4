/*
 * Controls how dictionaries of string to string are written to and read from JSON.
 * ConnectorKeyIdConverter writes each pair as a property of one JSON object and reads such an
 * object back into a new dictionary. ExcludePropertyContractResolver drops chosen members from
 * serialization by their C# names. The two are independent; a serializer can be given either or
 * both.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Aras.Server.GraphNavigation
{
    /// <summary>
    /// Writes a connector id as a JSON object of name to id, and reads one back with every value
    /// taken as text.
    /// </summary>
    internal class ConnectorKeyIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IDictionary<string, string>).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var result = new Dictionary<string, string>();
            // A JSON null yields an empty dictionary, never null.
            if (reader.TokenType == JsonToken.Null)
            {
                return result;
            }

            foreach (var property in JObject.Load(reader).Properties())
            {
                // Non-string values are kept as their text, so a number 5 becomes "5"; a nested
                // object or array becomes its JSON text; only a JSON null stays null.
                result[property.Name] = property.Value.Type == JTokenType.Null ? null : property.Value.ToString();
            }

            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The cast assumes CanConvert accepted the type; a null value would throw here.
            foreach (var pair in (IDictionary<string, string>)value)
            {
                writer.WritePropertyName(pair.Key);
                writer.WriteValue(pair.Value);
            }

            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Leaves out of the JSON the properties whose C# names are listed.
    /// </summary>
    internal class ExcludePropertyContractResolver : DefaultContractResolver
    {
        private readonly ICollection<string> _excludedProperties;

        public ExcludePropertyContractResolver(ICollection<string> excludedProperties)
        {
            _excludedProperties = excludedProperties;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Matching uses UnderlyingName, the C# member name, so a renamed JSON name does not
            // escape exclusion; the |= keeps members the base resolver already ignored.
            property.Ignored |= _excludedProperties.Contains(property.UnderlyingName);
            return property;
        }
    }
}
