/*
 * Routes TransformVaultServerURL actions to the vault server. The handler holds the injected
 * IVaultServer and passes each action's input and output DOMs straight to its URL transformation.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Vault.ActionHandling {
    internal sealed class TransformVaultServerURLHandler: IActionHandler<TransformVaultServerURL> {
        private readonly IVaultServer _vaultServer;

        public TransformVaultServerURLHandler( IVaultServer vaultServer ) {
            _vaultServer = vaultServer;
        }

        public void Invoke( TransformVaultServerURL action ) {
            _vaultServer.TransformVaultServerUrl( action.InDom, action.OutDom );
        }
    }
}
