namespace Aras.Vault.Server.Transaction
{
    /// <summary>
    /// Keeps open transactions and the upload state of their files between requests.
    /// </summary>
    internal interface IVaultTransactionsStorage
    {
        VaultTransaction ReadTransaction(string transactionId);
        void WriteTransaction(VaultTransaction transaction);
        void DeleteTransaction(string transactionId);
        VaultTransactionFileUploadState ReadTransactionFileUploadState(string transactionId, string fileId);
        IReadOnlyDictionary<string, VaultTransactionFileUploadState> ReadAllTransactionFileUploadStates(string transactionId);
        void WriteTransactionFileUploadState(VaultTransactionFileUploadState state);
    }
}
