/*
 * Tests the mailing action handlers one at a time through the action processor, in an Autofac
 * container where nearly every server service is a DispatchProxy fake driven by a lambda. GetItem
 * answers User, Identity and Alias queries from the two in-memory tables, and the
 * transaction-manager fake counts rollbacks in _rollbacks. The configuration fake reads
 * _debugOption each time it is called, so a test can change that field between Process calls.
 * Saved mails land in the _temp folder, because the environment fake answers every member except
 * ServerConfig with that path. Mails reads them back for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Core.SoapActions;
using Aras.Server.Mailing;
using Aras.Server.Mailing.Abstractions;
using Aras.Server.Mailing.Abstractions.ApplyItem;
using Aras.Server.Mailing.Abstractions.Internal.SendEmailIdentity;
using Aras.Server.Mailing.Abstractions.Internal.SetupSmtpSendMail;
using Aras.Server.Mailing.MicrosoftGraphApiMessageMapper;
using Autofac;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Mailing
{
    public class MailingTests : IDisposable
    {
        // Identities by name: alias identities point at a user; groups list member names.
        private readonly Dictionary<string, (string id, bool alias, string[] members)> _identities = new()
        {
            ["Ann"] = ("ID-ANN", true, null),
            ["Bob"] = ("ID-BOB", true, null),
            ["NoMail"] = ("ID-NOMAIL", true, null),
            ["Team"] = ("ID-TEAM", false, new[] { "Ann", "Sub", "Bob" }),
            ["Sub"] = ("ID-SUB", false, new[] { "Ann", "Team" }),
        };
        /// <summary>
        /// The users are keyed by identity id; GetItem also accepts a User id written as "U-" plus
        /// that key, or a login_name match. NoMail has an empty address, which the failure test
        /// depends on.
        /// </summary>
        private readonly Dictionary<string, (string login, string email, string first, string last)> _users = new()
        {
            ["ID-ANN"] = ("ann", "ann@example.test", "Ann", "Lee"),
            ["ID-BOB"] = ("bob", "bob@example.test", "Bob", "Ray"),
            ["ID-NOMAIL"] = ("nomail", "", "No", "Mail"),
            ["ID-ADMIN"] = ("admin", "admin@example.test", "Ad", "Min"),
        };
        private readonly string _temp = Directory.CreateTempSubdirectory("mail056").FullName;
        private readonly TestDatabase _database = new TestDatabase();
        /// <summary>
        /// This value is read at call time by the configuration fake, so changing it affects the
        /// next Process call.
        /// </summary>
        private string _debugOption = "file";
        /// <summary>
        /// The transaction-manager fake increments this whenever RollbackTransactions is called.
        /// </summary>
        private int _rollbacks;
        private readonly IContainer _container;

        public MailingTests()
        {
            // This row's id is the one the ILogonUserInfo fake returns for the logged-on user.
            _database.ExecuteSQL("INSERT INTO innovator.[USER] (ID, LOGIN_NAME) VALUES ('U-ID-ADMIN', 'admin')");
            var builder = new ContainerBuilder();
            builder.RegisterActionProcessor();
            // The handlers are taken from the mailing assembly, so the processor finds the real
            // handlers for every message used below.
            builder.RegisterActionHandlers(typeof(SmtpEmailSender).Assembly);
            builder.RegisterType<SmtpEmailSender>().As<IEmailSender>();
            // Every IGetItem call is sent to GetItem with its first two arguments as the request
            // and reply documents.
            builder.RegisterInstance(Proxy<IGetItem>.Create((m, a) => { GetItem((XmlDocument)a[0], (XmlDocument)a[1]); return null; }));
            builder.RegisterInstance(Proxy<ILogonUserInfo>.Create((m, a) => "U-ID-ADMIN"));
            // The InnovatorDatabase getter returns the test database; every other member,
            // including RollbackTransactions, returns null or a boxed count that nobody reads.
            builder.RegisterInstance(Proxy<ITransactionManager>.Create((m, a) => m == "get_InnovatorDatabase" ? _database : (m == "RollbackTransactions" ? _rollbacks++ : null)));
            // Error texts come back as "lookup:" plus the key, so the tests can check which error
            // key a fault used.
            builder.RegisterInstance(Proxy<IErrorLookup>.Create((m, a) => "lookup:" + a[0]));
            builder.RegisterInstance<IInnovatorContext>(new Context());
            builder.RegisterInstance(Proxy<ISoapActionNameTransformer>.Create((m, a) => null));
            // The identity module returns its first argument unchanged.
            builder.RegisterInstance(Proxy<IIdentityModule>.Create((m, a) => a[0]));
            // "{name}" in the template is replaced with the name element of the fourth argument;
            // when that element is missing, the placeholder is simply removed.
            builder.RegisterInstance(Proxy<ITransformation>.Create((m, a) => ((string)a[0]).Replace("{name}", ((XmlElement)a[3]).SelectSingleNode("Item/name")?.InnerText)));
            builder.RegisterInstance(Proxy<IApplyAml>.Create((m, a) => null));
            builder.RegisterInstance(Proxy<IGuidModule>.Create((m, a) => Guid.NewGuid().ToString("N")));
            // Every licence call throws, so any path that asks for the licence fails with this
            // message.
            builder.RegisterInstance(Proxy<IFrameworkLicense>.Create((m, a) => throw new InvalidOperationException("licence refused")));
            // email_debug_option answers with the current field value, and any other parameter
            // returns the default passed as the second argument.
            var config = Proxy<IInnovatorServerConfig>.Create((m, a) => a[0] as string == "email_debug_option" ? _debugOption : a[1]);
            // Every member except ServerConfig returns the temp path, which is why saved mails end
            // up in _temp.
            builder.RegisterInstance(Proxy<IServerEnvironment>.Create((m, a) => m == "get_ServerConfig" ? config : _temp));
            builder.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
            // Generic loggers are registered as an open generic, so handlers asking for ILogger<T>
            // can be resolved.
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
            _container = builder.Build();
        }

        public void Dispose()
        {
            // The container is disposed before the database it hands out.
            _container.Dispose();
            _database.Dispose();
            Directory.Delete(_temp, true);
        }

        private IActionProcessor Processor => _container.Resolve<IActionProcessor>();

        /// <summary>
        /// Sorting by content gives a stable order, and since each mail starts with its TO line,
        /// the recipients come out in name order.
        /// </summary>
        private string[] Mails() => Directory.GetFiles(_temp).Select(File.ReadAllText).OrderBy(t => t).ToArray();

        [Fact]
        public void SendEmailToIdentity_AliasIdentity_WritesOneMailToItsUser()
        {
            // The arguments are the identity name, subject, plain body, HTML body and the sender's
            // login.
            Processor.Process(new SendEmailToIdentity("Ann", "Hello", "plain text", null, "admin"));

            var mail = Assert.Single(Mails());
            // The sender's name and address come from the admin row in _users, found by the login
            // "admin".
            Assert.StartsWith("TO: \"Ann Lee\" <ann@example.test>\r\nFROM: \"Ad Min\" <admin@example.test>\r\nSUBJECT: Hello\r\nplain text", mail);
        }

        [Fact]
        public void SendEmailToIdentity_NestedGroups_MailEachMemberOnce()
        {
            // Team contains Ann, Sub and Bob, and Sub contains Ann and Team again, so the cycle
            // must end and Ann must be mailed only once: 3 direct members give 2 mails.
            Processor.Process(new SendEmailToIdentity("Team", "News", null, "<b>hi</b>", "admin"));

            var mails = Mails();
            Assert.Equal(2, mails.Length);
            Assert.StartsWith("TO: \"Ann Lee\" <ann@example.test>", mails[0]);
            Assert.StartsWith("TO: \"Bob Ray\" <bob@example.test>", mails[1]);
            // With only an HTML body given, the saved mail ends with that markup.
            Assert.EndsWith("<b>hi</b>", mails[1]);
        }

        [Fact]
        public void SendEmail_NoRecipientOrUnknownSender_AnswersFaultAndSendsNothing()
        {
            // The same reply document is reused, and each call is expected to leave its own fault
            // there.
            var outDom = new XmlDocument();
            // With no identity name in the request, the handler gives the identityNotInDom fault.
            Processor.Process(new SendEmail(Request("<___aras_email_item___><Item type='EMail Message'><subject>s</subject></Item></___aras_email_item___>"), outDom));
            Assert.Equal("lookup:SendEmail_identityNotInDom", outDom.SelectSingleNode("//faultstring").InnerText);

            // An identity without an EMail Message item gives the emailNotInDom fault.
            Processor.Process(new SendEmail(Request("<___aras_email_identity_name___>Bob</___aras_email_identity_name___>"), outDom));
            Assert.Equal("lookup:SendEmail_emailNotInDom", outDom.SelectSingleNode("//faultstring").InnerText);

            // U-NOBODY matches no user, so GetItem returns "No items found." and the handler
            // reports UserNotFound.
            Processor.Process(new SendEmail(Request("<___aras_email_identity_name___>Bob</___aras_email_identity_name___><___aras_email_item___><Item type='EMail Message'><from_user>U-NOBODY</from_user></Item></___aras_email_item___>"), outDom));
            Assert.Equal("lookup:SendEmail_UserNotFound", outDom.SelectSingleNode("//faultstring").InnerText);
            Assert.Empty(Mails());
        }

        [Fact]
        public void SendEmailToIdentity_UserWithoutEmailAddress_RollsBackAndFails()
        {
            // The empty address of NoMail makes the send throw after exactly one rollback, and
            // nothing is written.
            var e = Assert.Throws<InnovatorServerException>(() => Processor.Process(new SendEmailToIdentity("NoMail", "s", "b", null, "admin")));

            Assert.Contains("Email address for to_identity not found or invalid", e.Message);
            Assert.Equal(1, _rollbacks);
            Assert.Empty(Mails());
        }

        [Fact]
        public void SetupSmtpToSendMail_DebugOptions_SkipSavesOrSendOnlyWithLicence()
        {
            // The same message is used for all three options and disposed at the end.
            using var msg = new MailMessage("admin@example.test", "ann@example.test", "s", "b");
            // "skip" writes nothing.
            _debugOption = "skip";
            Processor.Process(new SetupSmtpToSendMail(msg));
            Assert.Empty(Mails());

            // The value "supress" saves the mail as a file.
            _debugOption = "supress";
            Processor.Process(new SetupSmtpToSendMail(msg));
            Assert.Single(Mails());

            // Real delivery first asks the licence; a refusal rolls back and nothing is sent.
            _debugOption = "send";
            var e = Assert.Throws<InnovatorServerException>(() => Processor.Process(new SetupSmtpToSendMail(msg)));
            Assert.Contains("Failed to send an email: licence refused", e.Message);
            Assert.Equal(1, _rollbacks);
        }

        [Fact]
        public void HtmlViewWithoutCharset_IsMappedForGraph_AndSavedToFile()
        {
            // The plain body is empty, and the HTML view is added without a charset.
            using var msg = new MailMessage("admin@example.test", "ann@example.test", "s", "");
            msg.AlternateViews.Add(new AlternateView(new MemoryStream(Encoding.UTF8.GetBytes("<b>hi</b>")), "text/html"));

            // The Graph message body is taken from the HTML view's content.
            Assert.Equal("<b>hi</b>", Processor.Process(new MapToGraphApiMessage(msg)).Body.Content);

            _debugOption = "supress";
            Processor.Process(new SetupSmtpToSendMail(msg));
            Assert.EndsWith("<b>hi</b>", Assert.Single(Mails()));
        }

        private static XmlDocument Request(string content)
        {
            var dom = new XmlDocument();
            // The fragment is wrapped in an EmailItem Part request of the kind the SendEmail
            // handler reads.
            dom.LoadXml("<AML><Item type='Part' action='EmailItem'>" + content + "</Item></AML>");
            return dom;
        }

        // Answers the part's User, Identity, Alias and Member queries from the tables above.
        private void GetItem(XmlDocument inDom, XmlDocument outDom)
        {
            var item = inDom.DocumentElement;
            string result = null;
            switch (item.GetAttribute("type"))
            {
                case "User":
                    var id = item.GetAttribute("id");
                    // When nothing matches, FirstOrDefault gives a default tuple whose login is
                    // null, and that leaves result null.
                    var user = _users.FirstOrDefault(u => "U-" + u.Key == id || u.Value.login == item.GetNodeElement("login_name")).Value;
                    if (user.login != null)
                        result = $"<Item type='User'><email>{user.email}</email><first_name>{user.first}</first_name><last_name>{user.last}</last_name></Item>";
                    break;
                case "Identity":
                    // The Identity answer carries is_alias as 1 or 0, plus one Member relationship
                    // for each member name, which the handler then looks up by name.
                    if (_identities.TryGetValue(item.GetNodeElement("name"), out var identity))
                        result = $"<Item type='Identity' id='{identity.id}'><is_alias>{(identity.alias ? 1 : 0)}</is_alias><Relationships>"
                            + string.Concat((identity.members ?? Array.Empty<string>()).Select(n => $"<Item type='Member'><related_id><Item type='Identity'><name>{n}</name></Item></related_id></Item>"))
                            + "</Relationships></Item>";
                    break;
                case "Alias":
                    // related_id must be a key of _users, such as an identity id, or the indexer
                    // throws.
                    var alias = _users[item.GetNodeElement("related_id")];
                    result = $"<Item type='Alias'><source_id><Item type='User'><email>{alias.email}</email><first_name>{alias.first}</first_name><last_name>{alias.last}</last_name></Item></source_id></Item>";
                    break;
            }
            // An unknown type or a failed match gives the error reply; otherwise the result goes
            // inside a SOAP envelope, the same form for every type.
            if (result == null)
                outDom.SetErrorMessage("0", "No items found.");
            else
                outDom.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><Result>" + result + "</Result></SOAP-ENV:Body></SOAP-ENV:Envelope>");
        }

        private sealed class Context : IInnovatorContext
        {
            public Microsoft.AspNetCore.Http.HttpRequest Request => null;
            public IInnovatorSession Session => null;
            public IInnovatorApplicationState Application => null;
            public string PhysicalApplicationPath => null;
            public string ClientIPAddress => null;
            Aras.OAuth.Model.TokenValidationInfo IInnovatorContext.TokenValidationInfo => null;
            /// <summary>
            /// Every header reads as "ApplyItem", whatever name is asked for.
            /// </summary>
            public string GetDecodedHeader(string name) => "ApplyItem";
        }

        private class Proxy<T> : DispatchProxy
        {
            /// <summary>
            /// _answer is set once, right after the proxy is created, and receives every call.
            /// </summary>
            private Func<string, object[], object> _answer;

            public static T Create(Func<string, object[], object> answer)
            {
                // DispatchProxy.Create returns the interface type, so the cast goes through object
                // to reach the proxy class and set its field.
                var proxy = DispatchProxy.Create<T, Proxy<T>>();
                ((Proxy<T>)(object)proxy)._answer = answer;
                return proxy;
            }

            /// <summary>
            /// Only the method name is passed on, so property getters arrive as "get_" plus the
            /// property name, and overloads that share a name get the same answer.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => _answer(targetMethod.Name, args);
        }
    }
}
