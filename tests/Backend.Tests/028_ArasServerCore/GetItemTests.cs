/*
 * Drives item reads end to end through ApplyAML on a hosted server and checks the XML answered.
 * Insert writes rows straight into the database and is reused by the item-actions tests.
 * ServerWithParts adds three parts and one BOM line, and each test builds its own server and
 * disposes it. Apply answers the whole SOAP reply so faults can be read, Get keeps only the Result
 * items, and Texts reads one path from each item. The cases cover select, where, criteria, paging,
 * levels, relationship criteria, permissions and multilingual properties.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Aras.Server.Core;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServerCore
{
    /// <summary>Gets as a user sends them: ApplyAML to the server, on the shipped database with a few parts added.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class GetItemTests
    {
        /// <summary>
        /// Ids the shipped database already holds; the parts seeded here use them as creator and
        /// permission.
        /// </summary>
        private const string Admin = "D68C7DF86C60B72BC4B739644881A3B6";
        private const string SystemPermission = "5DCBFD23621BF68173B5FCFD4D04727C";
        private const string Wheel = "A0000000000000000000000000000001";
        private const string Axle = "A0000000000000000000000000000002";
        private const string Hub = "A0000000000000000000000000000003";

        internal static void Insert(InnovatorServerHost server, string table, params (string Column, string Value)[] values)
        {
            var parameters = new InnovatorDBCommandParameterCollection();
            foreach (var (column, value) in values)
            {
                parameters.Add("@" + column, InnovatorDataType.String, value);
            }

            server.Database.ExecuteSQL("INSERT INTO [innovator].[" + table + "] (" + string.Join(",", values.Select(v => "[" + v.Column + "]"))
                + ") VALUES (" + string.Join(",", values.Select(v => "@" + v.Column)) + ")", parameters);
        }

        private static void AddPart(InnovatorServerHost server, string id, string number, string name, string permission = SystemPermission)
        {
            // CONFIG_ID is set to the part's own id and KEYED_NAME to its number, as a part added
            // through AML would have them.
            Insert(server, "PART", ("ID", id), ("CONFIG_ID", id), ("ITEM_NUMBER", number), ("NAME", name), ("KEYED_NAME", number), ("PERMISSION_ID", permission), ("CREATED_BY_ID", Admin));
        }

        /// <summary>The parts P-100 Wheel, P-200 Axle and P-300 Hub; the wheel's BOM holds 4 axles.</summary>
        private static InnovatorServerHost ServerWithParts()
        {
            var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            AddPart(server, Wheel, "P-100", "Wheel");
            AddPart(server, Axle, "P-200", "Axle");
            AddPart(server, Hub, "P-300", "Hub");
            Insert(server, "PART_BOM", ("ID", "B0000000000000000000000000000001"), ("SOURCE_ID", Wheel), ("RELATED_ID", Axle), ("QUANTITY", "4"), ("PERMISSION_ID", SystemPermission));
            return server;
        }

        /// <summary>
        /// Wraps the AML in an &lt;AML&gt; root and answers the whole SOAP reply, faults included;
        /// requests run as admin unless a user is named.
        /// </summary>
        private static Task<XmlDocument> Apply(InnovatorServerHost server, string aml, string user = "admin") => server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>", user);

        private static async Task<XmlElement[]> Get(InnovatorServerHost server, string aml, string user = "admin") =>
            (await Apply(server, aml, user)).SelectNodes("//Result/Item").Cast<XmlElement>().ToArray();

        /// <summary>
        /// A path that finds nothing puts null in that item's slot rather than throwing.
        /// </summary>
        private static string[] Texts(XmlElement[] items, string path) => items.Select(i => i.SelectSingleNode(path)?.InnerText).ToArray();

        [Fact]
        public async Task Get_WithSelectCriteriaAndWhere_AnswersTheMatchingItems_WithTheSelectedPropertiesAndKeyedNames()
        {
            using var server = ServerWithParts();

            // The where drops Axle, and the criteria keep numbers like P-* named Wheel or Axle, so
            // only the wheel remains. Because select names item_number and created_by_id, name is
            // absent from the answer.
            var items = await Get(server, "<Item type='Part' action='get' select='item_number,created_by_id' where=\"[PART].[NAME] &lt;&gt; 'Axle'\">"
                + "<item_number condition='like'>P-*</item_number><or><name>Wheel</name><name>Axle</name></or></Item>");

            var wheel = Assert.Single(items);
            Assert.Equal(Wheel, wheel.GetAttribute("id"));
            Assert.Equal("P-100", wheel.SelectSingleNode("item_number").InnerText);
            Assert.Null(wheel.SelectSingleNode("name"));
            var createdBy = (XmlElement)wheel.SelectSingleNode("created_by_id");
            // An item property comes back carrying the pointed-at type and its keyed name as
            // attributes, though only the id column was selected.
            Assert.Equal((Admin, "User", "Administrator"), (createdBy.InnerText, createdBy.GetAttribute("type"), createdBy.GetAttribute("keyed_name")));
        }

        [Fact]
        public async Task Get_ByIdlist_OrdersAndPages()
        {
            using var server = ServerWithParts();

            // Ordered by item number descending the parts run P-300, P-200, P-100. With pages of
            // 2, P-100 stands alone on page 2, while pagemax 2 and itemmax 3 describe the whole
            // set.
            var items = await Get(server, "<Item type='Part' action='get' select='item_number' idlist='" + Wheel + "," + Axle + "," + Hub
                + "' orderBy='item_number desc' page='2' pagesize='2'/>");

            var last = Assert.Single(items);
            Assert.Equal("P-100", last.SelectSingleNode("item_number").InnerText);
            Assert.Equal(("2", "2", "3"), (last.GetAttribute("page"), last.GetAttribute("pagemax"), last.GetAttribute("itemmax")));
        }

        [Fact]
        public async Task Get_WithLevels_ReadsTheRelationshipsAndTheItemsItemPropertiesPointAt()
        {
            using var server = ServerWithParts();

            // levels='1' expands both the BOM relationship and the item properties such as
            // created_by_id one step. The nested request below answers only what it names:
            // quantity, and the related part's name.
            var wheel = Assert.Single(await Get(server, "<Item type='Part' action='get' id='" + Wheel + "' select='item_number,created_by_id' levels='1'/>"));
            var nested = Assert.Single(await Get(server, "<Item type='Part' action='get' id='" + Wheel + "' select='item_number'><Relationships>"
                + "<Item type='Part BOM' action='get' select='quantity,related_id(name)'/></Relationships></Item>"));

            var bom = (XmlElement)wheel.SelectSingleNode("Relationships/Item[@type='Part BOM']");
            Assert.Equal("4", bom.SelectSingleNode("quantity").InnerText);
            Assert.Equal("P-200", bom.SelectSingleNode("related_id/Item/item_number").InnerText);
            Assert.Equal("admin", wheel.SelectSingleNode("created_by_id/Item[@type='User']/login_name").InnerText);
            Assert.Equal("Axle", nested.SelectSingleNode("Relationships/Item/related_id/Item/name").InnerText);
            Assert.Null(nested.SelectSingleNode("Relationships/Item/related_id/Item/item_number"));
        }

        [Fact]
        public async Task Get_WithARelationshipItemOfCriteria_AnswersTheItemsHoldingSuchARelationship_UnlessItIsNoCriteria()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            // Adds P-1 with a BOM of 77 to a new P-2, then P-3 with a BOM of 3. P-3's related item
            // carries no action and is matched to the existing P-2 by its item number.
            await Apply(server, "<Item type='Part' action='add'><item_number>P-1</item_number><Relationships><Item type='Part BOM' action='add'><quantity>77</quantity>"
                + "<related_id><Item type='Part' action='add'><item_number>P-2</item_number></Item></related_id></Item></Relationships></Item>"
                + "<Item type='Part' action='add'><item_number>P-3</item_number><Relationships><Item type='Part BOM' action='add'><quantity>3</quantity>"
                + "<related_id><Item type='Part'><item_number>P-2</item_number></Item></related_id></Item></Relationships></Item>");
            // Wraps one relationship body and any extra attributes into a get of all parts,
            // ordered by item number and selecting item_number.
            string Bom(string line, string attributes = "") => "<Item type='Part' action='get' select='item_number' orderBy='item_number'><Relationships>"
                + "<Item type='Part BOM' action='get'" + attributes + ">" + line + "</Item></Relationships></Item>";

            var criteria = await Get(server, Bom("<quantity>77</quantity>"));
            var noCriteria = await Get(server, Bom("<quantity>77</quantity>", " isCriteria='0'"));
            var byRelated = await Get(server, Bom("<related_id><Item type='Part'><item_number>P-2</item_number></Item></related_id>"));
            var relatedRead = await Get(server, Bom("<related_id><Item type='Part' select='name'/></related_id>"));
            var none = await Apply(server, Bom("<quantity>99</quantity>"));

            // A relationship with criteria filters its parents: only P-1 has quantity 77, and its
            // answered relationships are the matching ones. isCriteria='0' makes it a plain read,
            // so all three parts come back. A related item with criteria matches P-1 and P-3,
            // while one carrying only a select filters nothing. Quantity 99 matches nothing, which
            // answers the no-items fault.
            Assert.Equal(new[] { "P-1" }, Texts(criteria, "item_number"));
            Assert.Equal(new[] { "77" }, Texts(criteria, "Relationships/Item/quantity"));
            Assert.Equal(new[] { "P-1", "P-2", "P-3" }, Texts(noCriteria, "item_number"));
            Assert.Equal(new[] { "P-1", "P-3" }, Texts(byRelated, "item_number"));
            Assert.Equal(new[] { "P-1", "P-2", "P-3" }, Texts(relatedRead, "item_number"));
            Assert.Equal("No items of type Part found.", none.SelectSingleNode("//faultstring")?.InnerText);
        }

        [Fact]
        public async Task Get_OfAMissingId_AnswersNoItemsFound_AWhereOfTwoStatementsIsRefused_AndAClientsInListHoldsValuesOnly()
        {
            using var server = ServerWithParts();

            var missing = await Apply(server, "<Item type='Part' action='get' id='00000000000000000000000000000000'/>");
            var injected = await Apply(server, "<Item type='Part' action='get' where='1=1; DELETE FROM [innovator].[PART]'/>");
            var subSelect = await Apply(server, "<Item type='Part' action='get'><id condition='in'>(SELECT [ID] FROM [innovator].[PART])</id></Item>");

            // A get that finds nothing answers fault code 0 with the no-items text rather than an
            // empty result.
            Assert.Equal(("0", "No items of type Part found."), (missing.SelectSingleNode("//faultcode")?.InnerText, missing.SelectSingleNode("//faultstring")?.InnerText));
            // A where holding a second statement answers a fault, and an in condition given a
            // sub-select answers code 0. The final count of three shows all parts still in the
            // table afterwards.
            Assert.NotNull(injected.SelectSingleNode("//faultstring"));
            Assert.Equal("0", subSelect.SelectSingleNode("//faultcode")?.InnerText);
            Assert.Equal(3, (await Get(server, "<Item type='Part' action='get' select='id'/>")).Length);
        }

        [Fact]
        public async Task Get_LeavesOutTheItemsWhosePermissionGrantsNoneOfTheUsersIdentities()
        {
            using var server = ServerWithParts();
            // A permission only Super User holds, and a user who is one of the Administrators.
            Insert(server, "PERMISSION", ("ID", "C0000000000000000000000000000001"), ("NAME", "Super User only"), ("KEYED_NAME", "Super User only"));
            Insert(server, "ACCESS", ("ID", "C0000000000000000000000000000002"), ("SOURCE_ID", "C0000000000000000000000000000001"), ("RELATED_ID", SysIdentities.SuperUser),
                ("CAN_GET", "1"), ("CAN_DISCOVER", "1"));
            // P-400 takes the new permission, so it can be read only by a user holding the
            // identity that permission's single ACCESS row names.
            AddPart(server, "A0000000000000000000000000000004", "P-400", "Secret", "C0000000000000000000000000000001");
            Insert(server, "USER", ("ID", "D0000000000000000000000000000001"), ("LOGIN_NAME", "ana"), ("KEYED_NAME", "Ana"), ("LOGON_ENABLED", "1"), ("PERMISSION_ID", SystemPermission));
            Insert(server, "IDENTITY", ("ID", "D0000000000000000000000000000002"), ("NAME", "Ana"), ("KEYED_NAME", "Ana"), ("IS_ALIAS", "1"), ("PERMISSION_ID", SystemPermission));
            Insert(server, "ALIAS", ("ID", "D0000000000000000000000000000003"), ("SOURCE_ID", "D0000000000000000000000000000001"), ("RELATED_ID", "D0000000000000000000000000000002"));
            // The MEMBER row puts ana's alias identity under the identity the source id names; she
            // still does not hold the one the new permission grants.
            Insert(server, "MEMBER", ("ID", "D0000000000000000000000000000004"), ("SOURCE_ID", "735ABAD9FCA8F0EACF031C4FA2B3E9C5"), ("RELATED_ID", "D0000000000000000000000000000002"));

            var ana = Texts(await Get(server, "<Item type='Part' action='get' select='item_number' orderBy='item_number'/>", "ana"), "item_number");
            var admin = Texts(await Get(server, "<Item type='Part' action='get' select='item_number' orderBy='item_number'/>"), "item_number");

            Assert.Equal(new[] { "P-100", "P-200", "P-300" }, ana);
            Assert.Equal(new[] { "P-100", "P-200", "P-300", "P-400" }, admin);
        }

        [Fact]
        public async Task Get_WithLanguage_AnswersAMultilingualPropertyInTheSessionsLanguage_AndInTheLanguagesAsked()
        {
            using var server = ServerWithParts();
            // German beside English, and the part's name made multilingual, with a column per language.
            Insert(server, "LANGUAGE", ("ID", "E0000000000000000000000000000001"), ("NAME", "English"), ("CODE", "en"));
            Insert(server, "LANGUAGE", ("ID", "E0000000000000000000000000000002"), ("NAME", "Deutsch"), ("CODE", "de"));
            server.Database.ExecuteSQL("ALTER TABLE [innovator].[PART] ADD [NAME_EN] NVARCHAR(128), [NAME_DE] NVARCHAR(128)");
            server.Database.ExecuteSQL("UPDATE [innovator].[PROPERTY] SET [DATA_TYPE] = @type WHERE [NAME] = @name AND [SOURCE_ID] = @part",
                new InnovatorDBCommandParameterCollection { { "@type", InnovatorDataType.String, "ml_string" }, { "@name", InnovatorDataType.String, "name" }, { "@part", InnovatorDataType.Id, "0F6DEEDFCD199E4935060C92FE7AE12C" } });
            server.Database.ExecuteSQL("UPDATE [innovator].[PART] SET [NAME_EN] = @en, [NAME_DE] = @de WHERE [ID] = @id",
                new InnovatorDBCommandParameterCollection { { "@en", InnovatorDataType.String, "Wheel" }, { "@de", InnovatorDataType.String, "Rad" }, { "@id", InnovatorDataType.Id, Wheel } });

            // language='de' asks for German in addition to the session's own language.
            var wheel = Assert.Single(await Get(server, "<Item type='Part' action='get' id='" + Wheel + "' select='name' language='de'/>"));

            // The asked language comes back as a second name element in the I18n namespace,
            // carrying xml:lang, beside the plain name.
            var german = (XmlElement)wheel.GetElementsByTagName("name", PropertyInfo.I18nNamespace)[0];
            Assert.Equal("Wheel", wheel.SelectSingleNode("name").InnerText);
            Assert.Equal(("de", "Rad"), (german.GetAttribute("xml:lang"), german.InnerText));
        }
    }
}
