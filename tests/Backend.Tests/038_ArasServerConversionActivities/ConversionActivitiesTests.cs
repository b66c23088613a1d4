/*
 * Runs the conversion server methods inside an Autofac container. The container holds the
 * mediator, the conversion module and hand-written implementations of the services they need; SOAP
 * calls to the server go to a local SoapServer, and agent calls go to a local HTTP listener. The
 * constructor wires each service, Run resolves one internal method in a child scope and calls
 * Main, and Loopback decides every SOAP answer. Tests set answers through _methods and _rule
 * before Run, then inspect the recorded SOAP requests through Sent or the documents the method
 * changed.
 */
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
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Aras.I18NUtils;
using Aras.IOM;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Conversion.Activities;
using Aras.Server.Conversion.DependencyInjection;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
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
    /// The conversion actions as the server joins them: the mediator with the conversion module, the
    /// server's own SOAP endpoint (the loopback URL) played by a SoapServer, and the agent service
    /// played by a listener on 127.0.0.1. The converters' actions are tried through the server
    /// (ConversionTaskServerTests) and with the agent (ConversionThroughTheAgentTests).
    /// </summary>
    public sealed class ConversionActivitiesTests : IDisposable
    {
        /// <summary>
        /// The ValidateUser answer: user id U1 and a UTC time zone for the session.
        /// </summary>
        private const string Session = "<Result><id>U1</id><i18nsessioncontext><time_zone>UTC</time_zone></i18nsessioncontext></Result>";

        private readonly SoapServer _server;
        private readonly Listener _agent;
        private readonly IContainer _container;
        private readonly Tokens _tokens = new();
        /// <summary>
        /// A per-test hook for SOAP item requests; returning null means Loopback's own answer is
        /// used.
        /// </summary>
        private Func<XmlElement, string> _methods = _ => null;
        /// <summary>
        /// The document that every IGetItem call copies into its output; a test sets it before any
        /// run that reads a rule.
        /// </summary>
        private XmlDocument _rule;

        public ConversionActivitiesTests()
        {
            _server = new SoapServer(Loopback);
            // The agent answers 202 for /Conversion/Start and 404 for any other path, always with
            // an empty body.
            _agent = new Listener((n, request, body) => (request.Url.AbsolutePath == "/Conversion/Start" ? 202 : 404, string.Empty, null));
            var builder = new ContainerBuilder();
            builder.RegisterActionProcessor();
            builder.RegisterModule(new ConversionModule());
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            builder.RegisterInstance<IErrorLookup>(new Errors());
            // A connection whose SOAP calls go to the SoapServer, so they reach Loopback and are
            // recorded.
            builder.RegisterInstance<IServerConnection>(new HttpServerConnection(_server.Url, "db", "admin", "pw", null, null));
            builder.RegisterInstance(Proxy<IDatabase>.Create((m, a) => "db"));
            // Property getters reach the proxy as get_ methods: the user is admin with password
            // pw, and any other member answers db.
            builder.RegisterInstance(Proxy<ILogonUserInfo>.Create((m, a) => m switch { "get_ArasUser" => "admin", "get_ArasUserPassword" => "pw", _ => "db" }));
            // Looking up AgentServiceUrl gives the listener's URL; any other key gets back the
            // call's second argument.
            var config = Proxy<IInnovatorServerConfig>.Create((m, a) => (string)a[0] == "AgentServiceUrl" ? _agent.Url : a[1]);
            // The loopback URL is the SoapServer's, TransformUrl returns its URL unchanged, and
            // every other member hands out the config proxy.
            builder.RegisterInstance(Proxy<IServerEnvironment>.Create((m, a) => m switch
            {
                "get_LoopbackUrl" => new Uri(_server.Url),
                "TransformUrl" => a[0],
                _ => config,
            }));
            builder.RegisterInstance<IAuthenticatorFactory>(_tokens);
            builder.RegisterInstance<IInnovatorContext>(new Context());
            // Fills the caller's XmlDocument, the second argument, with a copy of _rule's XML and
            // returns null; the other arguments are ignored.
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
            _agent.Dispose();
        }

        /// <summary>
        /// A moment the given number of minutes before now, written as a local time string in UTC.
        /// </summary>
        private static string Ago(double minutes) => DateTimeConverter.ToLocalString("UTC", DateTime.UtcNow.AddMinutes(-minutes));

        /// <summary>
        /// A ConversionTask in progress, with its rule, its converter type and one OnConvert
        /// handler, as a convert action would receive it. The start and finish times are relative
        /// to now.
        /// </summary>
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
            // Session requests are answered first and skip item handling.
            if (action == "ValidateUser")
            {
                return Session;
            }
            var item = (XmlElement)body.SelectSingleNode("//Item");
            string answer = item == null ? null : _methods(item);
            // Without a hook answer, a ConversionTask get returns stored user_data, and any other
            // ConversionTask action returns the item as sent. Everything else answers an empty
            // Result.
            if (answer == null && item?.GetAttribute("type") == "ConversionTask")
            {
                return item.GetAttribute("action") == "get"
                    ? "<Result><Item type='ConversionTask' id='T1'><user_data>stored</user_data></Item></Result>"
                    : $"<Result>{item.OuterXml}</Result>";
            }
            return answer ?? "<Result/>";
        }

        /// <summary>
        /// Every recorded SOAP request whose first Item matches both type and action, in the order
        /// sent.
        /// </summary>
        private IEnumerable<XmlElement> Sent(string type, string action) =>
            _server.Requests.Select(request => (XmlElement)request.Body.SelectSingleNode("//Item"))
                .Where(item => item != null && item.GetAttribute("type") == type && item.GetAttribute("action") == action);

        private XmlDocument Run<TMethod>(XmlDocument inDom) where TMethod : IInternalMethod
        {
            var outDom = new XmlDocument();
            // TMethod is registered only in the child scope, which disposes it and anything it
            // resolved when the run ends.
            using var scope = _container.BeginLifetimeScope(builder => builder.RegisterType<TMethod>());
            ((IInternalMethod)scope.Resolve<TMethod>()).Main(inDom, outDom, null);
            return outDom;
        }

        [Fact]
        public void SendOnCreateTaskNotification_AnUnreachableAgentDoesNotFailTheTask()
        {
            // Closing the listener first makes the notification's request fail; the test passes
            // when Run does not throw.
            _agent.Dispose();

            Run<SendOnCreateTaskNotificationMethod>(Dom(TaskAml()));
        }

        [Fact]
        public void OnAfterAddConversionTask_PutsTheRuleIntoTheTask_AndRunsItsAfterCreateHandlers()
        {
            _rule = Dom("<Result><Item type='ConversionRule' id='R1'><name>Pdf</name><Relationships><Item type='ConversionRuleEventHandler' id='RH1'><event_type>OnTaskAfterCreate</event_type>"
                + "<sort_order>1</sort_order><related_id><Item type='Method' id='MA'><name>CT_Notify</name></Item></related_id></Item></Relationships></Item></Result>");
            var inDom = Dom("<Item type='ConversionTask' id='T1' action='add'><rule_id>R1</rule_id><file_id>F1</file_id></Item>");

            // The run puts the rule into inDom in place of the rule id and sends CT_Notify as an
            // action on the task.
            Run<OnAfterAddConversionTaskMethod>(inDom);

            Assert.Equal("Pdf", inDom.SelectSingleNode("/Item/rule_id/Item/name").InnerText);
            // The handler ran once, as an action on task T1.
            Assert.Equal("T1", Assert.Single(Sent("ConversionTask", "CT_Notify")).GetAttribute("id"));
        }

        [Fact]
        public void OnAfterAddConversionTask_AFaultyHandlerFailsTheAdd_AndAMissingRuleIsAnsweredAsFault()
        {
            _rule = Dom("<Result><Item type='ConversionRule' id='R1'><Relationships><Item type='ConversionRuleEventHandler' id='RH1'><event_type>OnTaskAfterCreate</event_type>"
                + "<sort_order>1</sort_order><related_id><Item type='Method' id='MA'><name>CT_Notify</name></Item></related_id></Item></Relationships></Item></Result>");
            // Only the CT_Notify request gets a SOAP fault; every other request keeps the default
            // answer.
            _methods = item => item.GetAttribute("action") != "CT_Notify" ? null : "<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>refused</faultstring></SOAP-ENV:Fault>";

            // The faulted handler surfaces as an exception out of Main.
            Assert.Throws<InnovatorServerException>(() => Run<OnAfterAddConversionTaskMethod>(Dom("<Item type='ConversionTask' id='T1' action='add'><rule_id>R1</rule_id></Item>")));

            // This time the rule lookup itself answers a fault, which the method writes into
            // outDom rather than throwing.
            _rule = Dom("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><SOAP-ENV:Fault><faultcode>0</faultcode><faultstring>No items of type found.</faultstring></SOAP-ENV:Fault></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            var outDom = Run<OnAfterAddConversionTaskMethod>(Dom("<Item type='ConversionTask' id='T1' action='add'/>"));

            Assert.Contains("No items of type found.", outDom.OuterXml);
        }

        /// <summary>Impersonation tokens: T1 first, T2 once renewed, each naming its user.</summary>
        private sealed class Tokens : IAuthenticatorFactory
        {
            /// <summary>
            /// Every impersonation gets an authenticator naming the requested user; the database
            /// and initial token are ignored.
            /// </summary>
            public IAuthenticator CreateImpersonateAuthenticator(string userName, string database, string initialToken) => new Authenticator(userName);

            private sealed class Authenticator : IAuthenticator
            {
                private readonly string _user;

                public Authenticator(string user) => _user = user;

                /// <summary>
                /// Pre-authentication writes the T1 token and Authenticate writes the T2 token, so
                /// a request's header shows whether it was renewed. The HttpWebRequest and response
                /// members throw, which fails any run that reaches them.
                /// </summary>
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
            /// <summary>
            /// Every member answers null.
            /// </summary>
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
            /// <summary>
            /// The message is the name plus at most the first parameter, so Lookup("X", "a", "b")
            /// gives "X a".
            /// </summary>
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
            /// <summary>
            /// Called with the running request count from 1, the request, and its body.
            /// </summary>
            private readonly Func<int, HttpListenerRequest, string, (int Status, string Body, string Authenticate)> _answer;
            private int _count;

            public Listener(Func<int, HttpListenerRequest, string, (int, string, string)> answer)
            {
                _answer = answer;
                // Port 0 lets the system pick a free port; the probe is stopped so that
                // HttpListener can bind the same port under Url.
                using (var probe = new TcpListener(IPAddress.Loopback, 0))
                {
                    probe.Start();
                    Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                    probe.Stop();
                }
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Serving runs in the background, so the constructor returns as soon as the
                // listener has started.
                _ = System.Threading.Tasks.Task.Run(ServeAsync);
            }

            public string Url { get; }

            /// <summary>
            /// Every request served, in arrival order, with its path, headers and body.
            /// </summary>
            public ConcurrentQueue<(string Path, WebHeaderCollection Headers, string Body)> Requests { get; } = new();

            private async Task ServeAsync()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once the listener is closed, which ends the loop.
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // The body is read and the request recorded before the answer is computed.
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Requests.Enqueue((context.Request.Url.AbsolutePath, (WebHeaderCollection)context.Request.Headers, body));
                    // Requests are numbered from 1 in the order they are served.
                    var (status, reply, authenticate) = _answer(Interlocked.Increment(ref _count), context.Request, body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    if (authenticate != null)
                    {
                        context.Response.AddHeader("WWW-Authenticate", authenticate);
                    }
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Close sends the response and frees the context, so the loop can take the
                    // next request.
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Closing makes the pending GetContextAsync throw, which ends ServeAsync.
            /// </summary>
            public void Dispose() => _listener.Close();
        }

        private class Proxy<T> : DispatchProxy
        {
            /// <summary>
            /// Set once by Create, right after the proxy is made.
            /// </summary>
            private Func<string, object[], object> _answer;

            /// <summary>
            /// DispatchProxy builds a T whose every call lands in Invoke with the member's name and
            /// arguments.
            /// </summary>
            public static T Create(Func<string, object[], object> answer)
            {
                var proxy = DispatchProxy.Create<T, Proxy<T>>();
                ((Proxy<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            /// <summary>
            /// The answer's result is returned as the member's result, so it must fit the member's
            /// return type.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => _answer(targetMethod.Name, args);
        }
    }
}
