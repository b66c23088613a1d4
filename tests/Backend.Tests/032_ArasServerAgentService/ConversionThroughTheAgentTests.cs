using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Aras.IOM;
using Backend.Tests.CmfPublishing;
using Backend.Tests.Support;
using Backend.Tests.Watermarking;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace Backend.Tests.AgentService
{
    /// <summary>
    /// A conversion end to end, as the programs join it: the server and the OAuth server on
    /// 127.0.0.1, the vault server (077) there as the shipped vault Default, and the agent service
    /// as its Program composes it, pointed at them and at the database Backend by its settings,
    /// holding the conversion server with the shipped converters of its conversion.config. The
    /// shipped conversion server Default (the agent's, at the operating parameter
    /// ConversionUrlDefaultConversionServer) converts the files of the vault Default.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ConversionThroughTheAgentTests
    {
        private const string InvokeStandardConverter = "32FA380638654F8BA846135EC17718F9";
        private const string InvokeLegacyConverterAsCreator = "82852631B83D48AC9284E53C28E3ED10";
        private const string Rule = "E0000000000000000000000000000032";
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";

        /// <summary>
        /// A rule of the shipped converter type ExcelExport on a text file uploaded through the vault: the standard
        /// converter waits for the files, the legacy one is answered at once and the conversion server posts the result
        /// back (HandleConversionResult). As shipped the converter stops at its feature licence and the task fails with
        /// the refusal; past it (the test's own licence) the workbook of the document is in the vault, its sheet named by the
        /// content type's export setting, or without one after the content type's view.
        /// </summary>
        [Theory]
        [InlineData(InvokeStandardConverter, false, "Failed", true)]
        [InlineData(InvokeStandardConverter, true, "Succeeded", true)]
        [InlineData(InvokeStandardConverter, true, "Succeeded", false)]
        [InlineData(InvokeLegacyConverterAsCreator, true, "Succeeded", true)]
        public async Task ARuleOfAShippedConverterOnAFileUploadedThroughTheVault_IsConvertedThroughTheAgent(string onConvert, bool licensed, string status, bool exportSetting)
        {
            string agentUrl = InnovatorServerHost.FreeLoopbackUrl(), vaultUrl = InnovatorServerHost.FreeLoopbackUrl();
            using var server = new ConverterServer(new Dictionary<string, string>
            {
                ["OperatingParameters:AgentServiceUrl"] = agentUrl,
                ["OperatingParameters:ConversionUrlDefaultConversionServer"] = agentUrl + "ConversionService",
            }, builder => { if (licensed) PassingLicences.Register(builder, "Aras.CMFExportToExcel"); });
            string serverUrl = server.Server.Client.BaseAddress.ToString();
            string root = Directory.CreateTempSubdirectory("vault").FullName;
            File.WriteAllBytes(Path.Combine(root, "oauth.crt"), server.Server.SigningCertificate.Export(X509ContentType.Cert));
            File.WriteAllBytes(Path.Combine(root, "vault.pfx"), server.Server.SigningCertificate.Export(X509ContentType.Pfx));
            using var vault = VaultServerSettings.Start(VaultServerSettings.Create(serverUrl + "InnovatorServer.aspx", root, Path.Combine(root, "oauth.crt"), Path.Combine(root, "vault.pfx")), vaultUrl);
            using var vaultClient = new HttpClient { BaseAddress = new System.Uri(vaultUrl) };
            ConversionServerConfig.Write(File.ReadAllText("conversion.config").Replace("http://127.0.0.1:5000/", serverUrl),
                section => section.InnovatorServer.Url.AbsoluteUri == serverUrl + "InnovatorServer.aspx");
            using var agent = AgentServiceTests.BuildAgent(serverUrl + "InnovatorServer.aspx", conversionCycles: "<cycle DB='Backend' User='admin' Interval='600000' MaxBatch='1'/>",
                agentUrl: agentUrl, certificate: server.Server.SigningCertificate);
            await agent.StartAsync();

            // The administrator's data: the vault Default where it listens (and the administrator's default vault, where a
            // conversion as the task's creator puts its files), a text file uploaded through the vault, and the rule of text
            // files whose OnConvert handler is the given shipped converter Method; the document. Past the licence the
            // conversion server impersonates the shipped vault administrator, who reads the document through the secured
            // functions of the item types its content type generated.
            var data = await server.Server.SendSoapAsync("ApplyAML", $"<AML><Item type='Vault' action='edit' id='9B9840DFE6764316AD0E3C9FF5EEDADF'><vault_url>{vaultUrl}VaultServer.aspx</vault_url></Item>"
                + $"<Item type='User' action='edit' id='{Admin}'><default_vault>9B9840DFE6764316AD0E3C9FF5EEDADF</default_vault></Item>"
                + $"<Item type='ConversionRule' action='add' id='{Rule}'><name>Excel</name><converter_type>4AFF894188624DE0A8870DCA5821E428</converter_type><enabled>1</enabled>"
                + "<delay>10</delay><timeout>10</timeout><cutoff>24</cutoff><Relationships><Item type='ConversionRuleFileType' action='add'><related_id>BDBC883FEF574214AE7B93A6C366A2F3</related_id><enabled>1</enabled></Item>"
                + $"<Item type='ConversionRuleEventTemplate' action='add'><related_id>{onConvert}</related_id><event_type>OnConvert</event_type><lock_dependencies>0</lock_dependencies><sort_order>1</sort_order></Item>"
                + "</Relationships></Item></AML>");
            Assert.Null(data.SelectSingleNode("//faultstring")?.InnerText);
            ExcelExportTests.AddSpecDocument(server.Server, exportSetting);
            using var upload = new HttpRequestMessage(HttpMethod.Post, "File?file_name=a.txt") { Content = new StringContent("text") };
            upload.Headers.Authorization = new AuthenticationHeaderValue("Bearer", server.Server.CreateToken("Backend"));
            string fileId = JsonDocument.Parse(await (await vaultClient.SendAsync(upload)).Content.ReadAsStringAsync()).RootElement.GetProperty("file_id").GetString();

            // The administrator signs in with a password, as a user does, and asks for the task as 065 does: the server
            // adds it and posts it to the agent's Conversion/Start.
            var innovator = new Innovator(await Task.Run(server.Connect));
            var created = innovator.applyAML($"<AML><Item type='ConversionTask' action='CreateConversionTask'><rule_id>{Rule}</rule_id><file_id>{fileId}</file_id>"
                + "<file_type>BDBC883FEF574214AE7B93A6C366A2F3</file_type><user_data>{\"documentId\":\"C4000000000000000000000000000020\",\"documentTypeName\":\"Part\",\"username\":\"Jane\"}</user_data></Item></AML>");
            Assert.False(created.isError(), created.isError() ? created.getErrorString() : null);
            Item task = null;
            for (int i = 0; i < 300 && task?.getProperty("status") is not ("Succeeded" or "Failed"); i++)
            {
                await Task.Delay(200);
                task = innovator.applyAML("<AML><Item type='ConversionTask' action='get' select='status'><rule_id>" + Rule + "</rule_id><Relationships>"
                    + "<Item type='ConversionTaskResult' action='get' select='file_id,kind'/><Item type='ConversionTaskEventHandler' action='get' select='status'>"
                    + "<Relationships><Item type='ConversionTaskHandlerError' action='get' select='error_message'/></Relationships></Item></Relationships></Item></AML>");
            }
            await agent.StopAsync();

            Assert.Equal(status, task.getProperty("status"));
            if (!licensed)
            {
                Assert.Contains("The feature 'Aras.CMFExportToExcel' is not licensed.",
                    task.getRelationships("ConversionTaskEventHandler").getItemByIndex(0).getRelationships("ConversionTaskHandlerError").getItemByIndex(0).getProperty("error_message"));
            }
            else
            {
                await ReadBackTheWorkbook(server.Server, vaultClient, task.getRelationships("ConversionTaskResult").getItemByIndex(0), exportSetting ? "Steps" : "Steps view");
            }
            Directory.Delete(root, true);
        }

        /// <summary>The workbook of the task's result, read back from the vault with the broker's download token.</summary>
        private static async Task ReadBackTheWorkbook(InnovatorServerHost server, HttpClient vaultClient, Item result, string sheet)
        {
            Assert.Equal("Excel", result.getProperty("kind"));
            using var issued = await server.Client.PostAsync("/AuthenticationBroker.asmx/GetFileDownloadToken",
                new StringContent("{\"param\":{\"fileId\":\"" + result.getProperty("file_id") + "\",\"dbName\":\"Backend\"}}", Encoding.UTF8, "application/json"));
            string token = JsonDocument.Parse(await issued.Content.ReadAsStringAsync()).RootElement.GetProperty("d").GetString();
            using var workbook = new MemoryStream(await vaultClient.GetByteArrayAsync($"VaultServer.aspx?fileId={result.getProperty("file_id")}&fileName=report.xlsx&dbName=Backend&token={token}"));
            using var document = SpreadsheetDocument.Open(workbook, false);
            var cells = ExcelExportTests.Cells(document.WorkbookPart, sheet);
            Assert.Equal(new[] { "Title", "Step", "Intro", "First", "Second" }, new[] { "A1", "B1", "A2", "B2", "B3" }.Select(r => cells[r].CellValue.Text));
            Assert.Equal(new[] { "A2:A3" }, ExcelExportTests.Merges(document.WorkbookPart, sheet));
            var properties = document.CustomFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>()
                .ToDictionary(p => p.Name.Value, p => p.VTLPWSTR.Text);
            Assert.Equal(("Spec", "Jane"), (properties["Aras Document Name"], properties["Aras Document Publisher Name"]));
        }

        /// <summary>
        /// A message that a user who is no administrator posts on a part that is in a forum two users must or want to view, visible to
        /// them only, sent by him to VCN_CreateLORRELINNotificationTask as the client holds it, becomes a task of the shipped rule
        /// LORRELIN.Notification.Rule (added as the Conversion Manager) that the agent runs at once: its OnBeforeConvert handler
        /// (ResolveTargetedUsers) resolves the forum's viewers into the task's target_users, and its OnConvert handler (038's
        /// InvokeMethodOnConvert naming VCN_ProcessLORRELINNotifications) writes each one's in-app message, mails each one the message with
        /// its item's keyed name and its author's name from the agent's user (in the mail file) and reports the conversion completed, which ends the task. The
        /// poster, who views no forum of the part, gets none.
        /// </summary>
        [Fact]
        public async Task AMessageOnAPartInAForum_IsNotifiedThroughTheAgent_ToEachOfTheForumsViewers()
        {
            string agentUrl = InnovatorServerHost.FreeLoopbackUrl();
            using var server = new ConverterServer(new Dictionary<string, string> { ["OperatingParameters:AgentServiceUrl"] = agentUrl, ["OperatingParameters:email_debug_option"] = "file" },
                builder => PassingLicences.Register(builder, "Aras.SecureSocial", "Aras.ConcurrentUser"));
            var since = System.DateTime.Now.AddSeconds(-1);
            string serverUrl = server.Server.Client.BaseAddress.ToString();
            using var agent = AgentServiceTests.BuildAgent(serverUrl + "InnovatorServer.aspx", conversionCycles: "<cycle DB='Backend' User='admin' Interval='600000' MaxBatch='1'/>",
                agentUrl: agentUrl, certificate: server.Server.SigningCertificate);
            await agent.StartAsync();

            // The administrator's data: the agent's user's e-mail address (the mails' sender); three users, each with a first and last name and an e-mail address,
            // its alias identity and in-app and immediate notifications on; a part in a forum that the first must view and the second
            // wants to view. The third posts the message on the part, visible to the two.
            var innovator = new Innovator(await Task.Run(server.Connect));
            Assert.False(innovator.applyAML($"<AML><Item type='User' action='edit' id='{Admin}'><email>admin@example.test</email></Item></AML>").isError());
            string User(string name, string alias) => innovator.applyAML($"<AML><Item type='User' action='add'><login_name>{name}</login_name><first_name>{name}</first_name><last_name>Doe</last_name><email>{name}@example.test</email><logon_enabled>1</logon_enabled><Relationships><Item type='Alias' action='add'>"
                + $"<related_id><Item type='Identity' action='add' id='{alias}'><name>{name}</name><is_alias>1</is_alias></Item></related_id></Item></Relationships></Item>"
                + $"<Item type='Preference' action='add'><identity_id>{alias}</identity_id><Relationships><Item type='LORRELIN_Preferences' action='add'>"
                + "<enable_in_app_notifications>1</enable_in_app_notifications><enable_immediate_notifications>1</enable_immediate_notifications>"
                + "<enable_email_digest_notification>0</enable_email_digest_notification></Item></Relationships></Item></AML>").isError() ? null : alias;
            string[] viewers = { User("jane", "A6500000000000000000000000000041"), User("john", "A6500000000000000000000000000042") };
            Assert.NotNull(User("bob", "A6500000000000000000000000000043"));
            var part = innovator.applyAML("<AML><Item type='Part' action='add'><item_number>P-65</item_number></Item></AML>");
            var forum = innovator.applyAML($"<AML><Item type='Forum' action='add'><forum_type>Regular</forum_type><Relationships><Item type='ForumItem' action='add'><item_config_id>{part.getID()}</item_config_id></Item>"
                + $"<Item type='ForumMustViewBy' action='add'><must_view_id>{viewers[0]}</must_view_id></Item><Item type='ForumWantViewBy' action='add'><want_view_id>{viewers[1]}</want_view_id></Item></Relationships></Item></AML>");
            var posted = await server.Server.SendSoapAsync("ApplyAML", $"<AML><Item type='SecureMessage' action='add'><item_id>{part.getID()}</item_id><item_config_id>{part.getID()}</item_config_id>"
                + $"<item_type_id>{part.getAttribute("typeId")}</item_type_id><item_type_name>Part</item_type_name><item_keyed_name>P-65</item_keyed_name><comments>Look at this</comments><Relationships><Item type='SecureMessageVisibilityFilter' action='add'><related_id>{viewers[0]}</related_id></Item>"
                + $"<Item type='SecureMessageVisibilityFilter' action='add'><related_id>{viewers[1]}</related_id></Item></Relationships></Item></AML>", "bob");
            Assert.False(forum.isError() || posted.SelectSingleNode("//faultstring") != null, forum.getErrorString() + posted.SelectSingleNode("//faultstring")?.InnerText);
            var message = (System.Xml.XmlElement)posted.SelectSingleNode("//Result/Item");

            message.SetAttribute("action", "VCN_CreateLORRELINNotificationTask");
            var created = await server.Server.SendSoapAsync("ApplyItem", message.OuterXml, "bob");
            Assert.True(created.SelectSingleNode("//faultstring") == null, created.SelectSingleNode("//faultstring")?.InnerText);
            Item task = null;
            for (int i = 0; i < 300 && task?.getProperty("status") is not ("Succeeded" or "Failed"); i++)
            {
                await Task.Delay(200);
                task = innovator.applyAML("<AML><Item type='ConversionTask' action='get' select='status' id='" + created.SelectSingleNode("//Result").InnerText + "'/></AML>");
            }
            await agent.StopAsync();

            Assert.Equal("Succeeded", task.getProperty("status"));
            Assert.Equal(viewers, Jobs.JobsServerTests.Rows(server.Server,
                $"SELECT TARGET FROM innovator.LORRELIN_NOTIFICATION_MESSAGE WHERE MESSAGE_ID = '{message.GetAttribute("id")}' ORDER BY TARGET", "TARGET"));
            var mails = new DirectoryInfo(Path.GetTempPath()).GetFiles("*.txt").Where(f => f.LastWriteTime >= since).Select(f => File.ReadAllText(f.FullName)).Where(m => m.Contains("Part:" + part.getID())).ToArray();
            Assert.Equal(new[] { "jane", "john" }, mails.Select(m => System.Text.RegularExpressions.Regex.Match(m, @"^TO: .*<(\w+)@example\.test>").Groups[1].Value).Order());
            Assert.All(mails, m => Assert.Matches(@"FROM: .*<admin@example\.test>[\s\S]*>P-65</a>[\s\S]*bob Doe[\s\S]*Look at this", m));
        }
    }
}
