using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.IOME.ConflictDetection;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.ConflictDetection;
using Aras.Server.ConflictDetection.DependencyInjection;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation.Compilers;
using Autofac;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ConflictDetection
{
    public class ConflictDetectionTests : IDisposable
    {
        /// <summary>What a stored rule method compiles to: asks the server whether the item is current.</summary>
        public sealed class NotLatestRule : LocalConflictDetectionRule
        {
            public NotLatestRule(IServerConnection connection, string name) : base(connection, name) { }

            public override string Check(Item item)
            {
                Item stored = new Innovator(Connection).getItemById(item.getType(), item.getID());
                return stored != null && stored.getProperty("is_current") == "1" ? null : "not the latest generation";
            }
        }

        public sealed class NotLockedRule : LocalConflictDetectionRule
        {
            public NotLockedRule(IServerConnection connection, string name) : base(connection, name) { }

            public override string Check(Item item) => item.getLockStatus() == 0 ? "not locked" : null;
        }

        private sealed class Methods : ICacheMethod, IServerMethodTypeCompiler
        {
            private readonly Dictionary<string, (string Id, Type Type)> _byName = new()
            {
                ["ConflictDetection_NOT_LATEST"] = ("M1", typeof(NotLatestRule)),
                ["ConflictDetection_NOT_LOCKED"] = ("M2", typeof(NotLockedRule)),
            };

            public string GetMethodIdByName(string method_name) => _byName.TryGetValue(method_name, out var m) ? m.Id : null;
            public CacheMethodInfo GetMethodInfo(string methodId) => throw new NotSupportedException();
            public Type DoCompile(string methodId) => _byName.Values.Single(m => m.Id == methodId).Type;
        }

        private sealed class Errors : IErrorLookup
        {
            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => name + " " + par1;
            public string Lookup(string name, string par1, string par2) => name + " " + par1;
            public string Lookup(string name, object par1, string par2, string par3) => name + " " + par1;
            public string Lookup(string name, params object[] parameters) => name + " " + parameters[0];
        }

        // The server holds P2 and P4 in an older generation; every other item is current.
        private readonly SoapServer _server = new((action, body) =>
        {
            string id = ((XmlElement)body.SelectSingleNode("//*[local-name()='Item']")).GetAttribute("id");
            return $"<Result><Item type=\"Part\" id=\"{id}\"><is_current>{(id == "P2" || id == "P4" ? 0 : 1)}</is_current></Item></Result>";
        });
        private readonly IServerConnection _connection;
        private readonly IActionProcessor _processor;

        public ConflictDetectionTests()
        {
            _connection = new HttpServerConnection(_server.Url, "db", "admin", "pw", null, null);
            var builder = new ContainerBuilder();
            builder.RegisterActionProcessor();
            builder.RegisterModule(new ConflictDetectionModule());
            builder.RegisterInstance(_connection);
            var methods = new Methods();
            builder.RegisterInstance<ICacheMethod>(methods);
            builder.RegisterInstance<IServerMethodTypeCompiler>(methods);
            builder.RegisterInstance<IErrorLookup>(new Errors());
            _processor = builder.Build().Resolve<IActionProcessor>();
        }

        public void Dispose() => _server.Dispose();

        private IList<ConflictDetectionResult> Check(string aml, params string[] ruleNames)
        {
            Item configuration = new Innovator(_connection).newItem();
            configuration.loadAML(aml);
            var rules = ruleNames.Select(n => new ServiceConflictDetectionRule { Name = n }).ToList();
            return _processor.Process(new CheckForConflicts(configuration, rules));
        }

        private static string[] Lines(IList<ConflictDetectionResult> results) =>
            results.Select(r => $"{r.RuleName} {r.ItemType} {r.ItemId}: {r.Message}").ToArray();

        [Fact]
        public void CheckForConflicts_RunsStoredRulesOverTheConfigurationTree_AndReportsEachConflict()
        {
            var results = Check(
                "<AML><Item type=\"Part\" id=\"P1\"><locked_by_id>U1</locked_by_id><Relationships>" +
                "<Item type=\"Part BOM\" id=\"B1\"><locked_by_id>U1</locked_by_id><related_id><Item type=\"Part\" id=\"P2\"/></related_id></Item>" +
                "</Relationships></Item></AML>",
                "ConflictDetection_NOT_LATEST", "ConflictDetection_NOT_LOCKED");

            Assert.Equal(new[]
            {
                "ConflictDetection_NOT_LATEST Part P2: not the latest generation",
                "ConflictDetection_NOT_LOCKED Part P2: not locked",
            }, Lines(results));
            Assert.Equal(new[] { "P1", "B1", "P2" }, _server.Requests.Select(r => ((XmlElement)r.Body.SelectSingleNode("//*[local-name()='Item']")).GetAttribute("id")));
        }

        [Fact]
        public void CheckForConflicts_KeepsTheRequestedRuleOrder_RunsARepeatedRuleAgain_OverEveryItemOfACollection()
        {
            var results = Check(
                "<AML><Item type=\"Part\" id=\"P3\"/><Item type=\"Part\" id=\"P4\"><locked_by_id>U1</locked_by_id></Item></AML>",
                "ConflictDetection_NOT_LOCKED", "ConflictDetection_NOT_LATEST", "ConflictDetection_NOT_LOCKED");

            Assert.Equal(new[]
            {
                "ConflictDetection_NOT_LOCKED Part P3: not locked",
                "ConflictDetection_NOT_LATEST Part P4: not the latest generation",
                "ConflictDetection_NOT_LOCKED Part P3: not locked",
            }, Lines(results));
            Assert.Equal(2, _server.Requests.Count);
        }

        [Theory]
        [InlineData(null, "ServiceConflictDetectionRule.Name can't be null")]
        [InlineData("Missing rule", "ExecuteMethodByName_methodNotFound Missing rule")]
        public void CheckForConflicts_FailsOnAnUnnamedOrUnknownRule_BeforeAnyRuleRuns(string name, string message)
        {
            var e = Assert.Throws<InvalidOperationException>(() => Check("<AML><Item type=\"Part\" id=\"P1\"/></AML>", "ConflictDetection_NOT_LATEST", name));

            Assert.Equal(message, e.Message);
            Assert.Empty(_server.Requests);
        }
    }
}
