/*
 * Handles VaultServerEvent actions by passing each action's input and output DOMs to the injected
 * IVaultServer's event-application method. The only state the handler keeps is that reference.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Vault.ActionHandling {
    internal sealed class VaultServerEventHandler: IActionHandler<VaultServerEvent> {
        private readonly IVaultServer _vaultServer;

        public VaultServerEventHandler( IVaultServer vaultServer ) {
            _vaultServer = vaultServer;
        }

        public void Invoke( VaultServerEvent action ) {
            _vaultServer.ApplyVaultServerEvents( action.InDom, action.OutDom ); 
        }
    }
}
