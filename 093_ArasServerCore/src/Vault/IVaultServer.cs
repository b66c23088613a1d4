using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The server's link to its vault servers.
	/// </summary>
	public interface IVaultServer
	{
		/// <summary>Writes the vault server URL of the request's vault, transformed for this server, to outDom.</summary>
		void TransformVaultServerUrl(XmlDocument inDom, XmlDocument outDom);

		/// <summary>
		/// Posts requestXml with the SOAP action to the vault's server and loads its answer into replyDom.
		/// A vault that cannot be reached is thrown when throwOnError is set, else written to replyDom as a fault.
		/// </summary>
		void SendRequestToVaultServer(VaultInfo vaultInfo, string requestXml, string soapAction, XmlDocument replyDom,
			System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> headers, string userName, bool throwOnError, int timeout);

		/// <summary>Runs the File events a vault server reports (idlist, event) and answers in outDom.</summary>
		void ApplyVaultServerEvents(XmlDocument inDom, XmlDocument outDom);
	}
}
