/*
 * Interfaces for directories, files, their factory and opening file streams; callers depend only
 * on these members.
 */
namespace Aras.Vault.Core.System.IO.Abstractions
{
    /// <summary>
    /// The members of a directory the vault's disk storage uses.
    /// </summary>
    internal interface IDirectoryInfo
    {
        bool Exists { get; }
        string Name { get; }
        string FullName { get; }
        IDirectoryInfo Parent { get; }
        IFileInfo[] GetFiles();
        IDirectoryInfo[] GetDirectories();
        void Create();
        void Delete();
    }

    internal interface IDirectoryInfoFactory
    {
        IDirectoryInfo GetInstance(string path);
    }

    internal interface IFileInfo
    {
        bool Exists { get; }
        string Name { get; }
        string FullName { get; }
        long Length { get; }
        void MoveTo(string destFileName);
        void Delete();
    }

    internal interface IFileStreamFactory
    {
        /// <summary>
        /// global:: is needed because inside this namespace, System would resolve to
        /// Aras.Vault.Core.System instead of the framework's System.
        /// </summary>
        global::System.IO.Stream GetFileStream(string path, global::System.IO.FileMode mode, global::System.IO.FileAccess access);
    }
}
