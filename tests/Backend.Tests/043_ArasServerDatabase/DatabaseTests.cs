/*
 * Checks the database layer without a live SQL Server. InnovatorSQLServerDatabase is built from a
 * fixed config and asked for SQL text, commands and connection strings. DBInternal is driven two
 * ways: with a licence that always throws, or with a passing licence against a sqlite entry in a
 * fresh temp folder. TransactionManager gets an ICache proxy whose every call throws, and the
 * Autofac DatabaseModule is resolved to see how instances are shared per lifetime scope. The tests
 * share no mutable state: each builds its own objects, and the sqlite test removes its folder in
 * finally.
 */
using System;
using System.Data;
using System.Reflection;
using Aras.Server.Core;
using Aras.Server.Core.ConfigSections;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Database;
using Aras.Server.Database.DependencyInjection;
using Autofac;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Database
{
    /// <summary>Nothing here reaches a SQL Server: commands are built, never run.</summary>
    public class InnovatorDatabaseTests
    {
        /// <summary>
        /// Shared, read-only config for the InnovatorDatabase tests. Its connection string is only
        /// ever parsed here, never opened.
        /// </summary>
        private static readonly DbConnectionConfig Config = new DbConnectionConfig
        {
            Id = "InnovatorSolutions",
            ConnectionString = "Data Source=localhost;Initial Catalog=InnovatorSolutions;User ID=innovator;Password=pw",
        };

        /// <summary>
        /// A fresh instance per test, so a CommandTimeout set in one test cannot reach another.
        /// Intent defaults to ReadWrite, and the server's ApplicationIntent is fully qualified
        /// because SqlClient has an enum of the same name.
        /// </summary>
        private static InnovatorDatabase Create(Aras.Server.Core.ApplicationIntent intent = Aras.Server.Core.ApplicationIntent.ReadWrite) =>
            new InnovatorSQLServerDatabase(Config, intent, NullLogger.Instance);

        [Fact]
        public void SqlText_QualifiesTablesAndEscapesNamesAndValues()
        {
            var db = Create();
            // A name becomes a table name by turning the space into an underscore and upper-casing
            // it, then is bracketed and schema-qualified: 'Part BOM' gives [innovator].[PART_BOM].
            Assert.Equal("[innovator].[PART_BOM]", db.GetTableName("Part BOM"));
            Assert.Equal("[innovator].[PART]", db.GetTableName(new ItemTypeInfo { Name = "Part", InstanceData = "PART" }));
            // QuoteName doubles a closing bracket inside the name before wrapping it, so 'a]b'
            // cannot end the identifier early. QuoteValue doubles single quotes the same way for
            // string literals.
            Assert.Equal("[a]]b]", db.QuoteName("a]b"));
            Assert.Equal("O''Brien", db.QuoteValue("O'Brien"));
        }

        [Fact]
        public void CreateCommand_SendsEachParameterWithItsTypeAndNullAsDbNull()
        {
            var db = Create();
            // The timeout set on the database object must be copied onto every command it builds.
            db.CommandTimeout = 3900;
            // Each entry is name, InnovatorDataType and value. The null Date and the Boolean given
            // as the text '1' are the edge cases.
            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.String, "ABC" },
                { "@count", InnovatorDataType.Integer, 5 },
                { "@on", InnovatorDataType.Date, null },
                { "@is_keyed", InnovatorDataType.Boolean, "1" },
            };

            // The cast holds because the SQL Server database builds SqlClient commands. Parameters
            // keep the collection's order, which the index checks below rely on.
            var command = (SqlCommand)db.CreateCommand("SELECT 1 WHERE @id=@id", parameters);

            Assert.Equal(3900, command.CommandTimeout);
            // No transaction has been begun, so the command is not enlisted in one.
            Assert.Null(command.Transaction);
            // Expected mapping: String to NVarChar, Integer to Int, Date to DateTime, and Boolean
            // also to NVarChar, so its value stays the text '1' rather than becoming a bit.
            Assert.Equal(new[] { SqlDbType.NVarChar, SqlDbType.Int, SqlDbType.DateTime, SqlDbType.NVarChar },
                new[] { command.Parameters[0].SqlDbType, command.Parameters[1].SqlDbType, command.Parameters[2].SqlDbType, command.Parameters[3].SqlDbType });
            // A null value must arrive as DBNull.Value, since SqlClient does not send a parameter
            // whose Value is plain null.
            Assert.Equal(DBNull.Value, command.Parameters["@on"].Value);
            Assert.Equal("1", command.Parameters["@is_keyed"].Value);
            // Building a command does not open the connection.
            Assert.Equal(ConnectionState.Closed, db.ConnectionState);
        }

        [Fact]
        public void ReadOnlyIntent_GoesIntoTheConnectionString_NoneKeepsTheConfiguredOne()
        {
            // ReadOnly intent must be written into the connection string, so the builder reads it
            // back as ReadOnly. None leaves the configured string, which has no ApplicationIntent
            // key and so parses to the ReadWrite default.
            Assert.Equal(Microsoft.Data.SqlClient.ApplicationIntent.ReadOnly,
                new SqlConnectionStringBuilder(Create(Aras.Server.Core.ApplicationIntent.ReadOnly).CurrentConnection.ConnectionString).ApplicationIntent);
            Assert.Equal(Microsoft.Data.SqlClient.ApplicationIntent.ReadWrite,
                new SqlConnectionStringBuilder(Create(Aras.Server.Core.ApplicationIntent.None).CurrentConnection.ConnectionString).ApplicationIntent);
        }
    }

    /// <summary>
    /// InnovatorDataSet wraps an IDataReader. The checks show the first row is current as soon as
    /// the set is built, and that columns are found by name without regard to case.
    /// </summary>
    public class InnovatorDataSetTests
    {
        /// <summary>
        /// Two rows: the first is fully filled, the second is null in SORT_ORDER and
        /// IS_VERSIONABLE, so the same reads can be compared with and without values.
        /// CreateDataReader gives a reader that needs no database.
        /// </summary>
        private static InnovatorDataSet Rows()
        {
            var table = new DataTable();
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("SORT_ORDER", typeof(long));
            table.Columns.Add("IS_VERSIONABLE", typeof(string));
            table.Rows.Add("first", 128L, "1");
            table.Rows.Add("second", DBNull.Value, DBNull.Value);
            return new InnovatorDataSet(table.CreateDataReader());
        }

        [Fact]
        public void ReadsRowsByColumnNameInAnyCase_ConvertingValuesAndDefaultingNulls()
        {
            var rs = Rows();
            // RowsNumber already reports 2, and the reads below hit the first row without any
            // MoveNext call.
            Assert.Equal(2, rs.RowsNumber);
            Assert.Equal("first", rs.GetValue<string>("name"));
            // SORT_ORDER is stored as the long 128, and GetValue<int> converts it to the int 128.
            Assert.Equal(128, rs.GetValue<int>("sort_order"));
            Assert.Equal("1", rs["is_versionable"]);

            Assert.True(rs.MoveNext());
            Assert.True(rs.IsNull("sort_order"));
            // On a null cell, GetValue<int> gives default(int), which is 0. The overload taking a
            // default returns -1 instead, and the two-argument indexer returns '0' for the null
            // IS_VERSIONABLE.
            Assert.Equal(0, rs.GetValue<int>("sort_order"));
            Assert.Equal(-1, rs.GetValue("sort_order", -1));
            Assert.Equal("0", rs["is_versionable", "0"]);

            // Moving past the last row returns false and sets Eof. The indexer then throws
            // InvalidOperationException instead of returning a value.
            Assert.False(rs.MoveNext());
            Assert.True(rs.Eof);
            Assert.Throws<InvalidOperationException>(() => rs["name"]);

            // MoveFirst rewinds, so the rows can be enumerated again after the end was reached,
            // and both are counted.
            rs.MoveFirst();
            Assert.Equal(2, System.Linq.Enumerable.Count(rs.Enumerate()));
        }
    }

    /// <summary>
    /// DBInternal is given a minimal IInnovatorServerConfig and one of two IFrameworkLicense
    /// answers. The refusing one makes every connection request fail with its own exception.
    /// </summary>
    public class DBInternalTests
    {
        internal sealed class RefusingLicense : IFrameworkLicense
        {
            public void Validate() => throw new InvalidOperationException("No licence.");
        }

        internal sealed class PassingLicense : IFrameworkLicense
        {
            public void Validate() { }
        }

        /// <summary>
        /// Knows at most one database: GetDbConnectionConfig returns Database only when the Id
        /// matches, otherwise null. GetOperatingParameter hands back the caller's default, and
        /// every other member returns null, an empty list or an empty DBList.
        /// </summary>
        internal sealed class ServerConfig : IInnovatorServerConfig
        {
            public DbConnectionConfig Database { get; init; }
            public object GetOperatingParameter(string parameterName, object defaultValue) => defaultValue;
            public DbConnectionConfig GetDbConnectionConfig(string databaseId) => Database?.Id == databaseId ? Database : null;
            public System.Collections.Generic.IEnumerable<DbConnectionConfig> GetDbConnectionConfigs() => Array.Empty<DbConnectionConfig>();
            public string GetDBListAsXml() => "<DBList />";
            public Aras.Server.Core.ConfigSections.CacheConfig GetCacheSettings() => null;
            public Aras.Server.Core.ConfigSections.ReportingServicesConfig GetReportingServicesConfig() => null;
            public System.Collections.Generic.IDictionary<string, string> GetOAuthServerUrls() => null;
            public Aras.Server.Core.ConfigSections.IdentityListManagementConfig GetIdentityListManagementConfig() => null;
        }

        /// <summary>
        /// Refusing licence and no database entry.
        /// </summary>
        private static DBInternal Create() => new DBInternal(new ServerConfig(), new RefusingLicense(), NullLogger<DBInternal>.Instance);

        [Fact]
        public void EveryConnectionRequest_IsRefusedWhileTheLicenceRefuses()
        {
            var db = Create();
            // The licence exception comes out unwrapped; both its type and its message are
            // checked.
            var ex = Assert.Throws<InvalidOperationException>(() => db.InitGlobalDBVariables("InnovatorSolutions", IsolationLevel.Unspecified, Aras.Server.Core.ApplicationIntent.ReadWrite));
            Assert.Equal("No licence.", ex.Message);
            // The throwing getter fails with the same exception type.
            Assert.Throws<InvalidOperationException>(() => db.GetDatabaseOrThrowException(DatabaseGetType.OpenOnly));
            // The flag overload turns every failure into null.
            Assert.Null(db.GetDatabase(3));
            // The failed calls leave InnDatabase unset.
            Assert.Null(db.InnDatabase);
        }

        [Fact]
        public void ASqliteEntry_OpensTheStandIn_MadeFromTheShippedSchemaWhenItsFileIsMissing()
        {
            // A unique folder per run. The 'N' Guid keeps repeated or parallel runs apart, and
            // because the folder does not exist yet, the database file is missing when init runs.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "backend-043-" + Guid.NewGuid().ToString("N"));
            // Provider 'sqlite' selects the file-based database, and its Data Source points inside
            // the new folder.
            var config = new ServerConfig { Database = new DbConnectionConfig { Id = "Backend", Provider = "sqlite", ConnectionString = "Data Source=" + System.IO.Path.Combine(folder, "Backend.db") } };
            var db = new DBInternal(config, new PassingLicense(), NullLogger<DBInternal>.Instance);
            try
            {
                // With the passing licence, init builds the missing file from the shipped schema
                // and opens it. ReadCommitted is the isolation passed for the transaction begun
                // next.
                db.InitGlobalDBVariables("Backend", IsolationLevel.ReadCommitted, Aras.Server.Core.ApplicationIntent.ReadWrite);
                db.InnDatabase.BeginTransaction();

                // The bracketed, schema-qualified query runs against sqlite and must find a seeded
                // USER row with LOGIN_NAME 'admin'. The column is read back as 'login_name',
                // relying on case-insensitive lookup.
                Assert.Equal("admin", db.InnDatabase.ExecuteSelectCommand("SELECT [LOGIN_NAME] FROM [innovator].[USER]").GetValue<string>("login_name"));
            }
            finally
            {
                // Dispose comes before the delete, because on Windows an open sqlite file blocks
                // Directory.Delete.
                db.Dispose();
                System.IO.Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GenerateTableName_ReplacesSpacesAndUpperCases()
        {
            // 'Part bom' becomes PART_BOM: spaces become underscores, then everything is
            // upper-cased.
            Assert.Equal("PART_BOM", Create().GenerateTableName("Part bom"));
        }

        [Fact]
        public void Dispose_ClosesAndDropsEnlistedConnections()
        {
            var db = Create();
            // Never opened; it only fills the ActiveDatabases map.
            var connection = new InnovatorSQLServerDatabase(new DbConnectionConfig { ConnectionString = "Data Source=localhost" }, Aras.Server.Core.ApplicationIntent.None, NullLogger.Instance);
            // The map is settable, so a connection can be enlisted by hand with a count of 0.
            db.ActiveDatabases = new System.Collections.Generic.Dictionary<InnovatorDatabase, int> { { connection, 0 } };

            db.Dispose();

            // After Dispose the map is empty.
            Assert.Empty(db.ActiveDatabases);
        }
    }

    public class TransactionManagerTests
    {
        /// <summary>An ICache whose every call fails as a broken cache would.</summary>
        public class FailingCache : DispatchProxy
        {
            /// <summary>
            /// Every method of the proxied interface throws, so any cache call made by
            /// TransactionManager surfaces the message 'cache broken'.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new InvalidOperationException("cache broken");
        }

        /// <summary>
        /// The refusing licence means this DBInternal never gets a database.
        /// </summary>
        private static DBInternal Database() => new DBInternal(new DBInternalTests.ServerConfig(), new DBInternalTests.RefusingLicense(), NullLogger<DBInternal>.Instance);

        [Fact]
        public void RollbackTransactions_ReportsACacheFailureAsAGeneralServerFault()
        {
            var manager = new TransactionManager(DispatchProxy.Create<ICache, FailingCache>(), Database());

            // The cache failure is rewrapped as InnovatorServerException carrying the general
            // server fault code, with the original message kept.
            var ex = Assert.Throws<InnovatorServerException>(() => manager.RollbackTransactions());

            Assert.Equal(FaultCodes.Aras_GeneralServerFault, ex.FaultCode);
            Assert.Equal("cache broken", ex.Message);
        }

        [Fact]
        public void ExecuteInSeparateTransaction_WithoutAnAction_Throws()
        {
            var manager = new TransactionManager(DispatchProxy.Create<ICache, FailingCache>(), Database());
            // A null action is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => manager.ExecuteInSeparateTransaction(null));
        }

        [Fact]
        public void DatabaseModule_SharesOneDatabasePerScope()
        {
            // The container gets DatabaseModule plus the services it depends on: config, licence,
            // the failing ICache, and NullLogger for every ILogger<T>.
            var builder = new ContainerBuilder();
            builder.RegisterModule(new DatabaseModule());
            builder.RegisterInstance<IInnovatorServerConfig>(new DBInternalTests.ServerConfig());
            builder.RegisterInstance<IFrameworkLicense>(new DBInternalTests.RefusingLicense());
            builder.RegisterInstance(DispatchProxy.Create<ICache, FailingCache>());
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            using var container = builder.Build();

            using var scope = container.BeginLifetimeScope();
            // Within one scope IDatabase resolves to the same instance, while a sibling scope gets
            // its own.
            var database = scope.Resolve<IDatabase>();
            Assert.Same(database, scope.Resolve<IDatabase>());
            using (var other = container.BeginLifetimeScope())
                Assert.NotSame(database, other.Resolve<IDatabase>());

            var connection = new InnovatorSQLServerDatabase(new DbConnectionConfig { ConnectionString = "Data Source=localhost" }, Aras.Server.Core.ApplicationIntent.None, NullLogger.Instance);
            // The ITransactionManager resolved in the same scope reports the connection set on
            // this scope's IDatabase, so both read the same instance.
            database.InnDatabase = connection;
            Assert.Same(connection, scope.Resolve<ITransactionManager>().InnovatorDatabase);
        }
    }
}
