/*
 * Parses an OAuth discovery document from its JSON text into read-only endpoint strings and a
 * protocol type. Callers get the matching header names and status code through ProtocolInfo.
 */
using System;
using System.Text.Json;

namespace Aras.IOM.OAuth
{
    /// <summary>
    /// The OAuth server's discovery document: its endpoints and, under "protocol_info", the
    /// protocol type its tokens use (Standard when the document names none).
    /// </summary>
    public class DiscoveryDocument
    {
        public DiscoveryDocument(string json)
        {
            // Invalid JSON throws JsonException here. The JsonDocument is disposed when the
            // constructor ends, so every value is copied out into strings before then.
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            Issuer = GetString(root, "issuer");
            TokenEndpoint = GetString(root, "token_endpoint");
            AuthorizationEndpoint = GetString(root, "authorization_endpoint");
            JwksUri = GetString(root, "jwks_uri");
            ProtocolType = ProtocolType.Standard;
            if (root.TryGetProperty("protocol_info", out var protocolInfo) && protocolInfo.ValueKind == JsonValueKind.Object
                && protocolInfo.TryGetProperty("protocol_type", out var protocolType))
            {
                // A number is cast directly to the enum. A string is parsed ignoring case, so
                // "custom" gives Custom. An unknown name throws, and so does any value kind other
                // than number or string.
                ProtocolType = protocolType.ValueKind == JsonValueKind.Number
                    ? (ProtocolType)protocolType.GetInt32()
                    : Enum.Parse<ProtocolType>(protocolType.GetString(), true);
            }
        }

        public string Issuer { get; }

        public string TokenEndpoint { get; }

        public string AuthorizationEndpoint { get; }

        public string JwksUri { get; }

        public ProtocolType ProtocolType { get; }

        public ProtocolInfo ProtocolInfo => ProtocolInfo.Get(ProtocolType);

        /// <summary>
        /// The constructor does not fill this; it stays null until a caller sets it.
        /// </summary>
        public string KeySetJson { get; set; }

        private static string GetString(JsonElement root, string name)
        {
            // Gives null when the property is missing or holds anything other than a JSON string,
            // such as a number or null.
            return root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }
    }
}
