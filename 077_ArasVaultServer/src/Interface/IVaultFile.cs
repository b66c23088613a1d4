using Aras.Vault.Server.Plugins.Abstractions;

namespace Aras.Vault.Server.Interface
{
    /// <summary>
    /// The containers a vault file can sit in.
    /// </summary>
    internal enum VaultFileContainer
    {
        Permanent,
        Transaction,
        FailedTransaction,
        RecycleBin
    }

    /// <summary>
    /// A stored file with an id that can move between the vault containers.
    /// </summary>
    internal interface IVaultFile : IStoredFile
    {
        string Id { get; }

        Task MoveToAsync(VaultFileContainer targetLocation, CancellationToken cancellationToken = default);
    }
}
