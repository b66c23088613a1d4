/*
 * Validates SOAP request XML and runs a named SOAP action on a request document, returning the
 * response XML.
 */
using System.Xml;

namespace Aras.Server.Services
{
    internal interface ISoapActionProcessor
    {
        void ValidateRequestXml(XmlDocument requestDom);

        XmlDocument ProcessSoapAction(string soapAction, XmlDocument requestDom);
    }
}
