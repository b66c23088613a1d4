/*
 * Shared JSON serializer settings that write camelCase property names and write enum values as
 * their names instead of numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Aras.Telemetry
{
    internal static class TelemetryOptionsJson
    {
        public static readonly JsonSerializerOptions SerializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() },
        };
    }
}
