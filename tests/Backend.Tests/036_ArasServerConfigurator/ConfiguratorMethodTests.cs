/*
 * Stores two methods: a C# method that builds a configurator scope, and an Internal method that
 * names a server class. It then calls the Internal method through ApplyMethod, with a target scope
 * that names the builder. The reply lists each variable value once with an order number and gives
 * the combinations by those numbers; the test maps them back to text.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Backend.Tests.Support;
using Xunit;
using static Backend.Tests.ArasServerCore.GetItemTests;

namespace Backend.Tests.Configurator
{
    /// <summary>
    /// The configurator's server methods (Methods of type Internal naming their classes), run by
    /// ApplyMethod on the server as its own Program composes it, on a scope that a stored scope
    /// builder (a C# Method in the template that 036 names) builds: Color is Red or Blue, Size is S
    /// or L, and Red needs L.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public class ConfiguratorMethodTests
    {
        /// <summary>
        /// Method code whose first line names its template. The overrides key the built scope on
        /// the scope item's id and declare no dependencies, and BuildScope returns the same Car
        /// scope that ScopeSolverTests builds.
        /// </summary>
        private const string CarScopeBuilder = @"// MethodTemplateName=CSharp:Aras.Server.Core.Configurator;
public override ArrayList GetCustomKey() => new ArrayList { ScopeItem.getID() };
public override string[] GetGuidsItemDependsOn() => new string[0];
public override IEnumerable<string> GetItemTypeNamesItemDependsOn() => new string[0];
private static Variable NewVariable(string id, params string[] values)
{
    var valueList = new Aras.Server.Core.Configurator.Enum(DataType.String);
    foreach (var value in values) valueList.AddNamedConstant(new NamedConstant<string>(value, value));
    return new Variable(id, BehaviorType.Switch) { Id = id, Enum = valueList };
}
private static ExpressionTerm Is(string variableId, string value) =>
    new ExpressionTerm(TermOperator.Equal, new TermOperandVariable(variableId), new TermOperandNamedConstant(value));
public override Scope BuildScope()
{
    var scope = new Scope { Id = ScopeItem.getID(), Name = ""Car"" };
    scope.VariableList.Add(NewVariable(""Color"", ""Red"", ""Blue""));
    scope.VariableList.Add(NewVariable(""Size"", ""S"", ""L""));
    var implication = new ExpressionLogical(ExpressionType.Implication) { InnerExpressions = { Is(""Color"", ""Red""), Is(""Size"", ""L"") } };
    scope.RuleList.Add(new Rule { Id = ""r1"", Name = ""RedIsLarge"", Definition = new ExpressionLogical(ExpressionType.Conjunction) { InnerExpressions = { implication } } });
    return scope;
}";

        /// <summary>
        /// Writes a current, first-generation METHOD row straight into the table, with the given
        /// type and code.
        /// </summary>
        private static void AddMethod(InnovatorServerHost server, string id, string name, string type, string code) =>
            Insert(server, "METHOD", ("ID", id), ("CONFIG_ID", id), ("NAME", name), ("KEYED_NAME", name), ("METHOD_TYPE", type), ("METHOD_CODE", code),
                ("EXECUTION_ALLOWED_TO", "A73B655731924CD0B027E4F4D5FCC0A9"), ("IS_CURRENT", "1"), ("GENERATION", "1"));

        [Fact]
        public async Task GetValidCombinations_AnswersTheCombinationsTheScopesRulesAllow()
        {
            using var server = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);
            AddMethod(server, "F0000000000000000000000000000001", "CarScope", "C#", CarScopeBuilder);
            // For an Internal method the code is the class name and the assembly name, separated
            // by a comma.
            AddMethod(server, "F0000000000000000000000000000002", "cfg_GetValidCombinations", "Internal", "Aras.Server.Configurator.CfgGetValidCombinations,Aras.Server.Configurator");

            // The targetScope item's action names the builder method, and its id, S1, is the scope
            // item whose id the builder uses.
            var reply = await server.SendSoapAsync("ApplyMethod",
                "<Item type='Method' action='cfg_GetValidCombinations' responseFormat='XML'><targetScope><Item type='Part' id='S1' action='CarScope'/></targetScope></Item>");

            // Value texts keyed by their order attribute, which each combination's value elements
            // refer to.
            var values = reply.SelectNodes("//values/value").Cast<XmlElement>().ToDictionary(v => v.GetAttribute("order"), v => v.InnerText);
            var combinations = reply.SelectNodes("//combinations/combination").Cast<XmlElement>()
                .Select(c => string.Join(",", c.SelectNodes("value").Cast<XmlElement>().Select(v => values[v.InnerText])));
            // Four combinations, minus Red with S which the rule forbids, leave three; sorting
            // makes the check independent of reply order.
            Assert.Equal(new[] { "Blue,L", "Blue,S", "Red,L" }, combinations.OrderBy(c => c));
        }
    }
}
