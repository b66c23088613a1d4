using System.Collections.Specialized;

namespace Aras.Vault.Server
{
    /// <summary>
    /// The incoming request as the vault reads it: form (or query) values and headers by name.
    /// </summary>
    internal interface IHttpRequest
    {
        NameValueCollection Form { get; }

        NameValueCollection Headers { get; }

        Stream InputStream { get; }

        HttpRequest HttpRequest { get; }

        void SetRequestFormProperty(NameValueCollection formPropertyValue);
    }
}
