/*
 * Wraps System.IO.FileInfo behind the IFileInfo interface and passes each property and operation
 * on to it.
 */
using System.IO;

namespace Aras.Vault.Server
{
    internal class WrappedFileInfo : IFileInfo
    {
        private readonly FileInfo _fileInfo;

        /// <inheritdoc cref="IFileInfo.Exists"/>
        public bool Exists => _fileInfo.Exists;

        /// <inheritdoc cref="IFileInfo.Name"/>
        public string Name => _fileInfo.Name;

        /// <inheritdoc cref="IFileInfo.FullName"/>
        public string FullName => _fileInfo.FullName;

        /// <inheritdoc cref="IFileInfo.Length"/>
        public long Length => _fileInfo.Length;

        public WrappedFileInfo(string path)
        {
            // A path given to this constructor is not validated. Only MoveTo checks its
            // destination path.
            _fileInfo = new FileInfo(path);
        }

        public WrappedFileInfo(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <inheritdoc cref="IFileInfo.MoveTo"/>
        public void MoveTo(string destFileName)
        {
            // The destination is validated before the move, so a rejected path throws and the file
            // stays where it is.
            FilePathValidation.ValidatePath(destFileName);
            _fileInfo.MoveTo(destFileName);
        }

        /// <inheritdoc cref="IFileInfo.Delete"/>
        public void Delete()
        {
            _fileInfo.Delete();
        }
    }
}
