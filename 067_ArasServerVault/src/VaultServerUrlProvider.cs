namespace Aras.Server.Vault;

/// <summary>
/// The address this server reaches a vault at: the vault's own URL pattern, as its item holds it
/// (the server's configuration names no other address for its vaults).
/// </summary>
internal class VaultServerUrlProvider : IVaultServerUrlProvider
{
    public string GetVaultServerUrlPattern(Aras.Server.Core.VaultInfo vaultInfo)
    {
        return vaultInfo.VaultUrlPattern;
    }
}
