/*
 * Keeps each vault file as the single file inside its own directory, whose path is built from the
 * configured root, the database name, a container subfolder and the file id cut into segments by
 * the tree configuration. Whatever file that directory holds is the stored file, and its name is
 * adopted when none was given. Reads, writes, appends and ranged downloads open streams through
 * the stream factory. Move and copy first clear the target DiskFile, create its directory and give
 * it a name. Creating directories and pruning empty ones lock on objects from a shared static
 * dictionary, and moves and deletes are retried when one particular IOException HResult occurs.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aras.Vault.Server.Configuration;
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.Plugins.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Vault.Server
{
    internal class DiskFile : IStoredFile, IReadOnlyStoredFile
    {
        internal const string VaultRecycleBinDirectoryName = "VaultRecycleBin";
        internal const string FailedTransactionsDirectoryName = ".failedTransactions";
        internal const string TransactionsDirectory = ".transactions";

        /// <summary>
        /// Cache for synchronization objects for directories from the tree structure. Object should be synchronized when changing files or directories.
        /// </summary>
        /// <remarks>
        /// Example key: C:\ARASVAULT/Trans_purge_test/.transactions/f117e814-39d8-4af2-893e-e36e9f355682
        /// For key represent last part of path is used for locking
        /// </remarks>
        private static readonly ConcurrentDictionary<string, object> DirectorySyncCache = new();

        private readonly IDirectoryInfoFactory _directoryFactory;
        private readonly IFileStreamFactory _fileStreamFactory;
        private readonly IDirectoryInfo _rootDir;
        private readonly IDirectoryInfo _directory;

        private readonly IRetryHelper _retryHelper;

        /// <summary>
        /// Each entry is the length of one directory segment cut from the file id, stored as text
        /// and parsed in GenerateFileIdSubPath.
        /// </summary>
        private readonly string[] _treeStruct;
        private readonly string _dbName;
        /// <summary>
        /// Stays null until a name is passed in or read back from the file found on disk.
        /// </summary>
        private string _fileName;

        internal DiskFile(
            string dbName,
            string fileId,
            string fileName,
            string transactionId,
            VaultFileContainer container,
            IDirectoryInfoFactory directoryFactory,
            IFileStreamFactory fileStreamFactory,
            VaultServerOptions vaultServerOptions,
            IRetryHelper retryHelper
            )
        {
            _dbName = dbName;
            Name = fileName;
            _directoryFactory = directoryFactory;
            _fileStreamFactory = fileStreamFactory;
            // _rootDir and _treeStruct must be assigned before GetContainerDirectory runs on the
            // next lines, because it reads both of them.
            _rootDir = directoryFactory.GetInstance(vaultServerOptions.LocalPath);
            _treeStruct = vaultServerOptions.VaultTreeConfig;
            _directory = GetContainerDirectory(_dbName, fileId, transactionId, container);
            _retryHelper = retryHelper;
        }

        #region DiskIO

        /// <summary>
        /// File with any valid name. Returns null if the file is missing.
        /// </summary>
        private IFileInfo? FileOnDisk => _directory.Exists ? _directory.GetFiles().FirstOrDefault() : null;

        #endregion

        #region ReadOnlyStoredFile

        /// <inheritdoc />
        public long Length => FileOnDisk?.Length ?? 0;

        /// <inheritdoc />
        public bool Exists => FileOnDisk != null;

        /// <inheritdoc />
        public string Name
        {
            //In Azure we expect that the name is not already set, because of asynchronous initialization of the DiskFile. (DiskFile is waiting for response from the server)
            get
            {
                // If no name was given, the name of the first file in the directory is used. While
                // no file exists it stays null, so later calls look again.
                _fileName ??= FileOnDisk?.Name;
                return _fileName;
            }
            // A null or empty value clears the name. Any other value is checked by
            // VaultServer.CheckFilePathComponent before it is stored.
            private set => _fileName = string.IsNullOrEmpty(value) ? null : VaultServer.CheckFilePathComponent("fileName", value);
        }

        /// <inheritdoc />
        public Task<Stream> OpenReadAsync(CancellationToken cancellationToken)
        {
            ThrowIfNotExists();

            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled<Stream>(cancellationToken);

            // FileOnDisk lists the directory again here, and the file is opened for reading with
            // FileMode.Open.
            return Task.FromResult<Stream>(_fileStreamFactory.GetFileStream(FileOnDisk.FullName, FileMode.Open, FileAccess.Read));
        }

        /// <inheritdoc />
        public Task<Stream> OpenWriteAsync(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled<Stream>(cancellationToken);

            // FileMode.Create replaces any existing file of the same name with an empty one.
            return Task.FromResult(OpenWrite(FileMode.Create));
        }

        private Stream OpenWrite(FileMode mode)//Because of the azure implementation, file should not exist,
                                               //therefore a name should be specified before this function is called.
        { 
            // Calling the Name getter may take the name of a file already on disk, so this throws
            // only when no name was given and the directory holds no file.
            if (Name == null)
                throw new InvalidOperationException("Can't open file for writing as file doesn't exist and file name is not specified.");

            // The directory is created under its lock before the stream is opened, because the
            // path below lives inside it.
            CreateDirectoryIfNeeded();
            return _fileStreamFactory.GetFileStream(Path.Combine(_directory.FullName, Name), mode, FileAccess.Write);
        }

        /// <inheritdoc />
        public async Task AppendAsync(byte[] data, long appendPosition, CancellationToken cancellationToken)
        {
            await using Stream fileStream = OpenWrite(FileMode.Append);

            // On a seekable stream, the seek and the write both run inside the retry delegate, so
            // every attempt starts again at appendPosition. For example, appendPosition 4096 with
            // 1024 bytes of data writes bytes 4096 through 5119.
            if (fileStream.CanSeek) // The disk stream does support seek that's why is implemented here.
            {
                await _retryHelper.ExecuteAsync(ct =>
                {
                    fileStream.Seek(appendPosition, SeekOrigin.Begin); // It works because synchronous writers can use only one thread at the time.  
                    return fileStream.WriteAsync(data, 0, data.Length, ct);
                }, cancellationToken);

                return;
            }

            // A non-seekable stream cannot be moved, so its current position must already equal
            // the requested append offset.
            if (fileStream.Position != appendPosition)
                throw new IOException("File upload failed as data was written incorrectly.");

            await fileStream.WriteAsync(data, 0, data.Length, cancellationToken);
        }

        /// <inheritdoc />
        public Task RenameAsync(string newName, CancellationToken cancellationToken)
        {
            ThrowIfNotExists();
            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled(cancellationToken);

            // The move must succeed before Name is updated. If it throws, the object keeps its old
            // name.
            MoveTo(Path.Combine(_directory.FullName, VaultServer.CheckFilePathComponent("fileName", newName)));
            Name = newName;
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task MoveToAsync(IStoredFile targetFile, CancellationToken cancellationToken)
        {
            ThrowIfNotExists();
            // A target that is not a DiskFile becomes null here and leads to an
            // ArgumentNullException in the private overload.
            return MoveToAsync(targetFile as DiskFile, cancellationToken);
        }

        private async Task MoveToAsync(DiskFile targetFile, CancellationToken cancellationToken)
        {
            if (targetFile == null)
                throw new ArgumentNullException(nameof(targetFile));

            // Deleting may also remove the target's now-empty directories, which is why the
            // directory is created again right after.
            await targetFile.DeleteAsync(cancellationToken); //It should not exist when moving.
            targetFile.CreateDirectoryIfNeeded();
            targetFile.Name ??= Name;

            // The destination file keeps this file's Name, even if the target already had a name
            // of its own.
            var destinationPath = Path.Combine(targetFile._directory.FullName, Name);
            MoveTo(destinationPath);
        }

        private void MoveTo(string destinationPath)
        {
            try
            {
                // FileOnDisk is read again on each retry. Every failure is wrapped in an
                // IOException with the original as its inner exception.
                InvokeFileAction(() => FileOnDisk.MoveTo(destinationPath));
            }
            catch (Exception e)
            {
                throw new IOException("Error while moving file.", e);
            }
        }

        /// <inheritdoc />
        public Task CopyToAsync(IStoredFile targetFile, CancellationToken cancellationToken)
        {
            ThrowIfNotExists();
            return CopyToAsync(targetFile as DiskFile, cancellationToken);
        }

        private async Task CopyToAsync(DiskFile targetFile, CancellationToken cancellationToken)
        {
            if (targetFile == null)
                throw new ArgumentNullException(nameof(targetFile));

            await targetFile.DeleteAsync(cancellationToken); //It should not exist when copying.
            targetFile.CreateDirectoryIfNeeded();
            targetFile.Name ??= Name;

            // The target is opened with FileMode.Create, after it has been deleted and named
            // above.
            await using Stream targetStream = await targetFile.OpenWriteAsync(cancellationToken);
            await CopyToAsync(targetStream, cancellationToken);
        }

        private async Task CopyToAsync(Stream targetStream, CancellationToken cancellationToken)
        {
            await using Stream fileStream = await OpenReadAsync(cancellationToken);
            await fileStream.CopyToAsync(targetStream, 81920, cancellationToken);
        }

        private async Task CopyToAsync(Stream targetStream, long offset, long length, CancellationToken cancellationToken)
        {
            await using Stream fileStream = await OpenReadAsync(cancellationToken);

            // An offset of zero or less reads from the start of the file.
            if (offset > 0)
                fileStream.Seek(offset, SeekOrigin.Begin);

            const int bufferSize = 81920;
            var buffer = ArrayPool<byte>.Shared.Rent(bufferSize);

            // For example: last read in 1MB blocks, we need 300kB => last read have to be for override file, because single read for whole 1 MB block would send too mutch data.
            long remainToRead = length;

            try
            {
                do
                {
                    // If need to read last block, read only part of it.
                    var readByteCount = await fileStream.ReadAsync(buffer, 0, remainToRead > bufferSize ? bufferSize : (int) remainToRead, cancellationToken);
                    // Reaching the end of the file before length bytes are copied ends the copy
                    // early. No error is raised.
                    if (readByteCount == 0)
                        break;
                    await targetStream.WriteAsync(buffer, 0, readByteCount, cancellationToken);

                    // A read returning 0 before the range is satisfied ends the copy early.
                    remainToRead -= readByteCount;
                } while (remainToRead > 0L);
            }
            finally
            {
                // The rented buffer goes back to the shared pool even when a read or write throws.
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        /// <inheritdoc />
        public Task DownloadAsync(HttpResponse response, bool tryRedirect, CancellationToken cancellationToken)
        {
            ThrowIfNotExists();
            // The whole file is streamed into the HTTP response body.
            return CopyToAsync(response.Body, cancellationToken);
        }

        /// <inheritdoc />
        public Task DownloadAsync(HttpResponse response, long offset, long length, CancellationToken cancellationToken)
        {
            ThrowIfNotExists();
            return CopyToAsync(response.Body, offset, length, cancellationToken);
        }

        /// <inheritdoc />
        public Task DeleteAsync(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled(cancellationToken);

            // If the directory is missing there is nothing to delete, and the call completes
            // without touching the disk.
            if (!_directory.Exists)
                return Task.CompletedTask;

            InvokeFileAction(() => FileOnDisk?.Delete());
            // Once the file is gone, empty parent directories are pruned.
            DeleteEmptyDirectories(_directory);

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public IReadOnlyStoredFile AsReadOnly()
        {
            return this;
        }

        #endregion

        /// <summary>
        /// Throws exception if file don't exist.
        /// </summary>
        private void ThrowIfNotExists()
        {
            if (!Exists)
                throw new FileNotFoundException($"File {Name} doesn't exist.");
        }

        private void DeleteEmptyDirectories(IDirectoryInfo directory)
        {
            // The lock is taken once, keyed on the starting directory, and held for the whole walk
            // up the tree.
            lock (GetDirectorySynchronizationObject(directory, _dbName))
            {
                // Deletes empty directories one by one toward the root. It stops at the first
                // directory that is missing or not empty, or that is named like the database or
                // the transactions directory, so those two are kept.
                while (directory.Exists
                       && directory.GetDirectories().Length == 0
                       && directory.GetFiles().Length == 0
                       && !directory.Name.Equals(_dbName, StringComparison.Ordinal)
                       && !directory.Name.Equals(TransactionsDirectory, StringComparison.Ordinal))
                {
                    directory.Delete();
                    directory = directory.Parent;
                }
            }
        }

        /// <summary>
        /// Example: with root C:\Vault, database db, sub-path AB\CD and the Transaction container
        /// with id t1, the result is C:\Vault\db\.transactions\t1\AB\CD. A null transactionId adds
        /// an empty segment, which Path.Combine skips.
        /// </summary>
        private IDirectoryInfo GetContainerDirectory(string dbName, string fileId, string? transactionId, VaultFileContainer container)
        {
            var rootPath = _rootDir.FullName;
            var fileIdSubPath = GenerateFileIdSubPath(fileId);
            var directoryPath = container switch
            {
                VaultFileContainer.Permanent => Path.Combine(rootPath, dbName, fileIdSubPath),
                VaultFileContainer.RecycleBin => Path.Combine(rootPath, VaultRecycleBinDirectoryName, dbName, fileIdSubPath),
                VaultFileContainer.Transaction => Path.Combine(rootPath, dbName, TransactionsDirectory, transactionId ?? string.Empty, fileIdSubPath),
                VaultFileContainer.FailedTransaction => Path.Combine(rootPath, dbName, FailedTransactionsDirectoryName, fileIdSubPath),
                _ => throw new ArgumentOutOfRangeException(nameof(container), container, null)
            };
            return _directoryFactory.GetInstance(directoryPath);
        }

        /// <summary>
        /// Example: with tree segments ["2","2"], file id "ABCDEF" gives AB\CD, and the trailing
        /// "EF" is not part of the path. File id "ABC" gives AB\C, and a segment that starts past
        /// the end of the id is skipped.
        /// </summary>
        private string GenerateFileIdSubPath(string fileId)
        {
            var path = string.Empty;
            short from = 0;
            for (var i = 0; i < _treeStruct.Length; i++)
            {
                var to = Conversions.ToShort(_treeStruct[i]);

                if (fileId.Length >= from + to)
                    path = Path.Combine(path, fileId.Substring(from, to));
                else if (fileId.Length > from)
                    path = Path.Combine(path, fileId.Substring(from, fileId.Length - from));

                from = (short) (from + to);
            }

            return path;
        }

        private object GetDirectorySynchronizationObject(IDirectoryInfo targetDirectory, string databaseName)
        {
            // Strips the root path and the separator that follows it, leaving a path relative to
            // the root.
            var fullpath = targetDirectory.FullName.Substring(_rootDir.FullName.Length + 1);

            const string defaultKey = "_commonSyncObject_"; // It's using for case when path of directory contain language path codepage which is skipping with _dbName (specific attachment case when the path contains databasename, transaction, etc)
            var key = defaultKey;

            if (!string.IsNullOrEmpty(fullpath))
            {
                // The database name must be surrounded by separators to match. Example: the
                // relative path VaultRecycleBin\db\AB\CD gives the key VaultRecycleBin\db\AB. A
                // path that starts with the database name has no leading separator, so it falls
                // back to the default key.
                var dbNamePath = Path.DirectorySeparatorChar + databaseName + Path.DirectorySeparatorChar;
                var pathDbNameStartIndex = fullpath.IndexOf(dbNamePath, StringComparison.Ordinal);
                if (pathDbNameStartIndex > -1)
                {
                    string firstPart = fullpath.Substring(0, pathDbNameStartIndex + dbNamePath.Length);
                    string secondPart = fullpath.Substring(firstPart.Length);

                    var separatorIndex = secondPart.IndexOf(Path.DirectorySeparatorChar, StringComparison.Ordinal);
                    key = firstPart + (separatorIndex > -1 ? secondPart.Substring(0, separatorIndex) : secondPart);
                }
            }

            // Each key keeps its lock object for as long as the process runs. If two threads add
            // the same key at once, both get the single stored object.
            return DirectorySyncCache.GetOrAdd(key, _ => new object());
        }

        private void CreateDirectoryIfNeeded()
        {
            lock (GetDirectorySynchronizationObject(_directory, _dbName))
            {
                if (!_directory.Exists) // Loaded inside lock, because directory can exist after locking.
                {
                    _directory.Create();
                }
            }
        }

        private static void InvokeFileAction(Action fileAction)
        {
            // An IOException with the one HResult below is retried up to 100 times, 10 ms apart,
            // which adds up to about one second. Any other exception, or a failure on the last
            // attempt, is rethrown.
            const int delayCount = 100;

            var current = 0;
            do
            {
                try
                {
                    fileAction.Invoke();
                    break;
                }
                catch (IOException ex)
                {
                    if (ex.HResult != -2147024864 || current >= delayCount)
                        throw;

                    current++;
                    Thread.Sleep(10);
                }
            } while (current <= delayCount);
        }
    }
}
