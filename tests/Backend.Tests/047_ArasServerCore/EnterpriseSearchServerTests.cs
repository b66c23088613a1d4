/*
 * Tests enterprise search handlers on a fresh server host per test, each disposed when its test
 * ends. Server() seeds parts P1 and P2 and a configuration indexing parts at their root. Method
 * registers an Internal Method whose name is then used as an item action or is bound as a server
 * event's handler. Each test checks fault strings and answered items, or reads the ES_INDEXQUEUE
 * and ES_USERMAPPING tables directly with SQL.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.EnterpriseSearch
{
    /// <summary>
    /// Enterprise search's server methods as its crawler reaches them: Methods of the administrator's
    /// naming whose code is the internal method's name in 027's map, sent as the item's action; its
    /// delete and version handlers as the item types' server events.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class EnterpriseSearchServerTests
    {
        /// <summary>
        /// Serves as the configuration's ROOT_TYPE, as the indexed type, and as SOURCE_ID of the
        /// delete events.
        /// </summary>
        private const string PartType = "0F6DEEDFCD199E4935060C92FE7AE12C";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        /// <summary>
        /// P1 and P2 each serve at once as id, config id, item number and keyed name.
        /// </summary>
        private const string P1 = "A0000000000000000000000000000001";
        private const string P2 = "A0000000000000000000000000000002";

        /// <summary>The server with the parts P1 and P2 and one configuration indexing parts at their root.</summary>
        private static InnovatorServerHost Server()
        {
            // A new host per call, so tests share no data; the caller owns and disposes it.
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            foreach (var id in new[] { P1, P2 })
            {
                GetItemTests.Insert(server, "PART", ("ID", id), ("CONFIG_ID", id), ("ITEM_NUMBER", id), ("KEYED_NAME", id), ("PERMISSION_ID", SystemPermission), ("IS_CURRENT", "1"), ("GENERATION", "1"));
            }

            // One configuration named Parts, rooted at PartType. The ES_INDEXEDCONFIGURATIONTYPE
            // row joins it (source) to an indexed type of PartType (related) at discovery path
            // @root.
            GetItemTests.Insert(server, "ES_INDEXEDCONFIGURATION", ("ID", "C0000000000000000000000000000001"), ("ROOT_TYPE", PartType), ("NAME", "Parts"));
            GetItemTests.Insert(server, "ES_INDEXEDTYPE", ("ID", "C0000000000000000000000000000002"), ("INDEXED_TYPE", PartType));
            GetItemTests.Insert(server, "ES_INDEXEDCONFIGURATIONTYPE", ("ID", "C0000000000000000000000000000003"), ("SOURCE_ID", "C0000000000000000000000000000001"),
                ("RELATED_ID", "C0000000000000000000000000000002"), ("DISCOVERY_PATH", "@root"));
            return server;
        }

        /// <summary>A Method named name that runs the enterprise search class handler; answers its id.</summary>
        private static string Method(InnovatorServerHost server, string name, string handler)
        {
            // The id is E followed by the name's character codes as two-digit hex, zero-padded and
            // cut to 31 characters, so it is always 32 characters long and the same for the same
            // name. For example, "es" gives E6573 followed by 27 zeros. Only the first 15
            // characters, plus the high digit of the 16th, affect the id.
            string id = "E" + string.Concat(name.Select(c => ((int)c).ToString("X2"))).PadRight(31, '0')[..31];
            // Internal method code is "Type,Assembly", here a handler class of Aras.Server.Core's
            // enterprise search namespace.
            ServerMethodTests.AddMethod(server, id, name, "Aras.Server.Core.EnterpriseSearch." + handler + ",Aras.Server.Core", "Internal");
            return id;
        }

        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml) => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

        /// <summary>
        /// Null when the answer carries no fault.
        /// </summary>
        private static string Fault(XmlDocument answer) => answer.SelectSingleNode("//faultstring")?.InnerText;

        [Fact]
        public async Task SetIndexed_MarksTheItemsIndexed_AndGetIndexedsAnswersEachRootWithItsIndexedItem()
        {
            using var server = Server();
            Method(server, "es_SetIndexed", "EnterpriseSearchSetIndexedHandler");
            Method(server, "es_GetIndexeds", "EnterpriseSearchGetIndexedsHandler");

            // Only P1 is marked indexed, and the ids are then asked for in the order P2, P1.
            var set = await Apply(server, $"<Item type='Part' action='es_SetIndexed' idlist='{P1}'><is_indexed>1</is_indexed></Item>");
            var indexeds = await Apply(server, $"<Item type='Method' action='es_GetIndexeds'><rootType>Part</rootType><indexedType>Part</indexedType><idlist>{P2},{P1}</idlist></Item>");

            Assert.Null(Fault(set));
            var items = indexeds.SelectNodes("//Result/Item").Cast<XmlElement>().ToList();
            // Answers come back as P1, P2, although the idlist gave P2 first. With parts indexed
            // at their root, each indexed element holds the root's own id, and only P1's carries
            // indexed_on.
            Assert.Equal(new[] { P1, P2 }, items.Select(i => i.GetAttribute("id")));
            Assert.Equal(new[] { P1, P2 }, items.Select(i => i.SelectSingleNode("indexed").InnerText));
            Assert.Equal(new[] { true, false }, items.Select(i => ((XmlElement)i.SelectSingleNode("indexed")).HasAttribute("indexed_on")));
        }

        [Fact]
        public async Task DeletingAnIndexedRoot_QueuesItsDeletionForTheCrawler()
        {
            using var server = Server();
            // Before-delete and after-delete handlers are bound to Part's server events in that
            // sort order. Each event id ends in its sort-order digit, and each handler Method's id
            // comes from its name.
            foreach (var (handler, serverEvent, order) in new[] { ("EnterpriseSearchBeforeDelete", "onBeforeDelete", "1"), ("EnterpriseSearchAfterDelete", "onAfterDelete", "2") })
            {
                GetItemTests.Insert(server, "SERVER_EVENT", ("ID", "F200000000000000000000000000000" + order), ("SOURCE_ID", PartType),
                    ("RELATED_ID", Method(server, "es_" + serverEvent, handler)), ("SERVER_EVENT", serverEvent), ("SORT_ORDER", order));
            }

            // P1 is deleted without having been marked indexed, yet it is queued because it is a
            // root of the Parts configuration.
            Assert.Null(Fault(await Apply(server, $"<Item type='Part' action='delete' id='{P1}'/>")));

            using var queue = server.Database.ExecuteSelectCommand("SELECT [INDEXED_ID], [ROOT_ID], [ROOT_TYPE], [INDEXED_TYPE], [OPERATION_TYPE], [STATUS] FROM [innovator].[ES_INDEXQUEUE]");
            Assert.False(queue.Eof);
            Assert.Equal(new[] { P1, P1, "Part", "Part", "Delete", "Not Started" },
                new[] { "indexed_id", "root_id", "root_type", "indexed_type", "operation_type", "status" }.Select(c => queue.GetValue<string>(c)));
            // Reaching Eof after one MoveNext proves that the queue holds a single row.
            queue.MoveNext();
            Assert.True(queue.Eof);
        }

        [Fact]
        public async Task AConfigurationMadeThroughAml_QueuesADeletedIndexedItem_AndLeavesANewVersionToIndex()
        {
            // Builds the configuration through AML rather than SQL, so the server's own add
            // handling runs for every item.
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // Fails with the fault text as the assertion message, otherwise answers the id of the
            // item added.
            async Task<string> Add(string aml)
            {
                var added = await Apply(server, aml);
                Assert.True(Fault(added) == null, Fault(added));
                return ((XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id");
            }

            await Add("<Item type='Method' action='add'><name>es_SetIndexed</name><method_type>Internal</method_type><method_code>Aras.Server.Core.EnterpriseSearch.EnterpriseSearchSetIndexedHandler,Aras.Server.Core</method_code></Item>");
            // Parts at their root, and their documents through the versioned relationship Part Document.
            var configuration = await Add($"<Item type='ES_IndexedConfiguration' action='add'><name>Parts</name><root_type>{PartType}</root_type></Item>");
            foreach (var (type, path) in new[] { (PartType, "@root"), ("A1644B3F07333D70E6B91A2101AC3C61", "@root/Part Document/@IndexedType") })
            {
                // Each indexed type is added first and then joined to the configuration as
                // related_id with its path.
                var indexedType = await Add($"<Item type='ES_IndexedType' action='add'><indexed_type>{type}</indexed_type></Item>");
                await Add($"<Item type='ES_IndexedConfigurationType' action='add'><source_id>{configuration}</source_id><related_id>{indexedType}</related_id><discovery_path>{path}</discovery_path></Item>");
            }

            var deleted = await Add("<Item type='Part' action='add'><item_number>ES-1</item_number></Item>");
            var versioned = await Add("<Item type='Part' action='add'><item_number>ES-2</item_number></Item>");
            // Marks both new parts indexed, which gives each an indexed_on.
            Assert.Null(Fault(await Apply(server, $"<Item type='Part' action='es_SetIndexed' idlist='{deleted},{versioned}'><is_indexed>1</is_indexed></Item>")));

            Assert.Null(Fault(await Apply(server, $"<Item type='Part' action='delete' id='{deleted}'/>")));
            var version = await Add($"<Item type='Part' action='version' id='{versioned}'/>");

            // Exactly one row is expected: the deleted part's Delete entry. Versioning the other
            // part queues nothing.
            var queue = await Apply(server, "<Item type='ES_IndexQueue' action='get' select='indexed_id,root_id,operation_type,status'/>");
            var entry = Assert.Single(queue.SelectNodes("//Result/Item").Cast<XmlElement>());
            Assert.Equal(new[] { deleted, deleted, "Delete", "Not Started" },
                new[] { "indexed_id", "root_id", "operation_type", "status" }.Select(p => entry.SelectSingleNode(p)?.InnerText));
            // The new version is to be indexed (no indexed_on), the one before stays indexed.
            var generations = await Apply(server, $"<Item type='Part' action='get' idlist='{versioned},{version}' select='indexed_on' orderBy='generation'/>");
            // orderBy='generation' puts the older version first, hence [true, false].
            Assert.Equal(new[] { true, false }, generations.SelectNodes("//Result/Item").Cast<XmlElement>().Select(i => i.SelectSingleNode("indexed_on") != null));
        }

        [Fact]
        public async Task SynchronizeUserMapping_MapsEveryUserOnce()
        {
            using var server = Server();
            Method(server, "es_SynchronizeUserMapping", "EnterpriseSearchSynchronizeUserMappingHandler");
            // Counts the rows of a FROM clause and reads the count culture-invariantly.
            int Count(string sql)
            {
                using var rows = server.Database.ExecuteSelectCommand("SELECT COUNT(*) AS c FROM " + sql);
                return System.Convert.ToInt32(rows["c"], System.Globalization.CultureInfo.InvariantCulture);
            }

            // Users that have no ES_USERMAPPING row for their id.
            int Unmapped() => Count("[innovator].[USER] u WHERE NOT EXISTS (SELECT 1 FROM [innovator].[ES_USERMAPPING] m WHERE m.[USER_ID] = u.[ID])");
            int Mappings() => Count("[innovator].[ES_USERMAPPING]");
            // Unmapped users must exist at the start, so that the first run has something to map.
            Assert.True(Unmapped() > 0);

            Assert.Null(Fault(await Apply(server, "<Item type='Method' action='es_SynchronizeUserMapping'/>")));
            // Running a second time and comparing the mapping counts shows that the second run
            // adds nothing.
            var mapped = Mappings();
            Assert.Null(Fault(await Apply(server, "<Item type='Method' action='es_SynchronizeUserMapping'/>")));

            Assert.Equal(0, Unmapped());
            Assert.Equal(mapped, Mappings());
        }

        [Fact]
        public async Task SetIndexed_RefusesIncompleteRequests_AndGetRootsAnIndexedTypeNoConfigurationJoins()
        {
            using var server = Server();
            Method(server, "es_SetIndexed", "EnterpriseSearchSetIndexedHandler");
            Method(server, "es_GetRoots", "EnterpriseSearchGetRootsHandler");

            // Each malformed request must fail with exactly this text: idlist missing, is_indexed
            // missing, or is_indexed given as 'true' instead of 1.
            foreach (var (item, message) in new[]
            {
                ("<Item type='Part' action='es_SetIndexed'><is_indexed>1</is_indexed></Item>", "Attribute 'idlist' is not set!"),
                ($"<Item type='Part' action='es_SetIndexed' idlist='{P1}'/>", "Property 'is_indexed' is not set!"),
                ($"<Item type='Part' action='es_SetIndexed' idlist='{P1}'><is_indexed>true</is_indexed></Item>", "Property 'is_indexed' has invalid value!"),
            })
            {
                Assert.Equal(message, Fault(await Apply(server, item)));
            }

            // File is an indexed type that no seeded configuration joins, so es_GetRoots faults
            // with a message quoting it.
            Assert.Contains("\"File\" indexed type", Fault(await Apply(server, $"<Item type='Method' action='es_GetRoots'><rootType>Part</rootType><indexedType>File</indexedType><idlist>{P1}</idlist></Item>")));
        }
    }
}
