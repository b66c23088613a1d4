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

		/// <summary>Runs the File events a vault server reports (idlist, event) and answers in outDom.</summary>
		void ApplyVaultServerEvents(XmlDocument inDom, XmlDocument outDom);
	}
}
