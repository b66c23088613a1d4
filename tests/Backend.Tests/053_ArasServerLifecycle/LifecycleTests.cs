/*
 * Drives Part life cycles through a running server host. LifecycleServer is an xUnit class fixture
 * shared by all LifecycleTests. It seeds a second administrator through SQL rows, adds a
 * four-state map through AML, sets its start state in a separate edit and attaches the map to
 * Part. Because the fixture is shared, each test adds its own part with a distinct item number.
 * PromotionSettingsTests builds a fresh server per test instead. Its two-state map's Released
 * state carries the setting under test, and the tests check what promotion changes on the part and
 * its relationships.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Lifecycle
{
    /// <summary>
    /// The server with the life cycle map of Part, added as a user adds it: Preliminary -> In Review
    /// (World), In Review -> Released (World, releases), In Review -> Obsolete (Workflow Manager, which
    /// the administrator is not); and ana, a second member of the Administrators.
    /// </summary>
    public sealed class LifecycleServer : IDisposable
    {
        /// <summary>
        /// World and WorkflowManager are used as transition roles. SystemPermission is set on the
        /// rows inserted directly.
        /// </summary>
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string WorkflowManager = "E86278F9F9F84C09C9CEEDA6D619F86F";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";

        public LifecycleServer()
        {
            Server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // Four rows make the second user: the USER, its alias IDENTITY, the ALIAS linking
            // them, and the MEMBER row that puts that identity in a group. This user later locks a
            // part so the administrator's promote is refused.
            GetItemTests.Insert(Server, "USER", ("ID", "D0000000000000000000000000000001"), ("LOGIN_NAME", "ana"), ("KEYED_NAME", "Ana"), ("LOGON_ENABLED", "1"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(Server, "IDENTITY", ("ID", "D0000000000000000000000000000002"), ("NAME", "Ana"), ("KEYED_NAME", "Ana"), ("IS_ALIAS", "1"), ("PERMISSION_ID", SystemPermission));
            GetItemTests.Insert(Server, "ALIAS", ("ID", "D0000000000000000000000000000003"), ("SOURCE_ID", "D0000000000000000000000000000001"), ("RELATED_ID", "D0000000000000000000000000000002"));
            GetItemTests.Insert(Server, "MEMBER", ("ID", "D0000000000000000000000000000004"), ("SOURCE_ID", "735ABAD9FCA8F0EACF031C4FA2B3E9C5"), ("RELATED_ID", "D0000000000000000000000000000002"));
            // Fixed state ids, so the transitions in the same AML can name states the server has
            // not stored yet.
            string map = "B0000000000000000000000000000001", preliminary = "B0000000000000000000000000000002", review = "B0000000000000000000000000000003";
            string released = "B0000000000000000000000000000004", obsolete = "B0000000000000000000000000000005";
            Apply("<Item type='Life Cycle Map' action='add' id='" + map + "'><name>Parts</name><Relationships>"
                + "<Item type='Life Cycle State' action='add' id='" + preliminary + "'><name>Preliminary</name></Item>"
                + "<Item type='Life Cycle State' action='add' id='" + review + "'><name>In Review</name></Item>"
                + "<Item type='Life Cycle State' action='add' id='" + released + "'><name>Released</name><set_is_released>1</set_is_released></Item>"
                + "<Item type='Life Cycle State' action='add' id='" + obsolete + "'><name>Obsolete</name></Item>"
                + Transition(preliminary, review, World) + Transition(review, released, World) + Transition(review, obsolete, WorkflowManager)
                + "</Relationships></Item>");
            // The start state is set in a second request, after the add has stored the states.
            Apply("<Item type='Life Cycle Map' action='edit' id='" + map + "'><start_state>" + preliminary + "</start_state></Item>");
            // Links the map to Part's ItemType, so every new part starts in Preliminary.
            Apply("<Item type='ItemType Life Cycle' action='add'><source_id>0F6DEEDFCD199E4935060C92FE7AE12C</source_id><related_id>" + map + "</related_id></Item>");
        }

        public InnovatorServerHost Server { get; }

        /// <summary>
        /// One transition from one state to another, allowed to holders of the role identity.
        /// </summary>
        private static string Transition(string from, string to, string role) =>
            "<Item type='Life Cycle Transition' action='add'><from_state>" + from + "</from_state><to_state>" + to + "</to_state><role>" + role + "</role></Item>";

        /// <summary>Sends the AML as the user; answers the reply.</summary>
        public XmlDocument Apply(string aml, string user = "admin") => Server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>", user).GetAwaiter().GetResult();

        public void Dispose() => Server.Dispose();
    }

    /// <summary>A part's life cycle as a user moves it: promoteItem and getItemNextStates as item actions to the server.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class LifecycleTests(LifecycleServer server) : IClassFixture<LifecycleServer>
    {
        /// <summary>Adds a part, which starts in Preliminary; answers its id.</summary>
        private string AddPart(string number, string effectiveDate = null) =>
            ((XmlElement)server.Apply("<Item type='Part' action='add'><item_number>" + number + "</item_number>"
                + (effectiveDate == null ? "" : "<effective_date>" + effectiveDate + "</effective_date>") + "</Item>").SelectSingleNode("//Result/Item")).GetAttribute("id");

        /// <summary>
        /// Sends promoteItem naming the target state by name, as the given user.
        /// </summary>
        private XmlDocument Promote(string id, string state, string user = "admin") =>
            server.Apply("<Item type='Part' action='promoteItem' id='" + id + "'><state>" + state + "</state></Item>", user);

        /// <summary>
        /// Answers "state|current_state's keyed name|is_released", e.g. "In Review|In Review|0".
        /// One assertion then checks that the state text, the state reference and the released flag
        /// agree.
        /// </summary>
        private string State(string id)
        {
            var part = server.Apply("<Item type='Part' action='get' id='" + id + "' select='state,current_state,is_released'/>");
            return string.Join("|", part.SelectSingleNode("//state").InnerText, part.SelectSingleNode("//current_state/@keyed_name").Value, part.SelectSingleNode("//is_released").InnerText);
        }

        private static string Fault(XmlDocument answer) => answer.SelectSingleNode("//faultstring")?.InnerText;

        [Fact]
        public void Promote_MovesThePartAlongItsTransitions_AndTheReleasingStateReleasesIt()
        {
            // The effective date is far ahead because a releasing state refuses one before today.
            string id = AddPart("LC-1", "2999-01-01T00:00:00");

            var toReview = Promote(id, "In Review");
            string inReview = State(id);
            // Released sets is_released because that state was added with set_is_released 1.
            Promote(id, "Released");

            Assert.Equal("Ok.", toReview.SelectSingleNode("//Result").InnerText);
            Assert.Equal("In Review|In Review|0", inReview);
            Assert.Equal("Released|Released|1", State(id));
        }

        [Fact]
        public void Promote_ToAStateWithoutTransitionFromTheCurrentOne_OrWithoutState_IsRefused()
        {
            string id = AddPart("LC-2");

            // Preliminary has no transition to Released, and an empty state names none. Both
            // faults leave the part where it was.
            Assert.NotNull(Fault(Promote(id, "Released")));
            Assert.NotNull(Fault(Promote(id, "")));
            Assert.Equal("Preliminary|Preliminary|0", State(id));
        }

        [Fact]
        public void Promote_OfAPartLockedByAnother_IsRefused()
        {
            string id = AddPart("LC-3");
            // The second user holds the lock, so the administrator's promote is refused.
            server.Apply("<Item type='Part' action='lock' id='" + id + "'/>", "ana");

            Assert.NotNull(Fault(Promote(id, "In Review")));
            Assert.Equal("Preliminary|Preliminary|0", State(id));
        }

        [Fact]
        public void Promote_ToAReleasingState_RefusesAnEffectiveDateBeforeToday()
        {
            string id = AddPart("LC-4", "2000-01-01T00:00:00");
            Promote(id, "In Review");

            // In Review was reached, but Released refuses the past effective date. The part stays
            // in review and unreleased.
            Assert.NotNull(Fault(Promote(id, "Released")));
            Assert.Equal("In Review|In Review|0", State(id));
        }

        [Fact]
        public void ResetLifecycle_AndSetDefaultLifecycle_PutThePartInTheStartStateOfItsMap()
        {
            string promoted = AddPart("LC-6");
            Promote(promoted, "In Review");
            const string stateless = "B0000000000000000000000000000009";
            // A part inserted through SQL has no state at all. setDefaultLifecycle gives it the
            // start state, while resetLifecycle takes the promoted part back from In Review.
            GetItemTests.Insert(server.Server, "PART", ("ID", stateless), ("CONFIG_ID", stateless), ("ITEM_NUMBER", "LC-7"), ("KEYED_NAME", "LC-7"),
                ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"), ("IS_CURRENT", "1"), ("GENERATION", "1"));

            server.Apply("<Item type='Part' action='resetLifecycle' id='" + promoted + "'/>");
            server.Apply("<Item type='Part' action='setDefaultLifecycle' id='" + stateless + "'/>");

            Assert.Equal("Preliminary|Preliminary|0", State(promoted));
            Assert.Equal("Preliminary|Preliminary|0", State(stateless));
        }

        [Fact]
        public void NextStates_ListOnlyTheTransitionsFromTheCurrentStateWhoseRoleTheUserHolds()
        {
            string id = AddPart("LC-5");
            Promote(id, "In Review");

            // Two transitions lead out of In Review, but the administrator lacks the Workflow
            // Manager role, so only Released is offered.
            var next = server.Apply("<Item type='Part' action='getItemNextStates' id='" + id + "'/>");

            var states = next.SelectNodes("//Result/Item[@type='Life Cycle Transition']/to_state/Item/name");
            Assert.Equal("Released", Assert.Single(states.Cast<XmlNode>()).InnerText);
        }

        [Fact]
        public void NextStates_OfAPartThatIsNoLongerThere_AreNone()
        {
            string id = AddPart("LC-8");
            server.Apply("<Item type='Part' action='delete' id='" + id + "'/>");

            // Asking for a deleted part's next states answers an empty Result rather than a fault.
            var next = server.Apply("<Item type='Part' action='getItemNextStates' id='" + id + "'/>");

            Assert.Null(Fault(next));
            Assert.Empty(next.SelectNodes("//Result/Item").Cast<XmlNode>());
        }
    }

    /// <summary>
    /// Promotion into a state that sets a permission or the behavior of the relationships, each on a
    /// server of its own with jane and Part's map Preliminary -> Released (World), added through AML.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class PromotionSettingsTests
    {
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";
        /// <summary>
        /// Fixed ids for the two permissions each server adds, so AML and assertions can name them.
        /// </summary>
        private const string Editing = "C0000000000000000000000000000001", Reading = "C0000000000000000000000000000002";

        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml, string user = "admin") => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>", user);

        private static string Fault(XmlDocument answer) => answer.SelectSingleNode("//faultstring")?.InnerText;

        /// <summary>
        /// Applies AML that must succeed; otherwise the assertion fails with the fault text.
        /// Answers the first Result Item.
        /// </summary>
        private static async Task<XmlElement> Item(InnovatorServerHost server, string aml, string user = "admin")
        {
            var answer = await Apply(server, aml, user);
            Assert.True(Fault(answer) == null, Fault(answer));
            return (XmlElement)answer.SelectSingleNode("//Result/Item");
        }

        /// <summary>The server, its Released holding the given settings, and the permissions Editing and Reading (World's).</summary>
        private static async Task<InnovatorServerHost> Server(string released)
        {
            // A new host per call, with a passing concurrent-user licence registered next to the
            // framework licence.
            var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.ConcurrentUser");
            });
            // Adds the non-administrator user the tests edit and read as.
            await SignInTests.AddJane(server);
            // Editing lets World get and update; Reading lets World only get. A Released state
            // carrying Reading swaps one for the other on promotion.
            await Item(server, $"<Item type='Permission' action='add' id='{Editing}'><name>Editing</name><Relationships><Item type='Access' action='add'><related_id>{World}</related_id><can_get>1</can_get><can_update>1</can_update></Item></Relationships></Item>");
            await Item(server, $"<Item type='Permission' action='add' id='{Reading}'><name>Reading</name><Relationships><Item type='Access' action='add'><related_id>{World}</related_id><can_get>1</can_get></Item></Relationships></Item>");
            // released is spliced into the Released state's AML, so each test chooses the setting
            // that state carries.
            var map = await Item(server, "<Item type='Life Cycle Map' action='add'><name>Parts</name><Relationships>"
                + "<Item type='Life Cycle State' action='add' id='E0000000000000000000000000000001'><name>Preliminary</name></Item>"
                + "<Item type='Life Cycle State' action='add' id='E0000000000000000000000000000002'><name>Released</name>" + released + "</Item>"
                + $"<Item type='Life Cycle Transition' action='add'><from_state>E0000000000000000000000000000001</from_state><to_state>E0000000000000000000000000000002</to_state><role>{World}</role></Item>"
                + "</Relationships></Item>");
            await Item(server, $"<Item type='Life Cycle Map' action='edit' id='{map.GetAttribute("id")}'><start_state>E0000000000000000000000000000001</start_state></Item>");
            await Item(server, $"<Item type='ItemType Life Cycle' action='add'><source_id>{PartType}</source_id><related_id>{map.GetAttribute("id")}</related_id></Item>");
            return server;
        }

        /// <summary>A part, readable and editable by World, with a BOM line of the behavior float; answers its id.</summary>
        private static async Task<string> AddPart(InnovatorServerHost server, string number, string relationships = "") =>
            (await Item(server, $"<Item type='Part' action='add'><item_number>{number}</item_number><permission_id>{Editing}</permission_id><Relationships>"
                + $"<Item type='Part BOM' action='add'><behavior>float</behavior><related_id><Item type='Part' action='add'><item_number>{number}-1</item_number></Item></related_id></Item>"
                + relationships + "</Relationships></Item>")).GetAttribute("id");

        [Fact]
        public async Task Promote_ToAStateWithAPermission_GivesItThePartAndTheRowsThatUseThePartsAccess_SoAUserWhoEditedThePartNoLongerMay()
        {
            using var server = await Server($"<state_permission_id>{Reading}</state_permission_id>");
            // The edit answers the part's current generation.
            string id = (await Item(server, $"<Item type='Part' action='edit' id='{await AddPart(server, "PS-1")}'><name>edited</name></Item>", "jane")).GetAttribute("id");

            var promoted = await Apply(server, $"<Item type='Part' action='promoteItem' id='{id}'><state>Released</state></Item>");
            // Then with a relationship type of Part that uses its source's access.
            string note = (await Item(server, "<Item type='ItemType' action='add'><name>Part Note</name><is_relationship>1</is_relationship><use_src_access>1</use_src_access></Item>")).GetAttribute("id");
            await Item(server, $"<Item type='RelationshipType' action='add'><name>Part Note</name><source_id>{PartType}</source_id><relationship_id>{note}</relationship_id></Item>");
            // PS-2 gets a Part Note row. Because that type uses its source's access, the note's
            // permission follows the promoted part.
            string noted = await AddPart(server, "PS-2", "<Item type='Part Note' action='add'/>");
            var promotedNoted = await Apply(server, $"<Item type='Part' action='promoteItem' id='{noted}'><state>Released</state></Item>");

            Assert.True(Fault(promoted) == null, Fault(promoted));
            var part = await Item(server, $"<Item type='Part' action='get' id='{id}' select='state,permission_id'/>", "jane");
            Assert.Equal(("Released", Reading), (part.SelectSingleNode("state").InnerText, part.SelectSingleNode("permission_id").InnerText));
            // The user who edited the part under Editing now reads it under Reading and is refused
            // an update, with this exact message.
            Assert.Equal($"You have no Update permission on the Part items {id}.", Fault(await Apply(server, $"<Item type='Part' action='edit' id='{id}'><name>again</name></Item>", "jane")));
            Assert.True(Fault(promotedNoted) == null, Fault(promotedNoted));
            Assert.Equal(Reading, (await Item(server, $"<Item type='Part Note' action='get' select='permission_id'><source_id>{noted}</source_id></Item>")).SelectSingleNode("permission_id").InnerText);
        }

        [Fact]
        public async Task Promote_OfTwoPartsAtOnce_ToAStateWithAnItemBehavior_GivesBothTheirRelationshipsThatBehavior()
        {
            using var server = await Server("<item_behavior>fixed</item_behavior>");
            // Part also has a relationship type added through AML, which relates nothing.
            string note = (await Item(server, "<Item type='ItemType' action='add'><name>Part Note</name><is_relationship>1</is_relationship><use_src_access>1</use_src_access></Item>")).GetAttribute("id");
            await Item(server, $"<Item type='RelationshipType' action='add'><name>Part Note</name><source_id>{PartType}</source_id><relationship_id>{note}</relationship_id></Item>");
            // PS-3 has a float BOM line and a Part Note with behavior float; PS-4 has only its BOM
            // line.
            string first = await AddPart(server, "PS-3", "<Item type='Part Note' action='add'><behavior>float</behavior></Item>"), second = await AddPart(server, "PS-4");

            // idlist promotes both parts in one request.
            var promoted = await Apply(server, $"<Item type='Part' action='promoteItem' idlist='{first},{second}'><state>Released</state></Item>");

            Assert.True(Fault(promoted) == null, Fault(promoted));
            var lines = await Apply(server, "<Item type='Part BOM' action='get' select='behavior'/>");
            // Both BOM lines, one per part, are now fixed, and so is PS-3's Part Note.
            Assert.Equal(new[] { "fixed", "fixed" }, lines.SelectNodes("//Result/Item/behavior").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("fixed", (await Item(server, "<Item type='Part Note' action='get' select='behavior'/>")).SelectSingleNode("behavior").InnerText);
        }
    }
}
