/*
 * Endpoint behavior that, when added to a WCF client endpoint, registers an
 * HttpRequestHeaderInspector carrying the supplied callback, so the callback can edit the HTTP
 * headers of each outgoing request. Only the client hook does work; the binding, dispatch and
 * validation hooks are empty.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Aras.IOM
{
    internal class HttpRequestHeaderBehavior : IEndpointBehavior
    {
        private readonly Action<HttpRequestMessageProperty> _requestInspectorMethod;
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpRequestHeaderBehavior"/> class.
        /// </summary>
        /// <param name="requestInspectorMethod">The request inspector method.</param>
        internal HttpRequestHeaderBehavior(Action<HttpRequestMessageProperty> requestInspectorMethod)
        {
            // The callback is not checked for null here; the inspector rejects null when
            // ApplyClientBehavior builds it.
            this._requestInspectorMethod = requestInspectorMethod;
        }

        #endregion

        #region IEndpointBehavior Members

        void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Each application adds a new inspector, so applying the behavior twice runs the callback
        /// twice per request.
        /// </summary>
        void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            if (clientRuntime == null)
                throw new ArgumentNullException("clientRuntime");
            var inspector = new HttpRequestHeaderInspector(this._requestInspectorMethod);
            clientRuntime.ClientMessageInspectors.Add(inspector);
        }

        void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        void IEndpointBehavior.Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}
