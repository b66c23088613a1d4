using System.Net.Http;

namespace Aras.IOM
{
    /// <summary>
    /// A reply whose HTTP status is not a success and whose body is no SOAP message. The reply is
    /// kept so that callers can still read its status.
    /// </summary>
    public class IomHttpRequestException : HttpRequestException
    {
        public IomHttpRequestException(string message, HttpResponseMessage response) : base(message, null, response?.StatusCode)
        {
            Response = response;
        }

        public HttpResponseMessage Response { get; }
    }
}
