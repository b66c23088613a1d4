/*
 * Appends one upload chunk to a transaction file and advances its persisted upload state. That
 * state holds the bytes written so far and the hash context, so later requests resume where
 * earlier ones stopped.
 */
using Aras.Vault.Server.Interface;
using Aras.Vault.Server.Transaction;
using Aras.Cryptography;

namespace Aras.Vault.Server.HttpMethodController
{
    internal class RangeFile
    {
        private readonly IVaultFile _file;
        private readonly VaultTransactionFileUploadState _uploadState;
        public bool IsEntire => _uploadState.State.IsEntire;

        public RangeFile(IVaultFile file, VaultTransactionFileUploadState uploadState)
        {
            _file = file;
            _uploadState = uploadState;
        }

        public async Task AddRange(byte[] data, Range range)
        {
            // Chunks must arrive in order with no gaps or overlaps: after 100 bytes, the next
            // range must start at 100.
            if (range.Start != _uploadState.State.UploadedBytes)
                throw new ArgumentOutOfRangeException(nameof(range),
                    $"FileId-[{_uploadState.FileId}] TransactionId-[{_uploadState.TransactionId}] File-'{_file.Name}' " +
                    $"Range_Start={range.Start} doesn't equal State_UploadedBytes={_uploadState.State.UploadedBytes}");
            if (data.Length != range.Length)
                throw new ArgumentException("Length of range not equals to length of data.");
            await _file.AppendAsync(data, range.Start);
            _uploadState.State.UploadedBytes += range.Length;
            AppendChecksum(data, range);
        }

        /// <summary>
        /// The hash context is restored from the state, fed this chunk and stored back, so the
        /// checksum builds up across requests.
        /// </summary>
        private void AppendChecksum(byte[] data, Range range)
        {
            var state = _uploadState.State;
            var currentContent = state.HasherContext;
            var hasher = new Aras.Cryptography.SimpleHashAlgorithm(currentContent);
            hasher.Update(data, 0, range.Length);
            state.HasherContext = hasher.Context;
        }
    }
}
