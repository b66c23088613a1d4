/*
 * Unit tests that construct the two effectivity OnGet handlers directly and call Main. Interface
 * dependencies are DispatchProxy fakes that answer only the members each test wires up. The scope
 * lookup is real, reading a TestDatabase row S1, while the resolver fake always answers an
 * in-memory scope with variable V over RED and BLUE. BaseGet stands in for the server's own get
 * and hands the handler a canned SOAP result. Tests then read the filtered items from outDom or
 * expect the handler to throw.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using Aras.IOM;
using Aras.Server.Configurator;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Configurator;
using Aras.Server.EffectivityServices;
using Backend.Tests.Support;
using Xunit;
using Enum = Aras.Server.Core.Configurator.Enum;

namespace Backend.Tests.EffectivityServices
{
    /// <summary>
    /// Each test gets a fresh TestDatabase holding one EFFS_SCOPE row, disposed through Dispose.
    /// </summary>
    public sealed class EffectivityServicesTests : IDisposable
    {
        private const string RelType = "Part Effectivity Expression";
        private readonly TestDatabase _db = new TestDatabase();
        /// <summary>
        /// The scope that the fake resolver answers for every build. A test may add rules to it
        /// before calling Run.
        /// </summary>
        private readonly Scope _scope = new Scope { Id = "S1", Name = "colors" };
        /// <summary>
        /// Items handed to the fake BuildScope, in call order. An empty list means resolution never
        /// built a scope.
        /// </summary>
        private readonly List<Item> _builtScopes = new List<Item>();

        public EffectivityServicesTests()
        {
            // The only row ScopeCache reads. Its builder id M1 is answered by Methods() as a
            // method info named M1.
            _db.ExecuteSQL("INSERT INTO innovator.EFFS_SCOPE (ID, NAME, BUILDER_METHOD) VALUES ('S1', 'colors', 'M1')");
            // Eq's terms refer to variable id V and to constant ids RED and BLUE.
            var color = new Variable("Color") { Id = "V", Enum = new Enum(DataType.String) };
            color.Enum.AddNamedConstant(new NamedConstant<string>("RED", "Red"));
            color.Enum.AddNamedConstant(new NamedConstant<string>("BLUE", "Blue"));
            _scope.VariableList.Add(color);
        }

        public void Dispose() => _db.Dispose();

        [Fact]
        public void TheRequestSchemaRefusesABadResolutionRequest()
        {
            // Without effs_scope_id in the criterion, schema validation throws, and the message
            // names the missing element.
            var request = Request(Eq("RED")).OuterXml.Replace("<effs_scope_id>S1</effs_scope_id>", "");
            var error = Assert.Throws<XmlSchemaValidationException>(() => Run(Xml(request), Result()));
            Assert.Contains("effs_scope_id", error.Message);

            // Moving the criterion onto Part BOM, a type the relationship fake also lists, is
            // refused by validation as well.
            request = Request(Eq("RED")).OuterXml.Replace(RelType, "Part BOM");
            Assert.Throws<XmlSchemaValidationException>(() => Run(Xml(request), Result()));
        }

        [Fact]
        public void ARequestWithoutTheResolutionFlagIsAPlainGet()
        {
            // With the flag at 0 the base result comes back as it is: P2 stays even though its
            // BLUE expression fails RED, and no scope is built.
            var request = Xml(Request(Eq("RED")).OuterXml.Replace("effsEnableResolutionTemporaryFlag=\"1\"", "effsEnableResolutionTemporaryFlag=\"0\""));
            var outDom = Run(request, Result(Part("P2", Eq("BLUE"))));

            Assert.Equal(new[] { "P2" }, Ids(outDom));
            Assert.Empty(_builtScopes);
        }

        [Fact]
        public void ChildrenOfAnUnresolvedParentAreDroppedWithIt()
        {
            var request = Request(Eq("RED"));
            ((XmlElement)request.SelectSingleNode("//Item")).SetAttribute("repeatProp", "related_id");
            // B2 hangs under B1 (its source is B1's related item); B3 under B2.
            var outDom = Run(request, Result(
                Bom("B1", "ROOT", "X1", Eq("BLUE")),
                Bom("B2", "X1", "X2", Eq("RED")),
                Bom("B4", "ROOT", "X4", Eq("RED")),
                Bom("B5", "X4", "X5", Eq("RED"))));

            // B1 fails RED, so B2 is dropped with it even though its own expression holds. B4 and
            // B5 both hold and stay together.
            Assert.Equal(new[] { "B4", "B5" }, Ids(outDom));
        }

        [Fact]
        public void CircularStructuresAreRefused()
        {
            // B1 goes from X2 to X1 and B2 from X1 to X2, so each row's source is the other's
            // related item. Both hold for RED, so the throw comes from the cycle alone.
            var request = Request(Eq("RED"));
            ((XmlElement)request.SelectSingleNode("//Item")).SetAttribute("repeatProp", "related_id");

            Assert.Throws<InnovatorServerException>(() => Run(request, Result(Bom("B1", "X2", "X1", Eq("RED")), Bom("B2", "X1", "X2", Eq("RED")))));
        }

        [Fact]
        public void ScopesWithRulesAreRefused()
        {
            // The rule agrees with the RED condition asked, yet the presence of any rule makes
            // resolution throw.
            _scope.RuleList.Add(new Rule { Definition = new ExpressionTerm(TermOperator.Equal, new TermOperandVariable("V"), new TermOperandNamedConstant("RED")) });
            Assert.Throws<NotSupportedException>(() => Run(Request(Eq("RED")), Result(Part("P1", Eq("RED")))));
        }

        [Fact]
        public void GetEffectiveItemsRefusesOtherConditionsAndTypesThatAreNoExpressionSource()
        {
            // A 'like' condition on definition throws ArgumentException.
            var request = $"<AML><Item type='{RelType}' action='get'><effs_scope_id>S1</effs_scope_id><definition condition='like'>{XmlEscape(Eq("BLUE"))}</definition></Item></AML>";
            Assert.Throws<ArgumentException>(() => RunGetEffectiveItems(Xml(request), Result()));

            // Without a condition but asking for Part, whose id PART is not among the expression
            // type's morphae [PEE], the handler throws NotSupportedException.
            request = request.Replace(RelType, "Part").Replace(" condition='like'", "");
            Assert.Throws<NotSupportedException>(() => RunGetEffectiveItems(Xml(request), Result()));
        }

        /// <summary>
        /// For item type id PART the relationship fake lists the expression type (relationship id
        /// PEE) and Part BOM, and it lists nothing for other ids. Any other member called on a fake
        /// throws NotSupportedException naming it.
        /// </summary>
        private XmlDocument Run(XmlDocument request, string baseResult)
        {
            var method = new EffectivityServicesGetEffectiveExpressionControlledItems(
                Fake.Of<ICacheRelationshipType>(("GetRelTypesList", a => (string)a[0] == "PART"
                    ? new List<RelationshipTypeInfo> { new RelationshipTypeInfo { Id = "RT1", Name = RelType, RelationshipId = "PEE" }, new RelationshipTypeInfo { Id = "RT2", Name = "Part BOM", RelationshipId = "BOM" } }
                    : new List<RelationshipTypeInfo>())),
                new ConfiguratorServicesInternal(Fake.Of<IScopeResolverModule>()),
                Fake.Of<IErrorLookup>(), ScopeCache(), ItemTypes(), Methods(), ScopeResolver(), Fake.Of<IServerConnection>());
            var outDom = new XmlDocument();
            // BaseGetItem loads the canned result into outDom, and the handler leaves its answer
            // in the same document.
            method.Main(request, outDom, new BaseGet(baseResult));
            return outDom;
        }

        /// <summary>
        /// Same wiring for the expression handler, which takes an IGetItem fake with no members
        /// instead of the relationship cache.
        /// </summary>
        private XmlDocument RunGetEffectiveItems(XmlDocument request, string baseResult)
        {
            var method = new EffectivityServicesGetEffectiveItems(new ConfiguratorServicesInternal(Fake.Of<IScopeResolverModule>()),
                Fake.Of<IErrorLookup>(), Fake.Of<IGetItem>(), ScopeCache(), ItemTypes(), Methods(), ScopeResolver(), Fake.Of<IServerConnection>());
            var outDom = new XmlDocument();
            method.Main(request, outDom, new BaseGet(baseResult));
            return outDom;
        }

        /// <summary>The real scope lookup, reading effs_scope from the database through a pass-through cache.</summary>
        private ICacheEffectivityServices ScopeCache() => new CacheEffectivityServices(
            Fake.Of<ICache>(("CacheDriver", a => ((Delegate)a[1]).DynamicInvoke(a[0]))),
            Fake.Of<IDatabase>(("get_InnDatabase", a => _db)));

        /// <summary>
        /// The name lookup knows only Part→PART and the expression type→PEE. A GetItemType call by
        /// name (CriteriaType.Name first) answers the effs_expression type with morphae [PEE]. A
        /// call by id answers Part for PART and the expression type for any other id.
        /// </summary>
        private static ICacheItemType ItemTypes() => Fake.Of<ICacheItemType>(
            ("GetItemTypeId", a => (string)a[0] == "Part" ? "PART" : (string)a[0] == RelType ? "PEE" : null),
            ("GetItemType", a => a[0] is CriteriaType.Name
                ? new ItemTypeInfo { Id = "EFFS", Name = "effs_expression", MorphaeRelatedIds = new[] { "PEE" } }
                : new ItemTypeInfo { Id = (string)a[1], Name = (string)a[1] == "PART" ? "Part" : RelType }));

        /// <summary>
        /// Answers any method id with a method info whose id and name are both that id.
        /// </summary>
        private static ICacheMethod Methods() => Fake.Of<ICacheMethod>(("GetMethodInfo", a => new CacheMethodInfo { Id = (string)a[0], Name = (string)a[0] }));

        /// <summary>
        /// Records the scope item of each build, then answers the shared _scope, so rules a test
        /// added are seen by the handler.
        /// </summary>
        private IScopeResolverModule ScopeResolver() => Fake.Of<IScopeResolverModule>(("BuildScope", a =>
        {
            _builtScopes.Add((Item)a[0]);
            return _scope;
        }));

        /// <summary>
        /// Unescaped definition of V equal to a constant. Request and Part escape it where they
        /// embed it as text.
        /// </summary>
        private static string Eq(string constant) => $"<expression><EQ><variable id='V'/><named-constant id='{constant}'/></EQ></expression>";

        private static string XmlEscape(string text) => System.Security.SecurityElement.Escape(text);

        /// <summary>
        /// A Part get with one expression criterion in scope S1, inside an `or` whose resolution
        /// flag is 1. Tests edit its text or attributes to make their variants.
        /// </summary>
        private static XmlDocument Request(string definition) => Xml(
            "<AML><Item type='Part' action='get'><or effsEnableResolutionTemporaryFlag='1'><Relationships>"
            + $"<Item type='{RelType}' action='get'><effs_scope_id>S1</effs_scope_id><definition>{XmlEscape(definition)}</definition></Item>"
            + "</Relationships></or></Item></AML>");

        /// <summary>
        /// A canned Part with one expression relationship, whose id is the part's id followed by E.
        /// </summary>
        private static string Part(string id, string definition) =>
            $"<Item type='Part' id='{id}'><id>{id}</id><Relationships><Item type='{RelType}' id='{id}E'><definition>{XmlEscape(definition)}</definition></Item></Relationships></Item>";

        /// <summary>
        /// Inserts source_id and related_id before Relationships. The structure tests chain rows
        /// through these two values.
        /// </summary>
        private static string Bom(string id, string sourceId, string relatedId, string definition) =>
            Part(id, definition).Replace("<Relationships>", $"<source_id>{sourceId}</source_id><related_id>{relatedId}</related_id><Relationships>");

        /// <summary>
        /// The envelope shape that BaseGetItem loads, with the items directly under Result.
        /// </summary>
        private static string Result(params string[] items) =>
            $"<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><Result>{string.Concat(items)}</Result></SOAP-ENV:Body></SOAP-ENV:Envelope>";

        private static XmlDocument Xml(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// Only items directly under Result count, not the expression relationships nested inside
        /// them, and they keep document order.
        /// </summary>
        private static string[] Ids(XmlDocument outDom) =>
            outDom.SelectNodes("//Result/Item").Cast<XmlElement>().Select(item => item.GetAttribute("id")).ToArray();

        /// <summary>The server's get that the OnGet event replaces: it answers the given items.</summary>
        private sealed class BaseGet : OnGetEventArgs
        {
            private readonly string _result;

            public BaseGet(string result) => _result = result;

            /// <summary>
            /// LoadXml replaces whatever outDom held before with the canned XML.
            /// </summary>
            public override void BaseGetItem(XmlDocument outDom) => outDom.LoadXml(_result);
        }

        /// <summary>An interface whose named members answer through the given functions.</summary>
        private class Fake : DispatchProxy
        {
            /// <summary>
            /// Filled once by Of, right after Create. Keys are member names, so a property getter
            /// appears as get_Name, as in get_InnDatabase.
            /// </summary>
            private Dictionary<string, Func<object[], object>> _members;

            /// <summary>
            /// Dispatches on the member name alone, so overloads share one function, and it passes
            /// the arguments through unchanged.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                _members.TryGetValue(targetMethod.Name, out var member) ? member(args) : throw new NotSupportedException(targetMethod.Name);

            public static T Of<T>(params (string Name, Func<object[], object> Member)[] members)
            {
                // Create returns the proxy typed as T. The cast through object reaches its Fake
                // instance to attach the member table, and a name given twice makes ToDictionary
                // throw.
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._members = members.ToDictionary(m => m.Name, m => m.Member);
                return proxy;
            }
        }
    }
}
