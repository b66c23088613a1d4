/*
 * Unit tests for the mass-promotion Methods, with a local SoapServer whose Answer plays the
 * server. Answer keeps the record statuses in _records and logs every request in _sent, together
 * with the identities granted at that moment. It answers faults for the ids in _refusedPromotions
 * and _refusedUpdates. The Methods talk to it through a logged-in HttpServerConnection and get
 * small fakes for error lookup, life cycle, team, transactions and permissions. The tests then
 * assert on the requests that were sent and on the record state that remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.MassPromote;
using Aras.Server.Security;
using Backend.Tests.Support;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Backend.Tests.MassPromote
{
    public class MassPromoteTests : IDisposable
    {
        /// <summary>
        /// SOAP fault template; {0} becomes the faultstring, e.g. "Bad id list".
        /// </summary>
        private const string Fault = "<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>{0}</faultstring></SOAP-ENV:Fault>";

        /// <summary>
        /// Records of mass promotion MP1, keyed by record id, each with its item id and
        /// status_error; R3 starts as Complete. An update replaces only the status.
        /// </summary>
        private readonly Dictionary<string, (string ItemId, string Status)> _records = new()
        {
            ["R1"] = ("P1", "Pending"), ["R2"] = ("P2", "Pending"), ["R3"] = ("P3", "Complete"),
        };
        /// <summary>
        /// Part ids whose promoteItem is answered with a fault.
        /// </summary>
        private readonly HashSet<string> _refusedPromotions = new();
        /// <summary>
        /// Record ids whose update is answered with a fault.
        /// </summary>
        private readonly HashSet<string> _refusedUpdates = new();
        /// <summary>
        /// Every request, with a copy of Permissions.Granted taken when it arrived, so a test can
        /// see which identities were granted during a call.
        /// </summary>
        private readonly List<(string Action, string Type, string Id, XmlElement Item, string[] Granted)> _sent = new();
        private readonly Permissions _permissions = new();
        /// <summary>
        /// Transactions do nothing, and ExecuteInSeparateTransaction runs its action inline.
        /// </summary>
        private readonly Transactions _transactions = new();
        private readonly SoapServer _server;
        private readonly HttpServerConnection _connection;

        public MassPromoteTests()
        {
            _server = new SoapServer(Answer);
            _connection = new HttpServerConnection(_server.Url, "db", "admin", "pw", null, null);
            // Login sends ValidateUser, which Answer returns as user U1; this request is logged in
            // _sent as well.
            _connection.Login();
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public void PromoteAndUpdate_TransitionUserMayNotTake_PromotesWithoutComment()
        {
            // Permissions.Identities stays empty, so IdentityListHasId finds no match for the
            // transition role ROLE_Owner. Although getComment is true, the test expects no
            // comments on the promotion and no got_comment on the record update.
            var method = PromoteMethod(new MemoryCache(new MemoryCacheOptions()), Transition("Owner", getComment: true));

            method.Main(PromoteRequest("P1"), new XmlDocument(), null);

            // Assert.Single also returns the only promoteItem request, so its item can be
            // inspected.
            var promotion = Assert.Single(Sent("Part", "promoteItem"));
            Assert.Null(promotion.Item.GetItemProperty("comments"));
            Assert.Null(Sent("mpo_MassPromotionRecord", "update").Single().Item.GetItemProperty("got_comment"));
        }

        [Fact]
        public void PromoteAndUpdate_RecordNoLongerPending_IsRefused_AndUnlocked()
        {
            var method = PromoteMethod(new MemoryCache(new MemoryCacheOptions()), Transition("Owner", getComment: false));
            // Promoting P2 completes R2 and fills the cache that the second call reuses.
            method.Main(PromoteRequest("P2"), new XmlDocument(), null);
            // Another session completes R1 while the cached mass promotion still says Pending; the lock reads it.
            _records["R1"] = ("P1", "Complete");

            // ErrorLookup returns the key itself, so the message is the bare resource name.
            var error = Assert.Throws<ArgumentException>(() => method.Main(PromoteRequest("P1"), new XmlDocument(), null));

            Assert.Equal("mpo_MassPromotionRecordWasProcessed", error.Message);
            Assert.Equal(new[] { "P2" }, Sent("Part", "promoteItem").Select(p => p.Id));
            // R2 is unlocked by the first call and R1 by the refused one, so a refused record is
            // still unlocked.
            Assert.Equal(new[] { "R2", "R1" }, Sent("mpo_MassPromotionRecord", "unlock").Select(u => u.Id));
        }

        [Fact]
        public void PromoteAndUpdate_ServerRefusesPromotion_SavesRecordFailedWithItsMessage()
        {
            _refusedPromotions.Add("P1");
            var method = PromoteMethod(new MemoryCache(new MemoryCacheOptions()), Transition("Owner", getComment: false));
            var outDom = new XmlDocument();

            method.Main(PromoteRequest("P1"), outDom, null);

            // The stored status is "Failed: " followed by the faultstring. The update case of
            // Answer writes that status_error into _records.
            Assert.Equal(("P1", "Failed: Item is not in the start state"), _records["R1"]);
            Assert.Equal("Failed: Item is not in the start state", outDom.SelectSingleNode("//Relationships/Item/status").InnerText);
            Assert.Single(Sent("mpo_MassPromotionRecord", "unlock"));
        }

        [Fact]
        public void PromoteAndUpdate_ItemWithoutRecord_IsRefusedBeforeAnyLock()
        {
            var method = PromoteMethod(new MemoryCache(new MemoryCacheOptions()), Transition("Owner", getComment: false));

            // P9 has no record in MP1. ErrorLookup joins the key, the item type and the id with
            // spaces.
            var error = Assert.Throws<ArgumentException>(() => method.Main(PromoteRequest("P9"), new XmlDocument(), null));

            Assert.Equal("mpo_MassPromotionRecordNotExists Part P9", error.Message);
            // No request of any kind goes to a record, not even a lock.
            Assert.DoesNotContain(_sent, s => s.Type == "mpo_MassPromotionRecord");
        }

        [Fact]
        public void SetupOperation_FailedItemQuery_AddsNothing()
        {
            // BAD in the id list makes Answer fault the Part get that uses the 'in' condition.
            var request = Request("<itemtype_name>Part</itemtype_name><idlist>P1,BAD</idlist>");
            // ServerApply sends the Method's applies through the connection to Answer.
            var setup = new MpoSetupOperation(new ServerApply(_connection), new ErrorLookup(), _connection, _permissions);

            var error = Assert.Throws<InnovatorServerException>(() => setup.Main(request, new XmlDocument(), null));

            Assert.Equal("Bad id list", error.Message);
            // The failed query ends the setup before any mpo_MassPromotion add is sent.
            Assert.Empty(Sent("mpo_MassPromotion", "add"));
        }

        [Fact]
        public void Cancel_ServerRefusesARecordsUpdate_FailsInsteadOfReportingItCancelled()
        {
            // The update of R1 is answered with the "No permission to update" fault.
            _refusedUpdates.Add("R1");
            var cancel = new MpoCancelOperation(new ErrorLookup(), _connection, _permissions);

            Assert.Throws<ItemErrorException>(() => cancel.Main(Request("<id>MP1</id>"), new XmlDocument(), null));

            // R1 keeps Pending because the refused update never reaches _records.
            Assert.Equal(("P1", "Pending"), _records["R1"]);
            Assert.Single(Sent("mpo_MassPromotionRecord", "unlock"));
        }

        /// <summary>
        /// Every test passes a fresh MemoryCache, so a cached mass promotion lives only as long as
        /// one test's method.
        /// </summary>
        private MpoPromoteAndUpdate PromoteMethod(IMemoryCache cache, LifeCycleTransitionInfo transition) =>
            new(new ErrorLookup(), new Lifecycle(transition), new Team(), _connection, _transactions, _permissions, cache);

        private static LifeCycleTransitionInfo Transition(string roleName, bool getComment)
        {
            var role = new IdentityInfo { Id = "ROLE_" + roleName, Name = roleName, IsSystem = true };
            // The transition goes from S1 "Preliminary" to S2 "Released". This matches the
            // current_state S1 that Answer gives each Part and MP1's target_state Released.
            return new LifeCycleTransitionInfo("T1", State("S1", "Preliminary"), State("S2", "Released"), role, getComment, null, null, false);
        }

        /// <summary>
        /// Every state belongs to map MAP1, the only map for which Lifecycle returns transitions.
        /// </summary>
        private static LifeCycleStateInfo State(string id, string name) =>
            new(id, "MAP1", name, name, false, false, null, null, null, null, false);

        private static XmlDocument PromoteRequest(string itemId) => Request($"<id>MP1</id><item_id>{itemId}</item_id>");

        private static XmlDocument Request(string properties)
        {
            var request = new XmlDocument();
            request.LoadXml($"<AML><Item type='mpo_MassPromotion'>{properties}</Item></AML>");
            return request;
        }

        /// <summary>
        /// Filters on the item's own action attribute, not on the SOAP action the request was sent
        /// with.
        /// </summary>
        private IEnumerable<(string Action, string Type, string Id, XmlElement Item, string[] Granted)> Sent(string type, string action) =>
            _sent.Where(s => s.Type == type && s.Item.GetAttribute("action") == action);

        /// <summary>
        /// Built from the current _records entry, so every later answer shows status changes.
        /// </summary>
        private string Record(string id) =>
            $"<Item type='mpo_MassPromotionRecord' id='{id}'><before_promote_item_id>{_records[id].ItemId}</before_promote_item_id><status_error>{_records[id].Status}</status_error></Item>";

        /// <summary>Plays the server: the mass promotion MP1 with its records, the Part items and their lifecycle.</summary>
        private string Answer(string action, XmlDocument body)
        {
            // The item is either the direct child of the Body's element or sits inside an AML
            // wrapper. It can be null, which is why the logging uses ?.
            var item = (XmlElement)body.SelectSingleNode("//*[local-name()='Body']/*/Item | //*[local-name()='Body']/*/AML/Item");
            _sent.Add((action, item?.GetAttribute("type"), item?.GetAttribute("id"), item, _permissions.Granted.ToArray()));
            // Answered before the item is dereferenced below.
            if (action == "ValidateUser")
                return "<Result><id>U1</id></Result>";
            var id = item.GetAttribute("id");
            // Cases are tried in order. The refused-update guard must come before the general
            // update, and the record wildcard, which answers lock, unlock and get, must come after
            // both.
            switch (item.GetAttribute("type"), item.GetAttribute("action"))
            {
                case ("mpo_MassPromotion", "get"):
                    // Always answers MP1, whatever id was asked for, with every record in _records
                    // as a relationship.
                    return "<Result><Item type='mpo_MassPromotion' id='MP1'><id>MP1</id><itemtype_name>Part</itemtype_name><target_state>Released</target_state>"
                        + "<transition_comment>as planned</transition_comment><Relationships>" + string.Concat(_records.Keys.Select(Record)) + "</Relationships></Item></Result>";
                case ("mpo_MassPromotionRecord", "update") when _refusedUpdates.Contains(id):
                    return string.Format(Fault, "No permission to update");
                case ("mpo_MassPromotionRecord", "update"):
                    // Only status_error comes from the request; the record keeps its ItemId.
                    _records[id] = (_records[id].ItemId, item.GetItemProperty("status_error"));
                    return $"<Result>{Record(id)}</Result>";
                case ("mpo_MassPromotionRecord", _):
                    return $"<Result>{Record(id)}</Result>";
                case ("mpo_MassPromotion", "add"):
                    return "<Result><Item type='mpo_MassPromotion' id='MP9'/></Result>";
                // A get with an 'in' condition on id is the item query of the setup. config_id is
                // numbered by position, so "P1,P2" gives C1 and C2.
                case ("Part", "get") when item.SelectSingleNode("id[@condition='in']")?.InnerText is { } idList:
                    return idList.Contains("BAD") ? string.Format(Fault, "Bad id list")
                        : "<Result>" + string.Concat(idList.Split(',').Select((p, i) => $"<Item type='Part' id='{p}'><id>{p}</id><keyed_name>{p}-kn</keyed_name><config_id>C{i + 1}</config_id><state>Preliminary</state></Item>")) + "</Result>";
                case ("Part", "get"):
                    // Any other Part get answers owner OWNER1 and current_state S1, the from state
                    // of the transition.
                    return $"<Result><Item type='Part' id='{id}'><owned_by_id>OWNER1</owned_by_id><current_state>S1</current_state></Item></Result>";
                case ("Part", "promoteItem"):
                    return _refusedPromotions.Contains(id) ? string.Format(Fault, "Item is not in the start state") : $"<Result><Item type='Part' id='{id}'/></Result>";
                // Only P1 has next states, Released and Obsolete; for other parts the request
                // falls through to the default fault.
                case ("Part", "getItemNextStates") when id == "P1":
                    return "<Result>" + string.Concat(new[] { ("S2", "Released"), ("S3", "Obsolete") }.Select(s =>
                        $"<Item type='Life Cycle Transition' id='T{s.Item1}'><to_state><Item type='Life Cycle State' id='{s.Item1}'><name>{s.Item2}</name></Item></to_state></Item>")) + "</Result>";
                default:
                    return string.Format(Fault, "not found");
            }
        }

        private sealed class ErrorLookup : IErrorLookup
        {
            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => Lookup(name, new object[] { par1 });
            public string Lookup(string name, string par1, string par2) => Lookup(name, new object[] { par1, par2 });
            public string Lookup(string name, object par1, string par2, string par3) => Lookup(name, new[] { par1, par2, par3 });
            /// <summary>
            /// Appends the parameters to the key with spaces, e.g. Lookup("x", "Part", "P9") gives
            /// "x Part P9".
            /// </summary>
            public string Lookup(string name, params object[] parameters) => string.Join(" ", new object[] { name }.Concat(parameters));
        }

        /// <summary>Applies AML through the played server, as the server's own apply would.</summary>
        private sealed class ServerApply(IServerConnection connection) : IApplyItem
        {
            /// <summary>
            /// Sends inDom with the ApplyItem SOAP action and writes the answer into outDom.
            /// </summary>
            public void ApplyItem(XmlDocument inDom, XmlDocument outDom) => connection.CallAction("ApplyItem", inDom, outDom);
        }

        private sealed class Permissions : ISecurityPermissions
        {
            /// <summary>
            /// Names of the identities granted right now. GrantIdentity adds a name and disposing
            /// the returned Revoke removes it again, so _sent snapshots show only grants that are
            /// still active.
            /// </summary>
            public readonly List<string> Granted = new();
            public readonly HashSet<string> Identities = new();
            public bool IsDefined => true;
            public IReadOnlyCollection<string> CurrentUserIdentitiesList => Identities;
            public string IdentityListId => null;
            /// <summary>
            /// Only the Identity overload of GrantIdentity is supported; the calls that throw
            /// NotSupportedException must not be used by the Methods under test.
            /// </summary>
            public IDisposable GrantIdentity(string identityId) => throw new NotSupportedException();
            public IDisposable GrantIdentity(Identity identity)
            {
                Granted.Add(identity.Name);
                return new Revoke(() => Granted.Remove(identity.Name));
            }
            public void SetIdentitiesList(IList<string> identitiesList) => throw new NotSupportedException();
            /// <summary>
            /// Checks the given ids against Identities, which no test fills, so this answers false.
            /// </summary>
            public bool IdentityListHasId(IEnumerable<string> ids) => ids.Any(Identities.Contains);
            public bool IdentityListHasId(IReadOnlyCollection<string> identityList, IEnumerable<string> ids) => ids.Any(identityList.Contains);
            public IEnumerable<string> GetIsAliasIdentitiesList() => Identities;
            /// <summary>
            /// The user never has root or admin identity here.
            /// </summary>
            public bool UserHasRootIdentity() => false;
            public bool UserHasAdminIdentity() => false;
            public bool UserHasRootOrAdminIdentity() => false;
            public (IReadOnlyCollection<string> idsInitial, IReadOnlyDictionary<string, Aras.Server.Security.IdentityGrant> identityGrantById) GetState() => throw new NotSupportedException();
        }

        private sealed class Revoke(Action revoke) : IDisposable
        {
            public void Dispose() => revoke();
        }

        private sealed class Transactions : ITransactionManager
        {
            public InnovatorDatabase InnovatorDatabase => null;
            public bool HasActiveTransactions => false;
            public void BeginTransaction() { }
            public void CommitTransaction() { }
            public void RollbackTransaction() { }
            public void CommitTransactions() { }
            public void RollbackTransactions() { }
            public void ExecuteInSeparateTransaction(Action<InnovatorDatabase> action)
            {
                // The action gets a null database, so it must not use that database.
                action(null);
            }
        }

        private sealed class Lifecycle(LifeCycleTransitionInfo transition) : ICacheLifecycle
        {
            /// <summary>
            /// Only the transition's from state is known; every other id gives null.
            /// </summary>
            public LifeCycleStateInfo GetLCSInfo(string id) => id == transition.FromState.Id ? transition.FromState : null;
            public LifeCycleMapInfo GetLcMap(string id) => null;
            /// <summary>
            /// Returns the single transition for MAP1 and an empty list for any other map.
            /// </summary>
            public LCTransitionsList GetLcTransitions(string sourceId) => new(sourceId == "MAP1" ? new List<LifeCycleTransitionInfo> { transition } : new List<LifeCycleTransitionInfo>());
        }

        private sealed class Team : ICacheTeam
        {
            /// <summary>
            /// Teams have no identities.
            /// </summary>
            public TeamIdentitiesList GetTeamIdentities(string teamId) => new();
        }
    }
}
