/*
 * Drives a hosted server through ApplyAML requests to check mandatory access control end to end.
 * The admin adds two parts, then submits one policy whose get condition uses an unsupported
 * expression and one that keeps only the part named Open. Only the valid policy is promoted to
 * Active, and the parts that jane and the admin get are compared before and after. Policy builds
 * the nested AML: the query definition is escaped into condition_xml, and its filter is escaped a
 * second time inside it, into filter_xml. Jane's first get must run before the promotion so that
 * it shows the unrestricted view.
 */
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServer;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServerCore
{
    /// <summary>Mandatory access control policies as the administrator makes them through AML, and a user's get under them.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class MacPolicyTests
    {
        /// <summary>
        /// Item type id that the policy controls (related_id) and that its query item reads
        /// (item_type).
        /// </summary>
        private const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";

        /// <summary>
        /// Wraps the fragment in an AML root and sends it as the named user, by default admin, so
        /// calls that name no user run with administrator rights.
        /// </summary>
        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml, string userName = "admin") => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>", userName);

        /// <summary>
        /// The tests treat a null result as success and otherwise show the fault text.
        /// </summary>
        private static string Fault(XmlDocument reply) => LoginTests.FaultString(reply);

        /// <summary>A policy on parts whose condition (ref_id C1) is the filter of the query item CurrentItem, given as its condition element's content.</summary>
        private static string Policy(string name, string filter) =>
            "<Item type='mp_MacPolicy' action='add'><name>" + name + "</name><can_get>C1</can_get><Relationships>"
            + "<Item type='mp_MacPolicyControlledType' action='add'><related_id>" + PartType + "</related_id></Item>"
            + "<Item type='mp_MacCondition' action='add'><ref_id>C1</ref_id><name>Get</name><condition_xml>" + SecurityElement.Escape(
                "<Item type='qry_QueryDefinition'><Relationships><Item type='qry_QueryItem'><alias>CurrentItem</alias><item_type>" + PartType + "</item_type><ref_id>CI</ref_id><filter_xml>"
                + SecurityElement.Escape("<condition>" + filter + "</condition>") + "</filter_xml></Item></Relationships></Item>")
            + "</condition_xml></Item></Relationships></Item>";

        [Fact]
        public async Task AnInvalidPolicyIsRefused_AndAValidOnePromotedToActive_LimitsWhatAUserGets()
        {
            // Besides the framework licence, a passing concurrent user licence is needed, since
            // jane is no administrator and would otherwise be refused at sign-in.
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.ConcurrentUser");
            });
            await SignInTests.AddJane(server);
            foreach (var name in new[] { "Open", "Secret" })
            {
                // Adds the parts MAC-Open and MAC-Secret, named Open and Secret; each add must
                // answer without a fault.
                Assert.Null(Fault(await Apply(server, "<Item type='Part' action='add'><item_number>MAC-" + name + "</item_number><name>" + name + "</name></Item>")));
            }

            // Uses an in expression, which the condition check rejects, so this add answers a
            // fault.
            var invalid = await Apply(server, Policy("Listed", "<in><property name='name'/><constant>Open</constant></in>"));
            var added = await Apply(server, Policy("Open parts", "<eq><property name='name'/><constant>Open</constant></eq>"));
            // The promote request needs the id that the add answered on its Result item.
            var policy = ((XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            // Taken while the policy is still unpromoted, so jane sees both parts here.
            var before = await Apply(server, "<Item type='Part' action='get' select='name' orderBy='name'/>", "jane");
            // The policy limits gets only once it is promoted to the Active state.
            var promoted = await Apply(server, "<Item type='mp_MacPolicy' action='promoteItem' id='" + policy + "'><state>Active</state></Item>");
            var after = await Apply(server, "<Item type='Part' action='get' select='name' orderBy='name'/>", "jane");
            // The admin's get after promotion is expected to still see both parts.
            var admin = await Apply(server, "<Item type='Part' action='get' select='name' orderBy='name'/>");

            Assert.Equal("The word InExpression is not supported in a condition.", Fault(invalid));
            // Nothing of the refused policy is saved.
            Assert.StartsWith("No items of type", Fault(await Apply(server, "<Item type='mp_MacPolicy' action='get'><name>Listed</name></Item>")));
            // Passes the fault text as the assertion message, so a failure shows why the promotion
            // was refused.
            Assert.True(Fault(promoted) == null, Fault(promoted));
            // Joins the returned names in the order that orderBy='name' gives, for example
            // "Open,Secret".
            string Names(XmlDocument reply) => string.Join(",", reply.SelectNodes("//Result/Item/name").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("Open,Secret", Names(before));
            // Under the active policy, only the part whose name equals Open passes the eq filter.
            Assert.Equal("Open", Names(after));
            Assert.Equal("Open,Secret", Names(admin));
        }
    }
}
