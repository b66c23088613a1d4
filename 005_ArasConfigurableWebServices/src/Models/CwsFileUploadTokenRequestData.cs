using System.Text.Json.Serialization;

namespace Aras.ConfigurableWebServices.Models;

/// <summary>
/// Model of the data expected by the privateCwsGetFileUploadToken endpoint
/// </summary>
internal record CwsFileUploadTokenRequestData
{
    /// <summary>
    /// Database id where the request was made
    /// </summary>
    /// <remarks>
    /// Needed because we cannot get it from the query path at any loaction as we don't have clear indicator whether URL has interoperability endpoint
    /// </remarks>
    [JsonPropertyName("db_name")]
    public string DbName
    {
        get;
        init;
    }

    /// <summary>
    /// Authentication token used for this request.
    /// </summary>
    /// <remarks>
    /// Needed because we cannot get it from the query path at any loaction as we don't have clear indicator whether URL has interoperability endpoint
    /// </remarks>
    [JsonPropertyName("access_token")]
    public string AccessToken
    {
        get;
        // Stays null when access_token is absent, since nothing marks it required.
        init;
    }

    /// <summary>
    /// Kept out of JSON so callers cannot supply it; it has a setter, unlike the init-only
    /// properties, so the server fills it after deserialization.
    /// </summary>
    [JsonIgnore]
    public string UserName { get; set; }
}
