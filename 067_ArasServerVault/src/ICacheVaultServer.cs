/*
 * Contract for fetching a Core VaultInfo by its string id.
 */
namespace Aras.Server.Vault {
    internal interface ICacheVaultServer {
        Aras.Server.Core.VaultInfo GetVaultInfo( string id );
    }
}
