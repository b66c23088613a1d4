/*
 * Runs the mass-promotion Methods end to end against a shared server host. Each test adds Part
 * items through AML, sets up an mpo_MassPromotion over their ids, then drives setup, promotion,
 * cancellation or state listing and reads the results back. Records turns each record into
 * "itemId:status" and sorts them, so the assertions compare sorted arrays and do not depend on the
 * order the server returns. Every test uses its own item numbers, MP-1 to MP-5.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Lifecycle;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.MassPromote
{
    /// <summary>
    /// Mass promotions as a user runs them: the Methods mpo_SetupOperation, mpo_PromoteAndUpdate,
    /// mpo_CancelOperation and mpo_GetAvailableStates as actions on an mpo_MassPromotion, on the server
    /// with the life cycle map of Part.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class MassPromoteServerTests(LifecycleServer server) : IClassFixture<LifecycleServer>
    {
        /// <summary>
        /// Adds a Part with the given item_number and answers the id of the first Result/Item. A
        /// fault answer has no Result/Item, so the call then throws NullReferenceException.
        /// </summary>
        private string AddPart(string number) =>
            ((XmlElement)server.Apply("<Item type='Part' action='add'><item_number>" + number + "</item_number></Item>").SelectSingleNode("//Result/Item")).GetAttribute("id");

        /// <summary>
        /// Asserting that the faultstring text is null makes a failure show the server's fault
        /// message.
        /// </summary>
        private static void NoFault(XmlDocument answer) => Assert.Null(answer.SelectSingleNode("//faultstring")?.InnerText);

        /// <summary>Sets up a mass promotion of the parts to the state; answers its id.</summary>
        private string Setup(string state, params string[] parts)
        {
            // The ids are joined with commas without escaping, so parts "A" and "B" give
            // <idlist>A,B</idlist>.
            var answer = server.Apply("<Item type='mpo_MassPromotion' action='mpo_SetupOperation'><itemtype_name>Part</itemtype_name>"
                + "<idlist>" + string.Join(",", parts) + "</idlist><target_state>" + state + "</target_state></Item>");
            NoFault(answer);
            return ((XmlElement)answer.SelectSingleNode("//Result/Item")).GetAttribute("id");
        }

        /// <summary>
        /// Sorting the "id:status" strings makes the result independent of record order; callers
        /// sort their expected arrays the same way.
        /// </summary>
        private string[] Records(string massPromotion) => server.Apply("<Item type='mpo_MassPromotionRecord' action='get' select='before_promote_item_id,status_error'>"
                + "<source_id>" + massPromotion + "</source_id></Item>").SelectNodes("//Result/Item").Cast<XmlElement>()
            .Select(r => r.SelectSingleNode("before_promote_item_id").InnerText + ":" + r.SelectSingleNode("status_error").InnerText).OrderBy(r => r).ToArray();

        [Fact]
        public void Setup_AddsAPendingRecordPerItem_AndCancel_CancelsThem()
        {
            string first = AddPart("MP-1"), second = AddPart("MP-2");
            string massPromotion = Setup("In Review", first, second);
            // Read before the cancel, so this captures the state the setup left.
            var pending = Records(massPromotion);

            NoFault(server.Apply("<Item type='mpo_MassPromotion' action='mpo_CancelOperation'><id>" + massPromotion + "</id></Item>"));

            Assert.Equal(new[] { first + ":Pending", second + ":Pending" }.OrderBy(r => r), pending);
            Assert.Equal(new[] { first + ":Cancelled", second + ":Cancelled" }.OrderBy(r => r), Records(massPromotion));
        }

        [Fact]
        public async Task PromoteAndUpdate_PromotesEachRecordsItemInItsOwnTransaction_WhileTheServerAnswersOthers()
        {
            string first = AddPart("MP-3"), second = AddPart("MP-4");
            string massPromotion = Setup("In Review", first, second);

            // Both promotions run one after another on one task while a plain get runs on another.
            // Both tasks must finish, and the 60 second WaitAsync turns a hang into a
            // TimeoutException.
            var promotions = Task.Run(() => new[] { first, second }.Select(part => server.Apply("<Item type='mpo_MassPromotion' action='mpo_PromoteAndUpdate'><id>"
                + massPromotion + "</id><item_id>" + part + "</item_id></Item>")).ToArray());
            var other = Task.Run(() => server.Apply("<Item type='mpo_MassPromotion' action='get' select='id' id='" + massPromotion + "'/>"));

            await Task.WhenAll(promotions, other).WaitAsync(TimeSpan.FromSeconds(60));
            Assert.All(await promotions, NoFault);
            Assert.NotNull((await other).SelectSingleNode("//Result/Item"));
            Assert.Equal(new[] { first + ":Complete", second + ":Complete" }.OrderBy(r => r), Records(massPromotion));
            // Each Part's state is read back separately and must equal the target state passed to
            // Setup.
            Assert.All(new[] { first, second }, part => Assert.Equal("In Review",
                server.Apply("<Item type='Part' action='get' select='state' id='" + part + "'/>").SelectSingleNode("//Result/Item/state")?.InnerText));
        }

        [Fact]
        public void Setup_OfAnotherItemType_IsRefused()
        {
            // The action is sent on a Part rather than on an mpo_MassPromotion, and only the
            // presence of a faultstring is checked, not its text.
            Assert.NotNull(server.Apply("<Item type='Part' action='mpo_SetupOperation'><itemtype_name>Part</itemtype_name></Item>").SelectSingleNode("//faultstring"));
        }

        [Fact]
        public void GetAvailableStates_ListsTheNextStatesOfEachItem()
        {
            string part = AddPart("MP-5");

            // The items whose next states are wanted go in as Part relationships of the request
            // item.
            var answer = server.Apply("<Item type='mpo_MassPromotion' action='mpo_GetAvailableStates'><Relationships><Item type='Part' id='" + part + "'/></Relationships></Item>");

            // The answer nests the next states under the part's own Relationships; only the first
            // one's name attribute is checked.
            Assert.Equal("In Review", ((XmlElement)answer.SelectSingleNode("//Item[@id='" + part + "']/Relationships/Item")).GetAttribute("name"));
        }
    }
}
