/*
 * Sends a GetAssignedTasks SOAP request to a running server host after seeding one project, three
 * activities and one assignment as direct row inserts, then checks the in-basket grid that comes
 * back. Only project tasks are requested. The grid arrives as XML text inside the result item, so
 * it is parsed a second time before its rows are compared.
 */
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
        /// <summary>
        /// Written as the PERMISSION_ID of every inserted row.
        /// </summary>
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        /// <summary>
        /// Used as the manager of two activities and as the identity the assignment points to.
        /// </summary>
        private const string Administrator = "DEF00162B4EE45A3121CC1711EC3C692";
        private const string Creator = "8FE5430B42014D94AE83246F299D9CC4";

        [Fact]
        public async Task GetAssignedTasks_FillsTheGridWithTheActivitiesOfActiveProjectsTheUserManagesOrIsAssigned()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // PROJECT_NUMBER 42 ties this project to the activities through their PROJ_NUM.
            GetItemTests.Insert(server, "PROJECT", ("ID", "C0000000000000000000000000000001"), ("KEYED_NAME", "Apollo"), ("WBS_ID", "C0000000000000000000000000000009"),
                ("PROJECT_NUMBER", "42"), ("STATE", "Active"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            // Of the three activities, the Closed one must drop out of the grid.
            foreach (var (id, name, state, manager) in new[] { ("C0000000000000000000000000000002", "Design review", "Active", Administrator), ("C0000000000000000000000000000003", "Done long ago", "Closed", Administrator),
                ("C0000000000000000000000000000004", "Test drive", "Active", Creator) })
            {
                GetItemTests.Insert(server, "ACTIVITY2", ("ID", id), ("KEYED_NAME", name), ("STATE", state), ("PROJ_NUM", "42"), ("MESSAGE", "Check it"),
                    ("MANAGED_BY_ID", manager), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));
            }
            // The third is the user's by its assignment (the in basket's sub-select of the assignments).
            GetItemTests.Insert(server, "ACTIVITY2_ASSIGNMENT", ("ID", "C0000000000000000000000000000005"), ("SOURCE_ID", "C0000000000000000000000000000004"), ("RELATED_ID", Administrator),
                ("STATE", "Active"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"));

            var answer = await server.SendSoapAsync("GetAssignedTasks",
                "<params><workflowTasks>0</workflowTasks><projectTasks>1</projectTasks><actionTasks>0</actionTasks><inBasketViewMode>Active</inBasketViewMode></params>");

            Assert.Null(answer.SelectSingleNode("//faultstring")?.InnerText);
            var grid = new XmlDocument();
            grid.LoadXml(answer.SelectSingleNode("//Result/Item").InnerText);
            var rows = grid.SelectNodes("/table/tr").Cast<XmlElement>().OrderBy(row => row.GetAttribute("id")).ToArray();
            // Rows are sorted by id before comparing, since the grid's own order is not checked;
            // C…03 is absent because its state is Closed.
            Assert.Equal(new[] { "C0000000000000000000000000000002", "C0000000000000000000000000000004" }, rows.Select(row => row.GetAttribute("id")));
            // Cells after the second are read and empty ones skipped; the first four texts must be
            // project name, activity name, state and message.
            Assert.Equal(new[] { "Apollo", "Design review", "Active", "Check it" }, rows[0].SelectNodes("td[position() > 2]").Cast<XmlNode>().Select(td => td.InnerText).Where(t => t != "").Take(4));
            // The row that reaches the user only through the assignment must mention Administrator
            // somewhere in its cells.
            Assert.Contains("Administrator", rows[1].InnerText);
        }
    }
}
