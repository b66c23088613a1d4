/*
 * Checks three permission pieces against an in-memory SQLite database: the identity-list SOAP
 * handler, the secured-function clause for an item type, and the SQL an extended property writes.
 * The constructor fixes one user, alias A and member of W. It also seeds PERMISSION, ACCESS and
 * ALLOWED_PERMISSION in an attached schema named innovator, so the [innovator] tables in the
 * generated SQL resolve. Permissions() builds a fresh PermissionsInternal on every call. Each one
 * reads through a pass-through cache into the same database, while the shared _security object
 * carries any identity grant a test makes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Application.IdentityList;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Core.GetItem.QueryDataInfo;
using Aras.Server.Core.SoapActions;
using Aras.Server.Security;
using Backend.Tests.ServerCoreCache;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Backend.Tests.ArasServerCore
{
    public sealed class AccessControlTests : IDisposable
    {
        /// <summary>
        /// One database object for the whole test, used by every fake below and disposed with the
        /// test.
        /// </summary>
        private readonly SqliteDatabase _db = new SqliteDatabase();
        private readonly SecurityPermissionsInternal _security;

        public AccessControlTests()
        {
            // The user's alias A belongs to W; the user acts as A and W.
            var container = new IdentityListMemoryContainer(IdentitiesManager.Create(new[] { "A" }, new[] { "A", "W" }));
            // Every PermissionsInternal that Permissions() builds gets this same _security, so a
            // grant made on it shows in each later identity list.
            _security = new SecurityPermissionsInternal(new PermissionsProvider(new Holder(container), null), null);

            // Attaching a second in-memory database under the name innovator lets the tables below
            // be addressed as innovator.X, the schema the generated SQL names.
            _db.ExecuteSQL("ATTACH DATABASE ':memory:' AS innovator");
            _db.ExecuteSQL("CREATE TABLE innovator.PERMISSION (ID TEXT, NAME TEXT)");
            _db.ExecuteSQL("CREATE TABLE innovator.ACCESS (ID TEXT, SOURCE_ID TEXT, RELATED_ID TEXT, CAN_GET TEXT, CAN_UPDATE TEXT, CAN_DELETE TEXT, CAN_DISCOVER TEXT, CAN_CHANGE_ACCESS TEXT, SHOW_PERMISSIONS_WARNING TEXT)");
            _db.ExecuteSQL("CREATE TABLE innovator.ALLOWED_PERMISSION (SOURCE_ID TEXT, RELATED_ID TEXT)");
            _db.ExecuteSQL("INSERT INTO innovator.PERMISSION VALUES ('P1', 'World can get'), ('P2', 'Z can get'), ('P3', 'World can update'), ('P4', 'not allowed')");
            // C1 gives W get and discover, and C3 gives W update only; C2 gives Z the same rights
            // as C1, but Z is not among the user's identities.
            _db.ExecuteSQL("INSERT INTO innovator.ACCESS VALUES ('C1', 'P1', 'W', '1', '0', '0', '1', '0', '0'), ('C2', 'P2', 'Z', '1', '0', '0', '1', '0', '0'), " +
                "('C3', 'P3', 'W', '0', '1', '0', '0', '0', '0'), ('C4', 'P4', 'A', '1', '1', '1', '1', '1', '0')");
            // Allowed permissions are keyed by item type id, which is why the tests below give
            // their ItemTypeInfo the id IT1.
            _db.ExecuteSQL("INSERT INTO innovator.ALLOWED_PERMISSION VALUES ('IT1', 'P1'), ('IT1', 'P2'), ('IT1', 'P3')");
        }

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// The cache fake never stores anything: it calls the factory it is handed (argument 1)
        /// with the key (argument 0). The database and transaction-manager fakes both answer _db,
        /// and every other dependency is left null.
        /// </summary>
        private PermissionsInternal Permissions() => new PermissionsInternal(null, null,
            new CachePermissions(Fake.Of<ICache>((name, a) => ((Delegate)a[1]).DynamicInvoke(a[0])), Fake.Of<IDatabase>((name, a) => _db)),
            null, null, null, null, null, null, null, null, null, null,
            Fake.Of<ITransactionManager>((name, a) => _db), null, _security, null, null, null, null);

        /// <summary>
        /// Runs the GetIdentityList handler with an empty request document and answers the
        /// comma-joined ids from the Result node of the reply.
        /// </summary>
        private string IdentityList()
        {
            var outDom = new XmlDocument();
            new GetIdentityListHandler(Permissions()).Invoke(new GetIdentityList(new XmlDocument(), outDom));
            return outDom.SelectSingleNode("//Result").InnerText;
        }

        [Fact]
        public void GetIdentityList_AnswersTheUsersIdentities_AGrantedOneOnlyWhileItsGrantLasts()
        {
            Assert.Equal("A,W", IdentityList());
            // The grant lasts until the returned object is disposed, so X shows only inside the
            // using block.
            using (_security.GrantIdentity("X"))
            {
                Assert.Equal("A,W,X", IdentityList());
            }

            Assert.Equal("A,W", IdentityList());
            // Granting an identity the user holds changes nothing, and its end takes nothing away.
            using (_security.GrantIdentity("W"))
            {
                Assert.Equal("A,W", IdentityList());
            }

            Assert.Equal("A,W", IdentityList());
        }

        [Theory]
        [InlineData(null, "@can_discover", "P1")]
        [InlineData("can_update", "'can_update'", "P3")]
        public void SecuredClause_ReadsTheTypeThroughItsSecuredFunction_PassingTheAllowedPermissionsThatGrantTheUser(string permissionType, string typeArgument, string granting)
        {
            var itemType = new ItemTypeInfo { Id = "IT1", Name = "Part", InstanceData = "PART" };
            var query = new QueryDataInfo(itemType, new List<SelectedColumnInfo>());

            // Worked cases: with no type the discover right is checked, and among IT1's
            // permissions only C1 grants a user identity, so the parameter holds P1. With
            // can_update only C3 does, giving P3. The parameter keeps the name
            // @perms_having_can_get0 in both cases.
            string clause = Permissions().GetSecuredFunctionClauseForItemType(permissionType, itemType, query);

            Assert.Equal("[secured].[PART](" + typeArgument + ", @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get0, @env_attrs)", clause);
            // P2 grants only Z, and P4, though it grants the user everything, is not allowed on the type.
            Assert.Equal(granting, query.DbCommandParameters["@perms_having_can_get0"].Value);
        }

        [Fact]
        public void ExtendedPropertyCondition_ReadsItsStorageTableThroughOneJoin_WithItsValuesWrittenIn()
        {
            var itemType = new ItemTypeInfo { Id = "IT1", Name = "Part", InstanceData = "PART" };
            var color = new AllowedXProperty { Name = "xp-color", DataType = InnovatorDataType.String, StorageTable = "XP_STORE" };
            var query = new DumbQueryDataInfo(itemType);
            // DbParameterReplacer writes each parameter's value into the SQL text, so the
            // assertions can compare literal clauses.
            var replacer = new DbParameterReplacer(_db);

            var builder = color.GetSqlQueryBuilderInstance();
            // Both conditions go through one builder and one query, so the join to XP_STORE must
            // be added only once, which Assert.Single below checks.
            string first = builder.ConvertCriteriaToSqlClause(null, null, _db, null, "item", new PropertyCriteriaArgs(null, "eq", "it's red", "", true), query);
            string second = builder.ConvertCriteriaToSqlClause(null, null, _db, null, "item", new PropertyCriteriaArgs(null, "like", "re*", "", true), query);

            // The apostrophe is doubled inside N'...', and in the second clause the like pattern's
            // * becomes % with a backslash as the ESCAPE character.
            Assert.Equal("[item_XP_STORE].[xp-color] = CAST(N'it''s red' AS NVARCHAR(4000))", replacer.Replace(first, query.DbCommandParameters, color));
            Assert.Equal(@"[item_XP_STORE].[xp-color] LIKE CAST(N're%' AS NVARCHAR(4000)) ESCAPE '\'", replacer.Replace(second, query.DbCommandParameters, color));
            Assert.Equal("LEFT OUTER JOIN [innovator].[XP_STORE] AS [item_XP_STORE] ON [item_XP_STORE].[SOURCE_ID] = [item].[ID] AND [item_XP_STORE].[ITEMTYPE_ID] = CAST(N'IT1' AS CHAR(32))",
                replacer.Replace(Assert.Single(query.JoinStatements), query.DbCommandParameters, color));
        }

        /// <summary>
        /// Answers the fixed container; Hold throws, so any attempt to swap the identity list
        /// during a test fails it.
        /// </summary>
        private sealed class Holder : IIdentityIdsContainerHolder
        {
            public Holder(IIdentityIdsContainer container) => Container = container;

            public IIdentityIdsContainer Container { get; }

            public void Hold(IIdentityIdsContainer identityListManager) => throw new NotSupportedException();
        }

        /// <summary>
        /// Runs the InnovatorDatabase base in read-write mode on a SQLite in-memory connection.
        /// </summary>
        private sealed class SqliteDatabase : InnovatorDatabase
        {
            public SqliteDatabase() : base(ApplicationIntent.ReadWrite) { }

            protected override DbConnection CreateConnection() => new SqliteConnection("Data Source=:memory:");
        }
    }
}
