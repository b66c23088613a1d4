using System.IO;
using Aras.Vault.Server.Services;

namespace Aras.Vault.Server
{
    /// <summary>
    /// Factory that provides file stream.
    /// </summary>
    internal class FileStreamFactory : IFileStreamFactory
    {
        private readonly IRetryHelper _retryHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStreamFactory"/> class.
        /// </summary>
        /// <param name="retryHelper">Retry logic for file stream.</param>
        public FileStreamFactory(IRetryHelper retryHelper)
        {
            _retryHelper = retryHelper;
        }

        /// <inheritdoc/>
        public Stream GetFileStream(string path, FileMode mode, FileAccess access)
        {
            // The path is validated before any retry, so an invalid path fails once without
            // retries.
            FilePathValidation.ValidatePath(path);

            // Opening is retried so transient failures on open do not fail the whole request.
            return _retryHelper.Execute(() => new FileStream(
                    path: path,
                    new FileStreamOptions()  // If appropriate, create the file as an asynchronous file by using an overlapped I/O file handle for asynchronous I/O.
                    {
                        Mode = mode,
                        Access = access,
                        Options = FileOptions.Asynchronous,
                        BufferSize = 8192
                    }

                )); 
        }
    }
}
