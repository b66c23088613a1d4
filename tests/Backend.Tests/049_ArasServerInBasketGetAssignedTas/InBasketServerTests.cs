using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.InBasket
{
    /// <summary>The in basket as a user asks for it: the SOAP action GetAssignedTasks to the server.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class InBasketServerTests
    {
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";

        [Fact]
        public async Task GetAssignedTasks_FillsTheGridWithTheActivitiesOfActiveProjectsTheUserManages()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            GetItemTests.Insert(server, "PROJECT", ("ID", "C0000000000000000000000000000001"), ("KEYED_NAME", "Apollo"), ("WBS_ID", "C0000000000000000000000000000009"),
                ("PROJECT_NUMBER", "42"), ("STATE", "Active"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            foreach (var (id, name, state) in new[] { ("C0000000000000000000000000000002", "Design review", "Active"), ("C0000000000000000000000000000003", "Done long ago", "Closed") })
            {
                GetItemTests.Insert(server, "ACTIVITY2", ("ID", id), ("KEYED_NAME", name), ("STATE", state), ("PROJ_NUM", "42"), ("MESSAGE", "Check it"),
                    ("MANAGED_BY_ID", "DEF00162B4EE45A3121CC1711EC3C692"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            }

            var answer = await server.SendSoapAsync("GetAssignedTasks",
                "<params><workflowTasks>0</workflowTasks><projectTasks>1</projectTasks><actionTasks>0</actionTasks><inBasketViewMode>Active</inBasketViewMode></params>");

            Assert.Null(answer.SelectSingleNode("//faultstring")?.InnerText);
            var grid = new XmlDocument();
            grid.LoadXml(answer.SelectSingleNode("//Result/Item").InnerText);
            var row = Assert.Single(grid.SelectNodes("/table/tr").Cast<XmlElement>());
            Assert.Equal("C0000000000000000000000000000002", row.GetAttribute("id"));
            Assert.Equal(new[] { "Apollo", "Design review", "Active", "Check it" }, row.SelectNodes("td[position() > 2]").Cast<XmlNode>().Select(td => td.InnerText).Where(t => t != "").Take(4));
        }
    }
}
