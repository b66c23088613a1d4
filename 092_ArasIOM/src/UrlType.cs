namespace Aras.IOM
{
    /// <summary>
    /// What a file URL carries: SecurityToken a download token, DirectedVaultReadUrl only the
    /// vault's read address (the reader brings its own credentials).
    /// </summary>
    public enum UrlType
    {
        SecurityToken,
        DirectedVaultReadUrl,
    }

    /// <summary>
    /// Which of a vault's URLs is used: its public vault_url, its vault_url_internal (the public one
    /// when it has none), or the public URL of the vault the file is located in.
    /// </summary>
    public enum VaultUrlType
    {
        PublicUrl,
        InternalUrl,
        SourceVaultServer,
    }
}
