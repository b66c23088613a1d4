/*
 * Checks sign-in and identities on hosted servers against users the admin adds through AML.
 * AddJane is shared with other test classes, and ConcurrentUserServer builds a host whose test
 * licence service passes the concurrent user feature and hands back the PassingLicences object to
 * show what was consumed. The tests cover the cleanup intervals of the identity lists, a second
 * host started on the first one's database, membership of World, and what the shipped permissions
 * allow a user who is no administrator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServer;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServerCore
{
    /// <summary>Signing in as the server's users do, with what the administrator added through AML in its database.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class SignInTests
    {
        /// <summary>
        /// Sent as the admin's password to LoginTests.Authenticate.
        /// </summary>
        private const string AdminMd5 = "21232f297a57a5a743894a0e4a801fc3";
        /// <summary>
        /// Stored as jane's password by AddJane, so authenticating jane must send the same value.
        /// </summary>
        private const string JaneMd5 = "5844a15e76563fedd11840fd6f40ea7b";
        /// <summary>
        /// Identity id that an added user is expected to hold in her identity list.
        /// </summary>
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";

        /// <summary>
        /// Defaults to admin, so the admin's AML runs with administrator rights unless a user is
        /// named.
        /// </summary>
        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml, string userName = "admin") => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>", userName);

        private static string Fault(XmlDocument reply) => LoginTests.FaultString(reply);

        /// <summary>The administrator adds the user jane (password jane) with her alias identity, as a client adds one.</summary>
        internal static async Task AddJane(InnovatorServerHost server)
        {
            // The Alias relationship adds its related Identity inline, with is_alias 1 so it
            // becomes jane's own identity. logon_enabled 1 lets her sign in.
            var added = await Apply(server, "<Item type='User' action='add'><login_name>jane</login_name><password>" + JaneMd5 + "</password><logon_enabled>1</logon_enabled>"
                + "<Relationships><Item type='Alias' action='add'><related_id><Item type='Identity' action='add'><name>Jane</name><is_alias>1</is_alias></Item></related_id></Item></Relationships></Item>");
            Assert.True(Fault(added) == null, Fault(added));
        }

        /// <summary>A server whose concurrent user licence passes, as the test's own answer of the licence service.</summary>
        private static InnovatorServerHost ConcurrentUserServer(out PassingLicences licences)
        {
            // An out parameter cannot be assigned inside the lambda, so the callback sets this
            // local instead. The copy below relies on the host running the callback within its
            // constructor, otherwise licences would be null.
            PassingLicences registered = null;
            var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                registered = PassingLicences.Register(builder, "Aras.ConcurrentUser");
            });
            licences = registered;
            return server;
        }

        [Fact]
        public async Task SignIn_AfterTheCleanUpIntervalOfTheIdentityLists_StillSignsUsersIn()
        {
            // Both intervals are 0.2 seconds, so cleanup of expired identity list records happens
            // within the test.
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence, new Dictionary<string, string>
            {
                ["IdentityListManagement:ExpiredRecordsCleanupInterval"] = "00:00:00.2",
                ["IdentityListManagement:CacheRecordExpirationInterval"] = "00:00:00.2",
            });

            var first = await server.SendSoapAsync("ValidateUser", "<Item/>");
            // A 500 ms wait passes both 0.2 second intervals before the second sign-in.
            await Task.Delay(500);
            var afterInterval = await server.SendSoapAsync("ValidateUser", "<Item/>");

            Assert.True(Fault(first) == null, Fault(first));
            Assert.True(Fault(afterInterval) == null, Fault(afterInterval));
        }

        [Fact]
        public async Task PasswordSignIn_AfterARestart_PassesAnItemTypeWithoutTableAndAMemberWithoutRelatedItem()
        {
            using var first = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            await AddJane(first);
            // A polymorphic item type, which has no table of its own.
            await Apply(first, "<Item type='ItemType' action='add'><name>Note</name><implementation_type>polymorphic</implementation_type></Item>");
            // A Member with no related item, added to World; a later sign-in must pass over it.
            await Apply(first, "<Item type='Identity' action='edit' id='" + World + "'><Relationships><Item type='Member' action='add'/></Relationships></Item>");
            // With the shipped licence service a user who is no administrator ends at the concurrent user licence.
            var refused = await first.SendSoapAsync("ValidateUser", "<Item/>", "jane");
            // A second host on the first one's connection string reads the saved users, so this
            // models a restart while the first host is still undisposed.
            using var restarted = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence, new Dictionary<string, string> { ["Databases:Backend:ConnectionString"] = first.Database.ConnectionString });

            var admin = await LoginTests.Authenticate(restarted, "admin", AdminMd5);
            var jane = await LoginTests.Authenticate(restarted, "jane", JaneMd5);

            // The earlier refusal came from the first host, which passes only the framework
            // licence.
            Assert.Equal("The feature 'Aras.ConcurrentUser' is not licensed.", Fault(refused));
            Assert.True(Fault(admin) == null, Fault(admin));
            Assert.True(Fault(jane) == null, Fault(jane));
        }

        [Fact]
        public async Task AUserAddedThroughAml_HoldsWorld_AndRunsAMethodAllowedToWorld()
        {
            // The licences object is not needed here, so it is discarded.
            using var server = ConcurrentUserServer(out _);
            await AddJane(server);

            // The identity list of jane is answered as text that must contain the World id.
            var identities = await server.SendSoapAsync("GetIdentityList", "<Item/>", "jane");
            // The main window info method is run by jane, which must succeed because its execution
            // is allowed to World.
            var method = await Apply(server, "<Item type='Method' action='GetArasMainWindowInfo'><query_type>GetServerVersion</query_type></Item>", "jane");

            Assert.Contains(World, identities.SelectSingleNode("//Result")?.InnerText);
            Assert.True(Fault(method) == null, Fault(method));
        }

        [Fact]
        public async Task AUserWhoIsNoAdministrator_SignsInPastTheConcurrentUserLicence_AndTheShippedPermissionsLetItGetButNotChange()
        {
            using var server = ConcurrentUserServer(out var licences);
            await AddJane(server);
            // A fixed id lets jane's edit and delete target this variable.
            await Apply(server, "<Item type='Variable' action='add' id='A0000000000000000000000000000029'><name>Colour</name><value>red</value></Item>");

            var signIn = await server.SendSoapAsync("ValidateUser", "<Item/>", "jane");
            var get = await Apply(server, "<Item type='Variable' action='get' select='value'><name>Colour</name></Item>", "jane");
            var add = await Apply(server, "<Item type='Variable' action='add'><name>Size</name></Item>", "jane");
            var edit = await Apply(server, "<Item type='Variable' action='edit' id='A0000000000000000000000000000029'><value>blue</value></Item>", "jane");
            var delete = await Apply(server, "<Item type='Variable' action='delete' id='A0000000000000000000000000000029'/>", "jane");

            Assert.True(Fault(signIn) == null, Fault(signIn));
            // Exactly one licence feature is consumed, by jane's sign-in.
            Assert.Equal(new[] { "Aras.ConcurrentUser" }, licences.Consumed);
            Assert.Equal("red", get.SelectSingleNode("//Result/Item/value")?.InnerText);
            // The shipped permissions let jane get but refuse her add, update and delete, each
            // with its own fault text.
            Assert.StartsWith("You have no Add permission", Fault(add));
            Assert.StartsWith("You have no Update permission", Fault(edit));
            Assert.StartsWith("You have no Delete permission", Fault(delete));
        }
    }
}
