using Aras.Vault.Server.Interface;

namespace Aras.Vault.Server
{
    /// <summary>
    /// Creates or loads <see cref="IVaultFile"/> from storage.
    /// </summary>
    internal interface IVaultFactory
    {
        /// <summary>Creates a file in the transaction container when a transaction id is given, else in the permanent one.</summary>
        IVaultFile NewFile(VaultFileOptions vaultFileOptions);

        /// <summary>Gets an existing file; throws <see cref="FileNotFoundException"/> when it is absent.</summary>
        IVaultFile GetFile(VaultFileOptions vaultFileOptions, VaultFileContainer container);

        /// <summary>Gets the file from the first container that holds it; throws when none does.</summary>
        IVaultFile GetFile(VaultFileOptions vaultFileOptions, IEnumerable<VaultFileContainer> containers);

        bool TryGetFile(VaultFileOptions vaultFileOptions, VaultFileContainer container, out IVaultFile vaultFile);

        bool TryGetFile(VaultFileOptions vaultFileOptions, IEnumerable<VaultFileContainer> containers, out IVaultFile vaultFile);
    }
}
