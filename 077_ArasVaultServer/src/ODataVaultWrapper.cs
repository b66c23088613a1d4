/*
 * Exposes an ODataVaultServer's documents, batch parts and session control through
 * IODataVaultWrapper. Each member reads or writes the server directly rather than a snapshot, so
 * values reflect the server's state at the moment of access.
 */
using Aras.Vault.Server.Transaction;
using System.Xml;

namespace Aras.Vault.Server
{
    internal class ODataVaultWrapper : IODataVaultWrapper
    {
		private readonly ODataVaultServer _vaultServer;
		internal ODataVaultWrapper(
			ODataVaultServer vaultServer
		) {
			_vaultServer = vaultServer;
		}

		XmlDocument IODataVaultWrapper.InDom => _vaultServer.InDom;
        XmlDocument IODataVaultWrapper.OutDom => _vaultServer.OutDom;
        XmlDocument IODataVaultWrapper.LastXMLErrorResponse => _vaultServer.LastXMLErrorResponse;
        IBatchRequestPart[] IODataVaultWrapper.BatchRequestParts => _vaultServer.RequestParts;
        bool IODataVaultWrapper.CloseSessionAllowed { get => _vaultServer.CloseSessionAllowed; set => _vaultServer.CloseSessionAllowed = value; }
		void IODataVaultWrapper.CloseInnovatorSession() => _vaultServer.CloseInnovatorSession();
    }
}
