using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MetaData.ItemType.Events.Default;
using Aras.Server.Core.SoapActions;
using Aras.Server.CustomizationsFramework.Autofac;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;
using Aras.Server.Lifecycle.DependencyInjection;
using Autofac;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Lifecycle
{
    /// <summary>
    /// Promotion and next states through the lifecycle module's handlers, the lifecycle rows in a
    /// test database. Map: Preliminary -> In Review (role ID-ME), In Review -> Released
    /// (role ID-ME, releases), In Review -> Obsolete (role ID-OTHER). The user holds ID-ME.
    /// </summary>
    public class LifecycleTests : IDisposable
    {
        private readonly TestDatabase _db = new TestDatabase();
        private readonly List<string> _events = new();
        private readonly List<string> _tracked = new();
        private readonly List<string> _filledIds = new();
        private readonly IContainer _container;
        private static readonly ItemTypeInfo Part = new ItemTypeInfo { Id = "IT-PART", Name = "Part", InstanceData = "Part", IsVersionable = true };

        public LifecycleTests()
        {
            _db.ExecuteSQL(@"INSERT INTO innovator.PART (ID, CURRENT_STATE, STATE, IS_RELEASED, LOCKED_BY_ID, EFFECTIVE_DATE) VALUES
  ('P1', 'S-PRE', 'Preliminary', '0', NULL, NULL), ('P2', 'S-REV', 'In Review', '0', NULL, '2000-01-01'), ('P3', 'S-PRE', 'Preliminary', '0', 'U-OTHER', NULL);
INSERT INTO innovator.LIFE_CYCLE_STATE (ID, NAME, KEYED_NAME, STATE_PERMISSION_ID, SOURCE_ID, SET_IS_RELEASED, SET_NOT_LOCKABLE) VALUES
  ('S-PRE', 'Preliminary', 'Preliminary', NULL, 'M1', '0', '0'), ('S-REV', 'In Review', 'In Review', NULL, 'M1', '0', '0'),
  ('S-REL', 'Released', 'Released', NULL, 'M1', '1', '0'), ('S-OBS', 'Obsolete', 'Obsolete', NULL, 'M1', '0', '0');
INSERT INTO innovator.LIFE_CYCLE_TRANSITION (ID, SOURCE_ID, FROM_STATE, TO_STATE, ROLE, GET_COMMENT, EXECUTE_POST_IN_TXN) VALUES
  ('T1', 'M1', 'S-PRE', 'S-REV', 'ID-ME', '0', '0'), ('T2', 'M1', 'S-REV', 'S-REL', 'ID-ME', '0', '0'), ('T3', 'M1', 'S-REV', 'S-OBS', 'ID-OTHER', '0', '0');");
            var builder = new ContainerBuilder();
            builder.RegisterActionProcessor();
            builder.RegisterModule(new LifecycleModule(Proxy<ICustomizationResolver>.Create((m, a) => null)));
            builder.RegisterInstance(new ServerEvents(_events)).As<IActionHandler<ExecuteOnXxxServerEvent, bool>>();
            builder.RegisterInstance(Proxy<IDatabase>.Create((m, a) => _db));
            builder.RegisterInstance(Proxy<ICache>.Create(Cache()));
            builder.RegisterInstance(Proxy<IGetItem>.Create(GetItem));
            builder.RegisterInstance(Proxy<IErrorLookup>.Create((m, a) => a[0]));
            builder.RegisterInstance(Proxy<ICacheItemType>.Create((m, a) => Part));
            builder.RegisterInstance(Proxy<ICacheIdentity>.Create((m, a) => new IdentityInfo { Id = (string)a[1], KeyedName = (string)a[1] }));
            builder.RegisterInstance(Proxy<ICacheMethod>.Create((m, a) => null));
            builder.RegisterInstance(Proxy<ICacheTeam>.Create((m, a) => null));
            builder.RegisterInstance(Proxy<ILogonUserInfo>.Create((m, a) => "U-ME"));
            builder.RegisterInstance(Proxy<IPermissions>.Create((m, a) => Proxy<ISecurityPermissions>.Create((n, b) => ((IEnumerable<string>)b[0]).Contains("ID-ME"))));
            builder.RegisterInstance(Proxy<IChangeTracker>.Create((m, a) => { _tracked.Add(m + ":" + a[0]); return null; }));
            builder.RegisterInstance(Proxy<ITransaction>.Create((m, a) => true));
            builder.RegisterInstance(Proxy<IApplyMethod>.Create((m, a) => throw new NotSupportedException(m)));
            builder.RegisterInstance<IInnovatorContext>(new Context());
            builder.RegisterInstance(Proxy<ISoapActionNameTransformer>.Create((m, a) => null));
            builder.RegisterInstance(Proxy<ISessionI18nProvider>.Create((m, a) => Proxy<ISessionI18nContext>.Create((n, b) => "en-US")));
            builder.RegisterInstance(Proxy<IVersioningDisciplineFactory>.Create((m, a) => new NoVersioning()));
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _db.Dispose();
        }

        [Fact]
        public void PromoteMovesItemAlongAllowedTransitionAndSetsItsState()
        {
            var outDom = Promote("P1", "In Review");

            Assert.Equal("Ok.", outDom.SelectSingleNode("//Result").InnerText);
            Assert.Equal("S-REV|In Review|0", Row("P1"));
            Assert.Equal(new[] { "onPromote", "onBeforePromote", "onAfterPromote" }, _events);
            Assert.Equal(new[] { "BeforeAction:Promote", "AfterAction:Promote" }, _tracked);
        }

        [Fact]
        public void PromoteToStateWithoutTransitionFromCurrentStateIsRefused()
        {
            var error = Assert.Throws<InnovatorServerException>(() => Promote("P1", "Released"));

            Assert.Equal("PromoteItem_InternalErrorTransitionNotFound", error.Message);
            Assert.Equal("S-PRE|Preliminary|0", Row("P1"));
            Assert.Empty(_tracked);
        }

        [Fact]
        public void NextStatesListOnlyTransitionsFromCurrentStateTheUserHolds()
        {
            var inDom = new XmlDocument();
            inDom.LoadXml("<Item type='Part' id='P2' action='getItemNextStates' />");
            var outDom = new XmlDocument();

            _container.Resolve<IActionProcessor>().Process(new GetItemNextStates(inDom, outDom));

            Assert.Equal(new[] { "T2" }, _filledIds);
        }

        [Fact]
        public void LockedItemIsNotPromoted()
        {
            Assert.Throws<ItemIsLockedException>(() => Promote("P3", "In Review"));
            Assert.Equal("S-PRE|Preliminary|0", Row("P3"));
        }

        [Fact]
        public void ReleasingStateRefusesEffectiveDateBeforeToday()
        {
            var error = Assert.Throws<InvalidEffectiveDateValueException>(() => Promote("P2", "Released"));

            Assert.Equal(InvalidEffectiveDateValueException.FailureReason.ShouldBeGreaterOrEqualsCurrent, error.Reason);
            Assert.Equal("S-REV|In Review|0", Row("P2"));
        }

        [Fact]
        public void ReleasingStateSetsReleasedFlagWhenEffectiveDateIsValid()
        {
            _db.ExecuteSQL("UPDATE innovator.PART SET EFFECTIVE_DATE = '2999-01-01' WHERE ID = 'P2'");

            Promote("P2", "Released");

            Assert.Equal("S-REL|Released|1", Row("P2"));
        }

        [Fact]
        public void RequestWithoutTargetStateAnswersFault()
        {
            var outDom = Promote("P1", "");

            Assert.True(Soap.HasAnyFault(outDom));
            Assert.Equal("S-PRE|Preliminary|0", Row("P1"));
        }

        private XmlDocument Promote(string id, string state)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml($"<Item type='Part' id='{id}' action='promoteItem'><state>{state}</state></Item>");
            var outDom = new XmlDocument();
            _container.Resolve<IActionProcessor>().Process(new PromoteItem(inDom, outDom));
            return outDom;
        }

        private string Row(string id)
        {
            var row = _db.ExecuteSelectCommand($"SELECT CURRENT_STATE, STATE, IS_RELEASED FROM innovator.PART WHERE ID = '{id}'");
            return string.Join("|", row.Fields.Cast<object>());
        }

        /// <summary>The item reads the handlers make: columns from the item table, transitions into the answer.</summary>
        private object GetItem(string method, object[] args)
        {
            switch (method)
            {
                case "GetItemInfoFromDatabase":
                    var criteria = (ItemCriteria)args[2];
                    return _db.ExecuteSelectCommand(
                        $"SELECT {string.Join(",", (IEnumerable<string>)args[1])} FROM innovator.PART WHERE {criteria.SqlClause}",
                        criteria.Parameters);
                case "FillItem":
                    _filledIds.AddRange((IList<string>)args[1]);
                    return null;
                default:
                    throw new NotSupportedException(method);
            }
        }

        /// <summary>A cache: each key's value is built once and then reused.</summary>
        private static Func<string, object[], object> Cache()
        {
            var entries = new Dictionary<string, object>();
            return (method, args) =>
            {
                if (method != "CacheDriver")
                    return null;
                var key = string.Join("|", ((ArrayList)args[0]).Cast<object>());
                if (!entries.TryGetValue(key, out var value))
                    entries[key] = value = ((Delegate)args[1]).DynamicInvoke(new ArrayList());
                return value;
            };
        }

        private sealed class ServerEvents(List<string> events) : IActionHandler<ExecuteOnXxxServerEvent, bool>
        {
            public bool Invoke(ExecuteOnXxxServerEvent action)
            {
                events.Add(action.EventName);
                return false;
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
            public string GetDecodedHeader(string name) => "PromoteItem";
        }

        private sealed class NoVersioning : VersioningDiscipline
        {
            public override string GetSqlToSetVersionPropertiesOnPromote(LifeCycleStateInfo newLifeCycleState, SetItemStateInstructions instructions,
                InnovatorDatabase database, InnovatorDBCommandParameterCollection parameters) => string.Empty;

            public override int GetNewVersionValueForNewItem(XmlElement item, IGetItem getItem) => throw new NotSupportedException();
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
