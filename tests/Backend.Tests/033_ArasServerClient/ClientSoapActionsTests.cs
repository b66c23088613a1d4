/*
 * Sends the web client's SOAP actions to a shared licensed server and checks the shape of each
 * reply. The actions cover main window info, form display and cloning, item types for the client,
 * the relationships tab bar, table and grid, the Morphae rows kept for
 * CommandBarSectionDependency, and configurable grid metadata. Send passes an action and body to
 * the server's SendSoapAsync, and Apply wraps AML for ApplyAML. AddForm creates a form with an
 * onload JavaScript method and a body holding an item_number field. Each test first adds what it
 * needs through ApplyAML, then calls the action and reads the reply with XPath.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ServerClient
{
    /// <summary>The web client's SOAP actions and its main window Method, sent to the running server.</summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ClientSoapActionsTests : IClassFixture<LicensedServer>
    {
        /// <summary>
        /// The Part ItemType's id; the assertions compare it with the ItemType returned for Part.
        /// </summary>
        private const string PartTypeId = "0F6DEEDFCD199E4935060C92FE7AE12C";
        /// <summary>
        /// The ids of the two relationship types that show up as tabs of Part in the tab bar.
        /// </summary>
        private const string PartBom = "354E52DE4AC66B940F9BEBBB8D87FD2C";
        private const string PartDocument = "75B6591CF6D8650CB06DA18DE3E96BE6";
        private readonly InnovatorServerHost _server;

        public ClientSoapActionsTests(LicensedServer server) => _server = server.Server;

        private Task<XmlDocument> Send(string action, string body) => _server.SendSoapAsync(action, body);

        private Task<XmlDocument> Apply(string aml) => Send("ApplyAML", "<AML>" + aml + "</AML>");

        /// <summary>
        /// Returns null when the node is missing, so an assertion on the text fails with a null
        /// value instead of throwing.
        /// </summary>
        private static string Text(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath)?.InnerText;

        /// <summary>
        /// The onload method is named after the form with spaces removed plus Load, so each form
        /// name gives a distinct method name. The id is read from the first Item in the reply; if
        /// the add returns none, the cast yields null and GetAttribute throws.
        /// </summary>
        private async Task<string> AddForm(string name)
        {
            var reply = await Apply("<Item type='Form' action='add'><name>" + name + "</name><Relationships>"
                + "<Item type='Form Event' action='add'><form_event>onload</form_event><related_id><Item type='Method' action='add'><name>" + name.Replace(" ", "") + "Load</name><method_type>JavaScript</method_type><method_code>return 1;</method_code></Item></related_id></Item>"
                + "<Item type='Body' action='add'><Relationships><Item type='Field' action='add'><name>item_number</name><label>Number</label></Item></Relationships></Item>"
                + "</Relationships></Item>");
            return ((XmlElement)reply.SelectSingleNode("//Result/Item")).GetAttribute("id");
        }

        [Fact]
        public async Task GetArasMainWindowInfo_AnswersEachRequestedPart_AndRefusesAnUnknownOne()
        {
            // Both a value and a default are set; the reply must give the value 30, not the
            // default 60.
            await Apply("<Item type='Variable' action='add'><name>MessageCheckInterval</name><value>30</value><default_value>60</default_value></Item>");
            // Only a default is set here, so the fallback to the default can be checked.
            await Apply("<Item type='Variable' action='add'><name>Search Count Mode</name><default_value>Approximate</default_value></Item>");
            // A form with a client method is added now so that their metadata dates fall on today.
            await AddForm("Window Form");

            // query_type lists several parts separated by commas; each part gets its own element
            // in the reply.
            var reply = await Apply("<Item type='Method' action='GetArasMainWindowInfo'><query_type>GetServerVersion, GetMessageCheckInterval, GetSearchCountMode, GetMetadataInfoDates, IsFeatureTreeExpired</query_type></Item>");
            // An unknown part name makes the whole call answer with a fault.
            var unknown = await Apply("<Item type='Method' action='GetArasMainWindowInfo'><query_type>GetNothing</query_type></Item>");

            // Any non-empty version text is accepted.
            Assert.False(string.IsNullOrEmpty(Text(reply, "//Result/GetServerVersionResult/Result")));
            Assert.Equal("30", Text(reply, "//Result/MessageCheckInterval/Result"));
            // An unset value falls back to the default.
            Assert.Equal("Approximate", Text(reply, "//Result/SearchCountMode/Result"));
            // One element a metadata kind, holding the latest change of its items: the form and its client method were just added.
            Assert.Equal(16, reply.SelectSingleNode("//Result/GetMetadataInfoDates").ChildNodes.Count);
            // Compared with the test machine's local date as yyyyMMdd.
            Assert.StartsWith(System.DateTime.Now.ToString("yyyyMMdd"), Text(reply, "//GetMetadataInfoDates/FormDates"));
            Assert.StartsWith(System.DateTime.Now.ToString("yyyyMMdd"), Text(reply, "//GetMetadataInfoDates/ClientMethodsDates"));
            // The administrator sees the feature tree, which counts as expired: no licence is held.
            Assert.Equal("True", Text(reply, "//Result/IsFeatureTreeExpiredResult/Result"));
            Assert.NotNull(unknown.SelectSingleNode("//faultstring"));
        }

        [Fact]
        public async Task GetArasMainWindowInfo_AnswersTheUsersFavoritesOfEachCategory_AsJson()
        {
            // The administrator's favorites are those its alias identity owns.
            var added = await Apply("<Item type='Favorite' action='add'><category>Item</category><owned_by_id>DEF00162B4EE45A3121CC1711EC3C692</owned_by_id></Item>");
            // A second favorite of category Search, owned by the same identity.
            await Apply("<Item type='Favorite' action='add'><category>Search</category><owned_by_id>DEF00162B4EE45A3121CC1711EC3C692</owned_by_id></Item>");

            var reply = await Apply("<Item type='Method' action='GetArasMainWindowInfo'><query_type>GetFavoriteItems, GetFavoriteItemTypes</query_type></Item>");

            // Only the Item favorite is listed, so Single also shows that the Search favorite is
            // left out; the list is a JSON array whose entries carry id and category.
            var favorite = Assert.Single(Newtonsoft.Json.Linq.JArray.Parse(Text(reply, "//Result/FavoriteItems/Result")));
            Assert.Equal(((XmlElement)added.SelectSingleNode("//Result/Item")).GetAttribute("id"), (string)favorite["id"]);
            Assert.Equal("Item", (string)favorite["category"]);
            // No favorite of the item type category exists, so the result is an empty JSON array.
            Assert.Equal("[]", Text(reply, "//Result/FavoriteItemTypes/Result"));
        }

        [Fact]
        public async Task GetFormForDisplay_AnswersTheNamedFormWithItsEventsBodyAndFields_AndGetItemTypeByFormIDItsItemType()
        {
            var formId = await AddForm("Part Form");
            // A default View links the Part ItemType to the new form, which is how
            // GetItemTypeByFormID can find Part from the form id.
            await Apply("<Item type='View' action='add'><source_id>" + PartTypeId + "</source_id><related_id>" + formId + "</related_id><type>default</type></Item>");

            // Looks up the form by name; the Part call without any criteria checks the fault text.
            var form = await Send("GetFormForDisplay", "<Item type='Form' action='get'><name>Part Form</name></Item>");
            var itemType = await Send("GetItemTypeByFormID", "<Item type='Form' id='" + formId + "'/>");
            var noCriteria = await Send("GetFormForDisplay", "<Item type='Part' action='get'/>");

            Assert.Equal(formId, ((XmlElement)form.SelectSingleNode("//Result/Item[@type='Form']")).GetAttribute("id"));
            // The onload event's method is returned with its code, nested under the Form Event's
            // related_id.
            Assert.Equal("return 1;", Text(form, "//Item[@type='Form Event'][form_event='onload']/related_id/Item/method_code"));
            Assert.Equal("Number", Text(form, "//Item[@type='Body']/Relationships/Item[@type='Field'][name='item_number']/label"));
            Assert.Equal(PartTypeId, ((XmlElement)itemType.SelectSingleNode("//Result/Item[@type='ItemType']")).GetAttribute("id"));
            Assert.Equal("Criteria is not specified", Text(noCriteria, "//faultstring"));
        }

        [Fact]
        public async Task CloneForm_CopiesTheFormUnderTheNewName_AndRefusesAMissingName()
        {
            var formId = await AddForm("Clone Source");

            // The new name comes from the newFormName attribute; the third call omits it and must
            // fault.
            var clone = await Send("CloneForm", "<Item type='Form' id='" + formId + "' newFormName='Clone Copy'/>");
            var copied = await Send("GetFormForDisplay", "<Item type='Form' action='get'><name>Clone Copy</name></Item>");
            var noName = await Send("CloneForm", "<Item type='Form' id='" + formId + "'/>");

            Assert.Equal("Clone Copy", Text(clone, "//Result/Item[@type='Form']/name"));
            // The copy is a new item, not the source under another name.
            Assert.NotEqual(formId, ((XmlElement)clone.SelectSingleNode("//Result/Item")).GetAttribute("id"));
            // The copy carries the source's body field with its label.
            Assert.Equal("Number", Text(copied, "//Item[@type='Field'][name='item_number']/label"));
            Assert.NotNull(noName.SelectSingleNode("//faultstring"));
        }

        [Fact]
        public async Task GetItemTypeForClient_AnswersTheTypeWithItsPropertiesAndRelationshipTypes()
        {
            var reply = await Send("GetItemTypeForClient", "<Item type='ItemType' action='get'><name>Part</name></Item>");

            Assert.Equal(PartTypeId, ((XmlElement)reply.SelectSingleNode("//Result/Item[@type='ItemType']")).GetAttribute("id"));
            // The reply holds the type's properties and relationship types as relationships of the
            // ItemType item.
            Assert.NotNull(reply.SelectSingleNode("//Result/Item/Relationships/Item[@type='Property'][name='item_number']"));
            Assert.NotNull(reply.SelectSingleNode("//Result/Item/Relationships/Item[@type='RelationshipType'][name='Part BOM']"));
        }

        [Fact]
        public async Task GenerateRelationshipsTabbar_LeavesOutATypeHiddenInTabView_AndMarksExclusionsBothWays()
        {
            // The tab bar is read three times: as shipped, after an Exclusion between the two
            // types, and after hiding the Document type in tab view.
            var before = await Send("GenerateRelationshipsTabbar", "<Item type='Part' id='" + PartTypeId + "'/>");
            await Apply("<Item type='Exclusion' action='add'><source_id>" + PartBom + "</source_id><related_id>" + PartDocument + "</related_id></Item>");
            var excluded = await Send("GenerateRelationshipsTabbar", "<Item type='Part' id='" + PartTypeId + "'/>");
            await Apply("<Item type='Hide In' action='add'><source_id>" + PartDocument + "</source_id><hide_in>tab view</hide_in></Item>");
            var hidden = await Send("GenerateRelationshipsTabbar", "<Item type='Part' id='" + PartTypeId + "'/>");

            // Tab order is not asserted, so the ids are sorted before comparison.
            Assert.Equal(new[] { PartBom, PartDocument }, before.SelectNodes("//tabbar/tab/@id").Cast<XmlNode>().Select(n => n.Value).OrderBy(id => id));
            // One Exclusion row from BOM to Document marks exclude_tab on both tabs, each pointing
            // to the other.
            Assert.Equal(PartDocument, excluded.SelectSingleNode("//tab[@id='" + PartBom + "']/exclusions/exclude_tab/@id")?.Value);
            Assert.Equal(PartBom, excluded.SelectSingleNode("//tab[@id='" + PartDocument + "']/exclusions/exclude_tab/@id")?.Value);
            // A Hide In row with tab view removes that tab, leaving only BOM.
            Assert.Equal(new[] { PartBom }, hidden.SelectNodes("//tabbar/tab/@id").Cast<XmlNode>().Select(n => n.Value));
        }

        [Fact]
        public async Task RelationshipsTableAndGrid_ShowTheRelationshipTypesColumnsAndRows()
        {
            // Part P-1 with one BOM row of quantity 3 to a new part P-2.
            var parent = await Apply("<Item type='Part' action='add'><item_number>P-1</item_number><Relationships><Item type='Part BOM' action='add'><quantity>3</quantity><related_id><Item type='Part' action='add'><item_number>P-2</item_number></Item></related_id></Item></Relationships></Item>");
            var parentId = ((XmlElement)parent.SelectSingleNode("//Result/Item")).GetAttribute("id");

            // The relationshiptype attribute takes the relationship type's id; the header must
            // include the quantity column.
            var table = await Send("GenerateRelationshipsTable", "<Item relationshiptype='" + PartBom + "'/>");
            // The tables element holds markup as text, so the row cell is matched within the
            // string.
            var tables = await Send("PopulateRelationshipsTables", "<table><type>Part</type><itemID>" + parentId + "</itemID><pagesize>10</pagesize><page>1</page></table>");
            // relTypeID here is given the relationship type's name, not its id.
            var grid = await Send("PopulateRelationshipsGrid", "<table><itemID>" + parentId + "</itemID><type>Part</type><relTypeID>Part BOM</relTypeID></table>");

            Assert.Contains("quantity", table.SelectNodes("//table/thead/th").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Contains("<td>P-2</td>", Text(tables, "//Result/tables"));
            Assert.Equal("3", Text(grid, "//Item[@type='Part BOM']/quantity"));
        }

        [Fact]
        public async Task CommandBarSectionDependency_KeepsItsRelatedItemTypeAmongCuiDependencysMorphae_OnAddEditAndDelete()
        {
            // The id of an item whose keyed_name is Document, as the edit assertion shows.
            const string Document = "A1644B3F07333D70E6B91A2101AC3C61";
            // Lists the keyed names of the related items of every Morphae row under the fixed
            // source id, selecting only related_id.
            async Task<string[]> Morphae() => (await Apply("<Item type='Morphae' action='get' select='related_id'><source_id>B6A2F38D0C5E4D7190E4C1A85F3D6B29</source_id></Item>"))
                .SelectNodes("//Item[@type='Morphae']/related_id/@keyed_name").Cast<XmlNode>().Select(n => n.Value).ToArray();

            // A section added with a dependency on the Part type must bring a Morphae row whose
            // related item is Part.
            var section = await Apply("<Item type='CommandBarSection' action='add'><name>Parts Bar</name><Relationships><Item type='CommandBarSectionDependency' action='add'><related_id>" + PartTypeId + "</related_id></Item></Relationships></Item>");
            var added = await Morphae();
            // The dependency's id is read back by its source, the new section, so it can be edited
            // and deleted.
            var dependency = ((XmlElement)(await Apply("<Item type='CommandBarSectionDependency' action='get' select='id'><source_id>" + ((XmlElement)section.SelectSingleNode("//Result/Item")).GetAttribute("id") + "</source_id></Item>")).SelectSingleNode("//Result/Item")).GetAttribute("id");
            // Pointing the dependency at Document must replace the Morphae row, not add a second
            // one.
            await Apply("<Item type='CommandBarSectionDependency' action='edit' id='" + dependency + "'><related_id>" + Document + "</related_id></Item>");
            var edited = await Morphae();
            await Apply("<Item type='CommandBarSectionDependency' action='delete' id='" + dependency + "'/>");

            // Exact arrays are compared, so these assertions hold only while no other Morphae rows
            // sit under that source.
            Assert.Equal(new[] { "Part" }, added);
            Assert.Equal(new[] { "Document" }, edited);
            Assert.Empty(await Morphae());
        }

        [Fact]
        public async Task GetConfigurableGridMetadata_DescribesTheGridsColumnsFromTheirProperties_AndRefusesAGridWithoutQueryOrMethod()
        {
            // A filter list property of another type, whose value has no label.
            var shades = await Apply("<Item type='Filter List' action='add'><name>Shades</name><Relationships><Item type='Filter Value' action='add'><value>R</value><filter>warm</filter><sort_order>1</sort_order></Item></Relationships></Item>");
            // Adds a shade property of data type filter list, using the Shades list, to the type
            // given by the fixed source id.
            await Apply("<Item type='Property' action='add'><source_id>BE03E55C2B844093A6A78B6BE1E482CF</source_id><name>shade</name><data_type>filter list</data_type><data_source>" + ((XmlElement)shades.SelectSingleNode("//Result/Item")).GetAttribute("id") + "</data_source></Item>");
            // The query is escaped AML. The grid has four columns in sort order: behavior on the
            // Part BOM item, which starts a nested row and has an onchangecell event; quantity,
            // hidden; nothing, a property the type lacks; and shade on a Location item. An
            // oninsertrow grid event completes the grid.
            var grid = await Apply("<Item type='Grid' action='add'><name>BOM Grid</name><query>&lt;Item type='Part BOM' action='get'/&gt;</query><Relationships>"
                + "<Item type='Grid Column' action='add'><sort_order>1</sort_order><label>Behavior</label><xpath>Item[@type='Part BOM']</xpath><property>behavior</property><datatype>default</datatype><starts_nested_row>1</starts_nested_row><width>80</width>"
                + "<Relationships><Item type='Column Event' action='add'><grid_event>onchangecell</grid_event><related_id><Item type='Method' action='add'><name>GridCellChange</name><method_type>JavaScript</method_type><method_code>return 2;</method_code></Item></related_id></Item></Relationships></Item>"
                + "<Item type='Grid Column' action='add'><sort_order>2</sort_order><label>Quantity</label><xpath>.</xpath><property>quantity</property><datatype>default</datatype><visible>0</visible><width>50</width></Item>"
                + "<Item type='Grid Column' action='add'><sort_order>3</sort_order><label>Unknown</label><xpath>.</xpath><property>nothing</property><datatype>default</datatype><width>50</width></Item>"
                + "<Item type='Grid Column' action='add'><sort_order>4</sort_order><label>Shade</label><xpath>Item[@type='Location']</xpath><property>shade</property><datatype>default</datatype><width>50</width></Item>"
                + "<Item type='Configurable Grid Event' action='add'><grid_event>oninsertrow</grid_event><related_id><Item type='Method' action='add'><name>GridInsertRow</name><method_type>JavaScript</method_type><method_code>return 3;</method_code></Item></related_id></Item>"
                + "</Relationships></Item>");
            // A grid with neither query nor method, for the refusal message.
            var empty = await Apply("<Item type='Grid' action='add'><name>Empty Grid</name></Item>");

            var reply = await Send("GetConfigurableGridMetadata", "<Item type='Grid' id='" + ((XmlElement)grid.SelectSingleNode("//Result/Item")).GetAttribute("id") + "'/>");
            var refused = await Send("GetConfigurableGridMetadata", "<Item type='Grid' id='" + ((XmlElement)empty.SelectSingleNode("//Result/Item")).GetAttribute("id") + "'/>");
            // A call with no id at all, for the criteria fault.
            var noCriteria = await Send("GetConfigurableGridMetadata", "<Item type='Form'/>");

            // Column events and grid events come back with their methods' code nested under
            // related_id.
            Assert.Equal("return 2;", Text(reply, "//Result/grid/Item/Relationships/Item[@type='Grid Column'][property='behavior']//Item[@type='Column Event']/related_id/Item/method_code"));
            Assert.Equal("return 3;", Text(reply, "//Result/grid/Item/Relationships/Item[@type='Configurable Grid Event']/related_id/Item/method_code"));
            // The columns come back in sort order: behavior, quantity, nothing, shade. Each list's
            // id is its column's index, so COMBO:0 points to list 0.
            var columns = reply.SelectNodes("//Result/xslt//table/columns/column").Cast<XmlElement>().ToList();
            // The list column offers its list's values in their order after a blank option; the raw list goes with the lists.
            Assert.Equal("COMBO:0", columns[0].GetAttribute("edit"));
            // The behavior list's values in their order, after a leading blank option.
            Assert.Equal(new[] { "", "float", "fixed", "hard_float", "hard_fixed" }, reply.SelectNodes("//Result/xslt//table/list[@id='0']/listitem/@value").Cast<XmlNode>().Select(n => n.Value));
            // The raw list has four Value rows, without the blank option added for the grid.
            Assert.Equal(4, reply.SelectNodes("//Result/lists/Item[@type='List']/Relationships/Item[@type='Value']").Count);
            // A float column sorts by number; a hidden column keeps its place with no width; a property the type lacks is not editable.
            Assert.Equal(("FIELD", "NUMERIC", "0"), (columns[1].GetAttribute("edit"), columns[1].GetAttribute("sort"), columns[1].GetAttribute("width")));
            Assert.Equal("NOEDIT", columns[2].GetAttribute("edit"));
            // A filter list's options carry their filters; a value without a label shows its value.
            Assert.Equal("<listitem value=\"\" label=\"\" /><listitem value=\"R\" label=\"R\" />", reply.SelectSingleNode("//Result/xslt//table/list[@id='3']").InnerXml);
            Assert.Equal("warm", Text(reply, "//Result/lists/Item[@type='List']/Relationships/Item[value='R']/filter"));
            // The columns element gives the float data type of the quantity property.
            Assert.Equal("float", ((XmlElement)reply.SelectSingleNode("//Result/columns/column[@name='quantity']")).GetAttribute("data_type"));
            Assert.Equal("Neither query nor method is specified for the Grid", Text(refused, "//faultstring"));
            Assert.Equal("Criteria is not specified", Text(noCriteria, "//faultstring"));
        }
    }
}
