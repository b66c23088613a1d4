/*
 * Works out which database a request targets, builds connections to it from server configuration,
 * keeps track of them per scope and rebuilds per-table unique constraints. InitDatabaseHandler
 * calls InitDataBase for a mediator action. InitDataBase reads the database name, isolation-level
 * and read-only headers, closes earlier connections, stores the settings and opens the main
 * InnDatabase. Every later connection comes from GetDatabaseOrThrowException using those stored
 * settings, and it may be opened, added to ActiveDatabases, both or neither; TransactionManager
 * walks ActiveDatabases to commit or roll back. The unique-constraint methods run all their SQL
 * through InnDatabase, so initialization has to come first.
 */
using System;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.ConfigSections;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Database
{
    /// <summary>
    /// Resolved per scope, so the injected IDatabase is the same DBInternal instance the rest of
    /// the scope uses, since DBInternal is registered per lifetime scope.
    /// </summary>
    [ActionHandlerLifetime(ActionHandlerLifetime.Scoped)]
    internal sealed class InitDatabaseHandler : IActionHandler<InitDatabase, bool>
    {
        private readonly IDatabase _database;
        private readonly IInnovatorContext _innovatorContext;
        private readonly ISessionI18nContextInitializer _sessionI18NContext;

        public InitDatabaseHandler(IDatabase database, IInnovatorContext innovatorContext, ISessionI18nContextInitializer sessionI18NContext)
        {
            _database = database;
            _innovatorContext = innovatorContext;
            _sessionI18NContext = sessionI18NContext;
        }

        public bool Invoke(InitDatabase action) => InitDatabase(action);

        /// <summary>
        /// Initializes the database named by the action, or the one from the request when that name
        /// is null, and only then the session's i18n context; failures surface as exceptions, never
        /// as false.
        /// </summary>
        private bool InitDatabase(InitDatabase action)
        {
            _database.InitDataBase(_innovatorContext, action.DatabaseName);
            _sessionI18NContext.Initialize();
            return true;
        }
    }

    internal class DBInternal : IDatabase
    {
        #region ctor + fields

        private readonly IInnovatorServerConfig _serverConfig;
        private readonly IFrameworkLicense _frameworkLicense;
        private readonly ILogger _logger;

        /// <summary>
        /// Both are stored at initialization and applied to every connection built afterwards;
        /// Unspecified means no isolation level is forced.
        /// </summary>
        private ApplicationIntent _applicationIntent;
        private IsolationLevel _isolationLevel = IsolationLevel.Unspecified;

        public DBInternal(IInnovatorServerConfig serverConfig, IFrameworkLicense frameworkLicense, ILogger<DBInternal> logger) 
        {
            _serverConfig = serverConfig;
            _frameworkLicense = frameworkLicense;
            _logger = logger;
        }

        #endregion

        private const string SqlForIsFederatedPropertyExists = @"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE [TABLE_NAME] = 'PROPERTY' AND [COLUMN_NAME] = 'IS_FEDERATED'";
        /// <summary>
        /// Null means the column has not been checked yet, so the INFORMATION_SCHEMA query runs
        /// once per instance after its first success.
        /// </summary>
        private bool? isFederatedPropertyExists;
        [Obsolete("Obsolete since 14.0. Temp workaround for Property extension. Will be removed in 15.0 (next major version, issue I-032444)")]
        public bool IsFederatedPropertyExists
        {
            get
            {
                if (isFederatedPropertyExists != null)
                    return (bool) isFederatedPropertyExists;

                // Any returned row means PROPERTY has an IS_FEDERATED column, so a non-Eof result
                // gives true; this needs InnDatabase to be initialized.
                InnovatorDataSet reader = InnDatabase.ExecuteSelectCommand(SqlForIsFederatedPropertyExists);
                isFederatedPropertyExists = !reader.Eof;
                return (bool) isFederatedPropertyExists;
            }
        }

        private const string SqlForIsDiscoverablePropertyExists = @"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE [TABLE_NAME] = 'PROPERTY' AND [COLUMN_NAME] = 'IS_DISCOVERABLE'";
        private bool? isDiscoverablePropertyExists;
        [Obsolete("Obsolete since 14.0. Temp workaround for Property extension. Will be removed in 15.0 (next major version, issue I-066646)")]
        public bool IsDiscoverablePropertyExists
        {
            get
            {
                if (isDiscoverablePropertyExists != null)
                    return (bool) isDiscoverablePropertyExists;

                InnovatorDataSet reader = InnDatabase.ExecuteSelectCommand(SqlForIsDiscoverablePropertyExists);
                isDiscoverablePropertyExists = !reader.Eof;
                return (bool) isDiscoverablePropertyExists;
            }
        }
        
        
        #region IDatabase Members

        /// <summary>
        /// Set only during initialization; it is both the key for the connection configuration
        /// lookup and the value copied into the session's DatabaseName.
        /// </summary>
        public string Id { get; private set; }

        public string DatabaseConnectType { get; set; }

        /// <summary>
        /// Maps each tracked connection to the entry count at the moment it was added, so the first
        /// gets 0 and the second 1; it is null before the first initialization and replaced by an
        /// empty dictionary on each one.
        /// </summary>
        public System.Collections.Generic.Dictionary<InnovatorDatabase, int> ActiveDatabases { get; set; }

        /// <summary>
        /// Main connection used by the unique-constraint methods and by TransactionManager;
        /// ExecuteInSeparateTransaction swaps it out temporarily.
        /// </summary>
        public InnovatorDatabase InnDatabase { get; set; }

        /// <param name="context"></param>
        /// <param name="databaseId"> If it is null - taken from the token or the DATABASE header</param>
        public void InitDataBase(IInnovatorContext context, string databaseId = null)
        {
            InitDatabaseInternal(context, DatabaseGetType.ReadWrite, databaseId);
        }

        internal void InitDatabaseInternal(IInnovatorContext context, DatabaseGetType type, string databaseId = null)
        {
            // An explicit name wins; otherwise the token's database is used, and the decoded
            // DATABASE header only when the token info or its Database is null.
            if (databaseId == null)
            {
                databaseId = context.TokenValidationInfo?.Database ?? context.GetDecodedHeader("DATABASE");
            }

            // Catches both a missing name and an empty header value.
            if (string.IsNullOrEmpty(databaseId))
            {
                throw new InnovatorServerException("Database name is not provided");
            }

            _logger.LogTrace("InitGlobalDBVariables in {DatabaseId} database", databaseId);

            // Only the out value is used: it holds the header's level when that is ReadCommitted
            // or Snapshot and Unspecified otherwise, so an invalid header falls back to the
            // default.
            TryGetForcedIsolationLevel(context, out IsolationLevel isolationLevel);
            // Only the exact string "1" under ordinal comparison asks for read-only intent; "true"
            // or " 1" give ReadWrite.
            ApplicationIntent applicationIntent = string.Equals(context.GetDecodedHeader("Aras-Request-ReadOnly"), "1", StringComparison.Ordinal)
                ? ApplicationIntent.ReadOnly
                : ApplicationIntent.ReadWrite;

            try
            {
                InitGlobalDBVariablesOrThrowException(databaseId, isolationLevel, applicationIntent, type);
            }
            catch (DBConfigurationNotFoundException)
            {
                // A missing configuration is rethrown as is, because its message already starts
                // with "The Database is not available:".
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure gets that same prefix and is kept as the inner exception.
                throw new InnovatorServerException("The Database is not available:" + ex.Message, ex);
            }
            // The session is written only when the name differs.
            if (!string.Equals(context.Session["DatabaseName"] as string, Id, StringComparison.Ordinal))
                context.Session["DatabaseName"] = Id;
        }

        /// <summary>
        /// Initialize global variables in method.
        /// </summary>
        /// <returns> New created InnovatorDatabase </returns>
        public IInnovatorDatabase InitGlobalDBVariables(string databaseId, IsolationLevel isolationLevel, ApplicationIntent applicationIntent)
        {
            return InitGlobalDBVariablesOrThrowException(databaseId, isolationLevel, applicationIntent, DatabaseGetType.ReadWrite);
        }

        /// <summary>
        /// Initialize global variables in method.
        /// </summary>
        /// <returns> New created InnovatorDatabase </returns>
        private InnovatorDatabase InitGlobalDBVariablesOrThrowException(string databaseId, IsolationLevel isolationLevel, ApplicationIntent applicationIntent, DatabaseGetType type)
        {
            // The order matters here. Old connections are closed and a new dictionary is created
            // before Id and the settings change, because the connection built next reads Id,
            // _isolationLevel and _applicationIntent and is added to ActiveDatabases.
            CloseDBConnections();

            ActiveDatabases = new System.Collections.Generic.Dictionary<InnovatorDatabase, int>();
            Id = databaseId;
            _isolationLevel = isolationLevel;
            _applicationIntent = applicationIntent;
            InnDatabase = GetDatabaseOrThrowException(type);

            return InnDatabase;
        }

        /// <summary>
        /// Default - create read/write connection to DB with default settings, open it and put it among the active databases
        /// </summary>
        /// <returns>Connection to Db. Default db - read/write connection, with default isolation level, opened.</returns>
        public InnovatorDatabase GetDatabase()
        {
            return GetDatabaseOrThrowException(DatabaseGetType.ReadWrite);
        }

        /// <summary>
        /// Get Db connection
        /// </summary>
        /// <param name="flag">0x01 - open connection, 0x02 put inside ActiveDatabasesArray</param>
        public InnovatorDatabase GetDatabase(int flag)
        {
            // Bit 0x01 opens the connection and bit 0x02 tracks it: 3 gives ReadWrite, 1 OpenOnly,
            // 2 ActiveTransactionOnly, and 0 or a value with neither bit, such as 4, gives
            // ReadOnly.
            bool hasOpenFlag = (flag & 0x01) != 0;
            bool hasActiveFlag = (flag & 0x02) != 0;

            try
            {
                DatabaseGetType type = DatabaseGetType.ReadOnly;
                if (hasOpenFlag && hasActiveFlag)
                    type = DatabaseGetType.ReadWrite;
                else if (hasOpenFlag)
                    type = DatabaseGetType.OpenOnly;
                else if (hasActiveFlag)
                    type = DatabaseGetType.ActiveTransactionOnly;

                return GetDatabaseOrThrowException(type);
            }
            catch (Exception)
            {
                // Any failure, including a missing configuration, is turned into null here, so
                // callers must check the result.
                return null;
            }
        }

        /// <summary>
        /// Get Db connection
        /// </summary>
        public InnovatorDatabase GetDatabaseOrThrowException(DatabaseGetType type)
        {
            // The license is validated before every connection is built.
            _frameworkLicense.Validate();
            // Id must already be set; a null configuration means there is no entry for this
            // database name.
            DbConnectionConfig databaseConfig = _serverConfig.GetDbConnectionConfig(Id)
                ?? throw new DBConfigurationNotFoundException("The Database is not available:Database configuration was not found for '" + Id + "'");

            // Tracks whether Add succeeded, so the cleanup removes only a connection that actually
            // entered ActiveDatabases.
            bool insertedToDatabasesCollection = false;

            InnovatorDatabase inndb = null;
            try
            {
                // The provider "Sqlite" in any letter case selects SqliteInnovatorDatabase; any
                // other provider, null included, gives InnovatorSQLServerDatabase.
                inndb = string.Equals(databaseConfig.Provider, "Sqlite", StringComparison.OrdinalIgnoreCase)
                    ? new SqlServerOnSqlite.SqliteInnovatorDatabase(databaseConfig.ConnectionString, _applicationIntent)
                    : new InnovatorSQLServerDatabase(databaseConfig, _applicationIntent, _logger);

                // Only ReadCommitted and Snapshot are applied; with Unspecified the connection
                // keeps its own default.
                if (IsSupportedIsolationLevel(_isolationLevel))
                    inndb.IsolationLevel = _isolationLevel;

                // The CommandTimeout operating parameter defaults to "3900"; a value that does not
                // parse as an int leaves the connection's timeout unchanged.
                if (int.TryParse((string)_serverConfig.GetOperatingParameter("CommandTimeout", "3900"), out int commandTimeout))
                    inndb.CommandTimeout = commandTimeout;

                // ReadWrite opens and tracks, OpenOnly only opens, ActiveTransactionOnly only
                // tracks, and ReadOnly does neither.
                if (type == DatabaseGetType.ReadWrite || type == DatabaseGetType.OpenOnly)
                    inndb.OpenConnection();

                if (type == DatabaseGetType.ReadWrite || type == DatabaseGetType.ActiveTransactionOnly)
                {
                    // ActiveDatabases must already exist from an initialization; with two entries
                    // present, this connection is stored with value 2.
                    ActiveDatabases.Add(inndb, ActiveDatabases.Count);
                    insertedToDatabasesCollection = true;
                }
            }
            catch (Exception)
            {
                // The half-built connection is disposed and untracked, then the exception is
                // rethrown with its original stack.
                if (inndb != null)
                {
                    inndb.Dispose();
                    if (insertedToDatabasesCollection)
                        ActiveDatabases.Remove(inndb);
                }

                throw;
            }

            return inndb;
        }

        private static bool IsSupportedIsolationLevel(IsolationLevel level) => level == IsolationLevel.ReadCommitted ||
            level == IsolationLevel.Snapshot;

        /// <summary>
        /// Parses the header case-insensitively: "snapshot" yields Snapshot and true, while
        /// "Serializable" parses but is rejected, yielding Unspecified and false, as an empty or
        /// unknown value does.
        /// </summary>
        internal static bool TryGetForcedIsolationLevel(IInnovatorContext innovatorContext, out IsolationLevel isolationLevel)
        {
            string level = (string)innovatorContext.Request.Headers["Aras-Set-Isolation-Level"];
            if (string.IsNullOrEmpty(level) || !Enum.TryParse(level, true, out isolationLevel) ||
                !IsSupportedIsolationLevel(isolationLevel))
            {
                isolationLevel = IsolationLevel.Unspecified;
                return false;
            }
            return true;
        }

        public void CloseDBConnections()
        {
            // Nothing happens before the first initialization; otherwise non-closed connections
            // are closed and all entries are cleared, so later commit or rollback loops see none
            // of them.
            if (ActiveDatabases != null)
            {
                foreach (InnovatorDatabase db in ActiveDatabases.Keys)
                {
                    if (db.ConnectionState != ConnectionState.Closed)
                        db.CloseConnection();
                }

                ActiveDatabases.Clear();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Makes repeated Dispose calls no-ops; the first call closes and clears the tracked
        /// connections.
        /// </summary>
        private bool _disposed;
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CloseDBConnections();
                }
                _disposed = true;
            }
        }

        #endregion

        #region UniqueConstraints

        /// <summary>
        /// Spaces become underscores and letters are upper-cased with invariant culture, so "Part
        /// BOM" gives "PART_BOM".
        /// </summary>
        public string GenerateTableName(string itemTypeName)
        {
            return itemTypeName.Replace(" ", "_").ToUpper(CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Doubles each closing bracket inside the brackets, so a]b becomes [a]]b] and stays one
        /// identifier in the generated SQL.
        /// </summary>
        private static string QuoteNameExperimental(string sqlName)
        {
            return "[" + sqlName.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Drops the table's unique constraint and recreates it from the item type's keyed
        /// properties plus additionalColumns; a missing table returns without change.
        /// </summary>
        private void RebuildUniqueConstraintOnTable(string itemTypeId, string tableName, string propertyToExcludeId, string additionalColumns)
        {
            if (itemTypeId == null) throw new ArgumentNullException(nameof(itemTypeId));
            if (tableName == null) throw new ArgumentNullException(nameof(tableName));

            // additionalColumns is inserted into the SQL as given, after trimming, so callers pass
            // it already in column-list form.
            if (additionalColumns == null) additionalColumns = string.Empty;

            if (!InnDatabase.TableExists(tableName))
                return;

            // The constraint is looked up with the name as passed in; only afterwards is tableName
            // replaced by InnDatabase's form of it for the ALTER statements.
            string existentUConstrName = InnDatabase.GetExistentUConstrName(tableName);
            tableName = InnDatabase.GetTableName(tableName);

            if (!string.IsNullOrEmpty(existentUConstrName))
            {
                existentUConstrName = InnDatabase.QuoteName(existentUConstrName);
                InnDatabase.ExecuteSQL("ALTER TABLE " + tableName + " DROP CONSTRAINT " + existentUConstrName);
            }

            // Selects keyed, non-foreign, non-federated properties of the item type, minus the
            // excluded one when given; @prop_id is added below only in that case, to match the
            // SQL.
            string sql = "SELECT [NAME] FROM " + InnDatabase.GetTableName("PROPERTY") + " WHERE [SOURCE_ID]=@id AND [IS_KEYED]=@is_keyed " +
                (string.IsNullOrEmpty(propertyToExcludeId) ? string.Empty : "AND [ID]<>@prop_id ") + "AND data_type<>@dt1 AND is_federated<>@is_federated";
            var commandParameters = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.String, itemTypeId },
                { "@is_keyed", InnovatorDataType.Boolean, "1" },
                { "@dt1", InnovatorDataType.String, "foreign" },
                { "@is_federated", InnovatorDataType.Boolean, "1" }
            };

            if (!string.IsNullOrEmpty(propertyToExcludeId))
            {
                commandParameters.Add("@prop_id", InnovatorDataType.String, propertyToExcludeId);
            }

            IInnovatorDataSet rs = InnDatabase.ExecuteSelectCommand(sql, commandParameters);
            // The list starts with additionalColumns and is followed by each bracketed property
            // name, so "[x]" with keyed name and code gives [x],[name],[code].
            var sb = new StringBuilder(additionalColumns.Trim());
            while (!rs.Eof)
            {
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                var name = QuoteNameExperimental(rs.GetValue<string>("name"));
                sb.Append(name);
                rs.MoveNext();
            }
            sql = sb.ToString();
            // An empty list leaves the table with no unique constraint, since the old one was
            // already dropped.
            if (sql.Length > 0)
            {
                existentUConstrName = InnDatabase.GetNewUConstrName();
                existentUConstrName = InnDatabase.QuoteName(existentUConstrName);
                string checkVers = "SELECT [IS_VERSIONABLE] FROM " + InnDatabase.GetTableName("ITEMTYPE") +
                                   "WHERE [ID]=@id";
                commandParameters.Clear();
                commandParameters.Add("@id", InnovatorDataType.String, itemTypeId);
                rs = InnDatabase.ExecuteSelectCommand(checkVers, commandParameters);
                // For a versionable item type [aras:uniqueness_helper] joins the key, for example
                // UNIQUE([name], [aras:uniqueness_helper]).
                bool isVersionable = Conversions.ToBoolean(rs["is_versionable"]);
                InnDatabase.ExecuteSQL(string.Format(CultureInfo.InvariantCulture,
                                                    "ALTER TABLE {0} ADD CONSTRAINT {1} UNIQUE({2}{3})", tableName,
                                                    existentUConstrName, sql, isVersionable ? ", [aras:uniqueness_helper]" : string.Empty));
            }
        }

        /// <summary>
        /// Rebuild and create unique constraint on table (not ITEM) for Itemtype
        /// </summary>
        public void RebuildUniqueConstraintOnTable(ItemTypeInfo itemType)
        {
            // Rebuilds on the table named by InstanceData, from the keyed properties only.
            if (itemType == null) throw new ArgumentNullException("itemType");

            RebuildUniqueConstraintOnTable(itemType.Id, itemType.InstanceData, string.Empty, string.Empty);
        }

        /// <summary>
        /// Add column to constraint and rebuild it (excepting void columns)
        /// </summary>
        public void AddToUniqueConstraint(string itemTypeId, string tableName, string propertyId, string columnName)
        {
            // The property is excluded by id from the query and its column is supplied as
            // columnName, so it appears once whether or not its row is already keyed.
            RebuildUniqueConstraintOnTable(itemTypeId, tableName, propertyId, columnName);
        }

        /// <summary>
        /// Rebuild constraint - excepting "void property.Id" column
        /// </summary>
        public void RemoveFromUniqueConstraint(string itemTypeId, string tableName, string propertyId)
        {
            // Excluding the property by id leaves its column out even if its row is still marked
            // keyed.
            RebuildUniqueConstraintOnTable(itemTypeId, tableName, propertyId, string.Empty);
        }

        /// <summary>
        /// Runs the same drop step as the rebuild without recreating the constraint; a missing
        /// table or constraint changes nothing.
        /// </summary>
        public void DropUniqueConstraint(string tableName)
        {
            if (tableName == null) throw new ArgumentNullException("tableName");

            if (!InnDatabase.TableExists(tableName))
                return;

            string existentUConstrName = InnDatabase.GetExistentUConstrName(tableName);
            tableName = InnDatabase.GetTableName(tableName);

            if (!string.IsNullOrEmpty(existentUConstrName))
            {
                existentUConstrName = InnDatabase.QuoteName(existentUConstrName);
                InnDatabase.ExecuteSQL("ALTER TABLE " + tableName + " DROP CONSTRAINT " + existentUConstrName);
            }
        }

        #endregion
    }
}
