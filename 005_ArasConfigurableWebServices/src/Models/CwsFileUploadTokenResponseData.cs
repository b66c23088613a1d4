using System.Text.Json.Serialization;

namespace Aras.ConfigurableWebServices.Models;

/// <summary>
/// Response of the privateCwsGetFileUploadToken endpoint. Contains token that should be used for all subsequent file operations for vaulting.
/// </summary>
internal record CwsFileUploadTokenResponseData
{
    /// <summary>
    /// Token used for performing file vault operations such as upload or download
    /// </summary>
    [JsonPropertyName("vault_access_token")]
    public string VaultAccessToken
    {
        get;
        // Init-only, so the token cannot change once the response is built.
        init;
    }
}
