/*
 * Reads the output-format JSON with Json.NET into an OutputFormatInfo and accepts only the type
 * "flat", in any letter case.
 */
using Newtonsoft.Json.Linq;

namespace Aras.QueryBuilder.Formatters;

internal class OutputFormatInfoParser
{
    internal const string FlatXmlTypeName = "flat";

    /// <summary>
    /// Create OutputFormatInfo model from json.
    /// </summary>
    /// <exception cref="InvalidOperationException">In case the type given in JSON is not supported.</exception>
    internal static OutputFormatInfo Parse(string json)
    {
        // Empty input skips the type check; the factory treats this result as structured output.
        if (string.IsNullOrEmpty(json))
        {
            return new OutputFormatInfo(string.Empty, string.Empty);
        }

        var val = JObject.Parse(json);

        // Missing fields become null, and a missing type then fails the check below.
        var type = val["type"]?.ToString();
        var keyProperties = val["key_properties"]?.ToString();

        // Input that is not a JSON object has already thrown in JObject.Parse.
        if (
            !new List<string>() { FlatXmlTypeName }
                .Any(s => s.Equals(type, StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException("type=" + type +
                                                " is not supported, the only supported type (case insensitive) is " +
                                                FlatXmlTypeName);
        }

        return new OutputFormatInfo(type, keyProperties);
    }
}
