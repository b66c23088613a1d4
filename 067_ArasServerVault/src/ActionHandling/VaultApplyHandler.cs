/*
 * One handler serves both VaultApplyAML and VaultApplyItem actions. It hands each action's input
 * and output DOMs to the injected IVaultActionProcessor, so both action types go through the same
 * processing path.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Vault.ActionHandling {
    internal sealed class VaultApplyHandler: IActionHandler<VaultApplyAML>, IActionHandler<VaultApplyItem> {
        private readonly IVaultActionProcessor _vaultActionProcessor;

        public VaultApplyHandler( IVaultActionProcessor vaultActionProcessor ) {
            _vaultActionProcessor = vaultActionProcessor;
        }
        
        public void Invoke( VaultApplyAML action ) {
            // The only difference between the two Invoke overloads is the label string passed as
            // the third argument.
            _vaultActionProcessor.Process( action.InDom, action.OutDom, "VaultApplyAml" );
        }
        
        public void Invoke( VaultApplyItem action ) {
            _vaultActionProcessor.Process( action.InDom, action.OutDom, "VaultApplyItem" );
        }
    }
}
