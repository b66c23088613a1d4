/*
 * Finds the first property of a JSON object whose name matches ignoring case.
 */
using System.Linq;
using System.Text.Json;

namespace Aras.Server.ConfigurableWebServices.Extensions;

internal static class JsonElementExtensions
{
    internal static bool TryGetPropertyCaseInsensitive(this JsonElement jsonElement, string propertyName, out JsonElement property)
    {
        property = jsonElement
          .EnumerateObject()
          .FirstOrDefault(p => string.Equals(p.Name, propertyName, System.StringComparison.OrdinalIgnoreCase)).Value;

        // When nothing matches, FirstOrDefault yields a default JsonProperty whose Value has kind
        // Undefined, so this returns false.
        return property.ValueKind != JsonValueKind.Undefined;
    }
}
