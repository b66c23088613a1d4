/*
 * Bundles a token with its user, database, scopes, protocol and authentication type. The
 * parameterless constructor leaves the read-only values null and ProtocolType at its default,
 * Standard.
 */
using System.Collections.Generic;

namespace Aras.OAuth.Model
{
    internal class TokenValidationInfo
    {
        internal string User { get; }
        internal string Database { get; }
        internal string Token { get; }
        internal IEnumerable<string> Scopes { get; }
        internal ProtocolType ProtocolType { get; set; }
        internal string AuthenticationType { get; set; }

        internal TokenValidationInfo() { }

        internal TokenValidationInfo(
            string user,
            string database,
            string token,
            IEnumerable<string> scopes,
            ProtocolType protocolType,
            string identityProvider)
        {
            User = user;
            Database = database;
            Token = token;
            Scopes = scopes;
            ProtocolType = protocolType;
            AuthenticationType = GetAuthenticateType(identityProvider);
        }

        /// <summary>
        /// A null or empty identity provider becomes "local", so "" yields "local" while "ad" is
        /// kept as is; whitespace is not treated as empty.
        /// </summary>
        private static string GetAuthenticateType(string identityProvider)
        {
            var authenticationType = identityProvider;
            if (string.IsNullOrEmpty(authenticationType))
            {
                authenticationType = "local";
            }

            return authenticationType;
        }
    }
}
