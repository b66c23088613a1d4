/*
 * JSON body returned to the uploader: a file id on success, otherwise an error text.
 */
using System.Text.Json.Serialization;

namespace Aras.Vault.Server.Plugins.SimpleFileUpload
{
  internal record struct ResponseData
  {
    [JsonPropertyName("file_id")]
    public string FileId { get; set; }

    [JsonPropertyName("error_string")]
    public string ErrorString { get; set; }
  }
}
