/*
 * Exercises the server's Metadata, Notifications, License and Licensing HTTP routes against one
 * LicensedServer fixture that serves every test of the class. Data is seeded through Apply as
 * ApplyAML SOAP calls. GET routes go through Get, which demands a 200 and parses the body as XML.
 * POST routes call SendAsync directly, so each test asserts the status itself and then parses the
 * body with Xml. Assertions are XPath lookups into the parsed replies.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ArasServer;

/// <summary>The server's metadata, notifications, reports and licensing routes, as the web client sends them.</summary>
[Collection(nameof(InnovatorServerHost))]
public class ServerRoutesTests : IClassFixture<LicensedServer>
{
    private const string PartTypeId = "0F6DEEDFCD199E4935060C92FE7AE12C";
    private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";
    private const string AdminId = "D68C7DF86C60B72BC4B739644881A3B6";
    /// <summary>
    /// xUnit builds the fixture once and injects it into each test instance; the Collection
    /// attribute keeps this class from running in parallel with other classes of the same
    /// collection.
    /// </summary>
    private readonly LicensedServer _server;

    public ServerRoutesTests(LicensedServer server) => _server = server;

    /// <summary>
    /// LoadXml throws on a body that is not well-formed XML, so a non-XML reply fails the test here
    /// rather than at an assertion.
    /// </summary>
    private static XmlDocument Xml(string body)
    {
        var document = new XmlDocument();
        document.LoadXml(body);
        return document;
    }

    /// <summary>
    /// The fragment is wrapped in an AML root so one call can carry several items; the SOAP reply
    /// comes back whole so callers can read the Result item or a faultstring.
    /// </summary>
    private Task<XmlDocument> Apply(string aml) => _server.Server.SendSoapAsync("ApplyAML", "<AML>" + aml + "</AML>");

    /// <summary>
    /// The status is checked before parsing, so a failed route is reported as a wrong status, not
    /// as a parse error.
    /// </summary>
    private async Task<XmlDocument> Get(string path)
    {
        var (status, body) = await _server.SendAsync(HttpMethod.Get, path);
        Assert.Equal(200, status);
        return Xml(body);
    }

    [Fact]
    public async Task Metadata_GetItemType_AnswersTheTypeByNameOrId_AndPostAggregatesTheIdsSent()
    {
        var byName = await Get("/Metadata.asmx/GetItemType?name=Part");
        // The POST form sends a JSON array of ItemType ids; its status is checked at the assertion
        // below because SendAsync does not check it.
        var (status, body) = await _server.SendAsync(HttpMethod.Post, "/Metadata.asmx/GetItemType", "[\"" + PartTypeId + "\"]", "application/json");

        Assert.Equal(PartTypeId, byName.SelectSingleNode("//Result/Item[@type='ItemType']/@id")?.Value);
        // The reply must carry the type's Property relationships, checked here through the one
        // named item_number.
        Assert.NotNull(byName.SelectSingleNode("//Result/Item/Relationships/Item[@type='Property'][name='item_number']"));
        Assert.Equal(200, status);
        Assert.Equal("Part", Xml(body).SelectSingleNode("//Item[@type='ItemType'][@id='" + PartTypeId + "']/name")?.InnerText);
    }

    [Fact]
    public async Task Metadata_GetRelationshipTypeAndList_AnswerThemWithTheirRelatedItems()
    {
        // A fixed id lets GetList be queried by id without reading the id back from the reply.
        await Apply("<Item type='List' action='add' id='C0000000000000000000000000000002'><name>Colours</name><Relationships><Item type='Value' action='add'><value>r</value><label>Red</label></Item></Relationships></Item>");

        var relationshipType = await Get("/Metadata.asmx/GetRelationshipType?name=Part%20BOM");
        var list = await Get("/Metadata.asmx/GetList?id=C0000000000000000000000000000002&valType=value");

        Assert.Equal("Part", relationshipType.SelectSingleNode("//Result/Item[@type='RelationshipType'][name='Part BOM']/related_id/Item[@type='ItemType']/name")?.InnerText);
        Assert.Equal("Red", list.SelectSingleNode("//Result/Item[@type='List']/Relationships/Item[@type='Value'][value='r']/label")?.InnerText);
    }

    [Fact]
    public async Task Metadata_ConfigurableUiAndWindowsSectionControls_RunTheirServerMethods()
    {
        await Apply("<Item type='CommandBarItem' action='add'><name>my.button</name></Item>");
        await Apply("<Item type='cui_Control' action='add'><name>my.control</name></Item>");

        var single = await Get("/Metadata.asmx/GetConfigurableUi?item_type_id=" + PartTypeId + "&location_name=ItemView");
        // The aggregated reply groups the buttons under a CommandBarItems item tagged with the
        // item_type_id it answers for, as the XPath below expects.
        var (status, aggregated) = await _server.SendAsync(HttpMethod.Post, "/Metadata.asmx/GetConfigurableUi?location_name=ItemView", "[\"" + PartTypeId + "\"]", "application/json");
        var controls = await Get("/Metadata.asmx/GetWindowsSectionControls");

        Assert.NotNull(single.SelectSingleNode("//Result/Item[@type='CommandBarItem'][name='my.button']"));
        Assert.Equal(200, status);
        Assert.NotNull(Xml(aggregated).SelectSingleNode("//Item[@type='CommandBarItems'][@item_type_id='" + PartTypeId + "']//Item[@type='CommandBarItem'][name='my.button']"));
        Assert.NotNull(controls.SelectSingleNode("//Result/Item[@type='cui_Control'][name='my.control']"));
    }

    [Fact]
    public async Task Metadata_PresentationConfigurationAndCuiCommands_AnswerTheConfigurationsSectionsAndTheirCommands()
    {
        // Template arguments: {0} the Location name, {1} the CuiCommand name, {2} extra XML placed
        // before related_id, empty for the global command and a command_alias for the Part one.
        const string command = "<Item type='PresentationCommand' action='add'><location><Item type='Location' action='add'><name>{0}</name></Item></location>{2}"
            + "<related_id><Item type='CuiCommand' action='add'><name>{1}</name></Item></related_id></Item>";
        var global = await Apply("<Item type='PresentationConfiguration' action='add'><name>Global</name><Relationships>" + string.Format(command, "MainMenu", "cmd.global", "")
            + "<Item type='PresentationCommandBarSection' action='add'><related_id><Item type='CommandBarSection' action='add'><name>my.section</name></Item></related_id></Item></Relationships></Item>");
        // The id is the one the server returns for the added configuration; the cast throws if the
        // reply has no Result item.
        var globalId = ((XmlElement)global.SelectSingleNode("//Result/Item")).GetAttribute("id");
        // Registering the configuration as global for the js client is what makes GetCuiCommands
        // include its commands.
        await Apply("<Item type='GlobalPresentationConfig' action='add'><client>js</client><presentation_id>" + globalId + "</presentation_id></Item>");
        // Read before the Part configuration is added, so this reply holds only the global
        // command.
        var (_, globalOnly) = await _server.SendAsync(HttpMethod.Get, "/Metadata.asmx/GetCuiCommands");
        // source_id ties this configuration to the Part ItemType, so its command is answered with
        // itemtype Part.
        await Apply("<Item type='ITPresentationConfiguration' action='add'><source_id>" + PartTypeId + "</source_id><client>js</client><related_id><Item type='PresentationConfiguration' action='add'><name>Part</name><Relationships>"
            + string.Format(command, "ItemView", "cmd.part", "<command_alias><Item type='CommandAlias' action='add'><name>cmd.alias</name></Item></command_alias>") + "</Relationships></Item></related_id></Item>");

        var configuration = await Get("/Metadata.asmx/GetPresentationConfiguration?id=" + globalId);
        var (status, commands) = await _server.SendAsync(HttpMethod.Get, "/Metadata.asmx/GetCuiCommands");

        // With no item type's configuration yet, the global commands alone.
        Assert.Equal("MainMenu", Xml(globalOnly).SelectSingleNode("//Result/Item[@type='CuiCommand'][name='cmd.global']/location")?.InnerText);
        Assert.Equal("my.section", configuration.SelectSingleNode("//Result/Item[@type='PresentationConfiguration']/Relationships/Item[@type='PresentationCommandBarSection']/related_id/@keyed_name")?.Value);
        Assert.Equal(200, status);
        var answered = Xml(commands);
        // Each command once, with its location and alias; a type's command also names its item type.
        Assert.Equal("MainMenu", answered.SelectSingleNode("//Result/Item[@type='CuiCommand'][name='cmd.global']/location")?.InnerText);
        // A global command carries no itemtype element at all.
        Assert.Null(answered.SelectSingleNode("//Result/Item[name='cmd.global']/itemtype"));
        Assert.Equal("cmd.alias", answered.SelectSingleNode("//Result/Item[name='cmd.part']/command_alias")?.InnerText);
        Assert.Equal("Part", answered.SelectSingleNode("//Result/Item[name='cmd.part']/itemtype")?.InnerText);
        // Exactly two items, cmd.global and cmd.part, so a command is never answered twice.
        Assert.Equal(2, answered.SelectNodes("//Result/Item").Count);
    }

    [Fact]
    public async Task Metadata_ClientMethods_AnswerTheJavaScriptMethodsWithTheirCode()
    {
        await Apply("<Item type='Method' action='add' id='C0000000000000000000000000000001'><name>my_ClientMethod</name><method_type>JavaScript</method_type><method_code>return 1;</method_code></Item>");

        var one = await Get("/Metadata.asmx/GetClientMethod?id=C0000000000000000000000000000001");
        var all = await Get("/Metadata.asmx/GetAllClientMethods");

        Assert.Equal("return 1;", one.SelectSingleNode("//Result/Item[@type='Method'][name='my_ClientMethod']/method_code")?.InnerText);
        Assert.NotNull(all.SelectSingleNode("//Result/Item[@id='C0000000000000000000000000000001']"));
        // Internal methods must be left out of GetAllClientMethods.
        Assert.Null(all.SelectSingleNode("//Result/Item[method_type='Internal']"));
    }

    [Fact]
    public async Task Metadata_GetAllXClassificationTrees_AnswersEachItemWithItsOwnTypeId()
    {
        var added = await Apply("<Item type='xClassificationTree' action='add'><name>Sizes</name><Relationships><Item type='xClass' action='add'><name>Large</name><Relationships>"
            + "<Item type='xClass_xPropertyDefinition' action='add'><related_id><Item type='xPropertyDefinition' action='add'><name>xp-length</name><data_type>string</data_type></Item></related_id></Item>"
            + "</Relationships></Item></Relationships></Item>");

        var trees = await Get("/Metadata.asmx/GetAllXClassificationTrees");

        // A null faultstring means the nested add of tree, class, relationship and property
        // definition succeeded.
        Assert.Null(added.SelectSingleNode("//faultstring")?.InnerText);
        var xClass = trees.SelectSingleNode("//Item[@type='xClassificationTree'][name='Sizes']/Relationships/Item[@type='xClass']");
        // Each level is checked for its own typeId attribute; if the xClass is not found this
        // assertion fails first, before xClass is dereferenced below.
        Assert.Equal("903F54E4E13D41528A561CD01BAF31F6", xClass?.Attributes["typeId"]?.Value);
        Assert.Equal("530CECDD66045388585563E5BFCF59A2", xClass.SelectSingleNode("Relationships/Item[@type='xClass_xPropertyDefinition']/@typeId")?.Value);
        Assert.Equal("D8ABB7FA44534D19A638297CDA0DD323", xClass.SelectSingleNode("Relationships/Item/related_id/Item[@type='xPropertyDefinition'][name='xp-length']/@typeId")?.Value);
    }

    [Fact]
    public async Task Notifications_AnswerTheMessagesOfTheUsersIdentitiesNotExpiredAtTheDateSent()
    {
        // Expiration dates lie on either side of the 2024 DateTime sent in the request, so only
        // Live counts as not expired.
        await Apply("<Item type='Message' action='add'><target>" + World + "</target><expiration_date>2030-01-01T00:00:00</expiration_date><title>Live</title></Item>");
        await Apply("<Item type='Message' action='add'><target>" + World + "</target><expiration_date>2020-01-01T00:00:00</expiration_date><title>Expired</title></Item>");
        const string request = "<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><GetNotifications><Parameters><CurrentUserID>" + AdminId
            + "</CurrentUserID><DateTime>2024-01-01T00:00:00</DateTime></Parameters></GetNotifications></SOAP-ENV:Body></SOAP-ENV:Envelope>";

        // The SOAP action travels as a header, separately from the GetNotifications element in the
        // envelope body.
        var (status, body) = await _server.SendAsync(HttpMethod.Post, "/Notifications.aspx", request, soapAction: "GetNotifications");
        // The same envelope with the action in lower case is refused with a fault, so the action
        // name is matched with its case.
        var (_, otherAction) = await _server.SendAsync(HttpMethod.Post, "/Notifications.aspx", request, soapAction: "getnotifications");

        Assert.Equal(200, status);
        Assert.NotNull(Xml(body).SelectSingleNode("//Result/Item[@type='Message'][title='Live']"));
        Assert.Null(Xml(body).SelectSingleNode("//Result/Item[@type='Message'][title='Expired']"));
        Assert.Equal("The SOAP action getnotifications is not supported.", Xml(otherAction).SelectSingleNode("//faultstring")?.InnerText);
    }

    [Fact]
    public async Task LicenseAndLicensing_AnswerTheLicenceServicesRefusal()
    {
        var license = await Get("/License.aspx");
        // A POST with no body; its status and raw text are kept because the reply is not parsed as
        // XML.
        var (status, serverInfo) = await _server.SendAsync(HttpMethod.Post, "/Licensing.asmx/GetServerInfo");

        Assert.Equal("The feature 'Aras.Framework' is not licensed.", license.SelectSingleNode("//faultstring")?.InnerText);
        // Unlike License.aspx, which answers a SOAP fault, this route answers 500 with text
        // starting with the exception's type name.
        Assert.Equal(500, status);
        Assert.StartsWith("Aras.Server.Core.InnovatorServerException", serverInfo);
    }
}
