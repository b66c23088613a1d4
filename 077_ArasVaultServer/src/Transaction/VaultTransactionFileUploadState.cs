/*
 * Links one file's upload progress to its transaction and file name. When no FileUploadState is
 * passed, a fresh one with zero counters is created, so State is never null after construction,
 * and only FileChecksum can be changed later.
 */
using Aras.Vault.Server.HttpMethodController;

namespace Aras.Vault.Server.Transaction
{
    internal class VaultTransactionFileUploadState
    {
        public string FileId { get; }
        public string FileName { get; }
        public string TransactionId { get; }

        public FileUploadState State { get; }

        public Checksum FileChecksum { get; set; }

        public VaultTransactionFileUploadState(string fileId, string fileName, string transactionId, FileUploadState state = null)
        {
            FileId = fileId;
            FileName = fileName;
            TransactionId = transactionId;
            State = state ?? new FileUploadState();
        }
    }
}
