using System;
using System.IO;
using System.Net;
using System.Text;
using Aras.Net;

namespace Aras.PDFTron
{
    internal class InnovatorServerRequestSender : IInnovatorServerRequestSender
    {
        private readonly IUserTokenProvider _userTokenProvider;
        private readonly ApplicationRequestProvider _applicationRequestProvider;
        public InnovatorServerRequestSender(IUserTokenProvider userTokenProvider, ApplicationRequestProvider applicationRequestProvider)
        {
            this._userTokenProvider = userTokenProvider;
            _applicationRequestProvider = applicationRequestProvider;
        }

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <param name="innovatorServerUri">The Innovator server uri.</param>
        /// <param name="dbName">The Innovator database name.</param>
        /// <param name="action">The SOAP action.</param>
        /// <param name="body">The message body.</param>
        /// <returns>Response stream.</returns>
        public string SendRequest(Uri innovatorServerUri, string dbName, string action, string body)
        {
            // A fresh per-instance cookie container is shared by the main request and the logoff
            // request. This means the logoff reaches the same server session.
            var cookieContaner = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
            var webRequest = (HttpWebRequest)_applicationRequestProvider.GetWebRequest(innovatorServerUri, cookieContaner);

            //Write data to the request
            var requestData = Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='utf-8' ?>" + body);
            string userToken = this._userTokenProvider.Get();
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml";
            webRequest.ContentLength = requestData.Length;
            // Custom Innovator headers carry the user token and database instead of a login.
            // AUTHUSERTOKEN comes from the token provider, which signs in and promotes the file
            // token on every call.
            webRequest.Headers.Add("LIKEVALIDATEUSER", "1");
            webRequest.Headers.Add("SOAPAction", action);
            // NOTE! Required credentials for getting file
            webRequest.Headers.Add("AUTHUSERTOKEN", userToken);
            webRequest.Headers.Add("DATABASE", dbName);

            var stream = webRequest.GetRequestStream();

            try
            {
                stream.Write(requestData, 0, requestData.Length);
            }
            finally
            {
                stream.Flush();
                stream.Dispose();
            }

            string result = null;

            // Case when webRequest.GetResponse throw Exception triggered when invoked method have to return empty values in most cases.
            // WebException Or WebRequest.GetResponse Throws a WebException with the WebExceptionStatus.ProtocolError property value when a protocol error occurs. The WebResponse object that contains the error response from the Internet resource is accessed by the WebException.Response property.
            // https://msdn.microsoft.com/en-us/library/debx8sh9(v=vs.110).aspx
            // More details are presented by the link below.
            // http://stackoverflow.com/questions/1352299/httpwebrequest-getresponse-throws-exception-on-http-status-500-response
            var webResponce = (HttpWebResponse)webRequest.GetResponse();
            if (webRequest.HaveResponse)
            {
                // The reply is always decoded as UTF-8, whatever charset the server declares. The
                // response object itself is not disposed here.
                using (StreamReader responseStreamReader = new StreamReader(webResponce.GetResponseStream(), new UTF8Encoding()))
                {
                    result = responseStreamReader.ReadToEnd();
                }
            }
            //Logoff
            webRequest = (HttpWebRequest)ApplicationRequestProvider.Instance.GetWebRequest(innovatorServerUri, cookieContaner);
            requestData = Encoding.UTF8.GetBytes("<?xml version='1.0' encoding='utf-8' ?><logoff skip_unlock = '1' />");
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml";
            webRequest.ContentLength = requestData.Length;
            webRequest.Headers.Add("SOAPAction", "Logoff");
            webRequest.Headers.Add("AUTHUSERTOKEN", userToken);
            webRequest.Headers.Add("DATABASE", dbName);
            // The logoff body is written and its response is requested and released, so the method
            // waits for the logoff reply.
            stream = webRequest.GetRequestStream();

            try
            {
                stream.Write(requestData, 0, requestData.Length);
            }
            finally
            {
                stream.Flush();
                stream.Dispose();
            }

            using (webRequest.GetResponse())
            {
            }

            return result;
        }
    }
}
