/*
 * Contract that turns a VaultInfo into a vault server URL pattern string.
 */
namespace Aras.Server.Vault {
    internal interface IVaultServerUrlProvider {
        string GetVaultServerUrlPattern( Aras.Server.Core.VaultInfo vaultInfo );
    }
}
