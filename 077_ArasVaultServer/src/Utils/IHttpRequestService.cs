using System.Xml;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Vault.Server.Interface;

namespace Aras.Vault.Server.Utils
{
    /// <summary>
    /// Posts AML to the Innovator server and reads the SOAP reply.
    /// </summary>
    internal interface IHttpRequestService : IDisposable
    {
        Task<XmlDocument> SendRequestAsync(IRequestSender requestSender, Uri url, string aml, IEnumerable<KeyValuePair<string, string>> headers);
    }

    /// <summary>
    /// Calls another vault: SOAP requests and file downloads (replication, copies between vaults).
    /// </summary>
    internal interface IVaultRequestService
    {
        Task<XmlDocument> SendRequestAsync(IRequestSender requestSender, Uri url, string aml, IEnumerable<KeyValuePair<string, string>> headers);

        Task DownloadFile(IRequestSender requestSender, Uri url, IVaultFile vf, IEnumerable<KeyValuePair<string, string>> headers);
    }
}
