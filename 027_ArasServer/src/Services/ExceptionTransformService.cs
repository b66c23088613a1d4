using System;
using System.Xml;
using Aras.Server.Core;

namespace Aras.Server.Services
{
    /// <summary>
    /// A server fault (InnovatorServerException) reaches the caller as it is, also when it is
    /// wrapped (by the container or a handler); any other exception reaches it as it is (the OData
    /// service answers its kinds with their own statuses), and in a SOAP fault document as a
    /// general server fault with its message.
    /// </summary>
    internal class ExceptionTransformService : IExceptionTransformService
    {
        public XmlDocument TransformExceptionToSoapFaultResponse(Exception exception, string actionDescription = null)
        {
            var serverException = TransformToResponseExceptionForUser(exception) as InnovatorServerException ?? new InnovatorServerException(exception.Message, exception);
            var faultDom = BaseXml.CreateNewXMLDocument();
            if (actionDescription == null)
            {
                serverException.ToSoapFault(faultDom);
            }
            else
            {
                // The detail names the action the fault happened in.
                Soap.SetErrorMessage(faultDom, serverException.FaultCode, serverException.Message, actionDescription);
            }

            return faultDom;
        }

        public Exception TransformToResponseExceptionForUser(Exception exception)
        {
            for (var inner = exception; inner != null; inner = inner.InnerException)
            {
                if (inner is InnovatorServerException serverException)
                {
                    return serverException;
                }
            }

            return exception;
        }
    }
}
