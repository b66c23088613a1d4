using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Licensing;
using Aras.Server.Replication.ActionHandlers;
using Aras.Server.Replication.DependencyInjection;
using Autofac;
using Autofac.Core;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Replication
{
    public sealed class ReplicationTests : IDisposable
    {
        private readonly AmlStore _store = new();
        private readonly IContainer _container;
        private readonly TestDatabase _files = new();
        private readonly Dictionary<string, string> _targetVaultFiles = new();
        private readonly SoapServer _sourceVault;
        private readonly SoapServer _targetVault;

        public ReplicationTests()
        {
            // The source vault serves the file's content; the target vault takes the job and fetches the file from the vault it names.
            _sourceVault = new SoapServer((action, body) => "<Result>content of " + body.DocumentElement.GetAttribute("id") + "</Result>");
            _targetVault = new SoapServer((action, body) =>
            {
                using var client = new HttpClient();
                var reply = client.PostAsync(body.SelectSingleNode("Item/from_vault").InnerText,
                    new StringContent("<Item type='File' action='GetReplicatedFile' id='" + body.DocumentElement.GetAttribute("id") + "'/>", Encoding.UTF8, "text/xml")).Result;
                var content = new XmlDocument();
                content.LoadXml(reply.Content.ReadAsStringAsync().Result);
                _targetVaultFiles[body.SelectSingleNode("Item/filename").InnerText] = content.SelectSingleNode("//Result").InnerText;
                return "<Result>Ok</Result>";
            });

            var builder = new ContainerBuilder();
            var database = new Database { Current = _files };
            builder.RegisterInstance<IServerConnection>(_store);
            builder.RegisterInstance<IDatabase>(Fake.Of<IDatabase>(("get_InnDatabase", _ => database.Current), ("set_InnDatabase", a => database.Current = (InnovatorDatabase)a[0]),
                ("GetDatabaseOrThrowException", _ => _files.Connect())));
            builder.RegisterInstance<ITransactionManager>(new StoreTransactions(_store, database));
            builder.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
            builder.RegisterInstance<ISessionI18nProvider>(Fake.Of<ISessionI18nProvider>(("GetSessionI18nContext", _ => Fake.Of<ISessionI18nContext>())));
            builder.RegisterInstance<ISessionI18nContext>(Fake.Of<ISessionI18nContext>());
            builder.RegisterInstance<IMethodEvaluator>(Fake.Of<IMethodEvaluator>());
            builder.RegisterInstance<ISecurityPermissions>(Fake.Of<ISecurityPermissions>());
            builder.RegisterInstance<IServerEnvironment>(Fake.Of<IServerEnvironment>(("TransformUrl", a => a[0])));
            builder.RegisterInstance<ICacheItemType>(Fake.Of<ICacheItemType>(("GetItemType", a => new ItemTypeInfo { Id = "FILE", Name = (string)a[1] })));
            builder.RegisterInstance<ICacheProperties>(Fake.Of<ICacheProperties>());
            builder.RegisterInstance<IGuidModule>(Fake.Of<IGuidModule>(("NewId", _ => Guid.NewGuid().ToString("N"))));
            builder.RegisterInstance<ILogonUserInfo>(Fake.Of<ILogonUserInfo>(("get_ArasUser", _ => "admin"), ("get_ArasUserId", _ => "U1"), ("get_ArasDataBaseName", _ => "db")));
            builder.RegisterInstance<IErrorLookup>(Fake.Of<IErrorLookup>(("Lookup", a => a[0])));
            builder.RegisterType<LicenseManager>().As<ILicenseManager>();
            builder.RegisterActionProcessor();
            builder.RegisterModule(new ArasServerReplicationModule());
            _container = builder.Build();

            _store.Add($"<Item type='File' id='F1'><filename>a.txt</filename></Item>");
            _store.Add($"<Item type='Located' id='L1'><source_id>F1</source_id><related_id>V1</related_id><file_version>2</file_version></Item>");
        }

        public void Dispose()
        {
            _container.Dispose();
            _files.Dispose();
            _sourceVault.Dispose();
            _targetVault.Dispose();
        }

        private void AddTxn(string id, string status, string toVaultUrl, string extra = "")
        {
            _store.Add($"<Item type='ReplicationTxn' id='{id}'><replication_status>{status}</replication_status><file_id>F1</file_id>" +
                $"<from_vault><Item type='Vault' id='V1'><name>Source</name><vault_url>{_sourceVault.Url}</vault_url></Item></from_vault>" +
                $"<to_vault><Item type='Vault' id='V2'><name>Target</name><vault_url>{toVaultUrl}</vault_url></Item></to_vault>" +
                $"<replication_rule><Item type='ReplicationRule' id='R1'><replication_type>Copy</replication_type><max_wait>0100</max_wait></Item></replication_rule>" +
                $"<user_id><Item type='User' id='U1'/></user_id><not_before>2000-01-01T00:00:00</not_before>{extra}</Item>");
        }

        private XmlElement RunQueuePass()
        {
            var outDom = new XmlDocument();
            var result = outDom.MakeBordersImplementation();
            _container.Resolve<IActionProcessor>().Process(new ProcessQueue(false, result, new ProcessTxnCounter(), new ReplicationQueueParameters(25, 50, 5000)));
            return (XmlElement)result.SelectSingleNode("Item");
        }

        [Fact]
        public void QueuePass_SendsTheDueJobToTheTargetVault_WhichFetchesTheFileFromTheSource()
        {
            AddTxn("T1", "NotStarted", _targetVault.Url);

            var summary = RunQueuePass();

            Assert.Equal("content of F1", _targetVaultFiles["a.txt"]);
            var sent = _targetVault.Requests.Single();
            Assert.Equal("PostReplicationTxn", sent.Action);
            Assert.Equal("T1", sent.Body.SelectSingleNode("Item/txn_id").InnerText);
            Assert.Equal("replicate", sent.Body.DocumentElement.GetAttribute("action"));
            var txn = _store.Get("T1");
            Assert.Equal("Pending", txn.getProperty("replication_status"));
            Assert.False(string.IsNullOrEmpty(txn.getProperty("start_time")));
            Assert.Equal("1", summary.GetAttribute("processed"));
            Assert.Equal("0", summary.GetAttribute("need_processing"));
        }

        [Fact]
        public void QueuePass_RecordsAFailedTransferWithItsError()
        {
            string closedVault = _targetVault.Url;
            _targetVault.Dispose();
            AddTxn("T1", "NotStarted", closedVault);

            var summary = RunQueuePass();

            var txn = _store.Get("T1");
            Assert.Equal("Failed", txn.getProperty("replication_status"));
            Assert.StartsWith("Error : Replication request to the vault server '" + closedVault, txn.getProperty("error_msg"));
            Assert.False(string.IsNullOrEmpty(txn.getProperty("end_time")));
            Assert.Equal("1", summary.GetAttribute("failed"));
        }

        [Fact]
        public void ProcessReplicationQueue_IsRefusedWithoutAReplicationLicence()
        {
            AddTxn("T1", "NotStarted", _targetVault.Url);
            var inDom = new XmlDocument();
            inDom.LoadXml("<Item max_batch='25' max_pending='50' vault_timeout='5000'/>");
            var action = _container.ResolveKeyed<IAction>("ProcessReplicationQueue", new PositionalParameter(0, inDom), new PositionalParameter(1, new XmlDocument()));

            var error = Assert.Throws<InnovatorServerException>(() => _container.Resolve<IActionProcessor>().Process(action));

            Assert.Equal("Vault replication is supported only with a valid subscription", error.Message);
            Assert.Equal("NotStarted", _store.Get("T1").getProperty("replication_status"));
            Assert.Empty(_targetVault.Requests);
        }

        [Theory]
        [InlineData("<Item max_batch='7' max_pending='8' vault_timeout='9'/>", 7, 8, 9)]
        [InlineData("<Item max_batch='-1' max_pending='x' vault_timeout='0'/>", 25, 50, 5000)]
        public void QueueParameters_ReplaceMissingOrNonPositiveValuesWithDefaults(string item, int batch, int pending, int timeout)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(item);

            Assert.Equal(new ReplicationQueueParameters(batch, pending, timeout), _container.Resolve<IActionProcessor>().Process(new GetQueueParameters(inDom)));
        }

        [Theory]
        [InlineData("<Item type='Located' id='L2'><source_id>F1</source_id><related_id>V3</related_id><file_version>3</file_version></Item>", "The replicated file is stale in the source vault")]
        [InlineData("<Item type='Located' id='L2'><source_id>F1</source_id><related_id>V2</related_id><file_version>2</file_version></Item>", "The replicated file is up-to-date in the target vault")]
        public void QueuePass_DiscardsJobsWithAStaleSourceOrAnUpToDateTarget(string located, string reason)
        {
            _store.Add(located);
            AddTxn("T1", "NotStarted", _targetVault.Url);

            RunQueuePass();

            Assert.Equal("Discarded", _store.Get("T1").getProperty("replication_status"));
            Assert.Equal(reason, _store.Get("T1").getProperty("error_msg"));
            Assert.Empty(_targetVault.Requests);
        }

        [Fact]
        public void QueuePass_LeavesAJobQueuedWhileTheSameCopyIsPending_AndCountsFilesLockedByOthers()
        {
            _files.ExecuteSQL("INSERT INTO innovator.[FILE] (ID, LOCKED_BY_ID) VALUES ('F1', 'U2')");
            AddTxn("T0", "Pending", _targetVault.Url, $"<start_time>{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss}</start_time>");
            AddTxn("T1", "NotStarted", _targetVault.Url);

            var summary = RunQueuePass();

            Assert.Equal("NotStarted", _store.Get("T1").getProperty("replication_status"));
            Assert.Empty(_targetVault.Requests);
            Assert.Equal("1", summary.GetAttribute("need_processing"));
            Assert.Equal("1", summary.GetAttribute("locked_by_others"));
        }

        [Fact]
        public void Cleanup_FailsJobsPendingPastMaxWaitAndMovesFinishedJobsToTheLog()
        {
            AddTxn("T1", "Pending", _targetVault.Url, $"<start_time>{DateTime.UtcNow.AddHours(-2):yyyy-MM-ddTHH:mm:ss}</start_time>");
            AddTxn("T2", "Pending", _targetVault.Url, $"<start_time>{DateTime.UtcNow.AddMinutes(-30):yyyy-MM-ddTHH:mm:ss}</start_time>");
            var outDom = new XmlDocument();

            _container.Resolve<IActionProcessor>().Process(new ProcessCompletedAndHangedTxns(null, outDom.MakeBordersImplementation(), outDom));

            Assert.Null(_store.Find("T1"));
            var log = _store.Items.Single(i => i.GetAttribute("type") == "ReplicationTxnLog");
            Assert.Equal("Failed", log.SelectSingleNode("replication_status").InnerText);
            Assert.Equal("Exceeded allowed pending timeout of '01h00min'", log.SelectSingleNode("error_msg").InnerText);
            Assert.Equal("Pending", _store.Get("T2").getProperty("replication_status"));
        }

        [Fact]
        public void NotBeforeTime_IsNowForAnImmediateRule_AndTheNextReplicationTimeOfDayForAScheduledOne()
        {
            var processor = _container.Resolve<IActionProcessor>();
            string NotBefore(string mode, string time)
            {
                var rule = new Innovator(_store).newItem("ReplicationRule");
                rule.setProperty("replication_mode", mode);
                rule.setProperty("replication_time", time);
                return processor.Process(new CalcNotBeforeTime(rule));
            }
            DateTime now = DateTime.UtcNow, later = now.AddHours(1), earlier = now.AddHours(-1);

            Assert.InRange(DateTime.Parse(NotBefore("Immediate", "")), now.AddSeconds(-1), DateTime.UtcNow);
            Assert.Equal($"{later:yyyy-MM-ddTHH:mm}:00", NotBefore("Scheduled", $"{later:HHmm}"));
            Assert.Equal($"{earlier.AddDays(1):yyyy-MM-ddTHH:mm}:00", NotBefore("Scheduled", $"{earlier:HHmm}"));
        }

        /// <summary>Plays the server's AML for the item types replication reads and writes, held as XML.</summary>
        private sealed class AmlStore : IServerConnection
        {
            public List<XmlElement> Items { get; private set; } = new();
            private readonly XmlDocument _doc = new();

            public void Add(string aml)
            {
                var doc = new XmlDocument();
                doc.LoadXml(aml);
                Items.Add((XmlElement)_doc.ImportNode(doc.DocumentElement, true));
            }

            public XmlElement Find(string id) => Items.FirstOrDefault(i => i.GetAttribute("id") == id);

            public Item Get(string id)
            {
                var doc = new XmlDocument();
                doc.AppendChild(doc.ImportNode(Find(id), true));
                return new Innovator(this).getItemInDom(doc);
            }

            public List<XmlElement> Snapshot() => Items.Select(i => (XmlElement)i.CloneNode(true)).ToList();

            public void Restore(List<XmlElement> items) => Items = items;

            public void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom)
            {
                var result = new List<XmlElement>();
                foreach (XmlElement query in inDom.SelectNodes("/AML/Item"))
                {
                    string action = query.GetAttribute("action");
                    var matches = Items.Where(i => Matches(i, query)).ToList();
                    switch (action)
                    {
                        case "get":
                            result.AddRange(matches);
                            break;
                        case "add":
                            var added = (XmlElement)_doc.ImportNode(query, true);
                            added.SetAttribute("id", Guid.NewGuid().ToString("N"));
                            Items.Add(added);
                            result.Add(added);
                            break;
                        case "edit":
                            foreach (XmlElement property in query.ChildNodes.OfType<XmlElement>())
                            {
                                var target = matches.Single();
                                (target[property.Name] ?? target.AppendChild(_doc.CreateElement(property.Name))).InnerText = property.InnerText;
                            }
                            break;
                        case "delete":
                            matches.ForEach(i => Items.Remove(i));
                            break;
                    }
                }
                outDom.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body>" +
                    (result.Count == 0 && inDom.SelectSingleNode("/AML/Item[@action='get']") != null
                        ? "<SOAP-ENV:Fault><faultcode>0</faultcode><faultstring>No items of type found.</faultstring></SOAP-ENV:Fault>"
                        : "<Result>" + string.Concat(result.Select(i => i.OuterXml)) + "</Result>") + "</SOAP-ENV:Body></SOAP-ENV:Envelope>");
            }

            private static bool Matches(XmlElement item, XmlElement query)
            {
                if (item.GetAttribute("type") != query.GetAttribute("type") || (query.HasAttribute("id") && item.GetAttribute("id") != query.GetAttribute("id")))
                {
                    return false;
                }
                if (query.GetAttribute("action") != "get")
                {
                    return true;
                }
                return query.ChildNodes.OfType<XmlElement>().Where(p => p.Name != "Relationships").All(p => p.Name == "or"
                    ? p.ChildNodes.OfType<XmlElement>().Any(c => PropertyMatches(item, c))
                    : PropertyMatches(item, p));
            }

            private static bool PropertyMatches(XmlElement item, XmlElement condition)
            {
                var property = item[condition.Name];
                string value = property?["Item"]?.GetAttribute("id") ?? property?.InnerText;
                return condition.GetAttribute("condition") switch
                {
                    "is null" => string.IsNullOrEmpty(value),
                    "le" => value != null && string.CompareOrdinal(value, condition.InnerText) <= 0,
                    _ => value == condition.InnerText,
                };
            }

            public string getUserID() => "U1";

            public string GetDatabaseName() => "db";

            public string getFileUrl(string fileId, UrlType type, VaultUrlType vaultUrlType) => throw new NotSupportedException();
        }

        /// <summary>The server's transactions over the store: a rollback brings back the items as they were at the start.</summary>
        private sealed class StoreTransactions : ITransactionManager
        {
            private readonly AmlStore _store;
            private readonly Database _database;
            private List<XmlElement> _start;

            public StoreTransactions(AmlStore store, Database database)
            {
                _store = store;
                _database = database;
            }

            public InnovatorDatabase InnovatorDatabase => _database.Current;
            public bool HasActiveTransactions => _start != null;
            public void BeginTransaction() => _start = _store.Snapshot();
            public void CommitTransaction() => _start = null;
            public void RollbackTransaction() { _store.Restore(_start); _start = null; }
            public void CommitTransactions() => CommitTransaction();
            public void RollbackTransactions() => RollbackTransaction();
            public void ExecuteInSeparateTransaction(Action<InnovatorDatabase> action) => throw new NotSupportedException();
        }

        private sealed class Database
        {
            public InnovatorDatabase Current { get; set; }
        }

        /// <summary>An interface answered by the given functions by member name, with defaults for the rest.</summary>
        private class Fake : DispatchProxy
        {
            private Dictionary<string, Func<object[], object>> _members;

            public static T Of<T>(params (string Name, Func<object[], object> Answer)[] members)
            {
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._members = members.ToDictionary(m => m.Name, m => m.Answer);
                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                _members.TryGetValue(targetMethod.Name, out var answer) ? answer(args)
                : targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }
    }
}
