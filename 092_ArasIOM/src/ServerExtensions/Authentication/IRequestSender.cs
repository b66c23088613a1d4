using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// Sends a request built by the factory; an implementation may build and send it again, e.g.
    /// with fresh credentials.
    /// </summary>
    public interface IRequestSender
    {
        /// <summary>Sends the built request, first writing its body through the callback when one is given.</summary>
        HttpWebResponse GetResponse(Func<HttpWebRequest> createRequest, Action<Stream> requestStreamCallback);

        HttpResponseMessage GetResponse(Func<HttpRequestMessage> createHttpRequestMessage, Func<HttpRequestMessage, HttpResponseMessage> sendAction);

        Task<HttpResponseMessage> GetResponseAsync(Func<HttpRequestMessage> createHttpRequestMessage, Func<HttpRequestMessage, Task<HttpResponseMessage>> sendAction);
    }
}
