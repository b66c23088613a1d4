namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Settings a client uses to get tokens from the OAuth server.
    /// </summary>
    internal class ClientConfiguration : BaseConfiguration
    {
        internal ClientConfiguration(string serverId, string id, BaseSecret secret, string serverLocationUrl) : base(serverId)
        {
            Id = id;
            Secret = secret;
            ServerLocationUrl = serverLocationUrl;
        }

        internal string Id { get; }

        /// <summary>
        /// Null unless the client authenticates with a certificate.
        /// </summary>
        internal BaseSecret Secret { get; }

        internal string ServerLocationUrl { get; }
    }
}
