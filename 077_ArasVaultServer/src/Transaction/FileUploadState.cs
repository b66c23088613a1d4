/*
 * Counts bytes received against a file's total; IsEntire compares the two exactly, so a fresh
 * state with both at zero already counts as entire.
 */
using Aras.Cryptography;

namespace Aras.Vault.Server.Transaction
{
    internal class FileUploadState
    {
        public long UploadedBytes { get; set; }
        public long TotalBytes { get; set; }

        public bool IsEntire
        {
            get
            {
                return UploadedBytes == TotalBytes;
            }
        }

        public HasherContext HasherContext;
    }
}
