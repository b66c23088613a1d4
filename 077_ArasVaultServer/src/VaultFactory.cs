/*
 * Builds vault file objects for a database, file id, file name and optional transaction. Each
 * object holds one lazily created stored-file handle for each of the four containers: permanent,
 * transaction, failed transaction and recycle bin. A configuration flag decides whether those
 * handles come from plugin storage or are DiskFile instances on local disk. The lookup methods
 * build a file for each candidate container and check Exists. They return the first file found,
 * throw, or report false when none exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aras.Vault.Server.Configuration;
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.Plugins.Abstractions;
using Microsoft.Extensions.Options;

namespace Aras.Vault.Server
{
    /// <summary>
    /// Responsible for creating or loading <see cref="IVaultFile"/> from storage.
    /// </summary>
    internal sealed class VaultFactory : IVaultFactory
    {
        private const VaultFileContainer Transaction = VaultFileContainer.Transaction;
        private readonly VaultServerOptions _vaultServerOptions;
        private readonly IMimeTypeMappingConfiguration _mimeTypeMappingConfiguration;
        private readonly IDirectoryInfoFactory _directoryFactory;
        private readonly IFileStreamFactory _fileStreamFactory;
        private readonly IRetryHelper _retryHelper;

        public VaultFactory(
            IOptions<VaultServerOptions> vaultServerOptions,
            IMimeTypeMappingConfiguration mimeTypeMappingConfiguration,
            IDirectoryInfoFactory directoryFactory,
            IFileStreamFactory fileStreamFactory,
            IRetryHelper retryHelper
            )
        {
            _vaultServerOptions = vaultServerOptions.Value;
            _mimeTypeMappingConfiguration = mimeTypeMappingConfiguration;
            _directoryFactory = directoryFactory;
            _fileStreamFactory = fileStreamFactory;
            _retryHelper = retryHelper;
        }

        /// <inheritdoc/>
        public IVaultFile NewFile(VaultFileOptions vaultFileOptions)
        {
            // A file name is required for new files, because writing needs a name before any file
            // exists.
            ArgumentException.ThrowIfNullOrEmpty(vaultFileOptions.FileName, nameof(vaultFileOptions));

            // A transaction id sends the new file to the transaction container; without one it
            // goes straight to the permanent container.
            return NewFile(vaultFileOptions, vaultFileOptions.TransactionId != null ? Transaction : VaultFileContainer.Permanent);
        }

        /// <inheritdoc/>
        public IVaultFile GetFile(VaultFileOptions vaultFileOptions, VaultFileContainer container)
        {
            var file = NewFile(vaultFileOptions, container);
            if (!file.Exists)
                throw new FileNotFoundException($"File with id {vaultFileOptions.FileId} was not found in the specified container.");

            return file;
        }

        /// <inheritdoc/>
        public IVaultFile GetFile(VaultFileOptions vaultFileOptions, IEnumerable<VaultFileContainer> containers)
        {
            // Containers are checked in the order given, and Select runs lazily, so the search
            // stops at the first container where the file exists.
            return 
                containers.Select(container =>
                    NewFile(vaultFileOptions, container)) 
                    .FirstOrDefault(vf => vf.Exists)
                    //throw exception if this is not found.
                    ?? throw new FileNotFoundException($"File with id {vaultFileOptions.FileId} was not found in the specified containers.");
        }

        /// <inheritdoc/>
        public bool TryGetFile(VaultFileOptions vaultFileOptions, VaultFileContainer container, out IVaultFile? vaultFile)
        {
            var file = NewFile(vaultFileOptions, container);
            // A file that does not exist is not returned; the out value is set to null instead.
            vaultFile = file.Exists ? file : null;
            return vaultFile != null;
        }

        /// <inheritdoc/>
        public bool TryGetFile(VaultFileOptions vaultFileOptions, IEnumerable<VaultFileContainer> containers, out IVaultFile vaultFile)
        {
            // vaultFile is null when the file exists in none of the given containers.
            vaultFile =
                containers.Select(container =>
                        NewFile(vaultFileOptions, container))
                    .FirstOrDefault(vf => vf.Exists);

            return vaultFile != null;
        }

        private VaultFile.VaultFile NewFile(VaultFileOptions vaultFileOptions, VaultFileContainer location)
        {

            var (dbName, fileId, fileName, transactionId) = vaultFileOptions;

            // The storage backend is chosen once per call. Plugin storage gets a container prefix
            // from GetPrefix, while disk storage passes the container to DiskFile, which turns it
            // into a directory.
            Func<VaultFileContainer, Lazy<IStoredFile>> storedFileFactory = _vaultServerOptions.IsPluginStorage
                ? container => new Lazy<IStoredFile>(() => _vaultServerOptions.GetStoredFile(dbName, fileId, transactionId, GetPrefix(container), fileName, _mimeTypeMappingConfiguration))
                : container => new Lazy<IStoredFile>(() => new DiskFile(dbName, fileId, fileName, transactionId, container, _directoryFactory, _fileStreamFactory, _vaultServerOptions, _retryHelper));
            
            // Wrapping each handle in Lazy means no stored-file object is built until the
            // VaultFile first uses that container. The location argument marks which container the
            // file is currently in.
            return new VaultFile.VaultFile(
                fileId,
                location,
                storedFileFactory(VaultFileContainer.Permanent),
                storedFileFactory(VaultFileContainer.Transaction),
                storedFileFactory(VaultFileContainer.FailedTransaction),
                storedFileFactory(VaultFileContainer.RecycleBin)
            );
        }

        /// <summary>
        /// Gets prefix of container where the file is stored. This is used in plugins, like azure, to differentiate the containers by name.
        /// </summary>
        /// <param name="container">Name of container.</param>
        /// <returns>Container prefix.</returns>
        private static string? GetPrefix(VaultFileContainer container)
        {
            // Permanent, or any value not listed, gets a null prefix; the three other containers
            // each get their own name.
            return container switch
            {
                VaultFileContainer.Transaction => "Transactions",
                VaultFileContainer.FailedTransaction => "FailedTransactions",
                VaultFileContainer.RecycleBin => "VaultRecycleBin",
                _ => null
            };
        }
    }
}
