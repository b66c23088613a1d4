/*
 * Handles one chunk of a file upload inside a transaction. It loads or creates the file's upload
 * state, appends the chunk through RangeFile, finalizes the checksum once the file is complete,
 * and saves the state.
 */
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.Transaction;

namespace Aras.Vault.Server.HttpMethodController
{
    internal class UploadFileAction
    {
        private readonly IVaultFactory _vaultFactory;
        private readonly IVaultTransactionsStorage _transactionStorage;

        public UploadFileAction(IVaultFactory vaultFactory, IVaultTransactionsStorage transactionStorage)
        {
            _vaultFactory = vaultFactory;
            _transactionStorage = transactionStorage;
        }

        public async Task Execute(VaultTransaction transaction, FileUploadInfoViewModel fileUploadInfo)
        {
            // The first chunk of a file has no stored state, so a new one is created with the
            // total size taken from that request; later chunks reuse the stored state.
            var uploadState = _transactionStorage.ReadTransactionFileUploadState(
                                  transaction.Id, 
                                  fileUploadInfo.FileId)
                              ?? new VaultTransactionFileUploadState(
                                  fileUploadInfo.FileId, 
                                  fileUploadInfo.FileName,
                                  transaction.Id,
                                  null)
                              {
                                  State = { TotalBytes = fileUploadInfo.TotalLength }
                              };

            var file = _vaultFactory.NewFile(new VaultFileOptions
            {
                DbName = transaction.DatabaseName,
                FileId = fileUploadInfo.FileId,
                FileName = fileUploadInfo.FileName,
                TransactionId = uploadState.TransactionId
            });
            var rangeFile = new RangeFile(file, uploadState);
            await rangeFile.AddRange(fileUploadInfo.Data, fileUploadInfo.Range);
            // Only when the whole file has arrived is the accumulated hash finalized into the file
            // checksum.
            if (rangeFile.IsEntire)
            {
                var currentContent = uploadState.State.HasherContext;
                var hasher = new Aras.Cryptography.SimpleHashAlgorithm(currentContent);
                uploadState.FileChecksum = new Checksum(hasher.Final());
            }

            // The state is saved after every successful chunk so the next one can resume; if
            // AddRange throws, nothing is saved.
            _transactionStorage.WriteTransactionFileUploadState(uploadState);
        }
    }
}
