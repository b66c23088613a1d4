/*
 * Represents one vault file that can be held in any of four storage containers: permanent,
 * transaction, failed transaction or recycle bin. Every file operation goes to the container for
 * the file's current location. Each container is a lazily created stored file, so its store object
 * is built only the first time that location is used. Moving to another location is the one
 * operation that changes this object's state. It moves the stored data first and then updates the
 * current location, and after that all reads, writes and metadata come from the new container.
 */
using Aras.Vault.Server.Plugins.Abstractions;
using Aras.Vault.Server.Interface;

namespace Aras.Vault.Server.VaultFile
{
    internal class VaultFile : IVaultFile
    {
        /// <summary>
        /// The constructor fills all four locations, and looking up a location outside these keys
        /// throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<VaultFileContainer, Lazy<IStoredFile>> _containers;

        public VaultFile(
            string fileId,
            VaultFileContainer location,
            Lazy<IStoredFile> permanentStore,
            Lazy<IStoredFile> transactionsStore,
            Lazy<IStoredFile> failedTransactionsStore,
            Lazy<IStoredFile> recycleStore)
        {
            Id = fileId;

            CurrentLocation = location;

            _containers = new Dictionary<VaultFileContainer, Lazy<IStoredFile>>
            {
                [VaultFileContainer.Permanent] = permanentStore,
                [VaultFileContainer.Transaction] = transactionsStore,
                [VaultFileContainer.FailedTransaction] = failedTransactionsStore,
                [VaultFileContainer.RecycleBin] = recycleStore,
            };
        }

        /// <summary>
        /// Gets the current location in which a file is stored
        /// </summary>
        private IStoredFile CurrentContainer => _containers[CurrentLocation].Value;

        /// <summary>
        /// The setter is private, and after construction only MoveToAsync(VaultFileContainer,
        /// CancellationToken) changes this value.
        /// </summary>
        private VaultFileContainer CurrentLocation { get; set; }

        /// <summary>
        /// Gets the file identifier
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Whether file exists in inner representation or not
        /// </summary>
        public bool Exists => CurrentContainer.Exists;

        /// <summary>
        /// Length of stored file in bytes
        /// </summary>
        public long Length => CurrentContainer.Length;

        /// <summary>
        /// Name of stored file (location dependent/name that will be returned when downloading)
        /// </summary>
        public string Name => CurrentContainer.Name;

        /// <inheritdoc cref="IStoredFile.RenameAsync(string, CancellationToken)"/>
        public Task RenameAsync(string newName, CancellationToken cancellationToken)
        {
            // The new name goes through the server's file-path-component check first, and the
            // value returned by that check is what reaches the container.
            newName = VaultServer.CheckFilePathComponent("fileName", newName);
            return CurrentContainer.RenameAsync(newName, cancellationToken);
        }

        /// <inheritdoc cref="IStoredFile.CopyToAsync(IStoredFile, CancellationToken)"/>
        public Task CopyToAsync(IStoredFile targetFile, CancellationToken cancellationToken)
        {
            // When the target is another VaultFile, its current container is taken out of it, so
            // the copy goes directly from store to store. For example, copying a file held in
            // Transaction to a VaultFile held in Permanent copies into that file's permanent
            // store.
            if (targetFile is VaultFile vaultFile)
            {
                return CurrentContainer.CopyToAsync(vaultFile.CurrentContainer, cancellationToken);
            }

            return CurrentContainer.CopyToAsync(targetFile, cancellationToken);
        }

        /// <inheritdoc cref="IStoredFile.MoveToAsync(IStoredFile, CancellationToken)"/>
        public Task MoveToAsync(IStoredFile targetFile, CancellationToken cancellationToken)
        {
            // The target is unwrapped the same way as in CopyToAsync, so the data moves into the
            // target VaultFile's current container. The CurrentLocation of neither VaultFile is
            // changed by this overload.
            if (targetFile is VaultFile vaultFile)
            {
                return CurrentContainer.MoveToAsync(vaultFile.CurrentContainer, cancellationToken);
            }

            return CurrentContainer.MoveToAsync(targetFile, cancellationToken);
        }

        /// <inheritdoc cref="MoveToAsync(VaultFileContainer, CancellationToken)"/>
        public async Task MoveToAsync(VaultFileContainer targetLocation, CancellationToken cancellationToken)
        {
            // Moving to the location the file already has returns without work, so no store is
            // asked to move onto itself.
            if (CurrentLocation == targetLocation)
            {
                return;
            }
            await CurrentContainer.MoveToAsync(_containers[targetLocation].Value, cancellationToken);
            // CurrentLocation is updated only after the move completes. If the move throws, the
            // file still points at the old container.
            CurrentLocation = targetLocation;
        }

        /// <inheritdoc cref="IReadOnlyStoredFile.OpenReadAsync(CancellationToken)"/>
        public Task<Stream> OpenReadAsync(CancellationToken cancellationToken)
        {
            return CurrentContainer.OpenReadAsync(cancellationToken);
        }

        /// <inheritdoc cref="IStoredFile.OpenWriteAsync(CancellationToken)"/>
        public Task<Stream> OpenWriteAsync(CancellationToken cancellationToken)
        {
            return CurrentContainer.OpenWriteAsync(cancellationToken);
        }

        /// <inheritdoc cref="IStoredFile.AppendAsync(byte[], long, CancellationToken)"/>
        public Task AppendAsync(byte[] data, long appendPosition, CancellationToken cancellationToken)
        {
            return CurrentContainer.AppendAsync(data, appendPosition, cancellationToken);
        }

        /// <inheritdoc cref="IReadOnlyStoredFile.DownloadAsync(HttpResponse, bool, CancellationToken)"/>
        public Task DownloadAsync(HttpResponse response, bool tryRedirect, CancellationToken cancellationToken)
        {
            return CurrentContainer.DownloadAsync(response, tryRedirect, cancellationToken);
        }

        /// <inheritdoc cref="IReadOnlyStoredFile.DownloadAsync(HttpResponse, long, long, CancellationToken)"/>
        public Task DownloadAsync(HttpResponse response, long offset, long length, CancellationToken cancellationToken)
        {
            return CurrentContainer.DownloadAsync(response, offset, length, cancellationToken);
        }

        /// <inheritdoc cref="IStoredFile.DeleteAsync(CancellationToken)"/>
        public Task DeleteAsync(CancellationToken cancellationToken)
        {
            return CurrentContainer.DeleteAsync(cancellationToken);
        }

        /// <inheritdoc cref="IStoredFile.AsReadOnly"/>
        public IReadOnlyStoredFile AsReadOnly()
        {
            // The read-only view is taken from whichever container is current at the time of the
            // call.
            return CurrentContainer.AsReadOnly();
        }
    }
}
