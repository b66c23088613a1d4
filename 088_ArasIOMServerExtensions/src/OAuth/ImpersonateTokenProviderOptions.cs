using System.Net.Http;

namespace Aras.IOM.OAuth
{
    internal class ImpersonateTokenProviderOptions
    {
        internal string TokenEndpoint { get; set; }

        /// <summary>
        /// The user the token is issued for, in Database.
        /// </summary>
        internal string UserName { get; set; }

        internal string Database { get; set; }

        internal JwtBearerClientAssertionProvider ClientAssertionProvider { get; set; }

        /// <summary>
        /// Null makes each request build its own client from the application's request settings.
        /// </summary>
        internal HttpClient BackChannelClient { get; set; }
    }
}
