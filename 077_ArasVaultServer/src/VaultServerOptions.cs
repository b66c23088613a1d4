/*
 * Holds the settings ConfigureVaultServerOptions derives from configuration. When
 * InitAppFailedFlag is set, AppFailedReasonFlag explains why, and the properties after the failing
 * step keep their defaults.
 */
namespace Aras.Vault.Server;

internal class VaultServerOptions
{
    public bool InitAppFailedFlag { get; set; }
    public string AppFailedReasonFlag { get; set; }
    public bool IsPluginStorage { get; set; }
    public GetStoredFile GetStoredFile { get; set; }
    public bool SetErrorMessageStackTrace { get; set; }
    public string InnovatorServerUrl { get; set; }
    public string LocalPath { get; set; }
    public string VaultLoginName { get; set; }
    public bool EnforceUserCredentials { get; set; }
    public int CacheControlMaxAge { get; set; }
    public int CacheFlushInterval { get; set; }
    public string VaultServerName { get; set; }
    public string[] VaultTreeConfig { get; set; }
}
