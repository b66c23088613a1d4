using System;
using Microsoft.IdentityModel.Tokens;

namespace Aras.ConfigurableWebServices.Authentication
{
    /// <summary>
    /// Represents an API key used for authentication, containing the associated database
    /// and the entropy key portion.
    /// </summary>
    internal class ApiKey
    {
        public const string AuthenticationScheme = "apikey";

        /// <summary>
        /// Prefix for ApiKey is APIKEY_.
        /// </summary>
        internal const string ApiKeyPrefix = "APIKEY_";

        /// <summary>
        /// Fixed length of the entropy portion of the API key.
        /// </summary>
        private const int KeyEntropyLength = 32;

        /// <summary>
        /// The entropy key portion of the API key.
        /// </summary>
        private string _keyEntropy;

        private ApiKey(string entropyKey, string database)
        {
            _keyEntropy = entropyKey;
            Database = database;
        }

        /// <summary>
        /// Gets the database to use. Might be empty or null if database is not required.
        /// Will be empty or null if only the API key was specified in connection string.
        /// </summary>
        public string Database { get; }

        /// <summary>
        /// Creates a new API Key instance for the specified database.
        /// </summary>
        /// <param name="database">The name of the database to associate with the API key.</param>
        /// <returns>A new ApiKey instance containing the generated token and database name.</returns>
        public static ApiKey Create(string database)
        {
            return new ApiKey(RandomString.Base62(KeyEntropyLength), database);
        }

        /// <summary>
        /// Parses an API key string (e.g., "APIKEY_1234567890abcdef") into an ApiKey instance.
        /// </summary>
        /// <param name="value">The API key string to parse. Must begin with the "APIKEY_" prefix.</param>
        /// <returns>An ApiKey instance containing the parsed token.</returns>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="value"/> is null, empty, or does not start with the required prefix.
        /// </exception>
        public static ApiKey Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("API Key cannot be null or empty.", nameof(value));
            }

            if (!value.StartsWith(ApiKeyPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid API Key format.", nameof(value));
            }

            // The text after the prefix is Base64Url of "database.entropy". The prefix match
            // ignores case, so "apikey_" is accepted too.
            string decodedApiKey = Base64UrlEncoder.Decode(value[ApiKeyPrefix.Length..]);
            // Validation runs before slicing, which guarantees a '.' exists and keeps
            // separatorIndex non-negative below.
            ValidateKeyEntropyFormat(decodedApiKey);
            // The last dot is used because the Base62 entropy never contains '.', while a database
            // name may. For example, "db.prod.<32 chars>" gives the database "db.prod".
            int separatorIndex = decodedApiKey.LastIndexOf('.');
            string database = decodedApiKey[..separatorIndex];
            return new ApiKey(decodedApiKey[(separatorIndex + 1)..], database);
        }

        /// <summary>
        /// Returns a string representation of the API key, prefixed and encoded.
        /// </summary>
        /// <returns>The API key string starting with the configured prefix.</returns>
        public override string ToString()
        {
            // A null Database concatenates as empty, so this key round-trips through Parse with
            // Database "" rather than null.
            return ApiKeyPrefix + Base64UrlEncoder.Encode(Database + "." + _keyEntropy);
        }

        /// <summary>
        /// Attempts to parse an API key string, returning null if parsing fails.
        /// </summary>
        /// <param name="value">The API key string to parse.</param>
        /// <returns>An ApiKey instance if parsing succeeds; otherwise, null.</returns>
        public static ApiKey TryParse(string value)
        {
            // Any failure, including malformed Base64Url, an empty value or a wrong entropy
            // length, becomes null.
            try
            {
                return Parse(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void ValidateKeyEntropyFormat(string decodedApiKey)
        {
            if (string.IsNullOrWhiteSpace(decodedApiKey))
            {
                throw new ArgumentException("Invalid API Key format.", nameof(decodedApiKey));
            }

            string[] parts = decodedApiKey.Split('.');
            // There must be at least one '.', and the segment after the last '.' must be exactly
            // KeyEntropyLength (32) characters. An empty database (".<32 chars>") passes.
            if ((parts.Length <= 1) || (parts[^1].Length != KeyEntropyLength))
            {
                throw new ArgumentException("Invalid API Key format.", nameof(decodedApiKey));
            }
        }
    }
}
