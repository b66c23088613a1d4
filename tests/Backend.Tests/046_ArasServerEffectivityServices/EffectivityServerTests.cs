/*
 * Runs effectivity resolution end to end through ApplyAML on a server that the class fixture
 * shares across tests. The constructor seeds the configuration: a scope whose builder Method
 * declares a Color switch over Red and Blue, and two Internal Methods bound as onGet server events
 * of the document and expression item types. Each test adds documents, each with an optional
 * "Color is X" expression. It then queries either documents, with the resolution flag on an `or`
 * element, or the expressions themselves. Because every test's data stays in the shared database,
 * each test uses its own item-number prefix and filters or picks answers by it.
 */
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.EffectivityServices
{
    /// <summary>
    /// The effectivity services sent to the running server: Document's onGet event runs a Method of type
    /// Internal naming 046's class, which builds the effectivity scope with the scope's builder (a
    /// stored C# Method in the configurator's template: Color is Red or Blue) and keeps the documents whose
    /// expressions hold for the condition asked.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class EffectivityServerTests : IClassFixture<LicensedServer>
    {
        /// <summary>
        /// Item type id to which the first onGet server event is attached as SOURCE_ID.
        /// </summary>
        private const string DocumentType = "A1644B3F07333D70E6B91A2101AC3C61";
        /// <summary>
        /// Item type id to which the second onGet server event is attached.
        /// </summary>
        private const string ExpressionType = "5D380E82BE524069BAEF02873E6394D2";
        /// <summary>
        /// Serves as both ID and CONFIG_ID of the seeded EFFS_SCOPE row, and it is the
        /// effs_scope_id that every expression and criterion in these tests names.
        /// </summary>
        private const string Scope = "F4600000000000000000000000000001";
        /// <summary>
        /// Stored source of the scope's builder Method. Its first line selects the configurator
        /// method template, and BuildScope declares one Switch variable with id Color over a string
        /// enum of Red and Blue, which is what Is() refers to. The doubled quotes are
        /// verbatim-string escapes for single quotes.
        /// </summary>
        private const string ColorScopeBuilder = @"// MethodTemplateName=CSharp:Aras.Server.Core.Configurator;
public override ArrayList GetCustomKey() => new ArrayList { ScopeItem.getID() };
public override string[] GetGuidsItemDependsOn() => new string[0];
public override IEnumerable<string> GetItemTypeNamesItemDependsOn() => new string[0];
public override Scope BuildScope()
{
    var colors = new Aras.Server.Core.Configurator.Enum(DataType.String);
    colors.AddNamedConstant(new NamedConstant<string>(""Red"", ""Red""));
    colors.AddNamedConstant(new NamedConstant<string>(""Blue"", ""Blue""));
    var scope = new Scope { Id = ScopeItem.getID(), Name = ""Colors"" };
    scope.VariableList.Add(new Variable(""Color"", BehaviorType.Switch) { Id = ""Color"", Enum = colors });
    return scope;
}";

        private readonly InnovatorServerHost _server;

        /// <summary>
        /// xUnit builds a new instance for each test while the fixture's server is shared, so the
        /// configuration below is inserted only when the scope row is still absent.
        /// </summary>
        public EffectivityServerTests(LicensedServer server)
        {
            _server = server.Server;
            var parameters = new Aras.Server.Core.InnovatorDBCommandParameterCollection();
            parameters.Add("@id", Aras.Server.Core.InnovatorDataType.String, Scope);
            using var scope = _server.Database.ExecuteSelectCommand("SELECT [ID] FROM [innovator].[EFFS_SCOPE] WHERE [ID] = @id", parameters);
            if (!scope.Eof)
            {
                return;
            }

            // The administrator's configuration: the scope's builder, the onGet Methods of Document and of its
            // expressions, and the scope.
            ServerMethodTests.AddMethod(_server, "F4600000000000000000000000000002", "ColorScope", ColorScopeBuilder);
            // Internal Methods name a class as "Type,Assembly" instead of code. This one resolves
            // effectivity for gets on the item type it is bound to below.
            ServerMethodTests.AddMethod(_server, "F4600000000000000000000000000003", "effs_GetEffectiveDocuments",
                "Aras.Server.EffectivityServices.EffectivityServicesGetEffectiveExpressionControlledItems,Aras.Server.EffectivityServices", "Internal");
            // Binds the Method above to DocumentType's onGet. SORT_ORDER 1 is its place among that
            // event's handlers.
            GetItemTests.Insert(_server, "SERVER_EVENT", ("ID", "F4600000000000000000000000000004"), ("SOURCE_ID", DocumentType),
                ("RELATED_ID", "F4600000000000000000000000000003"), ("SERVER_EVENT", "onGet"), ("SORT_ORDER", "1"));
            // Handler for gets of the expression type itself, which the GetExpressions tests reach
            // with a definition criterion.
            ServerMethodTests.AddMethod(_server, "F4600000000000000000000000000005", "effs_GetEffectiveExpressions",
                "Aras.Server.EffectivityServices.EffectivityServicesGetEffectiveItems,Aras.Server.EffectivityServices", "Internal");
            GetItemTests.Insert(_server, "SERVER_EVENT", ("ID", "F4600000000000000000000000000006"), ("SOURCE_ID", ExpressionType),
                ("RELATED_ID", "F4600000000000000000000000000005"), ("SERVER_EVENT", "onGet"), ("SORT_ORDER", "1"));
            // The scope row comes last, after everything it refers to exists, because it is the
            // row the presence check looks for. BUILDER_METHOD points at the ColorScope Method by
            // id.
            GetItemTests.Insert(_server, "EFFS_SCOPE", ("ID", Scope), ("CONFIG_ID", Scope), ("NAME", "Colors"), ("BUILDER_METHOD", "F4600000000000000000000000000002"),
                ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"));
        }

        /// <summary>
        /// Escaped because the definition is carried as element text, not as child XML. For
        /// example, Is("Red") yields &amp;lt;expression&amp;gt;&amp;lt;EQ&amp;gt;… with each
        /// apostrophe turned into &amp;apos;.
        /// </summary>
        private static string Is(string color) => SecurityElement.Escape($"<expression><EQ><variable id='Color'/><named-constant id='{color}'/></EQ></expression>");

        /// <summary>
        /// Adds one Document with the given item number and, unless color is null, one expression
        /// in the scope for Color equal to color. With a null color the document has no expression
        /// at all. Any SOAP fault fails the test.
        /// </summary>
        private async Task AddDocument(string number, string color)
        {
            var expression = color == null ? "" : "<Relationships><Item type='Document Effectivity Expression' action='add'>"
                + $"<effs_scope_id>{Scope}</effs_scope_id><definition>{Is(color)}</definition></Item></Relationships>";
            var reply = await _server.SendSoapAsync("ApplyAML", $"<AML><Item type='Document' action='add'><item_number>{number}</item_number>{expression}</Item></AML>");
            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
        }

        /// <summary>
        /// Gets documents whose item number matches a LIKE pattern such as 'EFF-%', selecting only
        /// item_number. The criterion sits inside an `or` element carrying
        /// effsEnableResolutionTemporaryFlag='1', which is what makes the onGet handler resolve
        /// effectivity.
        /// </summary>
        private Task<XmlDocument> GetEffective(string numbers, string expression) => _server.SendSoapAsync("ApplyAML",
            $"<AML><Item type='Document' action='get' select='item_number' where=\"[DOCUMENT].[ITEM_NUMBER] LIKE '{numbers}'\">"
            + $"<or effsEnableResolutionTemporaryFlag='1'><Relationships><Item type='Document Effectivity Expression' action='get'>{expression}</Item></Relationships></or></Item></AML>");

        [Fact]
        public async Task GetDocuments_WithTheResolutionFlag_AnswersTheDocumentsEffectiveForTheCondition()
        {
            await AddDocument("EFF-RED", "Red");
            await AddDocument("EFF-BLUE", "Blue");
            // EFF-ANY carries no expression.
            await AddDocument("EFF-ANY", null);

            var reply = await GetEffective("EFF-%", $"<effs_scope_id>{Scope}</effs_scope_id><definition>{Is("Red")}</definition>");

            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            var documents = reply.SelectNodes("//Result/Item/item_number").Cast<XmlElement>().Select(number => number.InnerText);
            // EFF-BLUE is dropped, while EFF-ANY is answered with EFF-RED: a document without an
            // expression counts as effective for the Red condition. Sorting makes the check
            // independent of answer order.
            Assert.Equal(new[] { "EFF-ANY", "EFF-RED" }, documents.OrderBy(number => number));
        }

        [Fact]
        public async Task GetExpressions_WithADefinitionCriterion_AnswersTheExpressionsThatHoldForIt()
        {
            await AddDocument("EXP-RED", "Red");
            await AddDocument("EXP-BLUE", "Blue");

            // A get of expressions with condition='eq' on definition answers those that hold for
            // Color being Blue.
            var reply = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='Document Effectivity Expression' action='get' select='source_id'>"
                + $"<effs_scope_id>{Scope}</effs_scope_id><definition condition='eq'>{Is("Blue")}</definition></Item></AML>");

            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            var documents = reply.SelectNodes("//Result/Item/source_id/@keyed_name").Cast<XmlAttribute>().Select(document => document.Value);
            // source_id's keyed_name is the owning document's item number. Only EXP- entries are
            // compared, because expressions added by the other tests are answered too.
            Assert.Equal(new[] { "EXP-BLUE" }, documents.Where(number => number.StartsWith("EXP-")));
        }

        [Fact]
        public async Task GetExpressions_WithoutASelect_AnswerTheirOtherPropertiesToo()
        {
            await AddDocument("SEL-BLUE", "Blue");

            var reply = await _server.SendSoapAsync("ApplyAML", "<AML><Item type='Document Effectivity Expression' action='get'>"
                + $"<effs_scope_id>{Scope}</effs_scope_id><definition condition='eq'>{Is("Blue")}</definition></Item></AML>");

            Assert.Null(reply.SelectSingleNode("//faultstring")?.InnerText);
            // Single fails unless exactly one answered expression belongs to SEL-BLUE. With no
            // select given, its effs_scope_id comes back as well.
            var expression = reply.SelectNodes("//Result/Item").Cast<XmlElement>().Single(item => item.SelectSingleNode("source_id/@keyed_name")?.Value == "SEL-BLUE");
            Assert.Equal(Scope, expression.SelectSingleNode("effs_scope_id")?.InnerText);
        }

        [Fact]
        public async Task GetDocuments_RefuseAnotherConditionThanEquality_AndAnswerNoItemsWhenNoneHolds()
        {
            await AddDocument("NONE-BLUE", "Blue");

            // Replacing EQ with GE turns the term into a greater-or-equal comparison.
            var greater = await GetEffective("NONE-%", $"<effs_scope_id>{Scope}</effs_scope_id><definition>{Is("Red").Replace("EQ", "GE")}</definition>");
            var none = await GetEffective("NONE-%", $"<effs_scope_id>{Scope}</effs_scope_id><definition>{Is("Red")}</definition>");

            Assert.Contains("GreaterOrEqual term operator isn't supported", greater.SelectSingleNode("//faultstring")?.InnerText);
            // Asking for Red, where the only NONE- document is Blue, answers an empty result as a
            // fault rather than as an empty Result.
            Assert.Contains("No items of type 'Document' found", none.SelectSingleNode("//faultstring")?.InnerText);
        }
    }
}
