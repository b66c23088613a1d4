/*
 * Unit-checks DssSyncAdd and DssSyncUpdate by giving them DispatchProxy recorders for every core
 * service. Each call is logged in _calls with its arguments and answered by a per-service lambda.
 * Main runs on a one-item request, and the instructions object it passes to IAddItem or
 * IEditItemModule is captured. That object is then called directly, as the add and edit services
 * would call it, to test special-property overrides, validation, sync events and versioning hooks.
 * Error lookups answer 'key:args', so a thrown message shows which error and which values were
 * chosen; the last test resolves the Autofac module to see relationship actions go through
 * IApplyMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PropertyInfo = Aras.Server.Core.PropertyInfo;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;
using Aras.Server.DataSynchronizationServices;
using Aras.Server.DataSynchronizationServices.DependencyInjection;
using Autofac;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.DataSynchronization
{
    /// <summary>
    /// The dss_sync* methods run against the core services played by recording fakes; the
    /// instructions each method hands to the add, edit and purge services are then driven as those
    /// services would drive them.
    /// </summary>
    public class DataSynchronizationTests
    {
        private const string ItemId = "0123456789ABCDEF0123456789ABCDEF";
        private const string UserId = "AD30A6D8D3B642F5A2AFED1A4B02BEFA";
        private const string StateId = "5555456789ABCDEF0123456789ABCDEF";

        /// <summary>
        /// Versionable Part with a revision sequence. It is the default item type, and the object
        /// ValidateRevision is expected to receive.
        /// </summary>
        private readonly ItemTypeInfo _part = new ItemTypeInfo { Id = "PARTTYPE", Name = "Part", IsVersionable = true, Revisions = "REVS" };
        /// <summary>
        /// One call log shared by every recorder this test instance makes; CallOf reads the latest
        /// entry for a method name.
        /// </summary>
        private readonly List<(string Name, object[] Args)> _calls = new List<(string, object[])>();
        /// <summary>
        /// Set by the IAddItem and IEditItemModule recorders to the second argument of their call,
        /// which is the instructions object Main built.
        /// </summary>
        private object _addInstructions, _editInstructions;

        private T Fake<T>(Func<string, object[], object> answer = null) => Recorder.Create<T>(_calls, answer);

        /// <summary>
        /// Gives the first argument, a colon, then the rest joined by commas, with array arguments
        /// flattened. For example, key DSS_InvalidPropertyValue with config_id and not-an-id gives
        /// 'DSS_InvalidPropertyValue:config_id,not-an-id'.
        /// </summary>
        private IErrorLookup ErrorLookup => Fake<IErrorLookup>((n, a) => a[0] + ":" + string.Join(",", a.Skip(1).SelectMany(p => p as object[] ?? new[] { p })));
        /// <summary>
        /// Answers any lookup with an ItemTypeInfo named after the type attribute of the XmlElement
        /// argument.
        /// </summary>
        private ICacheItemType CacheItemType => Fake<ICacheItemType>((n, a) => new ItemTypeInfo { Name = ((XmlElement)a[0]).GetAttribute("type") });
        private ILogonUserInfo User => Fake<ILogonUserInfo>((n, a) => UserId);
        /// <summary>
        /// Only StateId is known, as the state Released; any other id gives null.
        /// </summary>
        private ICacheLifecycle Lifecycle => Fake<ICacheLifecycle>((n, a) => (string)a[0] == StateId
            ? new LifeCycleStateInfo(StateId, null, "Released", "Released", false, false, null, null, null, null, false) : null);

        /// <summary>
        /// The keyed-name service always answers true, permissions return DEFAULTPERMISSION, and
        /// the versioning factory returns NewVersionDiscipline.
        /// </summary>
        private DssSyncAdd NewAdd() => new DssSyncAdd(
            Fake<IAddItem>((n, a) => _addInstructions = a[1]), User, Fake<IRevisions>(), Fake<IGetItem>(),
            Fake<IPermissions>((n, a) => "DEFAULTPERMISSION"), Fake<IServerEvents>(), Fake<IVersionItem>(), Lifecycle,
            Fake<IKeyedName>((n, a) => true), ErrorLookup, CacheItemType,
            Fake<IVersioningDisciplineFactory>((n, a) => new NewVersionDiscipline()));

        private DssSyncUpdate NewUpdate() => new DssSyncUpdate(
            Fake<IEditItemModule>((n, a) => _editInstructions = a[1]), Fake<IRevisions>(), User, Lifecycle,
            Fake<IServerEvents>(), ErrorLookup, CacheItemType, NullLogger<DssSyncUpdate>.Instance);

        private static XmlDocument Doc(string xml) => BaseXml.CreateNewXMLDocument(xml);

        /// <summary>
        /// Runs Main once and returns what it handed to IAddItem. Extra attributes are added to the
        /// request Item.
        /// </summary>
        private AddItemInternal.AddItemImplementationAdditionalInfo AddInstructions(string attributes = "")
        {
            NewAdd().Main(Doc($"<Item type='Part' action='dss_syncAdd' id='{ItemId}' {attributes}/>"), Doc("<Envelope/>"), null);
            return (AddItemInternal.AddItemImplementationAdditionalInfo)_addInstructions;
        }

        private UpdateItemInstructions UpdateInstructions()
        {
            NewUpdate().Main(Doc($"<Item type='Part' action='dss_syncUpdate' id='{ItemId}'/>"), Doc("<Envelope/>"), null);
            // The edit instructions wrap the update instructions, which carry the override logic.
            return ((EditItemInstructions)_editInstructions).UpdateInstructions;
        }

        private static PropertyInfo Prop(string name, InnovatorDataType type = InnovatorDataType.String) => new PropertyInfo { Name = name, DataType = type };

        /// <summary>
        /// Asks the add override about one property. The property, item type and item XML can be
        /// varied; the id is fixed.
        /// </summary>
        private Property<string> AddValue(string propName, string value, string itemXml = "<Item/>", ItemTypeInfo type = null, PropertyInfo prop = null) =>
            AddInstructions().OverrideValueForSpecialProperties(value, new AddGetDbCommandParameterArgs
            {
                PropDescr = prop ?? Prop(propName), ItemType = type ?? _part, ItemId = ItemId, Item = Doc(itemXml).DocumentElement
            });

        /// <summary>
        /// NewPermissionId and a stored related_id are supplied, so the permission and related_id
        /// branches have values to return.
        /// </summary>
        private Property<string> UpdateValue(string propName, string value, bool setToNull = false, string itemXml = "<Item/>", ItemTypeInfo type = null, InnovatorDataType dataType = InnovatorDataType.String) =>
            UpdateInstructions().OverrideValueForSpecialProperties(value, setToNull, new UpdateGetDbCommandParameterArgs
            {
                PropDescr = Prop(propName, dataType), ItemType = type ?? _part, Item = Doc(itemXml).DocumentElement,
                NewPermissionId = "NEWPERMISSION", UpdatableRelationshipInfo = new UpdatableRelationshipInfo { related_id = "STOREDRELATED" }
            });

        /// <summary>
        /// Arguments of the last call of the named method; it throws if that method was never
        /// called.
        /// </summary>
        private object[] CallOf(string name) => _calls.Last(c => c.Name == name).Args;

        [Fact]
        public void SyncAdd_KeepsGivenDoGetItemAndSetsStartStateOnlyWhenAsked()
        {
            // ignoreSetStartLcState='0' is honoured, and child relationship instructions inherit
            // the same flag together with the dss_syncAdd action.
            var instructions = AddInstructions("doGetItem='1' ignoreSetStartLcState='0'");

            Assert.False(instructions.IgnoreSetStartLcState);
            var child = new AddItemInternal.AddItemImplementationAdditionalInfo();
            instructions.SetupAdditionalInfoForRelationships(child);
            Assert.False(child.IgnoreSetStartLcState);
            Assert.Equal("dss_syncAdd", child.ActionForRelationship);
        }

        [Fact]
        public void SyncAdd_TypedAndNamedSpecialProperties()
        {
            // pending_date becomes __now() only for Activity; for Part the sent date is kept.
            Assert.Equal("__now()", AddValue("pending_date", "2020-01-01", type: new ItemTypeInfo { Name = "Activity" }).Value);
            Assert.Equal("2020-01-01", AddValue("pending_date", "2020-01-01").Value);
            // For Booleans, an empty is_released is stored as 0, while a null new_version becomes
            // 1.
            Assert.Equal("0", AddValue("is_released", "", prop: Prop("is_released", InnovatorDataType.Boolean)).Value);
            Assert.Equal("1", AddValue("new_version", null, prop: Prop("new_version", InnovatorDataType.Boolean)).Value);
            // An empty major_rev is kept for Doc, which is not versionable; for the versionable
            // Part the theory below refuses it.
            Assert.Equal(string.Empty, AddValue("major_rev", "", type: new ItemTypeInfo { Name = "Doc" }).Value);
            // An empty value falls back to the property's DefaultValue.
            Assert.Equal("5", AddValue("voting_weight", "", prop: new PropertyInfo { Name = "voting_weight", DefaultValue = "5" }).Value);
            // A multilingual translation column gets an override whose value is null: it is
            // written as null, not skipped.
            var label = AddValue("label_de", "", prop: new PropertyInfo { Name = "label_de", DataType = InnovatorDataType.MultilingualString, IsTranslation = true, MlPropName = "label" });
            Assert.True(label.HasValue);
            Assert.Null(label.Value);
        }

        [Fact]
        public void SyncAdd_StateFollowsCurrentState()
        {
            // state comes from the lifecycle state named by current_state, not from the sent text.
            // Without current_state, or with it nulled, state is not written at all.
            Assert.Equal("Released", AddValue("state", "Sent", $"<Item><current_state>{StateId}</current_state></Item>").Value);
            Assert.False(AddValue("state", "Sent").HasValue);
            Assert.False(AddValue("state", "Sent", "<Item><current_state is_null='1'/></Item>").HasValue);
        }

        [Theory]
        [InlineData("generation", "", "DSS_RequiredPropertyNotSpecified:generation")]
        [InlineData("config_id", "not-an-id", "DSS_InvalidPropertyValue:config_id,not-an-id")]
        [InlineData("current_state", "UNKNOWN", "DSS_InvalidPropertyValue:current_state,UNKNOWN")]
        [InlineData("major_rev", "", "DSS_RequiredPropertyNotSpecified:major_rev")]
        public void SyncAdd_RefusesInvalidSystemValues(string propName, string sent, string message)
        {
            // The message is built by the error lookup from the error key and the property name,
            // plus the sent value when one is checked.
            var e = Assert.Throws<InnovatorServerException>(() => AddValue(propName, sent));

            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void SyncAdd_MajorRevIsCheckedAgainstTheRevisionSequence()
        {
            Assert.Equal("B", AddValue("major_rev", "B").Value);
            // The revision check receives the item type and the sent value.
            Assert.Equal(new object[] { _part, "B" }, CallOf("ValidateRevision"));

            var e = Assert.Throws<InnovatorServerException>(() => AddValue("major_rev", "A", type: new ItemTypeInfo { Name = "Doc" }));
            // For Doc, a non-empty major_rev is refused, with an error naming the value and the
            // item type.
            Assert.Equal("GetRevision_InternalErrorMajorRevInvalid:A,Doc", e.Message);
        }

        [Fact]
        public void SyncAdd_RunsSyncEventsAndVersionHooks()
        {
            var instructions = AddInstructions();
            XmlDocument request = Doc("<Item/>");

            // The before event runs onBeforeSyncAdd keyed by the request document, with no
            // options.
            instructions.RunCustomOnBeforeAddEventHandler(_part, request);
            object[] before = CallOf("ExecuteSyncEvents");
            Assert.Equal("onBeforeSyncAdd", before[2]);
            Assert.Equal(ServerEventOptions.None, before[3]);
            Assert.Same(request, ((IDictionary<XmlDocument, object>)before[1]).Single().Key);

            instructions.RunCustomOnAfterAddEventHandler(_part, ItemId);
            object[] after = CallOf("ExecuteSyncEvents");
            Assert.Equal("onAfterSyncAdd", after[2]);
            // The after event runs in the current transaction, leaves the input in place and
            // ignores the method result.
            Assert.Equal(ServerEventOptions.LeaveInputInElement | ServerEventOptions.RunInCurrentTransaction | ServerEventOptions.IgnoreMethodResult | ServerEventOptions.SkipServerEventValidation, after[3]);
            var args = (OnAfterSyncAddEventArgs)((IDictionary<XmlDocument, object>)after[1]).Single().Value;
            Assert.Equal(("PARTTYPE", ItemId), (args.ItemTypeId, args.ItemId));

            // After the insert of a versionable item, the current flag is ensured on its last
            // generation, with criteria naming the item id.
            instructions.HandleVersionableItemAfterDbInsert(_part, Doc($"<Item id='{ItemId}'/>").DocumentElement);
            Assert.Equal(ItemId, ((ItemCriteria)CallOf("EnsureCurrentFlagIsSetOnLastItemGeneration")[1]).CriteriaValue);

            var parameters = new InnovatorDBCommandParameterCollection();
            // A default ItemTypeInfo adds no parameter; Part adds @ARAS:UNIQUENESS_HELPER set to
            // the item id.
            instructions.OnBeforeInsertHandler(parameters, new ItemTypeInfo(), ItemId);
            Assert.Empty(parameters);
            instructions.OnBeforeInsertHandler(parameters, _part, ItemId);
            Assert.Equal(ItemId, parameters["@ARAS:UNIQUENESS_HELPER"].Value);
        }

        [Fact]
        public void SyncAdd_KeyedNameIsRebuiltOnlyWhenNotSent()
        {
            var instructions = AddInstructions();

            // A sent keyed_name wins: the answer is false without consulting IKeyedName. With none
            // sent, the recorder's true comes back.
            Assert.False(instructions.IsRebuildKeyedNameRequired(_part, Doc("<Item><keyed_name>K</keyed_name></Item>").DocumentElement));
            Assert.DoesNotContain(_calls, c => c.Name == "IsRebuildKeyedNameRequired");
            Assert.True(instructions.IsRebuildKeyedNameRequired(_part, Doc("<Item/>").DocumentElement));
        }

        [Fact]
        public void SyncUpdate_TurnsOffServerEventsAndEditsWithSyncInstructions()
        {
            // Three items: a sync update carrying permission_id, a sync update asking doGetItem,
            // and a plain get carrying permission_id.
            XmlDocument inDom = Doc($"<AML><Item type='Part' action='dss_syncUpdate' id='{ItemId}'><permission_id>P</permission_id></Item>" +
                "<Item type='Part' action='dss_syncUpdate' doGetItem='1'/><Item type='Part' action='get'><permission_id>P</permission_id></Item></AML>");

            NewUpdate().Main(inDom, Doc("<Envelope/>"), null);

            var items = inDom.DocumentElement.ChildNodes.OfType<XmlElement>().ToArray();
            // Sync items get serverEvents='0', and doGetItem='0' unless it was already given; the
            // get item is untouched. Only the sync item's permission_id is removed, so one
            // remains.
            Assert.Equal(("0", "0"), (items[0].GetAttribute("serverEvents"), items[0].GetAttribute("doGetItem")));
            Assert.Equal("1", items[1].GetAttribute("doGetItem"));
            Assert.Equal(("", ""), (items[2].GetAttribute("serverEvents"), items[2].GetAttribute("doGetItem")));
            Assert.Equal(1, inDom.SelectNodes("//permission_id").Count);
            var edit = (EditItemInstructions)_editInstructions;
            Assert.True(edit.IgnoreLockSettingsOnLCState);
            Assert.False(edit.UpdateInstructions.AllowDoVersion);
            // Versioning is off and earlier generations may be updated. generation is updatable
            // under its exact lower-case name only.
            Assert.True(edit.UpdateInstructions.AllowUpdatePreviousGenerations);
            Assert.True(edit.UpdateInstructions.IsPropertyValueCanBeUpdated("generation"));
            Assert.False(edit.UpdateInstructions.IsPropertyValueCanBeUpdated("Generation"));
        }

        [Fact]
        public void SyncUpdate_OverridesOnlySpecialProperties()
        {
            // Ordinary properties return null, which means no override.
            Assert.Null(UpdateValue("name", "Bolt"));
            // modified_on is __now(), modified_by_id is the logged-on user even when it was set to
            // null, and created_on is not written.
            Assert.Equal("__now()", UpdateValue("modified_on", "").Value);
            Assert.Equal(UserId, UpdateValue("modified_by_id", null, setToNull: true).Value);
            Assert.False(UpdateValue("created_on", "").HasValue);
            // permission_id takes the new permission id when a value was sent; with null there is
            // no override.
            Assert.Equal("NEWPERMISSION", UpdateValue("permission_id", "P", dataType: InnovatorDataType.Item).Value);
            Assert.Null(UpdateValue("permission_id", null, dataType: InnovatorDataType.Item));
            var relationship = new ItemTypeInfo { Name = "Part BOM", IsRelationship = true };
            // A relationship's related_id keeps the stored value when none is sent, unless it is
            // explicitly set to null.
            Assert.Equal("STOREDRELATED", UpdateValue("related_id", null, type: relationship).Value);
            Assert.Null(UpdateValue("related_id", null, setToNull: true, type: relationship));
        }

        [Fact]
        public void SyncUpdate_StateFollowsCurrentState()
        {
            Assert.Equal("Released", UpdateValue("state", "Sent", itemXml: $"<Item><current_state>{StateId}</current_state></Item>").Value);
            // A nulled current_state clears state: HasValue is true with a null value, unlike the
            // add, which skips it.
            Property<string> cleared = UpdateValue("state", "Sent", itemXml: "<Item><current_state is_null='1'/></Item>");
            Assert.True(cleared.HasValue);
            Assert.Null(cleared.Value);
            Assert.False(UpdateValue("state", "Sent").HasValue);
            // An unknown current_state id here throws ItemNotFoundException rather than the add's
            // invalid-value error.
            Assert.Throws<ItemNotFoundException>(() => UpdateValue("state", null, itemXml: "<Item><current_state>UNKNOWN</current_state></Item>"));
        }

        [Fact]
        public void SyncUpdate_RefusesInvalidMajorRevAndState()
        {
            // Null and empty major_rev are refused, and a nulled value appears as 'null' in the
            // message. 'A' is refused for a default item type, while 'B' on Part goes through
            // ValidateRevision and needs no override.
            Assert.Equal("DSS_InvalidPropertyValue:major_rev,null", Assert.Throws<InnovatorServerException>(() => UpdateValue("major_rev", null, setToNull: true)).Message);
            Assert.Equal("DSS_InvalidPropertyValue:major_rev,", Assert.Throws<InnovatorServerException>(() => UpdateValue("major_rev", "")).Message);
            Assert.Equal("DSS_InvalidPropertyValue:major_rev,A", Assert.Throws<InnovatorServerException>(() => UpdateValue("major_rev", "A", type: new ItemTypeInfo())).Message);
            Assert.Null(UpdateValue("major_rev", "B"));
            Assert.Equal(new object[] { _part, "B" }, CallOf("ValidateRevision"));
            Assert.Throws<ItemNotFoundException>(() => UpdateValue("current_state", "UNKNOWN"));
        }

        [Fact]
        public void SyncUpdate_RunsSyncEvents()
        {
            var instructions = UpdateInstructions();
            XmlDocument item = Doc("<Item/>");

            // The before event gets the item document keyed to args carrying the item id, with the
            // options that set a new method name.
            instructions.RunCustomOnBeforeUpdateEventHandler(_part, item, ItemId, new[] { ItemId });
            object[] before = CallOf("ExecuteSyncEvents");
            Assert.Equal(("onBeforeSyncUpdate", ServerEventOptions.SetNewMethodName | ServerEventOptions.SetNewExecutedMethod), (before[2], before[3]));
            var beforeArgs = (OnBeforeSyncUpdateEventArgs)((IDictionary<XmlDocument, object>)before[1])[item];
            Assert.Equal(ItemId, beforeArgs.ItemId);

            // The after event's args carry the whole id list, and the options add SetEventData.
            instructions.RunCustomOnAfterUpdateEventHandler(_part, new[] { ItemId, UserId });
            object[] after = CallOf("ExecuteSyncEvents");
            Assert.Equal(("onAfterSyncUpdate", ServerEventOptions.SetEventData | ServerEventOptions.SetNewMethodName | ServerEventOptions.SetNewExecutedMethod), (after[2], after[3]));
            var afterArgs = (OnAfterSyncUpdateEventArgs)((IDictionary<XmlDocument, object>)after[1]).Single().Value;
            Assert.Equal(new[] { ItemId, UserId }, afterArgs.IdList);
        }

        [Fact]
        public void Module_RelationshipActionsRunThroughApplyMethod()
        {
            // The module registers sync actions keyed by action name, and RegisterActionProcessor
            // adds the processor that runs them.
            var builder = new ContainerBuilder();
            builder.RegisterModule(new DataSynchronizationServicesModule());
            builder.RegisterActionProcessor();
            builder.RegisterInstance(Fake<IApplyMethod>());
            using IContainer container = builder.Build();
            XmlDocument relDom = Doc("<Item type='Part BOM' action='dss_syncUpdate'/>"), outDom = Doc("<Envelope/>");

            // A keyed IAction needs the parameters a relationship action takes: the output and
            // relationship documents by name, and the item type and instructions by type.
            var action = container.ResolveKeyed<IAction>("dss_syncUpdate",
                new NamedParameter("OutDom", outDom), new NamedParameter("RelDom", relDom),
                new TypedParameter(typeof(ItemTypeInfo), _part), new TypedParameter(typeof(ApplyItemRelationshipsInstructions), new ApplyItemRelationshipsInstructions()));
            container.Resolve<IActionProcessor>().Process(action);

            // Processing it calls IApplyMethod.Apply with the relationship document first and then
            // the output document.
            Assert.Equal(new object[] { relDom, outDom }, CallOf("Apply"));
        }

        /// <summary>
        /// New items get version 1. Promote throws, since no test promotes.
        /// </summary>
        private sealed class NewVersionDiscipline : VersioningDiscipline
        {
            public override string GetSqlToSetVersionPropertiesOnPromote(LifeCycleStateInfo newLifeCycleState, Aras.Server.Lifecycle.Abstractions.Internal.SetItemStateInstructions instructions, InnovatorDatabase database, InnovatorDBCommandParameterCollection parameters) => throw new NotSupportedException();

            public override int GetNewVersionValueForNewItem(XmlElement item, IGetItem getItem) => 1;
        }

        /// <summary>Answers each call of T through the test's function and records it.</summary>
        public class Recorder : DispatchProxy
        {
            private List<(string, object[])> _calls;
            private Func<string, object[], object> _answer;

            public static T Create<T>(List<(string, object[])> calls, Func<string, object[], object> answer)
            {
                // DispatchProxy.Create returns a Recorder subclass that implements T. The cast
                // through object reaches its fields.
                T proxy = DispatchProxy.Create<T, Recorder>();
                var recorder = (Recorder)(object)proxy;
                (recorder._calls, recorder._answer) = (calls, answer);
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                _calls.Add((method.Name, args));
                object result = _answer?.Invoke(method.Name, args);
                // The call is recorded before answering, so even an answer that throws still logs
                // it. A null answer for a value-type return is replaced by that type's default,
                // because the proxy cannot return null for an int or a bool; void returns still
                // get null.
                return result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : result;
            }
        }
    }
}
