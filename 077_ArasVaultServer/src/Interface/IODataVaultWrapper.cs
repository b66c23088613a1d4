using System.Collections.Specialized;
using System.Xml;

namespace Aras.Vault.Server
{
    /// <summary>
    /// One part of an OData $batch request.
    /// </summary>
    internal interface IBatchRequestPart
    {
        string RawHeadersData { get; }
        NameValueCollection Headers { get; }
        string Method { get; }
        string Uri { get; }
        string Body { get; }
    }

    /// <summary>
    /// What an OData request hands back: status, content type and body.
    /// </summary>
    internal interface IODataResponseData
    {
        int StatusCode { get; }
        string ContentType { get; }
        string OutputMessage { get; }
    }

    /// <summary>
    /// The state of an OData vault request once the vault server has run it.
    /// </summary>
    internal interface IODataVaultWrapper
    {
        XmlDocument InDom { get; }
        XmlDocument OutDom { get; }
        XmlDocument LastXMLErrorResponse { get; }
        IBatchRequestPart[] BatchRequestParts { get; }
        bool CloseSessionAllowed { get; set; }
        void CloseInnovatorSession();
    }
}
