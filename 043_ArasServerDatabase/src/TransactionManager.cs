/*
 * Gives transaction control over the connections held by the scope's IDatabase. The
 * single-transaction calls act only on InnDatabase, while the plural ones and
 * HasActiveTransactions walk every connection in ActiveDatabases, and rollback resets the server
 * caches first. ExecuteInSeparateTransaction runs work on an extra, untracked connection by
 * swapping it in as InnDatabase for the duration of the call.
 */
using System;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.Database
{
    internal class TransactionManager : Aras.Server.Core.DBClasses.Interfaces.ITransactionManager
    {
        private readonly ICache _cache;
        private readonly IDatabase _database;

        /// <summary>
        /// Read on every use, so it follows any swap of InnDatabase.
        /// </summary>
        public InnovatorDatabase InnovatorDatabase
        {
            get
            {
                return _database.InnDatabase;
            }
        }

        public bool HasActiveTransactions
        {
            get
            {
                // ActiveDatabases must be initialized; connections from
                // ExecuteInSeparateTransaction are never tracked, so they are not counted.
                return _database.ActiveDatabases.Keys.Any(db => db.HasActiveTransaction);
            }
        }

        public TransactionManager(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        public void BeginTransaction()
        {
            InnovatorDatabase.BeginTransaction();
        }

        public void CommitTransaction()
        {
            InnovatorDatabase.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            InnovatorDatabase.RollbackTransaction();
        }

        public void CommitTransactions()
        {
            // Only connections with an open transaction are committed; a failure stops the loop,
            // so the connections after it stay uncommitted.
            foreach (InnovatorDatabase db in _database.ActiveDatabases.Keys)
            {
                if (db.HasActiveTransaction)
                    db.CommitTransaction();
            }
        }

        public void RollbackTransactions()
        {
            try
            {
                // Caches are rolled back before the database; a failure in either is rethrown as a
                // general server fault carrying only its message.
                _cache.RollBackAllServerCaches();
                RollbackDBTransactions();
            }
            catch (Exception ex)
            {
                throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, ex.Message);
            }
        }

        public void ExecuteInSeparateTransaction(Action<InnovatorDatabase> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // OpenOnly opens without tracking, so the plural commit and rollback methods never
            // touch this connection.
            InnovatorDatabase newInnDb = _database.GetDatabaseOrThrowException(DatabaseGetType.OpenOnly);
            InnovatorDatabase oldInnDb = _database.InnDatabase;
            // While swapped in, any code reading InnDatabase, the action included, uses the new
            // connection.
            _database.InnDatabase = newInnDb;
            try
            {
                _database.InnDatabase.BeginTransaction();
                action(_database.InnDatabase);
                _database.InnDatabase.CommitTransaction();
            }
            catch
            {
                // Only the separate connection's transaction is rolled back before the exception
                // is rethrown.
                _database.InnDatabase.RollbackTransaction();
                throw;
            }
            finally
            {
                // The old connection is restored even if the rollback itself throws, and only then
                // is the separate one disposed.
                _database.InnDatabase = oldInnDb;
                newInnDb.Dispose();
            }
        }

        private void RollbackDBTransactions()
        {
            foreach (InnovatorDatabase db in _database.ActiveDatabases.Keys)
            {
                if (db.HasActiveTransaction)
                    db.RollbackTransaction();
            }
        }
    }
}
