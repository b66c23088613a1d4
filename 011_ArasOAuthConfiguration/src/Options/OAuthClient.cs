namespace Aras.OAuth.Configuration.Options
{
    /// <summary>
    /// Represents configuration settings for the <see cref="OAuthClient"/>.
    /// </summary>
    internal class OAuthClient
    {
        /// <summary>
        /// The client identifier of the local identity server.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Settings for the client secret.
        /// </summary>
        public Secret Secret { get; set; }

        /// <summary>
        /// The audience the requested authorization server token will be valid for.
        /// The default value is <b>OAuthServer</b>.
        /// </summary>
        public string Audience { get; set; } = "OAuthServer";

        /// <summary>
        /// Settings of the authorization server location.
        /// </summary>
        public ServerLocation ServerLocation { get; set; }
    }
}
