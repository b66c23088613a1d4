  using System.IO;
  using System.Threading;
  using System.Threading.Tasks;

  namespace Aras.Vault.Server.Plugins.Abstractions;

  /// <summary>
  /// Represents a file on the storage.
  /// </summary>
  internal interface IStoredFile : IReadOnlyStoredFile
  {
    /// <summary>
    /// Gets if the file exists (is completely uploaded).
    /// </summary>
    bool Exists { get; }

    /// <summary>
    /// Renames the file.
    /// </summary>
    Task RenameAsync(string newName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Opens a stream to write to the file. If the file doesn't exist, it is created.
    /// </summary>
    Task<Stream> OpenWriteAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Appends data to the file starting at the specified position.
    /// </summary>
    Task AppendAsync(byte[] data, long appendPosition, CancellationToken cancellationToken = default);

    /// <summary>
    /// Moves the file's content to another file (which might be a different type of file).
    /// Also deletes the file.
    /// </summary>
    Task MoveToAsync(IStoredFile targetFile, CancellationToken cancellationToken = default);

    /// <summary>
    /// Copies the file to another file (which might be a different type of file).
    /// </summary>
    Task CopyToAsync(IStoredFile targetFile, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the file if it exists.
    /// </summary>
    Task DeleteAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the file itself, but as a read-only file.
    /// </summary>
    IReadOnlyStoredFile AsReadOnly();
  }
