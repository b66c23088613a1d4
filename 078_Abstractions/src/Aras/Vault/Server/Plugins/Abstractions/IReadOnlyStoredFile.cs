  using System.IO;
  using System.Threading;
  using System.Threading.Tasks;
  using Microsoft.AspNetCore.Http;

  namespace Aras.Vault.Server.Plugins.Abstractions;

  /// <summary>
  /// Represents a file which can only be read.
  /// </summary>
  internal interface IReadOnlyStoredFile
  {
    /// <summary>
    /// Gets the file's length (in bytes). If the file doesn't exist, the value is 0.
    /// </summary>
    long Length { get; }

    /// <summary>
    /// Gets the file's name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Opens a stream to read from the file.
    /// </summary>
    Task<Stream> OpenReadAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes the file to an <see cref="HttpResponse"/>.
    /// </summary>
    Task DownloadAsync(HttpResponse response, bool tryRedirect = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes the file to an <see cref="HttpResponse"/>, only the bytes between <paramref name="offset"/> and <paramref name="length"/>.
    /// </summary>
    Task DownloadAsync(HttpResponse response, long offset, long length, CancellationToken cancellationToken = default);
  }
