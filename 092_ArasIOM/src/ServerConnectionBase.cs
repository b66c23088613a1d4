using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.IOM
{
    /// <summary>
    /// Sends each action as a SOAP request to the server's InnovatorServer.aspx: the action in the
    /// SOAPACTION header, the AML inside an element of the action's name in the SOAP body. The
    /// reply, a fault included, is loaded into outDom. Subclasses put the credentials on.
    /// </summary>
    public abstract class ServerConnectionBase : IServerConnection, IDisposable
    {
        internal const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpClient _client;

        protected ServerConnectionBase(string innovatorServerUrl)
        {
            // A base URL gets the server's path, as the OAuth discovery of the same URL does.
            if (!innovatorServerUrl.EndsWith("InnovatorServer.aspx", StringComparison.OrdinalIgnoreCase))
            {
                innovatorServerUrl = innovatorServerUrl.TrimEnd('/') + "/Server/InnovatorServer.aspx";
            }
            Url = new Uri(innovatorServerUrl);
            _client = new HttpClient(new SocketsHttpHandler { CookieContainer = new CookieContainer() }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        public Uri Url { get; }

        /// <summary>
        /// When set, every request goes through it, so it may resend with other credentials.
        /// </summary>
        public IRequestSender RequestSender { get; set; }

        /// <summary>Milliseconds the request may take until the reply's headers are in.</summary>
        public int Timeout { get; set; } = 100000;

        /// <summary>Milliseconds reading the reply's body may take.</summary>
        public int ReadWriteTimeout { get; set; } = 300000;

        public abstract string getUserID();

        public abstract string GetDatabaseName();

        public virtual void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom)
        {
            string body = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + SoapNamespace + "\"><SOAP-ENV:Body><" + actionName + ">"
                + inDom?.DocumentElement?.OuterXml + "</" + actionName + "></SOAP-ENV:Body></SOAP-ENV:Envelope>";
            using var response = Send(actionName, body, true);
            string reply;
            using (var reading = new System.Threading.CancellationTokenSource(ReadWriteTimeout))
            {
                reply = response.Content.ReadAsStringAsync(reading.Token).GetAwaiter().GetResult();
            }
            try
            {
                outDom.LoadXml(reply);
                return;
            }
            catch (XmlException) when (!response.IsSuccessStatusCode)
            {
            }
            outDom.LoadXml(MakeFault(((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture),
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "Response status code does not indicate success: {0} ({1}).", (int)response.StatusCode, response.ReasonPhrase)));
        }

        /// <summary>
        /// Sends once with the credentials at hand; a reply refused as unauthenticated is sent
        /// once more with fresh ones when the subclass can renew them.
        /// </summary>
        private HttpResponseMessage Send(string actionName, string body, bool firstTry)
        {
            Func<HttpRequestMessage> create = () =>
            {
                var request = new HttpRequestMessage(HttpMethod.Post, Url)
                {
                    Content = new StringContent(body, Encoding.UTF8, "text/xml"),
                };
                request.Headers.Add("SOAPACTION", actionName);
                AddCredentials(request, !firstTry);
                return request;
            };
            Func<HttpRequestMessage, HttpResponseMessage> send = request =>
            {
                using var cancellation = new System.Threading.CancellationTokenSource(Timeout);
                return _client.Send(request, HttpCompletionOption.ResponseHeadersRead, cancellation.Token);
            };
            var response = RequestSender != null ? RequestSender.GetResponse(create, send) : send(create());
            if (firstTry && IsUnauthenticated(response) && CanRenewCredentials)
            {
                response.Dispose();
                return Send(actionName, body, false);
            }
            return response;
        }

        protected abstract void AddCredentials(HttpRequestMessage request, bool renew);

        protected abstract bool IsUnauthenticated(HttpResponseMessage response);

        protected abstract bool CanRenewCredentials { get; }

        internal static string MakeFault(string faultCode, string faultString)
        {
            var doc = new XmlDocument();
            var envelope = doc.AppendChild(doc.CreateElement("SOAP-ENV", "Envelope", SoapNamespace));
            var fault = envelope.AppendChild(doc.CreateElement("SOAP-ENV", "Body", SoapNamespace)).AppendChild(doc.CreateElement("SOAP-ENV", "Fault", SoapNamespace));
            fault.AppendChild(doc.CreateElement("faultcode")).InnerText = faultCode;
            fault.AppendChild(doc.CreateElement("faultstring")).InnerText = faultString;
            return doc.OuterXml;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
