/*
 * Maintains SQL Server objects guarded by a protection token. These are a scalar function,
 * protected.getProtectionToken, that returns a new id; the token-protected internal stored
 * procedure modules; and one inline function per token-protected item type permission in the
 * tokenprotected schema. PerformInitialSqlModulesRebuild runs the full rebuild once per database
 * per application, guarded by a process lock, an application flag and a SQL Server application
 * lock. Single functions can also be regenerated, created or dropped, and FunctionProtectionToken
 * reads the current token value.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using Aras.Server.Core.AccessControl;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Core.DBClasses.SqlModule;

namespace Aras.Server.Core
{
    internal class TokenProtectedFunctions : ITokenProtectedFunctions, ITokenProtectedFunctionsPublicAPI
    {
        /// <summary>
        /// The token function is recreated during a rebuild only once it is 60 minutes old or
        /// older.
        /// </summary>
        private const int ProtectionTokenScalarFunctionLifetimeInMinutes = 60;
        /// <summary>
        /// Waits for the database lock for at most one minute before giving up with an exception.
        /// </summary>
        private const int SqlLockTimeoutInMilliseconds = 60_000;
        private const string RebuildTokenProtectedSqlModulesDatabaseLockName = "RebuildTokenProtectedSqlModulesLocker";
        private static readonly object RebuildTokenProtectedSqlModulesSyncObject = new object();

        private readonly IDatabase _db;
        private readonly ICache _cache;
        private readonly IGuidModule _guid;
        private readonly IInnovatorContext _context;
        private readonly ISqlFunctionHelper _sqlFunctionHelper;
        private readonly TokenProtectedUnmanagedInternalSqlModule _tokenProtectedUnmanagedInternalSqlModule;
        private readonly TokenProtectedManagedInternalSqlModule _tokenProtectedManagedInternalSqlModule;

        /// <summary>
        /// Null when FunctionProtectionTokenInfo returns no instance for this database.
        /// </summary>
        public string? FunctionProtectionToken => FunctionProtectionTokenInfo.GetInstance(_db.InnDatabase)?.TokenValue;

        public TokenProtectedFunctions(IDatabase db, ICache cache, IGuidModule guid, IInnovatorContext context, ISqlFunctionHelper sqlFunctionHelper, TokenProtectedUnmanagedInternalSqlModule tokenProtectedUnmanagedInternalSqlModule, TokenProtectedManagedInternalSqlModule tokenProtectedManagedInternalSqlModule)
        {
            _db = db;
            _cache = cache;
            _guid = guid;
            _context = context;
            _sqlFunctionHelper = sqlFunctionHelper;
            _tokenProtectedUnmanagedInternalSqlModule = tokenProtectedUnmanagedInternalSqlModule;
            _tokenProtectedManagedInternalSqlModule = tokenProtectedManagedInternalSqlModule;
        }

        public void PerformInitialSqlModulesRebuild(IEnumerable<IItemTypePermission> itemTypePermissions)
        {
            var databaseId = _db.Id;
            // Keyed by database id, so each database served by the application is rebuilt once.
            var applicationKey = $"RebuildTokenProtectedSqlModulesOnce{databaseId}";

            // Checked both before and inside the lock, so concurrent first calls in this process
            // run the rebuild only once and later calls skip the lock entirely.
            if (_context.Application[applicationKey] == null)
            {
                lock (RebuildTokenProtectedSqlModulesSyncObject)
                {
                    if (_context.Application[applicationKey] == null)
                    {
                        _db.InnDatabase.ExecuteAsPrivilegedUser(() =>
                        {
                            var databaseLocker = (SQLServerDatabaseLocker)_db.InnDatabase.CreateDatabaseLocker();
                            var lockResultCode = -1;
                            // [sp_getapplock](https://learn.microsoft.com/en-us/sql/relational-databases/system-stored-procedures/sp-getapplock-transact-sql)
                            // returns a code indicating the lock acquisition result, which is stored in lockResultCode.
                            // The returned value can represent various outcomes, such as successful lock acquisition,
                            // a timeout, or a deadlock situation.
                            var lockKey = databaseLocker.TryGetLock(RebuildTokenProtectedSqlModulesDatabaseLockName, SqlLockTimeoutInMilliseconds, ref lockResultCode);
                            // A code of 0 runs the rebuild; a code of 1 is also accepted but only
                            // releases the lock without rebuilding; any other code throws.
                            var isLockAcquired = lockResultCode is 0;
                            var isLockReentrant = lockResultCode is 1;

                            if (isLockAcquired || isLockReentrant)
                            {
                                try
                                {
                                    if (isLockAcquired)
                                    {
                                        CreateGetProtectionTokenFunction();
                                        RebuildInnovatorSqlTokenProtectedStoredProcedures();
                                        RegenerateTokenProtectedFunctions(itemTypePermissions);
                                    }
                                }
                                finally
                                {
                                    // The lock is released in finally even when a rebuild step
                                    // throws, so other holders waiting on the same lock name are
                                    // not kept waiting until their timeout.
                                    if (lockKey != null)
                                    {
                                        databaseLocker.ReleaseLock(lockKey);
                                    }
                                }
                            }
                            else
                            {
                                // TryGetLock can fail with different reasons - timeout, deadlock or erratic.
                                // Here we don't want it getting stuck for more than 1 min.
                                throw new InnovatorDatabaseException(SQLServerDatabaseLocker.GetLockResultMessageBasedOnTheReturnCode(lockResultCode));
                            }
                        });
                        // Set only after the privileged block returns; if that block throws, the
                        // flag stays unset and the next call tries the whole rebuild again.
                        _context.Application[applicationKey] = true;
                    }
                }
            }
        }

        private void CreateGetProtectionTokenFunction()
        {
            var innDb = _db.InnDatabase;
            var safeDbObjNameWithSchemaName = SqlQueryHelper.GetSafeDbObjNameWithSchemaName("protected", "getProtectionToken");
            // Returns the function's age in minutes when a scalar function (type FN) of that name
            // exists, and no row otherwise.
            var query = $@"SELECT CASE WHEN [create_date] IS NOT NULL THEN ABS(DATEDIFF(minute, [create_date], GETDATE())) END FROM [sys].[objects] WHERE object_id = OBJECT_ID('{safeDbObjNameWithSchemaName}') AND type = 'FN'";

            var dataSet = innDb.ExecuteSelectCommand(query);

            if (!dataSet.Eof)
            {
                // For example, an age of 45 keeps the current function and token, while an age of
                // 60 or more drops the function so a new one is created.
                var isFunctionUpToDate = Convert.ToInt32(dataSet[0], CultureInfo.InvariantCulture) < ProtectionTokenScalarFunctionLifetimeInMinutes;
                if (isFunctionUpToDate)
                    return;

                _sqlFunctionHelper.DropSqlFunction("protected", "getProtectionToken", false);
            }

            // A new id from the guid module becomes the literal that the function returns.
            var protectionToken = _guid.NewId();
            query = string.Format(CultureInfo.InvariantCulture, @"CREATE FUNCTION {0}()
RETURNS char(32)
AS
BEGIN
	RETURN '{1}'
END", safeDbObjNameWithSchemaName, protectionToken);

            innDb.ExecuteSQL(query);
            // The cached FunctionProtectionToken entry is evicted by its fixed id after the
            // function is recreated, so the old token is not served from the cache.
            _cache.ClearCachedItemById("FunctionProtectionToken", "64C6EE9100F847C8A8FA3106CE9B663B");
        }

        private void RebuildInnovatorSqlTokenProtectedStoredProcedures()
        {
            _tokenProtectedUnmanagedInternalSqlModule.Rebuild();
            _tokenProtectedManagedInternalSqlModule.Rebuild();
        }

        public void RegenerateTokenProtectedFunction(IItemTypePermission permission)
        {
            // Wraps one permission in an array to reuse the drop-then-create path.
            RegenerateTokenProtectedFunctions(new[] { permission });
        }

        private void RegenerateTokenProtectedFunctions(IEnumerable<IItemTypePermission> itemTypePermissions)
        {
            foreach (var itemTypePermission in itemTypePermissions)
            {
                // Dropping by InstanceData before creating means a permission that is no longer
                // token protected ends with no function at all, since the create step returns
                // early for it.
                DropTokenProtectedFunction(itemTypePermission.InstanceData);
                CreateTokenProtectedFunction(itemTypePermission);
            }
        }

        public void CreateTokenProtectedFunction(IItemTypePermission permission)
        {
            if (!permission.IsTokenProtected)
                return;

            var function = permission.GetTokenProtectedFunction();
            // CREATE is prefixed to the function's SQL notation, so ToSqlNotation supplies
            // everything after that keyword.
            var commandText = string.Format(CultureInfo.InvariantCulture, "CREATE {0}", function.ToSqlNotation());
            _db.InnDatabase.ExecuteSQL(commandText);
        }

        public void DropTokenProtectedFunction(string functionName)
        {
            // A name with no existing function is skipped, so dropping it does nothing.
            if (!TokenProtectedFunctionExists(functionName))
                return;

            var schemaName = "tokenprotected";
            _sqlFunctionHelper.DropSqlFunction(schemaName, functionName, false);
        }

        private bool TokenProtectedFunctionExists(string functionName)
        {
            var schemaName = "tokenprotected";
            var innDb = _db.InnDatabase;
            var commandParameters = new InnovatorDBCommandParameterCollection();
            // The schema-qualified name is passed as a parameter to OBJECT_ID, and type 'IF'
            // matches only inline table-valued functions.
            commandParameters.Add("@name", InnovatorDataType.String, SqlQueryHelper.GetSafeDbObjNameWithSchemaName(schemaName, functionName));
            using (var ds = innDb.ExecuteSelectCommand("SELECT 1 FROM [sys].[objects] WHERE object_id = OBJECT_ID(@name) AND type = 'IF'", commandParameters))
            {
                return !ds.Eof;
            }
        }
    }
}
