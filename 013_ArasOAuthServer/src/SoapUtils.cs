/*
 * Reads fault details out of a SOAP response using XPath. Envelope, Body and Fault are matched by
 * local-name(), so any namespace prefix works. Faultstring, detail and message are matched as
 * plain unqualified names. HasFault only tests whether the Fault element exists. The string
 * readers return an empty string or null when a node or attribute is missing.
 */
using System.Xml;

namespace Aras.OAuth.Server
{
    internal static class SoapUtils
    {
        private const string FaultNodeXPath = "//*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']";
        private const string EnvelopeBodyFaultStringXPath = "//*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']/faultstring";
        private const string DetailNodeXPath = "//*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']/detail";
        private const string MessageNodeXPath = "//*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']/detail/message[@key='password_hash_algorithm']";
        private const string ExceptionNodeXPath = "//*[local-name()='exception']";

        internal static bool HasFault(XmlDocument response)
        {
            var bodyNode = response.SelectSingleNode(FaultNodeXPath);

            return bodyNode is not null;
        }

        internal static string TryGetFaultString(XmlDocument response)
        {
            var faultStringNode = response.SelectSingleNode(EnvelopeBodyFaultStringXPath);

            // A missing faultstring element yields an empty string rather than null.
            return faultStringNode?.InnerText ?? string.Empty;
        }
        
        internal static string GetPasswordHashAlgorithm(XmlDocument document)
        {
            // Selects the detail message whose key attribute is password_hash_algorithm. The
            // method returns that element's value attribute, or null if either is absent.
            var passwordHashAlgorithmNode = document.SelectSingleNode(MessageNodeXPath);
            var passwordHashAlgorithm = passwordHashAlgorithmNode?.Attributes?["value"]?.Value;
            return passwordHashAlgorithm;
        }
        
        internal static string GetServerExceptionType(XmlDocument document)
        {
            var faultNode = document.SelectSingleNode(DetailNodeXPath);
            // The exception path starts with //, so it searches the whole document rather than
            // only under detail. The detail node only decides whether that search runs at all.
            var exceptionNode = faultNode?.SelectSingleNode(ExceptionNodeXPath);
            var exceptionType = exceptionNode?.Attributes?["type"]?.Value;
            return exceptionType;
        }
    }
}
