/*
 * Wraps System.IO.DirectoryInfo behind the IDirectoryInfo interface, and includes a factory that
 * creates wrappers from paths. A path given as a string is validated before use. Wrappers built
 * from an existing DirectoryInfo, as for parents and subdirectories, skip that check. The listing
 * methods wrap each returned FileInfo or DirectoryInfo in the matching wrapper.
 */
using System.IO;

namespace Aras.Vault.Server
{
    internal class WrappedDirectoryFactory : IDirectoryInfoFactory
    {
        /// <inheritdoc cref="IDirectoryInfoFactory.GetInstance"/>
        public IDirectoryInfo GetInstance(string path)
        {
            return new WrappedDirectoryInfo(path);
        }
    }
    internal class WrappedDirectoryInfo : IDirectoryInfo
    {
        private readonly DirectoryInfo _directoryInfo;

        /// <inheritdoc cref="IDirectoryInfo.Exists"/>
        public bool Exists => _directoryInfo.Exists;

        /// <inheritdoc cref="IDirectoryInfo.Name"/>
        public string Name => _directoryInfo.Name;

        /// <inheritdoc cref="IDirectoryInfo.FullName"/>
        public string FullName => _directoryInfo.FullName;

        /// <inheritdoc cref="IDirectoryInfo.Parent"/>
        public IDirectoryInfo Parent => new WrappedDirectoryInfo(_directoryInfo.Parent);

        public WrappedDirectoryInfo(string path)
        {
            // Validation runs before the DirectoryInfo is built, so a path that fails it throws
            // and no wrapper is created.
            FilePathValidation.ValidatePath(path);

            _directoryInfo = new DirectoryInfo(path);
        }

        public WrappedDirectoryInfo(DirectoryInfo directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

        /// <inheritdoc cref="IDirectoryInfo.GetFiles"/>
        public IFileInfo[] GetFiles()
        {
            var sourceFiles = _directoryInfo.GetFiles();
            // The result has the same length and order as the source array, so an empty directory
            // gives an empty array.
            var files = new WrappedFileInfo[sourceFiles.Length];

            for (int i = 0; i < sourceFiles.Length; i++)
            {
                files[i] = new WrappedFileInfo(sourceFiles[i]);
            }

            return files;
        }

        /// <inheritdoc cref="IDirectoryInfo.GetDirectories"/>
        public IDirectoryInfo[] GetDirectories()
        {
            var sourceDirectories = _directoryInfo.GetDirectories();
            var directories = new WrappedDirectoryInfo[sourceDirectories.Length];

            for (int i = 0; i < sourceDirectories.Length; i++)
            {
                // These subdirectory wrappers use the DirectoryInfo constructor, so their paths
                // are not validated again.
                directories[i] = new WrappedDirectoryInfo(sourceDirectories[i]);
            }

            return directories;
        }

        /// <inheritdoc cref="IDirectoryInfo.Create"/>
        public void Create()
        {
            _directoryInfo.Create();
        }

        /// <inheritdoc cref="IDirectoryInfo.Delete"/>
        public void Delete()
        {
            // DirectoryInfo.Delete() without arguments removes only an empty directory and throws
            // IOException for one that still has contents.
            _directoryInfo.Delete();
        }
    }
}
