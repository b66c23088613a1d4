/*
 * Exercises the method evaluator on its own, without a running server, through an Autofac
 * container built per call of Server from MethodInvocationModule plus DispatchProxy fakes for
 * every service it needs. Each test registers a CacheMethodInfo through Method, which the fake
 * ICacheMethod serves by id, then resolves IMethodEvaluator or IServerMethodTypeCompiler, or uses
 * ValidateReferencesHandler directly. Compiling reads method-config.xml and reference assemblies
 * from a temporary server root made once for the class. The fake ISecurityPermissions reads
 * _userIsRoot when it is called, so a test sets that field before executing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Aras.IOM;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.Server.MethodEvaluation.Compilers.ValidateReferences;
using Aras.Server.MethodEvaluation.DependencyInjection;
using Autofac;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.MethodEvaluation
{
    public class MethodEvaluationTests
    {
        // The server root: method-config.xml as shipped, and bin with the method references (refs: the framework).
        private static readonly string Root = MakeRoot();
        /// <summary>
        /// Keyed by method id; xUnit makes a new instance per test, so each test starts with an
        /// empty set.
        /// </summary>
        private readonly Dictionary<string, CacheMethodInfo> _methods = new Dictionary<string, CacheMethodInfo>();
        private bool _userIsRoot;

        private static string MakeRoot()
        {
            // A GUID-named folder under the temp path, made once when the class is first used.
            var root = Path.Combine(Path.GetTempPath(), "methods060_" + Guid.NewGuid().ToString("N"));
            var refs = Directory.CreateDirectory(Path.Combine(root, "bin", "refs")).FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "method-config.xml"), Path.Combine(root, "method-config.xml"));
            foreach (var dll in new[] { "IOM.dll", "Aras.Server.Core.Types.dll", "Aras.Server.Configurator.dll", "Aras.Server.GraphNavigation.dll" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, dll), Path.Combine(root, "bin", dll));
            // The folder of the running runtime's core library, which holds the assemblies linked
            // below.
            var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
            foreach (var dll in new[] { "System.Private.CoreLib.dll", "System.Runtime.dll", "System.Xml.ReaderWriter.dll", "System.Private.Xml.dll", "netstandard.dll" })
                File.CreateSymbolicLink(Path.Combine(refs, dll), Path.Combine(runtime, dll));
            return root;
        }

        private ILifetimeScope Server()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new MethodInvocationModule());
            // Every call on the config fake answers with its second argument.
            var config = Fake<IInnovatorServerConfig>((name, args) => args[1]);
            builder.RegisterInstance(config);
            // Apart from the ServerConfig getter, every call's first argument is taken as a path
            // under Root, so method-config.xml resolves to the file MakeRoot copied.
            builder.RegisterInstance(Fake<IServerEnvironment>((name, args) => name == "get_ServerConfig" ? config : Path.Combine(Root, (string)args[0])));
            builder.RegisterInstance(Fake<IDatabase>((name, args) => "DB1"));
            builder.RegisterInstance(Fake<IGuidModule>((name, args) => Guid.NewGuid().ToString("N")));
            builder.RegisterInstance(Fake<IErrorLookup>((name, args) => string.Join(" ", args)));
            // Only UserHasRootIdentity varies, read from _userIsRoot at call time; IsDefined and
            // every other call answer false.
            builder.RegisterInstance(Fake<ISecurityPermissions>((name, args) => name == "UserHasRootIdentity" ? _userIsRoot : name == "get_IsDefined" ? (object)false : false));
            builder.RegisterInstance(Fake<IInternalMethodsFactory>((name, args) => null));
            builder.RegisterInstance(Fake<IServerConnection>((name, args) => "user1"));
            // Serves the methods registered through Method by id; an id never registered makes the
            // dictionary throw KeyNotFoundException.
            builder.RegisterInstance(Fake<ICacheMethod>((name, args) => name == "GetMethodInfo" ? _methods[(string)args[0]] : null));
            builder.RegisterInstance<IDistributedCache>(new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions())));
            return builder.Build();
        }

        private CacheMethodInfo Method(string code, string type = "C#")
        {
            // A new Id and CheckSum on every call, so each call makes a distinct method even for
            // the same code; ExecutionAllowedTo is World.
            var method = new CacheMethodInfo { Id = Guid.NewGuid().ToString("N"), Name = "Test method", MethodType = type, MethodCode = code, Version = "1", CheckSum = Guid.NewGuid().ToString("N"), ExecutionAllowedTo = "World" };
            _methods[method.Id] = method;
            return method;
        }

        private static XmlDocument Dom(string xml)
        {
            var dom = new XmlDocument();
            dom.LoadXml(xml);
            return dom;
        }

        [Fact]
        public void ExecuteMethod_ThrowsTheCompilerErrors_NumberedByTheLinesOfTheMethodCode()
        {
            _userIsRoot = true;
            var e = Assert.Throws<ApplicationException>(() => Server().Resolve<IMethodEvaluator>().ExecuteMethod(
                Method("var a = 1;\r\nreturn undefinedName;"), Dom("<Item/>"), new XmlDocument(), EventSpecificData.None, null));

            Assert.Contains("Compilation failed for Method 'Test method'", e.Message);
            Assert.Contains("Line 2: CS0103", e.Message);
        }

        [Fact]
        public void ValidateReferences_RefusesAForbiddenLibrary_AndPassesOthers()
        {
            var handler = new ValidateReferencesHandler();
            // A list holding IOM.dll alone passes without throwing.
            handler.Execute(new ValidateReferencesRequest(new[] { "$(binpath)/IOM.dll" }));

            // The same list plus one forbidden assembly throws, and the message names it without
            // its .dll extension.
            var e = Assert.Throws<InnovatorServerException>(() => handler.Execute(new ValidateReferencesRequest(new[] { "$(binpath)/IOM.dll", "$(binpath)/Aras.Server.Workflow.Abstractions.Internal.dll" })));
            Assert.StartsWith("'Aras.Server.Workflow.Abstractions.Internal' library is forbidden", e.Message);
        }

        [Fact]
        public void ExecuteMethod_RefusesAUserOutsideExecutionAllowedTo_UnlessPermissionChecksAreOff()
        {
            _userIsRoot = false;
            var evaluator = Server().Resolve<IMethodEvaluator>();
            var method = Method("return innovator.newResult(\"ran\");");

            // With _userIsRoot false and permission checks on, the run is refused.
            var e = Assert.Throws<InnovatorServerException>(() => evaluator.ExecuteMethod(method, Dom("<Item/>"), new XmlDocument(), EventSpecificData.None, null));
            Assert.Equal("Insufficient permissions for method execution [Test method].", e.Message);

            var outDom = new XmlDocument();
            // CheckPermissionsMode.None skips the check, so the code runs, ExecuteMethod returns
            // true and newResult's text lands in outDom's Result.
            Assert.True(evaluator.ExecuteMethod(method, Dom("<Item/>"), outDom, EventSpecificData.None, null, CheckPermissionsMode.None));
            Assert.Equal("ran", outDom.SelectSingleNode("//Result").InnerText);
        }

        [Fact]
        public void ExecuteMethod_AnswersAFault_ForAMethodTypeMethodConfigDoesNotSupport()
        {
            _userIsRoot = true;
            var outDom = new XmlDocument();

            // A method type that method-config.xml does not support makes ExecuteMethod return
            // false and write a fault instead of throwing.
            Assert.False(Server().Resolve<IMethodEvaluator>().ExecuteMethod(Method("return 1;", "JavaScript"), Dom("<Item/>"), outDom, EventSpecificData.None, null));
            // The fake IErrorLookup joins its arguments with spaces, which shows them here: the
            // error key, then the method type, then the method name.
            Assert.Equal("ExecuteMethodByCacheXML_methodTypeNotSupported JavaScript Test method", outDom.SelectSingleNode("//faultstring").InnerText);
        }

        [Fact]
        public void ExecuteMethodByName_AnswersAFault_ForAnUnknownMethod()
        {
            var outDom = new XmlDocument();
            // A lookup of its own, passed in directly, that joins only its first two arguments.
            var errorLookup = Fake<IErrorLookup>((name, args) => args[0] + " " + args[1]);

            Assert.False(Server().Resolve<IMethodEvaluator>().ExecuteMethodByName(errorLookup, Dom("<Item/>"), outDom, "No such method"));
            Assert.Equal("ExecuteMethodByName_methodNotFound No such method", outDom.SelectSingleNode("//faultstring").InnerText);
        }

        [Fact]
        public void DoCompile_TriesTheEventKinds_UntilTheCodeCompiles()
        {
            // The code uses eventData, so it compiles only for an event kind that supplies it; the
            // returned type shows which kind was found.
            var method = Method("return eventData == null ? null : innovator.newResult(\"x\");");

            var type = Server().Resolve<IServerMethodTypeCompiler>().DoCompile(method.Id);

            Assert.True(typeof(IOnSuccessfulLoginInnovatorServerMethod).IsAssignableFrom(type));
        }

        private static T Fake<T>(Func<string, object[], object> answer)
        {
            // DispatchProxy sends every interface call, property getters named get_Name included,
            // to FakeProxy.Invoke.
            var fake = DispatchProxy.Create<T, FakeProxy>();
            ((FakeProxy)(object)fake).Answer = answer;
            return fake;
        }

        public class FakeProxy : DispatchProxy
        {
            public Func<string, object[], object> Answer;

            /// <summary>
            /// Answers by member name and arguments alone, so every overload of one name shares a
            /// single answer.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => Answer(targetMethod.Name, args);
        }
    }
}
