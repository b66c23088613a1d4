using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Lorrelin
{
    /// <summary>
    /// The discussions' jobs behind their feature licence (Aras.SecureSocial), which the test's own
    /// answer of the licence service passes: the aggregation of items' discussions through its
    /// shipped Method, a user's forums, a message's flags, events and files, the identities offered
    /// for a discussion and a file selector, as a client sends them, on data made through AML.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class LorrelinLicensedTests
    {
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
        private const string AdminAlias = "DEF00162B4EE45A3121CC1711EC3C692";
        private const string Part = "A6500000000000000000000000000001";
        private const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";
        private const string Message = "A6500000000000000000000000000031";

        private static InnovatorServerHost Server()
        {
            var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.SecureSocial");
            });
            return server;
        }

        private static string Fault(XmlDocument answer) => answer.SelectSingleNode("//faultstring")?.InnerText;

        /// <summary>The administrator's AML, as a client sends it; answers the reply, which holds no fault.</summary>
        private static async Task<XmlDocument> Apply(InnovatorServerHost server, string aml)
        {
            var answer = await server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");
            Assert.True(Fault(answer) == null, Fault(answer));
            return answer;
        }

        /// <summary>A Method of type Internal naming the 065 class, as the administrator adds one for everyone.</summary>
        private static Task<XmlDocument> AddMethod(InnovatorServerHost server, string className) => Apply(server, $"<Item type='Method' action='add'><name>{className}</name>"
            + $"<method_type>Internal</method_type><method_code>Aras.Server.LORRELIN.{className},Aras.Server.Lorrelin</method_code><execution_allowed_to>{World}</execution_allowed_to></Item>");

        /// <summary>A Part added through AML, with a discussion of its own when a feed is given: the feed of the part itself and its file selector.</summary>
        private static async Task<XmlElement> AddPart(InnovatorServerHost server, string number, string feed = null, string fileSelector = null)
        {
            var part = (XmlElement)(await Apply(server, $"<Item type='Part' action='add'><item_number>{number}</item_number></Item>")).SelectSingleNode("//Result/Item");
            if (feed != null)
            {
                await Apply(server, $"<Item type='DiscussionDefinition' action='add'><item_config_id>{part["config_id"].InnerText}</item_config_id><item_type_name>Part</item_type_name>"
                    + $"<Relationships><Item type='Feed' action='add' id='{feed}'><reference>this</reference><feed_type>Board</feed_type><Relationships>"
                    + $"<Item type='FileSelector' action='add' id='{fileSelector}'><reference>native_file</reference></Item></Relationships></Item></Relationships></Item>");
            }
            return part;
        }

        [Fact]
        public async Task TheAggregationOfTwoItems_AnswersEachWithTheFeedsAndFileSelectorsOfItsOwnDiscussion()
        {
            using var server = Server();
            var first = await AddPart(server, "P-651", "A6500000000000000000000000000003", "A6500000000000000000000000000004");
            var second = await AddPart(server, "P-652", "A6500000000000000000000000000005", "A6500000000000000000000000000006");

            var answer = await server.SendSoapAsync("ApplyItem", "<Item type='Method' action='VC_GetItemsForAggregation'><Relationships>"
                + $"<Item type='Part' id='{first.GetAttribute("id")}'/><Item type='Part' id='{second.GetAttribute("id")}'/></Relationships></Item>");

            Assert.Null(Fault(answer));
            string Data(XmlElement part) => ((XmlElement)answer.SelectSingleNode($"//Result/Item[@id='{part.GetAttribute("id")}']")).GetAttribute("aggregation_data");
            Assert.Equal("{'FeedList':[{'FeedId':'A6500000000000000000000000000003','FeedType':'Feed'}],'FileSelectors':[{'FileSelectorId':'A6500000000000000000000000000004','FileSelectorType':'FileSelector'}]}", Data(first));
            Assert.Equal("{'FeedList':[{'FeedId':'A6500000000000000000000000000005','FeedType':'Feed'}],'FileSelectors':[{'FileSelectorId':'A6500000000000000000000000000006','FileSelectorType':'FileSelector'}]}", Data(second));
        }

        /// <summary>
        /// Two parts of no discussion of their own, aggregated with one of its own (so each is a group of its own, the second from
        /// the templates read for the first), each take the file selection depth of Part's discussion template: the template's feed
        /// delivers each with the template's file selector.
        /// </summary>
        [Fact]
        public async Task PartsAggregatedWithOneOfItsOwnDiscussion_EachTakeTheirTemplatesFileSelectionDepth()
        {
            using var server = Server();
            await Apply(server, $"<Item type='DiscussionTemplate' action='add'><source_id>{PartType}</source_id><file_selection_depth>0</file_selection_depth><Relationships>"
                + "<Item type='FeedTemplate' action='add' id='A6500000000000000000000000000071'><reference>&lt;Item type='Part' action='get' id='${id}'/&gt;</reference><feed_type>Board</feed_type>"
                + "<Relationships><Item type='FileSelectorTemplate' action='add' id='A6500000000000000000000000000072'><reference>native_file</reference></Item></Relationships></Item></Relationships></Item>");
            var parts = new[] { await AddPart(server, "P-659", "A6500000000000000000000000000073", "A6500000000000000000000000000074"), await AddPart(server, "P-660"), await AddPart(server, "P-661") };

            var answer = await server.SendSoapAsync("ApplyItem", "<Item type='Method' action='VC_GetItemsForAggregation'><Relationships>"
                + string.Concat(parts.Select(part => $"<Item type='Part' id='{part.GetAttribute("id")}'/>")) + "</Relationships></Item>");

            Assert.Null(Fault(answer));
            const string Data = "{'FeedList':[{'FeedId':'A6500000000000000000000000000071','FeedType':'FeedTemplate'}],'FileSelectors':[{'FileSelectorId':'A6500000000000000000000000000072','FileSelectorType':'FileSelectorTemplate'}]}";
            Assert.All(parts.Skip(1), part => Assert.Equal(Data, ((XmlElement)answer.SelectSingleNode($"//Result/Item[@id='{part.GetAttribute("id")}']"))?.GetAttribute("aggregation_data")));
        }

        [Fact]
        public void AFeedsAmlTemplate_TakesTheItemsAttributeValueAsText()
        {
            var item = new XmlDocument();
            item.LoadXml("<Item type='Part' keyed_name='Nuts &amp; Bolts'/>");
            var template = new XmlDocument();

            template.LoadXml(new Aras.Server.Lorrelin.Feeds.BoardFeed.EditReferenceHandler().Invoke(new Aras.Server.Lorrelin.Feeds.BoardFeed.EditReference(
                item.DocumentElement, "<Item type='Part' action='get'><keyed_name>${keyed_name}</keyed_name></Item>", "${keyed_name}", @"(?<=\{).*(?=\})")));

            Assert.Equal("Nuts & Bolts", template.SelectSingleNode("Item/keyed_name").InnerText);
        }

        [Fact]
        public async Task TheForumsOfAUser_AddedThroughAml_AreTheBookmarksOfItsIdentitiesAndTheForumsSharedWithThemForThemToView_NotThoseOfOthers()
        {
            using var server = Server();
            string Forum(string id, string type, string owner, string sharedWith = "") => $"<Item type='Forum' action='add' id='{id}'><forum_type>{type}</forum_type><owned_by_id>{owner}</owned_by_id>"
                + (sharedWith.Length > 0 ? $"<Relationships><Item type='ForumSharedWith' action='add'><shared_with_id>{sharedWith}</shared_with_id></Item>"
                    + $"<Item type='ForumMustViewBy' action='add'><must_view_id>{sharedWith}</must_view_id></Item></Relationships>" : "") + "</Item>";
            string jane = ((XmlElement)(await Apply(server, "<Item type='Identity' action='add'><name>Jane</name><is_alias>1</is_alias></Item>")).SelectSingleNode("//Result/Item")).GetAttribute("id");
            await Apply(server, Forum("A6500000000000000000000000000011", "MyBookmarks", AdminAlias) + Forum("A6500000000000000000000000000012", "Regular", AdminAlias, World)
                + Forum("A6500000000000000000000000000013", "MyBookmarks", jane));

            var answer = await server.SendSoapAsync("ApplyItem", "<Item type='User' action='GetForumsForUser'/>");

            Assert.Null(Fault(answer));
            Assert.Equal(new[] { "A6500000000000000000000000000011", "A6500000000000000000000000000012" },
                answer.SelectNodes("//Result/Item[@type='Forum']").Cast<XmlElement>().Select(forum => forum.GetAttribute("id")).OrderBy(id => id));
        }

        [Fact]
        public async Task AMessage_IsFlaggedAndUnflaggedByItsReader()
        {
            using var server = Server();
            await AddMethod(server, "UpdateFlaggedByIds");
            await Apply(server, $"<Item type='SecureMessage' action='add' id='{Message}'><comments>Look at this</comments></Item>");

            var flagged = await server.SendSoapAsync("ApplyItem", $"<Item type='SecureMessage' action='UpdateFlaggedByIds' id='{Message}' flag='1'><id>{Message}</id></Item>");
            var unflagged = await server.SendSoapAsync("ApplyItem", $"<Item type='SecureMessage' action='UpdateFlaggedByIds' id='{Message}' flag='-1'><id>{Message}</id></Item>");

            Assert.Null(Fault(flagged));
            Assert.Equal(Admin, flagged.SelectSingleNode("//Result/Item/Relationships/Item[@type='SecureMessageFlaggedBy']/flagged_by_id")?.InnerText);
            Assert.Null(Fault(unflagged));
            Assert.Null(unflagged.SelectSingleNode("//Item[@type='SecureMessageFlaggedBy']"));
            Assert.Empty(Jobs.JobsServerTests.Rows(server, $"SELECT ID FROM innovator.SECUREMESSAGEFLAGGEDBY WHERE SOURCE_ID = '{Message}'", "ID"));
        }

        [Fact]
        public async Task AUserWhoIsNoAdministrator_PostsAMessageWithAMarkupOnAPart_AndFlagsIt()
        {
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.SecureSocial", "Aras.ConcurrentUser");
            });
            await SignInTests.AddJane(server);
            await AddMethod(server, "UpdateFlaggedByIds");
            string part = (await AddPart(server, "P-654")).GetAttribute("id");

            var posted = await server.SendSoapAsync("ApplyAML", $"<AML><Item type='SecureMessage' action='add' id='{Message}'><item_id>{part}</item_id><item_config_id>{part}</item_config_id><item_type_id>{PartType}</item_type_id>"
                + $"<item_type_name>Part</item_type_name><comments>hello</comments><Relationships><Item type='SecureMessageMarkup' action='add'><markup_data>circle</markup_data><markup_holder_type_id>{PartType}</markup_holder_type_id>"
                + $"<markup_holder_config_id>{part}</markup_holder_config_id></Item></Relationships></Item></AML>", "jane");
            var flagged = await server.SendSoapAsync("ApplyItem", $"<Item type='SecureMessage' action='UpdateFlaggedByIds' id='{Message}' flag='1'><id>{Message}</id></Item>", "jane");

            Assert.True(Fault(posted) == null, Fault(posted));
            Assert.True(Fault(flagged) == null, Fault(flagged));
            Assert.Equal(posted.SelectSingleNode("//Result/Item/created_by_id").InnerText,
                flagged.SelectSingleNode("//Result/Item/Relationships/Item[@type='SecureMessageFlaggedBy']/flagged_by_id")?.InnerText);
        }

        /// <summary>
        /// Messages a user who is no administrator posts on parts as the client posts them (the part's item type and config id) are
        /// read by those who may get the part, an item of the shipped LORRELINItems, and a message with a visibility filter only by the
        /// identities it names (028's secured function of SecureMessage): b reads all three, c neither the one for b nor those on a
        /// part only a and b may get.
        /// </summary>
        [Fact]
        public async Task MessagesOnAPart_AreReadByWhoMayGetThePart_AndOneWithAVisibilityFilter_ByItsIdentitiesOnly()
        {
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                PassingLicences.Register(builder, "Aras.SecureSocial", "Aras.ConcurrentUser");
            });
            string[] aliases = { "A6500000000000000000000000000051", "A6500000000000000000000000000052", "A6500000000000000000000000000053" };
            foreach (var (name, alias) in new[] { "a", "b", "c" }.Zip(aliases))
            {
                await Apply(server, $"<Item type='User' action='add'><login_name>{name}</login_name><logon_enabled>1</logon_enabled><Relationships><Item type='Alias' action='add'>"
                    + $"<related_id><Item type='Identity' action='add' id='{alias}'><name>{name}</name><is_alias>1</is_alias></Item></related_id></Item></Relationships></Item>");
            }
            await Apply(server, $"<Item type='Permission' action='add' id='A6500000000000000000000000000054'><name>a and b</name><Relationships><Item type='Access' action='add'><related_id>{aliases[0]}</related_id>"
                + $"<can_get>1</can_get></Item><Item type='Access' action='add'><related_id>{aliases[1]}</related_id><can_get>1</can_get></Item></Relationships></Item>");
            string part = (await AddPart(server, "P-655")).GetAttribute("id");
            string theirs = ((XmlElement)(await Apply(server, "<Item type='Part' action='add'><item_number>P-656</item_number><permission_id>A6500000000000000000000000000054</permission_id></Item>"))
                .SelectSingleNode("//Result/Item")).GetAttribute("id");
            async Task Post(string on, string comments, string visibleTo = null) => Assert.Null(Fault(await server.SendSoapAsync("ApplyAML", $"<AML><Item type='SecureMessage' action='add'>"
                + $"<item_id>{on}</item_id><item_config_id>{on}</item_config_id><item_type_id>{PartType}</item_type_id><item_type_name>Part</item_type_name><comments>{comments}</comments>"
                + (visibleTo == null ? "" : $"<Relationships><Item type='SecureMessageVisibilityFilter' action='add'><related_id>{visibleTo}</related_id></Item></Relationships>") + "</Item></AML>", "a")));
            await Post(part, "for b", aliases[1]);
            await Post(part, "for all");
            await Post(theirs, "for a and b");

            async Task<string[]> Read(string user) => (await server.SendSoapAsync("ApplyItem", "<Item type='SecureMessage' action='get' select='comments'/>", user))
                .SelectNodes("//Result/Item/comments").Cast<XmlElement>().Select(comments => comments.InnerText).OrderBy(text => text).ToArray();

            Assert.Equal(new[] { "for a and b", "for all", "for b" }, await Read("b"));
            Assert.Equal(new[] { "for all" }, await Read("c"));
        }

        [Fact]
        public async Task ThePredefinedIdentityList_OfATypeWithoutDiscussionTemplate_IsDisabled_AndWithOne_OffersItsIdentities()
        {
            using var server = Server();
            await AddMethod(server, "GetPredefinedIdentityList");
            var part = await AddPart(server, "P-653");
            // The part as the client holds it.
            string request = $"<Item type='Part' action='GetPredefinedIdentityList' id='{part.GetAttribute("id")}'>{part.InnerXml}</Item>";

            var withoutTemplate = await server.SendSoapAsync("ApplyItem", request);
            await Apply(server, $"<Item type='DiscussionTemplate' action='add'><source_id>{PartType}</source_id><visibility_supported>1</visibility_supported></Item>");
            var withTemplate = await server.SendSoapAsync("ApplyItem", request);

            Assert.Null(Fault(withoutTemplate));
            Assert.Equal("1", withoutTemplate.SelectSingleNode("//Result/Item/disabled")?.InnerText);
            Assert.Null(Fault(withTemplate));
            Assert.Equal("0", withTemplate.SelectSingleNode("//Result/Item/disabled")?.InnerText);
            Assert.Equal(new[] { World, AdminAlias }, withTemplate.SelectNodes("//Result/Item/Relationships/Item[@type='Identity']").Cast<XmlElement>().Select(identity => identity.GetAttribute("id")));
        }

        [Fact]
        public async Task AGetOfAMessage_AnswersItsMarkupsAudioAndVideo_AsItsEventAsksForThem()
        {
            using var server = Server();
            await Apply(server, $"<Item type='SecureMessage' action='add' id='{Message}'><comments>Look at this</comments><Relationships>"
                + "<Item type='SecureMessageMarkup' action='add'><markup_data>circle</markup_data></Item></Relationships></Item>");

            var answer = await server.SendSoapAsync("ApplyItem", $"<Item type='SecureMessage' action='get' id='{Message}'/>");

            Assert.Null(Fault(answer));
            Assert.Equal("circle", answer.SelectSingleNode("//Result/Item/Relationships/Item[@type='SecureMessageMarkup']/markup_data")?.InnerText);
        }

        [Fact]
        public async Task AnAudioMessage_AnswersItsMediaFile()
        {
            using var server = Server();
            var file = (XmlElement)(await Apply(server, "<Item type='File' action='add'><filename>note.mp3</filename></Item>")).SelectSingleNode("//Result/Item");
            await Apply(server, $"<Item type='SecureMessage' action='add' id='{Message}'><classification>Audio</classification><Relationships>"
                + $"<Item type='SecureMessageAudio' action='add'><media_file>{file.GetAttribute("id")}</media_file></Item></Relationships></Item>");

            var answer = await server.SendSoapAsync("ApplyItem", $"<Item type='SecureMessage' action='get' id='{Message}'/>");

            Assert.Null(Fault(answer));
            Assert.Equal(file.GetAttribute("id"), answer.SelectSingleNode("//Result/Item/Relationships/Item[@type='SecureMessageAudio']/media_file")?.InnerText);
        }

        /// <summary>
        /// Two parts whose file selector picks native_file, a Text file whose type has a LORRELIN viewer and a file of no type, sent
        /// back as their aggregation answers them: each file with its selector and markup holder, the Text file with its viewer; a
        /// filter of the selectors naming another file type leaves the Text file out.
        /// </summary>
        [Fact]
        public async Task TheFilesForViewing_OfAggregatedParts_AreTheirSelectedFilesWithTheirTypesViewers_AndAFilterLeavesOtherTypesOut()
        {
            using var server = Server();
            await AddMethod(server, "GetFilesForViewing");
            const string Text = "BDBC883FEF574214AE7B93A6C366A2F3";
            await Apply(server, $"<Item type='ItemType' action='edit' id='{PartType}'><Relationships><Item type='Property' action='add'><name>native_file</name><data_type>item</data_type>"
                + $"<data_source>8052A558B9084D41B9F11805E464F443</data_source></Item></Relationships></Item><Item type='FileType' action='edit' id='{Text}'><Relationships><Item type='View With' action='add'>"
                + "<application>LORRELIN</application><related_id><Item type='Viewer' action='add'><viewer_url>text.html</viewer_url></Item></related_id></Item></Relationships></Item>"
                + $"<Item type='File' action='add' id='A6500000000000000000000000000061'><filename>a.txt</filename><file_type>{Text}</file_type></Item>"
                + "<Item type='File' action='add' id='A6500000000000000000000000000062'><filename>b.bin</filename></Item>");
            var parts = new[] { await AddPart(server, "P-657", "A6500000000000000000000000000063", "A6500000000000000000000000000064"),
                await AddPart(server, "P-658", "A6500000000000000000000000000065", "A6500000000000000000000000000066") };
            await Apply(server, string.Concat(parts.Select((part, i) => $"<Item type='Part' action='edit' id='{part.GetAttribute("id")}'><native_file>A650000000000000000000000000006{i + 1}</native_file></Item>")));
            var aggregated = await server.SendSoapAsync("ApplyItem", "<Item type='Method' action='VC_GetItemsForAggregation'><Relationships>"
                + string.Concat(parts.Select(part => $"<Item type='Part' id='{part.GetAttribute("id")}'/>")) + "</Relationships></Item>");
            string request = "<Item type='Method' action='GetFilesForViewing'><Relationships>" + aggregated.SelectSingleNode("//Result").InnerXml + "</Relationships></Item>";
            string[] Files(XmlDocument answer) => answer.SelectNodes("//Result/Item").Cast<XmlElement>()
                .Select(file => $"{file.GetAttribute("id")} {file.GetAttribute("file_selector_id")} {file.GetAttribute("markup_holder_id")}").OrderBy(file => file).ToArray();

            var files = await server.SendSoapAsync("ApplyItem", request);
            await Apply(server, $"<Item type='FileSelector' action='edit' idlist='A6500000000000000000000000000064,A6500000000000000000000000000066'><filter>{PartType}</filter></Item>");
            var filtered = await server.SendSoapAsync("ApplyItem", request);

            Assert.Equal(new[] { $"A6500000000000000000000000000061 A6500000000000000000000000000064 {parts[0].GetAttribute("id")}",
                $"A6500000000000000000000000000062 A6500000000000000000000000000066 {parts[1].GetAttribute("id")}" }, Files(files));
            Assert.Equal("text.html", files.SelectSingleNode("//Result/Item/file_type/Item/Relationships/Item[@type='View With']/related_id/Item/viewer_url")?.InnerText);
            Assert.Equal(new[] { $"A6500000000000000000000000000062 A6500000000000000000000000000066 {parts[1].GetAttribute("id")}" }, Files(filtered));
        }

        [Fact]
        public async Task SelectViewFile_AnswersTheItemsNativeFileWithItsScsRepresentation()
        {
            using var server = Server();
            GetItemTests.Insert(server, "PART", ("ID", Part), ("CONFIG_ID", Part), ("ITEM_NUMBER", "P-65"), ("KEYED_NAME", "P-65"), ("PERMISSION_ID", SystemPermission),
                ("IS_CURRENT", "1"), ("GENERATION", "1"), ("ITEMTYPE", "0F6DEEDFCD199E4935060C92FE7AE12C"));
            // The administrator's property native_file of parts.
            server.Database.ExecuteSQL("ALTER TABLE [innovator].[PART] ADD [NATIVE_FILE] CHAR(32)");
            GetItemTests.Insert(server, "PROPERTY", ("ID", "A6500000000000000000000000000021"), ("CONFIG_ID", "A6500000000000000000000000000021"), ("SOURCE_ID", "0F6DEEDFCD199E4935060C92FE7AE12C"),
                ("NAME", "native_file"), ("KEYED_NAME", "native_file"), ("DATA_TYPE", "item"), ("DATA_SOURCE", "8052A558B9084D41B9F11805E464F443"), ("STORED_LENGTH", "32"), ("IS_CURRENT", "1"));
            const string File = "A6500000000000000000000000000022";
            GetItemTests.Insert(server, "FILE", ("ID", File), ("CONFIG_ID", File), ("FILENAME", "part.step"), ("KEYED_NAME", "part.step"), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
            server.Database.ExecuteSQL($"UPDATE [innovator].[PART] SET [NATIVE_FILE] = '{File}' WHERE [ID] = '{Part}'");
            await server.SendSoapAsync("ApplyAML", "<AML><Item type='fr_RepresentationType' action='add' id='A6500000000000000000000000000023'><name>SCS Representation</name></Item>"
                + $"<Item type='File' action='edit' id='{File}'><Relationships><Item type='fr_Representation' action='add' id='A6500000000000000000000000000024'>"
                + "<representation_type>A6500000000000000000000000000023</representation_type><Relationships>"
                + $"<Item type='fr_RepresentationFile' action='add'><kind>scs</kind><related_id>{File}</related_id></Item></Relationships></Item></Relationships></Item></AML>");

            var answer = await server.SendSoapAsync("ApplyItem", $"<Item type='Part' action='SelectViewFile' id='{Part}' select='native_file'/>");

            Assert.Null(Fault(answer));
            var file = (XmlElement)answer.SelectSingleNode("//Item[@type='File']");
            Assert.Equal(File, file?.GetAttribute("id"));
            Assert.Equal("1", file.GetAttribute("file_selector_has_frep"));
            Assert.Equal("A6500000000000000000000000000024", file.SelectSingleNode("Relationships/Item[@type='fr_Representation']")?.Attributes["id"].Value);
        }
    }
}
