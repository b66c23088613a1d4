using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Aras.I18NUtils;
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;
using Aras.Server.Conversion.Activities;
using Aras.Server.Conversion.Activities.StandardConverter;
using Aras.Server.Conversion.DependencyInjection;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using Autofac;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using DispatchProxy = System.Reflection.DispatchProxy;
using MethodInfo = System.Reflection.MethodInfo;

namespace Backend.Tests.ConversionActivities
{
    /// <summary>
    /// The conversion actions as the server joins them: the mediator with the conversion module, a
    /// SQLite database with the conversion server tables, the server's own SOAP endpoint (the
    /// loopback URL) played by a SoapServer, and the conversion server and the agent service
    /// played by listeners on 127.0.0.1.
    /// </summary>
    public sealed class ConversionActivitiesTests : IDisposable
    {
        private const string Session = "<Result><id>U1</id><i18nsessioncontext><time_zone>UTC</time_zone></i18nsessioncontext></Result>";
        private const string ConvertResponse = "<s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body><ConvertResponse xmlns='http://schemas.example/Conversion'>"
            + "<ConvertResult xmlns:a='http://www.vendor.example/Conversion'><a:FileConversionResult><a:FileID>F9</a:FileID><a:Kind>pdf</a:Kind></a:FileConversionResult></ConvertResult></ConvertResponse></s:Body></s:Envelope>";

        private readonly SoapServer _server;
        private readonly Listener _converter;
        private readonly TestDatabase _db = new TestDatabase();
        private readonly Listener _agent;
        private readonly IContainer _container;
        private readonly Tokens _tokens = new();
        private Func<int, (int Status, string Body, string Authenticate)> _convert = _ => (200, ConvertResponse, null);
        private Func<XmlElement, string> _methods = _ => null;
        private string _protocol = "WebService";
        private XmlDocument _rule;

