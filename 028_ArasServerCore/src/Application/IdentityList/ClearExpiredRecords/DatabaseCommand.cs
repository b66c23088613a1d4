/*
 * Deletes identity-list database records in batches once their last activity is older than the
 * database record expiration interval. CanExecute runs a cheap existence query against the info
 * table. Execute removes up to BatchSize of the oldest expired lists together with their identity
 * list rows. Each method computes its own time bound from the current UTC time, and both read one
 * lazily fetched configuration.
 */
using Aras.Server.Core.Application.IdentityList.Configuration;
using System;
using System.Globalization;

namespace Aras.Server.Core.Application.IdentityList.ClearExpiredRecords
{
    internal class DatabaseCommand : DbCommand
    {
        private const string BatchSizeParameter = "@batchSize";
        private const string ExpiredTimeBound = "@expiredTimeBound";
        /// <summary>
        /// Column alias produced by the existence query and read back in CanExecute, so the two
        /// must match.
        /// </summary>
        private const string ExpiredRowsExistValueString = "expiredRowsExist";
        internal const string LockKey = "8B54BD18-4172-46E6-860A-3AA41A7909BB";
        private readonly Lazy<Application.IdentityList.Configuration.Configuration> _configurationLazy;
        private Application.IdentityList.Configuration.Configuration Configuration => _configurationLazy.Value;

        public DatabaseCommand(GetConfigurationQuery getConfigurationQuery)
        {
            // Lazy, so the configuration query, which parses and validates server settings, runs
            // only on first use and then stays fixed for this instance.
            _configurationLazy = new Lazy<Application.IdentityList.Configuration.Configuration>(() => getConfigurationQuery.Ask(new Application.IdentityList.Configuration.Request()));
        }

        public override void Execute()
        {
            DateTime expiredTimeBound = GetExpiredTimeBound();
            var parameters = new InnovatorDBCommandParameterCollection
            {
                { BatchSizeParameter, InnovatorDataType.Integer, Configuration.BatchSize },
                { ExpiredTimeBound, InnovatorDataType.Date, expiredTimeBound },
            };

            Database.ExecuteSQL(DeleteExpiredIdentityListRecordsSql, parameters);
        }

        public override bool CanExecute()
        {
            using (var ds = Database.ExecuteSelectCommand(_getExpiredIdentityListInfoRowsExistSql,
                new InnovatorDBCommandParameterCollection
                {
                    { ExpiredTimeBound, InnovatorDataType.Date, GetExpiredTimeBound() }
                }))
            {
                // The query yields 1 or 0, which converts to true or false.
                return Convert.ToBoolean(ds[ExpiredRowsExistValueString], CultureInfo.InvariantCulture);
            }
        }

        public override bool IsBatchExecutionSupported => true;

        /// <summary>
        /// With the 7-day default, rows last active more than seven days ago fall below the bound.
        /// A row exactly at the bound is kept, because both queries compare with &lt;.
        /// </summary>
        private DateTime GetExpiredTimeBound()
        {
            return DateTime.UtcNow.Subtract(Configuration.DatabaseRecordExpirationInterval);
        }

        #region SQL Queries

        /// <summary>
        /// Low deadlock priority makes this session the preferred victim if it deadlocks with
        /// another session. The temp table is dropped first in case an earlier run on the same
        /// connection left it behind. Its key uses database_default collation so comparisons with
        /// application tables avoid a tempdb collation mismatch. XLOCK with HOLDLOCK keeps the
        /// chosen oldest rows locked for the rest of the transaction, and child IdentityList rows
        /// are deleted before their IdentityListInfo rows.
        /// </summary>
        private static string DeleteExpiredIdentityListRecordsSql { get; } =
           $@"SET DEADLOCK_PRIORITY LOW

IF OBJECT_ID('tempdb..#IDENTITY_LIST_IDS') IS NOT NULL 
BEGIN 
	DROP TABLE #IDENTITY_LIST_IDS 
END 

CREATE TABLE #IDENTITY_LIST_IDS (IDENTITY_LIST_ID CHAR(32) COLLATE database_default PRIMARY KEY) 

INSERT INTO #IDENTITY_LIST_IDS
SELECT TOP(@batchSize) IDENTITY_LIST_ID
FROM {Constants.ApplicationSchema}.{Constants.IdentityListInfoTableRaw} WITH (FORCESEEK, XLOCK, HOLDLOCK)
WHERE {Constants.LastActivityTimeCol} < @expiredTimeBound
ORDER BY {Constants.LastActivityTimeCol}

IF EXISTS(SELECT * FROM #IDENTITY_LIST_IDS)
BEGIN

	DELETE IdentityList FROM
	(
		SELECT * 
		FROM {Constants.ApplicationSchema}.{Constants.IdentityListTableRaw} WITH (FORCESEEK)
		WHERE {Constants.IdentityListIdCol} IN (SELECT {Constants.IdentityListIdCol} FROM #IDENTITY_LIST_IDS)
	) AS IdentityList

	DELETE IdentityListInfo FROM 
	(
		SELECT *
		FROM {Constants.ApplicationSchema}.{Constants.IdentityListInfoTableRaw} WITH (FORCESEEK)
		WHERE {Constants.IdentityListIdCol} IN (SELECT {Constants.IdentityListIdCol} FROM #IDENTITY_LIST_IDS)
	) AS IdentityListInfo

END

DROP TABLE #IDENTITY_LIST_IDS";

        private static string _getExpiredIdentityListInfoRowsExistSql { get; } =
           $@"SELECT 
	CASE WHEN EXISTS
	(
		SELECT 1
		FROM {Constants.ApplicationSchema}.{Constants.IdentityListInfoTableRaw} WITH (FORCESEEK)
		WHERE {Constants.LastActivityTimeCol} < @expiredTimeBound
	) 
	THEN 1 ELSE 0 END AS {ExpiredRowsExistValueString}";
        #endregion
    }
}
