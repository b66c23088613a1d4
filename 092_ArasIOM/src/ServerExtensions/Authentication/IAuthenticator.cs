using System.Net;
using System.Net.Http;
using System.ServiceModel.Channels;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// Puts credentials on outgoing requests: PreAuthenticate with what it already holds,
    /// Authenticate with fresh ones after IsUnauthenticated has rejected a reply.
    /// </summary>
    public interface IAuthenticator
    {
        void PreAuthenticate(HttpWebRequest request);

        void PreAuthenticate(HttpRequestMessageProperty requestMessageProperty);

        void PreAuthenticate(HttpRequestMessage requestMessage);

        bool IsUnauthenticated(HttpWebResponse response);

        bool IsUnauthenticated(HttpResponseMessage response);

        void Authenticate(HttpWebRequest request);

        void Authenticate(HttpRequestMessageProperty requestMessageProperty);

        void Authenticate(HttpRequestMessage requestMessage);
    }
}