        public ConversionActivitiesTests()
        {
            _server = new SoapServer(Loopback);
            _converter = new Listener((n, request, body) => _convert(n));
            _agent = new Listener((n, request, body) => (request.Url.AbsolutePath == "/Conversion/Start" ? 202 : 404, string.Empty, null));
            // One conversion server for the converter type, prioritised by the vault of file F1; it
            // impersonates its own user, read through the token-protected USER function.
            _db.ExecuteSQL($@"INSERT INTO innovator.CONVERSIONSERVER (ID, NAME, URL, IMPERSONATION_USER_ID) VALUES ('CS1', 'Main', '{_converter.Url}', 'U-IMP'), ('CS2', 'Other', 'http://unused/', 'U-IMP');
INSERT INTO innovator.CONVERSIONTASK (ID, RULE_ID, FILE_ID, CREATED_BY_ID) VALUES ('T1', 'R1', 'F1', 'U-CREATOR');
INSERT INTO innovator.CONVERSIONRULE (ID, CONVERTER_TYPE) VALUES ('R1', 'CT1');
INSERT INTO innovator.CONVERSIONSERVERCONVERTERTYPE (ID, SOURCE_ID, RELATED_ID) VALUES ('CC1', 'CS1', 'CT1'), ('CC2', 'CS2', 'CT1');
INSERT INTO innovator.LOCATED (ID, SOURCE_ID, RELATED_ID, FILE_VERSION) VALUES ('L1', 'F1', 'V-OLD', 1), ('L2', 'F1', 'V1', 2);
INSERT INTO innovator.CONVERSIONSERVERPRIORITY (ID, SOURCE_ID, RELATED_ID, SORT_ORDER) VALUES ('CP1', 'V1', 'CS1', 1), ('CP2', 'V-OLD', 'CS2', 0);
INSERT INTO innovator.[USER] (ID, LOGIN_NAME) VALUES ('U-IMP', 'impersonated'), ('U-CREATOR', 'creator');");
            _db.ExecuteSQL("CREATE FUNCTION [protected].[getProtectionToken]() RETURNS CHAR(32) AS BEGIN RETURN 'secret' END");
            _db.ExecuteSQL("CREATE " + new TokenProtectedFunction("USER").ToSqlNotation());
            var builder = new ContainerBuilder();
            builder.RegisterActionProcessor();
            builder.RegisterModule(new ConversionModule());
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            builder.RegisterInstance<IErrorLookup>(new Errors());
            builder.RegisterInstance<IServerConnection>(new HttpServerConnection(_server.Url, "db", "admin", "pw", null, null));
            builder.RegisterInstance(Proxy<IDatabase>.Create((m, a) => m == "get_Id" ? "db" : _db.Connect())).ExternallyOwned();
            builder.RegisterInstance(Proxy<ITokenProtectedFunctionsPublicAPI>.Create((m, a) => "secret"));
            builder.RegisterInstance(Proxy<ILogonUserInfo>.Create((m, a) => m switch { "get_ArasUser" => "admin", "get_ArasUserPassword" => "pw", _ => "db" }));
            var config = Proxy<IInnovatorServerConfig>.Create((m, a) => (string)a[0] == "AgentServiceUrl" ? _agent.Url : a[1]);
            builder.RegisterInstance(Proxy<IServerEnvironment>.Create((m, a) => m switch
            {
                "get_LoopbackUrl" => new Uri(_server.Url),
                "TransformUrl" => a[0],
                _ => config,
            }));
            builder.RegisterInstance(Proxy<IDiscoveryDocumentProvider>.Create((m, a) => System.Threading.Tasks.Task.FromResult(
                new DiscoveryDocument("{\"token_endpoint\":\"" + _server.Url + "token\",\"protocol_info\":{\"protocol_type\":\"" + _protocol + "\"}}"))));
            builder.RegisterInstance<IAuthenticatorFactory>(_tokens);
            builder.RegisterInstance<ITokenProviderFactory>(_tokens);
            builder.RegisterInstance<IInnovatorContext>(new Context());
            builder.RegisterInstance(Proxy<IGetItem>.Create((m, a) =>
            {
                ((XmlDocument)a[1]).LoadXml(_rule.OuterXml);
                return null;
            }));
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _server.Dispose();
            _converter.Dispose();
            _db.Dispose();
            _agent.Dispose();
        }

        private static string Ago(double minutes) => DateTimeConverter.ToLocalString("UTC", DateTime.UtcNow.AddMinutes(-minutes));

        private static string TaskAml() =>
            $"<Item type='ConversionTask' id='T1' action='convert'><id>T1</id><status>InProgress</status><user_data>in</user_data><file_id>F1</file_id><started_on>{Ago(60)}</started_on>"
            + "<rule_id><Item type='ConversionRule' id='R1'><name>Pdf</name><cutoff>24</cutoff><delay>10</delay><timeout>10</timeout>"
            + "<converter_type><Item type='ConverterType' id='CT1'><name>PdfConverter</name></Item></converter_type></Item></rule_id>"
            + "<Relationships><Item type='ConversionTaskEventHandler' id='H1'><event_type>OnConvert</event_type><status>InProgress</status><sort_order>128</sort_order>"
            + $"<execution_attempt>1</execution_attempt><lock_dependencies>0</lock_dependencies><started_on>{Ago(60)}</started_on><finished_on>{Ago(1)}</finished_on>"
            + "<user_data>CT_Convert</user_data><related_id><Item type='Method' id='M1'><name>CT_Convert</name></Item></related_id></Item></Relationships></Item>";

        private static XmlDocument Dom(string xml)
        {
            var dom = new XmlDocument();
            dom.LoadXml(xml);
            return dom;
        }

        /// <summary>The server's own endpoint: the session, the stored user_data of the task, and a
        /// task or method sent by itself comes back as it went.</summary>
        private string Loopback(string action, XmlDocument body)
        {
            if (action == "ValidateUser")
            {
                return Session;
            }
            var item = (XmlElement)body.SelectSingleNode("//Item");
            string answer = item == null ? null : _methods(item);
            if (answer == null && item?.GetAttribute("type") == "ConversionTask")
            {
                return item.GetAttribute("action") == "get"
                    ? "<Result><Item type='ConversionTask' id='T1'><user_data>stored</user_data></Item></Result>"
                    : $"<Result>{item.OuterXml}</Result>";
            }
            return answer ?? "<Result/>";
        }

        private IEnumerable<XmlElement> Sent(string type, string action) =>
            _server.Requests.Select(request => (XmlElement)request.Body.SelectSingleNode("//Item"))
                .Where(item => item != null && item.GetAttribute("type") == type && item.GetAttribute("action") == action);

        private XmlElement WaitForSaved()
        {
            SpinWait.SpinUntil(() => Sent("ConversionTask", "update").Any(), TimeSpan.FromSeconds(20));
            return Sent("ConversionTask", "update").Single();
        }

        private XmlDocument Run<TMethod>(XmlDocument inDom) where TMethod : IInternalMethod
        {
            var outDom = new XmlDocument();
            using var scope = _container.BeginLifetimeScope(builder => builder.RegisterType<TMethod>());
            ((IInternalMethod)scope.Resolve<TMethod>()).Main(inDom, outDom, null);
            return outDom;
        }

        private static XmlElement SentTask(string body)
        {
            var envelope = Dom(body);
            return Dom(envelope.SelectSingleNode("//*[local-name()='taskAML']").InnerText).DocumentElement;
        }

        [Fact]
        public void InvokeStandardConverter_SendsTheTaskToTheServerOfItsFileVault_AndSavesTheReturnedFilesOnTheTask()
        {
            var outDom = Run<InvokeStandardConverterMethod>(Dom(TaskAml()));

            var saved = WaitForSaved();
            Assert.Equal("Succeeded", saved["status"].InnerText);
            var result = (XmlElement)saved.SelectSingleNode("Relationships/Item[@type='ConversionTaskResult']");
            Assert.Equal(("F9", "pdf"), (result["file_id"].InnerText, result["kind"].InnerText));
            Assert.Equal("stored", saved["user_data"].InnerText);
            var (_, headers, body) = Assert.Single(_converter.Requests);
            Assert.Equal("Bearer T1 admin", headers["Authorization"]);
            var context = JsonDocument.Parse(SentTask(body)["conversion_context"].InnerText).RootElement;
            Assert.Equal(("impersonated", "db", false), (context.GetProperty("Credentials").GetProperty("UserName").GetString(),
                context.GetProperty("Credentials").GetProperty("Database").GetString(), context.GetProperty("EnableNonblockingMode").GetBoolean()));
            Assert.Equal("T1", outDom.SelectSingleNode("//Result/Item").Attributes["id"].Value);
        }

        [Fact]
        public void InvokeLegacyConverterAsCreator_OnlyQueuesTheTaskAsItsCreator_AndSavesNothing()
        {
            _convert = _ => (200, ConvertResponse.Replace("<a:FileConversionResult><a:FileID>F9</a:FileID><a:Kind>pdf</a:Kind></a:FileConversionResult>", ""), null);

            Run<InvokeLegacyConverterAsCreatorMethod>(Dom(TaskAml()));

            SpinWait.SpinUntil(() => _converter.Requests.Count == 1, TimeSpan.FromSeconds(20));
            var (_, headers, body) = Assert.Single(_converter.Requests);
            Assert.Equal("Bearer T1 admin", headers["Authorization"]);
            var context = JsonDocument.Parse(SentTask(body)["conversion_context"].InnerText).RootElement;
            Assert.Equal(("creator", true), (context.GetProperty("Credentials").GetProperty("UserName").GetString(), context.GetProperty("EnableNonblockingMode").GetBoolean()));
            Thread.Sleep(500);
            Assert.Empty(Sent("ConversionTask", "update"));
        }

        [Fact]
        public void InvokeStandardConverter_WithoutAServerForTheConverter_FailsBeforeSending()
        {
            var ex = Assert.ThrowsAny<Exception>(() => Run<InvokeStandardConverterMethod>(Dom(TaskAml().Replace("T1", "T2"))));

            Assert.Contains("Conversion_MissedConversionServer T2", ex.Message);
            Assert.Empty(_converter.Requests);
        }

        /// <summary>
        /// A rejected token is renewed once: on the first try only, and only when the rejection is
        /// the protocol's own (an invalid bearer token for web services, its status code for REST);
        /// any other failure, or a second rejection, is saved as the task's failure.
        /// </summary>
        [Theory]
        [InlineData("WebService", 401, 1, new[] { "Bearer T1 admin", "Bearer T2 admin" }, "Succeeded")]
        [InlineData("WebService", 401, 2, new[] { "Bearer T1 admin", "Bearer T2 admin" }, "Failed")]
        [InlineData("Rest", 498, 1, new[] { "Bearer T1 admin", "Bearer T2 admin" }, "Succeeded")]
        [InlineData("WebService", 500, 1, new[] { "Bearer T1 admin" }, "Failed")]
        public void RunConvertOperation_RenewsARejectedTokenOnlyOnTheFirstTry(string protocol, int status, int rejections, string[] sentTokens, string saved)
        {
            _protocol = protocol;
            _convert = n => n <= rejections ? (status, string.Empty, "Bearer error=\"invalid_token\"") : (200, ConvertResponse, null);

            Run<InvokeStandardConverterMethod>(Dom(TaskAml()));

            Assert.Equal(saved, WaitForSaved()["status"].InnerText);
            Assert.Equal(sentTokens, _converter.Requests.Select(request => request.Headers["Authorization"]));
        }

        [Fact]
        public void SendOnCreateTaskNotification_AnUnreachableAgentDoesNotFailTheTask()
        {
            _agent.Dispose();

            Run<SendOnCreateTaskNotificationMethod>(Dom(TaskAml()));
        }

        [Fact]
        public void OnAfterAddConversionTask_PutsTheRuleIntoTheTask_AndRunsItsAfterCreateHandlers()
        {
            _rule = Dom("<Result><Item type='ConversionRule' id='R1'><name>Pdf</name><Relationships><Item type='ConversionRuleEventHandler' id='RH1'><event_type>OnTaskAfterCreate</event_type>"
                + "<sort_order>1</sort_order><related_id><Item type='Method' id='MA'><name>CT_Notify</name></Item></related_id></Item></Relationships></Item></Result>");
            var inDom = Dom("<Item type='ConversionTask' id='T1' action='add'><rule_id>R1</rule_id><file_id>F1</file_id></Item>");

            Run<OnAfterAddConversionTaskMethod>(inDom);

            Assert.Equal("Pdf", inDom.SelectSingleNode("/Item/rule_id/Item/name").InnerText);
            Assert.Equal("T1", Assert.Single(Sent("ConversionTask", "CT_Notify")).GetAttribute("id"));
        }

        [Fact]
        public void OnAfterAddConversionTask_AFaultyHandlerFailsTheAdd_AndAMissingRuleIsAnsweredAsFault()
        {
            _rule = Dom("<Result><Item type='ConversionRule' id='R1'><Relationships><Item type='ConversionRuleEventHandler' id='RH1'><event_type>OnTaskAfterCreate</event_type>"
                + "<sort_order>1</sort_order><related_id><Item type='Method' id='MA'><name>CT_Notify</name></Item></related_id></Item></Relationships></Item></Result>");
            _methods = item => item.GetAttribute("action") != "CT_Notify" ? null : "<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>refused</faultstring></SOAP-ENV:Fault>";

            Assert.Throws<InnovatorServerException>(() => Run<OnAfterAddConversionTaskMethod>(Dom("<Item type='ConversionTask' id='T1' action='add'><rule_id>R1</rule_id></Item>")));

            _rule = Dom("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><SOAP-ENV:Fault><faultcode>0</faultcode><faultstring>No items of type found.</faultstring></SOAP-ENV:Fault></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            var outDom = Run<OnAfterAddConversionTaskMethod>(Dom("<Item type='ConversionTask' id='T1' action='add'/>"));

            Assert.Contains("No items of type found.", outDom.OuterXml);
        }

        /// <summary>Impersonation tokens: T1 first, T2 once renewed, each naming its user.</summary>
        private sealed class Tokens : IAuthenticatorFactory, ITokenProviderFactory
        {
            public IAuthenticator CreateImpersonateAuthenticator(string userName, string database, string initialToken) => new Authenticator(userName);

            public ITokenProvider CreateImpersonateTokenProvider(string tokenEndpoint, string userName, string database) =>
                Proxy<ITokenProvider>.Create((m, a) => System.Threading.Tasks.Task.FromResult("renewed"));

            private sealed class Authenticator : IAuthenticator
            {
                private readonly string _user;

                public Authenticator(string user) => _user = user;

                public void PreAuthenticate(HttpRequestMessageProperty requestMessageProperty) => requestMessageProperty.Headers["Authorization"] = "Bearer T1 " + _user;
                public void Authenticate(HttpRequestMessageProperty requestMessageProperty) => requestMessageProperty.Headers["Authorization"] = "Bearer T2 " + _user;
                public void PreAuthenticate(HttpRequestMessage requestMessage) => requestMessage.Headers.TryAddWithoutValidation("Authorization", "Bearer T1 " + _user);
                public void PreAuthenticate(HttpWebRequest request) => throw new NotSupportedException();
                public bool IsUnauthenticated(HttpWebResponse response) => throw new NotSupportedException();
                public bool IsUnauthenticated(HttpResponseMessage response) => throw new NotSupportedException();
                public void Authenticate(HttpWebRequest request) => throw new NotSupportedException();
                public void Authenticate(HttpRequestMessage requestMessage) => throw new NotSupportedException();
            }
        }

        private sealed class Context : IInnovatorContext
        {
            public Microsoft.AspNetCore.Http.HttpRequest Request => null;
            public IInnovatorSession Session => null;
            public IInnovatorApplicationState Application => null;
            public string PhysicalApplicationPath => null;
            public string ClientIPAddress => null;
            Aras.OAuth.Model.TokenValidationInfo IInnovatorContext.TokenValidationInfo => null;
            public string GetDecodedHeader(string name) => null;
        }

        private sealed class Errors : IErrorLookup
        {
            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => name + " " + par1;
            public string Lookup(string name, string par1, string par2) => name + " " + par1;
            public string Lookup(string name, object par1, string par2, string par3) => name + " " + par1;
            public string Lookup(string name, params object[] parameters) => name + " " + parameters[0];
        }

        /// <summary>A listener on 127.0.0.1 answering the n-th request (from 1) with a status, an XML
        /// body and a WWW-Authenticate header when one is given.</summary>
        internal sealed class Listener : IDisposable
        {
            private readonly HttpListener _listener = new();
            private readonly Func<int, HttpListenerRequest, string, (int Status, string Body, string Authenticate)> _answer;
            private int _count;

            public Listener(Func<int, HttpListenerRequest, string, (int, string, string)> answer)
            {
                _answer = answer;
                using (var probe = new TcpListener(IPAddress.Loopback, 0))
                {
                    probe.Start();
                    Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                    probe.Stop();
                }
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _ = System.Threading.Tasks.Task.Run(ServeAsync);
            }

            public string Url { get; }

            public ConcurrentQueue<(string Path, WebHeaderCollection Headers, string Body)> Requests { get; } = new();

            private async Task ServeAsync()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Requests.Enqueue((context.Request.Url.AbsolutePath, (WebHeaderCollection)context.Request.Headers, body));
                    var (status, reply, authenticate) = _answer(Interlocked.Increment(ref _count), context.Request, body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    if (authenticate != null)
                    {
                        context.Response.AddHeader("WWW-Authenticate", authenticate);
                    }
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose() => _listener.Close();
        }

        private class Proxy<T> : DispatchProxy
        {
            private Func<string, object[], object> _answer;

            public static T Create(Func<string, object[], object> answer)
            {
                var proxy = DispatchProxy.Create<T, Proxy<T>>();
                ((Proxy<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args) => _answer(targetMethod.Name, args);
        }
    }
}
