/*
 * Sends three ApplyAML user gets to a running server host. Item analysis must refuse, with a
 * fault, a where attribute holding a sub-select or a function call, while a plain comparison is
 * executed and returns the user.
 */
using System.Threading.Tasks;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ItemAnalysis
{
    /// <summary>The item analysis of a request's items, before the running server acts on them.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ItemAnalysisServerTests
    {
        [Fact]
        public async Task AWhereWithASubSelectOrAFunctionCall_IsRefused_AndAPlainOneAnswered()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

            var subSelect = await server.SendSoapAsync("ApplyAML", "<AML><Item type='User' action='get' where=\"[User].id IN (SELECT id FROM [ALIAS])\"/></AML>");
            var function = await server.SendSoapAsync("ApplyAML", "<AML><Item type='User' action='get' where=\"[User].login_name = UPPER('admin')\"/></AML>");
            var plain = await server.SendSoapAsync("ApplyAML", "<AML><Item type='User' action='get' where=\"[User].login_name = N'admin'\"/></AML>");

            // Each refusal carries the analyzer's message as its faultstring. The plain request's
            // Result holds the admin user's login_name.
            Assert.Equal("SQL token 'SELECT' is forbidden in the where attribute.", subSelect.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("Call of function 'UPPER' is not allowed in the where attribute.", function.SelectSingleNode("//faultstring")?.InnerText);
            Assert.Equal("admin", plain.SelectSingleNode("//Result/Item[@type='User']/login_name")?.InnerText);
        }
    }
}
