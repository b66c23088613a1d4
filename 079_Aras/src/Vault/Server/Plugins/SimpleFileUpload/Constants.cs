namespace Aras.Vault.Server.Plugins.SimpleFileUpload;

/// <summary>
/// The client name must match the name used when registering and resolving the named HttpClient.
/// </summary>
internal static class Constants
{
    /// <summary>
    /// Name of http client, which is created for CWS requests.
    /// </summary>
    internal const string CwsHttpClient = "Aras.CWS.HttpClient";
}
