/*
 * Stores vault transactions in Redis as JSON. Each transaction is a string key "transaction-{id}",
 * optionally prefixed with "{prefix}:", and its file states are a hash at that key plus
 * "-fileUploadStates", with one field per file id. No expiry is set on either key, so entries stay
 * until DeleteTransaction removes them.
 */
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Vault.Server.Transaction
{
    internal class RedisTransactionsStorage : IVaultTransactionsStorage
    {
        private readonly IConnectionMultiplexer _redis;
        private readonly string _keyPrefix;

        public RedisTransactionsStorage(IConnectionMultiplexer redis, string keyPrefix)
        {
            _redis = redis ?? throw new ArgumentNullException(nameof(redis));
            _keyPrefix = keyPrefix;
        }

        public VaultTransaction ReadTransaction(string transactionId)
        {
            var key = GetTransactionKey(transactionId);
            var value = GetDatabase().StringGet(key);
            if (!value.IsNull)
            {
                // VaultTransaction has only getters, so Json.NET fills it through its constructor,
                // matching parameter names to the JSON property names.
                var transaction = JsonConvert.DeserializeObject<VaultTransaction>(value);
                return transaction;
            }
            return null;
        }

        public void WriteTransaction(VaultTransaction transaction)
        {
            var key = GetTransactionKey(transaction.Id);
            var value = JsonConvert.SerializeObject(transaction);
            // Unlike the in-memory store, this leaves any existing file states for the id
            // untouched.
            GetDatabase().StringSet(key, value);
        }

        public void DeleteTransaction(string transactionId)
        {
            // Delete together to ensure consistency
            var key = GetTransactionKey(transactionId);
            var fileUploadStatesKey = GetFileUploadStatesKey(transactionId);
            // A single DEL call covering both keys removes them together; keys that do not exist
            // are simply skipped.
            GetDatabase().KeyDelete(new RedisKey[]{key, fileUploadStatesKey});
        }

        public VaultTransactionFileUploadState ReadTransactionFileUploadState(string transactionId, string fileId)
        {
            var key = GetFileUploadStatesKey(transactionId);
            var value = GetDatabase().HashGet(key, fileId);
            if (!value.IsNull)
            {
                var state = JsonConvert.DeserializeObject<VaultTransactionFileUploadState>(value);

                return state;
            }
            return null;
        }

        public IReadOnlyDictionary<string, VaultTransactionFileUploadState> ReadAllTransactionFileUploadStates(string transactionId)
        {
            var key = GetFileUploadStatesKey(transactionId);
            // A missing hash comes back as an empty array, which gives an empty dictionary rather
            // than null.
            var transactionFileUploadStates = GetDatabase().HashGetAll(key);
            return transactionFileUploadStates
                .ToDictionary(entry => (string)entry.Name, entry => JsonConvert.DeserializeObject<VaultTransactionFileUploadState>(entry.Value));
        }

        public void WriteTransactionFileUploadState(VaultTransactionFileUploadState state)
        {
            var key = GetFileUploadStatesKey(state.TransactionId);
            var value = JsonConvert.SerializeObject(state);
            // HashSet overwrites the field for the same file id, so the most recently written
            // state wins.
            GetDatabase().HashSet(key, state.FileId, value);
        }

        private string GetTransactionKey(string transactionId)
        {
            var key = "transaction-" + transactionId;
            if (string.IsNullOrEmpty(_keyPrefix))
            {
                return key;
            }
            else
            {
                // With prefix "vault" and id "AB", the key is "vault:transaction-AB"; an empty or
                // null prefix gives "transaction-AB".
                return _keyPrefix + ":" + key;
            }
        }

        private string GetFileUploadStatesKey(string transactionId)
        {
            return GetTransactionKey(transactionId) + "-fileUploadStates";
        }

        private IDatabase GetDatabase()
        {
            // A database handle is fetched on each call rather than stored; the multiplexer owns
            // the connection.
            return _redis.GetDatabase();
        }
    }
}
