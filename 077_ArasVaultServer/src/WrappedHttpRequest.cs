using System.IO;
using System.Collections.Specialized;
using Microsoft.Extensions.Primitives;

namespace Aras.Vault.Server
{
    /// <summary>
    /// Adds the IHttpRequest interface to classes which do not implement that interface
    /// </summary>
    internal class WrappedHttpRequest : IHttpRequest
    {
        /// <inheritdoc cref="IHttpRequest.Form"/>
        public NameValueCollection Form
        {
            get
            {
                // The form is built once on first read and cached, so changes to the request after
                // that are not seen.
                if (_form == null)
                {
                    IEnumerable<KeyValuePair<string, StringValues>> requestFormElements = null;

                    try
                    {
                        // Requests without a form content type take their parameters from the
                        // query string.
                        if (HttpRequest.HasFormContentType && HttpRequest.Form != null)
                        {
                            requestFormElements = HttpRequest.Form;
                        }
                        else
                        {
                            requestFormElements = HttpRequest.Query;
                        }
                    }
                    catch (IOException)
                    {
                        // in some cases when resource has no body, for example "BeginTransaction" or "RollbackTransaction" SOAP-actions, 
                        // we can't access HttpRequest.Form - it throws IOException but we do not need it for this method
                        // So for these cases let's collect form elements (request parameters) from "query string" (HttpRequest.Query)
                        if(Headers["SOAPAction"] == "BeginTransaction" || Headers["SOAPAction"] == "RollbackTransaction")
                        {
                            requestFormElements = HttpRequest.Query;
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // Only the first element of the StringValues can be saved, since the rest
                    // of the elements are not used.
                    _form = requestFormElements.Aggregate(new NameValueCollection(), (seed, current) =>
                    {
                        // Only the first value of a repeated key is kept, and a key with no values
                        // is stored as null.
                        seed.Add(current.Key, current.Value.FirstOrDefault());
                        return seed;
                    });
                }
                // A collection set through SetRequestFormProperty takes precedence over the form
                // read from the request, though the form is still built and cached first.
                return _rewrittenRequestFormProperty ?? _form;
            }
        }

        /// <inheritdoc cref="IHttpRequest.Headers"/>
        public NameValueCollection Headers
        {
            get
            {
                if (_headers == null)
                {
                    // Multiple values for a header are joined into one comma-separated string by
                    // the StringValues conversion.
                    _headers = HttpRequest.Headers.Aggregate(new NameValueCollection(100), (seed, current) =>
                    {
                        seed.Add(current.Key, current.Value);
                        return seed;
                    });
                }

                return _headers;
            }
        }

        /// <inheritdoc cref="IHttpRequest.InputStream"/>
        public Stream InputStream => HttpRequest.Body;

        /// <inheritdoc cref="IHttpRequest.SetRequestFormProperty"/>
        public void SetRequestFormProperty(NameValueCollection formPropertyValue)
        {
            _rewrittenRequestFormProperty = formPropertyValue;
        }

        private NameValueCollection _form;
        private NameValueCollection _headers;
        private NameValueCollection _rewrittenRequestFormProperty;

        public WrappedHttpRequest(HttpRequest request)
        {  
            // A null request is rejected here, so HttpRequest is never null afterwards.
            HttpRequest = request ?? throw new ArgumentException("Request can't be null");
        }

        public HttpRequest HttpRequest { get; }
    }
}
