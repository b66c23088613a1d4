/*
 * An exception for SOAP fault errors that can carry an HTTP status and, optionally, the fault XML
 * as an XPath-navigable document. Its Message adds the messages of any inner exceptions to its
 * own.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.XPath;

namespace Aras.Vault.Server.Exceptions
{
    /// <summary>
    /// Describes general issues with Soap Fault web service exceptions
    /// </summary>
    public class SoapFaultException : Exception
    {
        /// <summary>
        /// Left at the default value of 0 by the constructors that take no status.
        /// </summary>
        private HttpStatusCode _status;
        public HttpStatusCode Status
        {
            get => _status;
            private set => _status = value;
        }

        /// <summary>
        /// Set only by the XML constructor, and null for every other constructor.
        /// </summary>
        private IXPathNavigable _xmlDoc;

        public override string Message
        {
            get
            {
                // Flattening lists the leaf messages of nested aggregates one per line. For
                // example, base "Fault" with inner messages "A" and "B" gives "Fault\r\nA\r\nB".
                if (this.InnerException is AggregateException e)
                {
                    string Message = base.Message + "\r\n" + string.Join("\r\n", e.Flatten().InnerExceptions.Select(e => e.Message));
                    return Message;
                }
                else if (this.InnerException != null)
                {
                    string Message = base.Message + "\r\n" + this.InnerException.Message;
                    return Message;
                }
                else
                {
                    string Message = base.Message;
                    return Message;
                }
            }
        }

        public IXPathNavigable XmlDoc
        {
            get => _xmlDoc;
            private set => _xmlDoc = value;
        }

        public SoapFaultException(string msg)
            : base(msg)
        {
        }

        public SoapFaultException(string msg, HttpStatusCode httpStatus)
            : base(msg)
        {
            Status = httpStatus;
        }

        /// <summary>
        /// No message is passed to the base class, so base.Message falls back to the framework's
        /// default text.
        /// </summary>
        public SoapFaultException(IXPathNavigable xml, HttpStatusCode httpStatus = default)
        {
            Status = httpStatus;
            XmlDoc = xml;
        }
        public SoapFaultException(){}

        public SoapFaultException(string msg, Exception innerException) : base(msg, innerException){}
    }
}
