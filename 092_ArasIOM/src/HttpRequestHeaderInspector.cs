/*
 * Client message inspector that, before each request is sent, finds the message's HTTP request
 * property or creates and attaches one, then passes it to the callback given at construction so
 * the callback can set headers. Replies pass through untouched and no correlation state is kept.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Aras.IOM
{
    internal class HttpRequestHeaderInspector : IClientMessageInspector
    {
        private readonly Action<HttpRequestMessageProperty> _requestInspectorMethod;
        #region Constructor(s)
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestHeaderInspector"/> class.
        /// </summary>
        /// <param name="requestInspectorMethod">The request inspector method.</param>
        internal HttpRequestHeaderInspector(Action<HttpRequestMessageProperty> requestInspectorMethod)
        {
            // A null callback fails here, at construction, instead of at the first send.
            _requestInspectorMethod = requestInspectorMethod ?? throw new ArgumentNullException(nameof(requestInspectorMethod));
        }

        #endregion

        #region IClientMessageInspector Members

        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        object IClientMessageInspector.BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            HttpRequestMessageProperty requestProperty;
            object localObj;
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out localObj))
            {
                // If the entry under that name is not an HttpRequestMessageProperty, the as cast
                // yields null and the callback receives null.
                requestProperty = localObj as HttpRequestMessageProperty;
            }
            else
            {
                requestProperty = new HttpRequestMessageProperty();
                // Attaching the new property to the message is what makes the callback's header
                // changes travel with the request.
                request.Properties.Add(HttpRequestMessageProperty.Name, requestProperty);
            }

            this._requestInspectorMethod(requestProperty);
            // Null is returned because AfterReceiveReply uses no correlation state.
            return null;
        }

        #endregion
    }
}
