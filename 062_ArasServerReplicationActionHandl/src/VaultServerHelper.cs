using Aras.IOM;

namespace Aras.Server.Replication.ActionHandlers;

internal static class VaultServerHelper
{
    /// <summary>The vault's URL pattern: its vault_url_internal when asked for and set, else its vault_url.</summary>
    public static string GetVaultUrl(Item vault, bool internalUrl)
    {
        string url = internalUrl ? vault.getProperty("vault_url_internal") : null;
        return string.IsNullOrEmpty(url) ? vault.getProperty("vault_url") : url;
    }
}
