/*
 * Holds a vault transaction's id, database name, file ids and implicit flag, all set once through
 * the constructor. NewTransactionId draws 16 random bytes and hex-encodes them in upper case,
 * giving a 32-character id; for example, bytes 0x0A, 0xFF encode as "0AFF".
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Aras.Vault.Server.Transaction
{
    internal class VaultTransaction
    {
        public IReadOnlyCollection<string> FilesIds { get; }

        public string Id { get; }

        public string DatabaseName { get; }

        public bool IsImplicit { get; }

        public VaultTransaction(string id, string databaseName, IReadOnlyCollection<string> filesIds, bool isImplicit)
        {
            Id = id;
            DatabaseName = databaseName;
            FilesIds = filesIds;
            IsImplicit = isImplicit;
        }

        public static string NewTransactionId()
        {
            var bytes = RandomNumberGenerator.GetBytes(16);
            var result = Convert.ToHexString(bytes);
            return result;
        }
    }
}
