using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Models.Helpers
{
    /// <summary>
    /// Reads a JSON object into a dictionary. A value that is a string is taken as it is for
    /// string entries and as AML of one item otherwise; an empty text gives an empty dictionary.
    /// </summary>
    public static class JsonDictionary<T>
    {
        public static Dictionary<string, T> ParseDictionary(string json)
        {
            var result = new Dictionary<string, T>();
            if (string.IsNullOrWhiteSpace(json))
            {
                return result;
            }

            foreach (var entry in JObject.Parse(json))
            {
                result[entry.Key] = typeof(T) == typeof(string) || entry.Value.Type != JTokenType.String
                    ? entry.Value.ToObject<T>()
                    : SerializeUtils.GetItemFromAml<T>((string)entry.Value);
            }

            return result;
        }
    }
}
