/*
 * Handles the dss_syncAdd action by adding the items in the request through the shared add-item
 * routine, with DSS-specific rules attached as callbacks. ExecuteMethod first defaults doGetItem,
 * reads the ignoreSetStartLcState flag and strips the IgnoredProperties from every dss_syncAdd
 * item. It then builds one AddItemImplementationAdditionalInfo and hands it to IAddItem. The add
 * routine calls back into this class for several things: event hooks, an extra insert parameter
 * for versionable types, current-flag repair after insert, the keyed-name rebuild decision, and
 * OverrideValueForSpecialProperties, which defaults or validates each property value. The base
 * class has already rejected unsupported item types before ExecuteMethod runs.
 */
namespace Aras.Server.DataSynchronizationServices
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Aras.Server.Core;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Aras.Server.Core.Abstractions.Internal;
    using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;

    internal class DssSyncAdd : DssSyncMethod
    {
        /// <summary>
        /// Date properties receive this literal token as their value; no timestamp is computed in
        /// this class.
        /// </summary>
        private const string ConstSetCurrentDateTime = "__now()";
        /// <summary>
        /// One name is used for the base-class MethodName, for picking items whose properties are
        /// stripped, for relationships handed to the add routine, and for the case-insensitive
        /// relationship action check.
        /// </summary>
        private const string ConstDssSyncAddActionName = "dss_syncAdd";

        /// <summary>
        /// Properties that are removed from the items before they are added with dss_syncAdd.
        /// </summary>
        internal static IReadOnlyCollection<string> IgnoredProperties { get; } = new List<string>
        {
            "permission_id",
            "locked_by_id",
            "new_version"
        };

        private readonly IAddItem _addItem;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IRevisions _revisions;
        private readonly IGetItem _getItem;
        private readonly IPermissions _permissions;
        private readonly IServerEvents _serverEvents;
        private readonly IVersionItem _versionItem;
        private readonly ICacheLifecycle _cacheLifeCycle;
        private readonly IKeyedName _keyedName;
        private readonly IVersioningDisciplineFactory _versioningDisciplineFactory;
        /// <summary>
        /// Instance state written by ExecuteMethod and read by SetupAddItemInstructions, so it must
        /// be assigned before the instructions are built; the class is therefore not meant for
        /// concurrent calls on one instance.
        /// </summary>
        private bool _ignoreSetStartLcState = true;

        /// <summary>
        /// The base class uses this name to pick the items whose item types it validates.
        /// </summary>
        protected override string MethodName => ConstDssSyncAddActionName;

        /// <summary>
        /// Convenience constructor that supplies the default validator, built over
        /// NotSupportedItemTypes, and forwards everything else unchanged.
        /// </summary>
        public DssSyncAdd(IAddItem addItem,
            ILogonUserInfo logonUserInfo,
            IRevisions revisions,
            IGetItem getItem,
            IPermissions permissions,
            IServerEvents serverEvents,
            IVersionItem versionItem,
            ICacheLifecycle cacheLifeCycle,
            IKeyedName keyedName,
            IErrorLookup errorLookup,
            ICacheItemType cacheItemType,  
            IVersioningDisciplineFactory versioningDisciplineFactory)
            : this(
            addItem,
            logonUserInfo,
            revisions,
            getItem,
            permissions,
            serverEvents,
            versionItem,
            cacheLifeCycle,
            keyedName,
            errorLookup,
            cacheItemType,
            new NotSupportedItemTypesValidator(new NotSupportedItemTypes()),
            versioningDisciplineFactory)
        { }

        /// <summary>
        /// Constructor that accepts an injected validator and passes it, with the error lookup and
        /// item type cache, to the base class.
        /// </summary>
        public DssSyncAdd(IAddItem addItem,
            ILogonUserInfo logonUserInfo,
            IRevisions revisions,
            IGetItem getItem,
            IPermissions permissions,
            IServerEvents serverEvents,
            IVersionItem versionItem,
            ICacheLifecycle cacheLifeCycle,
            IKeyedName keyedName,
            IErrorLookup errorLookup,
            ICacheItemType cacheItemType,
            INotSupportedItemTypesValidator notSupportedItemTypesValidator,
            IVersioningDisciplineFactory versioningDisciplineFactory)
            : base(errorLookup, cacheItemType, notSupportedItemTypesValidator)
        {
            _addItem = addItem;
            _logonUserInfo = logonUserInfo;
            _revisions = revisions;
            _getItem = getItem;
            _permissions = permissions;
            _serverEvents = serverEvents;
            _versionItem = versionItem;
            _cacheLifeCycle = cacheLifeCycle;
            _keyedName = keyedName;
            _versioningDisciplineFactory = versioningDisciplineFactory;
        }

        protected override void ExecuteMethod(
           XmlDocument inDom,
           XmlDocument outDom,
           object eventData)
        {
            // Runs before the add, so a request that leaves doGetItem unset gets "0" instead of
            // the add routine's own default.
            SetDoGetItemAttribute(inDom);
            // Only an explicit "0" turns the flag off. A missing attribute reads as "" and "1"
            // reads as "1", so both give true.
            _ignoreSetStartLcState = inDom.DocumentElement.GetAttribute("ignoreSetStartLcState") != "0";

            // Only items whose action is dss_syncAdd are stripped.
            // OverrideValueForSpecialProperties can then still compute values for these names.
            DssActionHelper.RemoveProperties(inDom, ConstDssSyncAddActionName, IgnoredProperties);

            AddItemInternal.AddItemImplementationAdditionalInfo instructions = new AddItemInternal.AddItemImplementationAdditionalInfo();
            // The same setup method is registered for relationships, so nested dss_syncAdd
            // relationships get identical instructions.
            SetupAddItemInstructions(instructions);

            _addItem.AddItem(inDom, instructions, outDom);
        }

        /// <summary>
        /// Populates the add instructions with DSS callbacks and flags; it receives a fresh info
        /// object each time and also serves as the per-relationship setup callback.
        /// </summary>
        private void SetupAddItemInstructions(AddItemInternal.AddItemImplementationAdditionalInfo additionalInfo)
        {
            // Relationships are processed under the dss_syncAdd action name rather than as plain
            // adds.
            additionalInfo.ActionForRelationship = ConstDssSyncAddActionName;
            additionalInfo.SetupAdditionalInfoForRelationships = SetupAddItemInstructions;
            // Server events the add routine treats as non-required are suppressed; only the
            // onBeforeSyncAdd and onAfterSyncAdd hooks below fire.
            additionalInfo.RunNonRequiredServerEvents = false;
            additionalInfo.RunCustomOnAfterAddEventHandler = OnAfterSyncAdd;
            additionalInfo.OnBeforeInsertHandler = OnBeforeInsertHandler;
            additionalInfo.RunCustomOnBeforeAddEventHandler = OnBeforeSyncAdd;
            // Related items on relationships are not floated during the sync.
            additionalInfo.FloatRelatedItemOnRelationship = false;
            additionalInfo.OverrideValueForSpecialProperties = OverrideValueForSpecialProperties;
            additionalInfo.IsRelationshipActionSupported = IsRelationshipActionSupported;
            // Copies the request-level flag; relationships set up later reuse whatever value the
            // current ExecuteMethod call stored.
            additionalInfo.IgnoreSetStartLcState = _ignoreSetStartLcState;
            // After a versionable item is inserted, UpdateCurrentFlag fixes is_current, which
            // OverrideValueForSpecialProperties always writes as "1".
            additionalInfo.HandleVersionableItemAfterDbInsert = UpdateCurrentFlag;
            // Setting the permission does not mark the item as modified.
            additionalInfo.DoNotMarkItemModifiedWhenSettingPermission = true;
            additionalInfo.IsRebuildKeyedNameRequired = IsRebuildKeyedNameRequired;
            // Items must arrive with their own ids; config_id is likewise required and validated
            // below.
            additionalInfo.GenerateMissingId = false;
        }

        /// <summary>
        /// Method sets doGetItem attribute equal to 0 if its not specified.
        /// </summary>
        /// <param name="inDom"></param>
        internal static void SetDoGetItemAttribute(XmlDocument inDom)
        {
            XmlElement inElement = inDom.DocumentElement;
            // GetAttribute returns "" both when the attribute is absent and when it is empty, so
            // both cases are overwritten with "0".
            if (String.IsNullOrEmpty(inElement.GetAttribute("doGetItem")))
            {
                inElement.SetAttribute("doGetItem", "0");
            }
        }

        private static void OnBeforeInsertHandler(InnovatorDBCommandParameterCollection parameters, ItemTypeInfo itemTypeInfo, string itemId)
        {
            // Only versionable item types get the extra insert parameter; for other types the
            // parameter collection is left untouched.
            if (itemTypeInfo.IsVersionable)
            {
                // The parameter value is the item id, typed as a multilingual string.
                parameters.Add(new InnovatorDBCommandParameter("@ARAS:UNIQUENESS_HELPER", InnovatorDataType.MultilingualString, itemId));
            }
        }

        internal bool IsRebuildKeyedNameRequired(ItemTypeInfo itemTypeInfo, XmlElement item)
        {
            string keyedName = BaseXml.GetNodeElement(item, "keyed_name");
            // A non-empty keyed_name supplied in the request is kept as is; only when it is
            // missing or empty does the keyed-name service decide whether a rebuild is needed.
            return !string.IsNullOrEmpty(keyedName) ? false : _keyedName.IsRebuildKeyedNameRequired(itemTypeInfo);
        }

        internal bool IsRelationshipActionSupported(XmlElement relationship)
        {
            // Relationships are accepted only when they also carry the dss_syncAdd action; for
            // example "DSS_SyncAdd" matches, while "add" does not.
            return IsItemActionSyncAdd(relationship);
        }

        private void OnBeforeSyncAdd(ItemTypeInfo itemTypeInfo, XmlDocument inDom)
        {
            // The request document itself is the event input, with no extra arguments.
            Dictionary<XmlDocument, object> dictParams = new Dictionary<XmlDocument, object>();
            dictParams.Add(inDom, null);

            _serverEvents.ExecuteSyncEvents(itemTypeInfo, dictParams, "onBeforeSyncAdd", ServerEventOptions.None);
        }

        private void OnAfterSyncAdd(ItemTypeInfo itemTypeInfo, string itemId)
        {
            // The after-event gets a bare <Item /> document; the item type id and new item id
            // travel in OnAfterSyncAddEventArgs.
            XmlDocument eventEmptyDom = BaseXml.CreateNewXMLDocument();
            eventEmptyDom.LoadXml("<Item />");

            Dictionary<XmlDocument, object> dictParams = new Dictionary<XmlDocument, object>();
            dictParams.Add(eventEmptyDom, new OnAfterSyncAddEventArgs(itemTypeInfo.Id, itemId));

            // The event runs in the current transaction and its method result is ignored.
            _serverEvents.ExecuteSyncEvents(itemTypeInfo, dictParams,
                "onAfterSyncAdd",
                ServerEventOptions.LeaveInputInElement | ServerEventOptions.RunInCurrentTransaction | ServerEventOptions.IgnoreMethodResult | ServerEventOptions.SkipServerEventValidation);
        }

        private static bool IsItemActionSyncAdd(XmlElement item)
        {
            // GetAttribute yields "" for a missing action, which never matches.
            return String.Equals(item.GetAttribute("action"), ConstDssSyncAddActionName, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateCurrentFlag(ItemTypeInfo itemTypeInfo, XmlElement item)
        {
            // Builds criteria that select the inserted item by its id.
            ItemCriteria itemCriteria = new ItemCriteria(ErrorLookup, "[ID]", item);

            // Ensures the is_current flag ends up on the last generation of the item's version
            // family.
            _versionItem.EnsureCurrentFlagIsSetOnLastItemGeneration(itemTypeInfo, itemCriteria);
        }

        /// <summary>
        /// Called by the add routine for each property and returns the value to write. Branches are
        /// checked in order and the first name match wins, so a property whose type check fails
        /// (for example non-boolean is_released) falls through to later branches. Invalid input
        /// throws InnovatorServerException.
        /// </summary>
        internal Property<string> OverrideValueForSpecialProperties(string propValue, AddGetDbCommandParameterArgs addArgs)
        {
            PropertyInfo propDescr = addArgs.PropDescr;
            InnovatorDataType propDataType = propDescr.DataType;
            ItemTypeInfo itemType = addArgs.ItemType;
            string itemId = addArgs.ItemId;
            string propName = propDescr.Name;
            LifeCycleMapInfo lcMap = addArgs.DefaultLcMap;
            XmlElement item = addArgs.Item;

            // Local document used only to carry the fault text for any exception thrown below; it
            // is not the response document of ExecuteMethod.
            XmlDocument outDom = BaseXml.CreateNewXMLDocument();

            // Starts from the incoming value. A null propValue leaves the property unset unless a
            // branch assigns one.
            Property<string> propertyValue = new Property<string>(true, typeof(string));
            if (propValue != null)
            {
                propertyValue.Value = propValue;
            }

            if (string.Equals("id", propName, StringComparison.Ordinal))
            {
                // The id always comes from addArgs, even when the request holds another value.
                propertyValue.Value = itemId;
            }
            else if (string.Equals(propName, "keyed_name", StringComparison.Ordinal))
            {
                if (string.IsNullOrEmpty(propValue))
                {
                    // An empty keyed_name falls back to the item id.
                    propertyValue.Value = itemId;
                }
            }
            else if (string.Equals(propName, "config_id", StringComparison.Ordinal))
            {
                // config_id is mandatory and must pass the id format check. An empty value fails
                // the required check before the format is tested.
                ValidateRequiredProperty(propName, propValue, outDom);
                ValidateIdProperty(propName, propValue, outDom);
            }
            else if (string.Equals("permission_id", propName, StringComparison.Ordinal))
            {
                // if it is not specified, then set dafault permission.
                if (string.IsNullOrEmpty(propValue))
                {
                    // Calculate permission for Add Item method.
                    // permission is used to calculate allowed types.
                    propertyValue.Value = _permissions.CalculatePermissionIdForAddItem(itemType, lcMap);
                }
            }
            else if (string.Equals("current_state", propName, StringComparison.Ordinal))
            {
                if (propValue != null)
                {
                    ValidateCurrentStateProperty(propValue, propName, outDom);
                }
            }
            else if (string.Equals(propName, "state", StringComparison.Ordinal))
            {
                // state is derived, not taken from input: with a non-null current_state id, the
                // state is validated and its lifecycle state name is written; otherwise the value
                // is cleaned up.
                bool currentStateExist = XmlItem.ItemPropertyExists(item, "current_state");
                bool isCurrentStateNull = XmlItem.IsItemPropertyNull(item, "current_state");
                if (currentStateExist && !isCurrentStateNull)
                {
                    string currentStateId = BaseXml.GetNodeElement(item, "current_state");

                    ValidateCurrentStateProperty(currentStateId, propName, outDom);

                    LifeCycleStateInfo currentState = _cacheLifeCycle.GetLCSInfo(currentStateId);

                    // GetLCSInfo is called again here after ValidateCurrentStateProperty, which
                    // throws if the state is not found, so currentState is non-null at this point.
                    propertyValue.Value = currentState.Name;
                }
                else
                {
                    propertyValue.Cleanup();
                }
            }
            else if ((string.Equals(propName, "created_on", StringComparison.Ordinal)) ||
                (string.Equals(propName, "modified_on", StringComparison.Ordinal)))
            {
                // if it is not specified, then set current date and time.
                if (String.IsNullOrEmpty(propValue))
                {
                    propertyValue.Value = ConstSetCurrentDateTime;
                }
            }
            else if (string.Equals(propName, "locked_by_id", StringComparison.Ordinal) && !string.IsNullOrEmpty(propValue?.Trim()))
            {
                // Any non-blank locked_by_id is replaced with the logged-on user's id. A blank or
                // whitespace-only value skips this branch, matches no later one and is returned
                // unchanged.
                propertyValue.Value = _logonUserInfo.ArasUserId;
            }
            else if ((string.Equals(propName, "modified_by_id", StringComparison.Ordinal)) ||
                (string.Equals(propName, "created_by_id", StringComparison.Ordinal)))
            {
                // if it is not specified, then set user id from the session.
                if (String.IsNullOrEmpty(propValue))
                {
                    propertyValue.Value = _logonUserInfo.ArasUserId;
                }
            }
            else if (string.Equals(propName, "pending_date", StringComparison.Ordinal) &&
                (string.Equals(itemType.Name, "Workflow Process", StringComparison.Ordinal) ||
                    string.Equals(itemType.Name, "Activity", StringComparison.Ordinal)))
            {
                // For Workflow Process and Activity items, pending_date is always replaced with
                // the current-time token, even when a value was supplied.
                propertyValue.Value = ConstSetCurrentDateTime;
            }
            else if (string.Equals(propName, "generation", StringComparison.Ordinal))
            {
                // generation must be an integer of at least 1: "3" passes, while "0", "-2", "abc"
                // and an empty value all throw.
                ValidateGenerationProperty(propValue, propName, outDom);
            }
            else if (string.Equals(propName, "sort_order", StringComparison.Ordinal))
            {
                // if it is not specified, then set default sorting order: 128
                if (String.IsNullOrEmpty(propValue))
                {
                    propertyValue.Value = "128";
                }
            }
            else if (string.Equals(propName, "major_rev", StringComparison.Ordinal))
            {
                // For types with a revision sequence, major_rev is required and checked against
                // it. Otherwise it must be empty and is stored as an empty string, so a null input
                // also becomes "".
                if (ItemTypeHasRevison(itemType))
                {
                    ValidateMajorRevPropertyWithRevisions(propValue, propName, itemType, outDom);
                }
                else
                {
                    ValidateMajorRevPropertyWithoutRevisions(propValue, itemType, outDom);
                    propertyValue.Value = String.Empty;
                }
            }
            else if (string.Equals(propName, "is_current", StringComparison.Ordinal))
            {
                // The current flag is updated after the versionable item is added to the database,
                // using the last generation of its version family.
                propertyValue.Value = "1";
            }
            else if (string.Equals("new_version", propName, StringComparison.Ordinal) && propDataType == InnovatorDataType.Boolean)
            {
                // new_version on a boolean property is computed by the versioning discipline built
                // from the type's versionability and discipline type, and it overrides any input
                // value.
                VersioningDiscipline versioningDiscipline = _versioningDisciplineFactory.Create(itemType.IsVersionable, itemType.VersioningDisciplineType);

                propertyValue.Value = versioningDiscipline.GetNewVersionValueForNewItem(item, _getItem).ToString();
            }
            else if (string.Equals(propName, "is_released", StringComparison.Ordinal) && propDataType == InnovatorDataType.Boolean)
            {
                // if it is not specified, then set default value to 0.
                if (String.IsNullOrEmpty(propValue))
                {
                    propertyValue.Value = "0";
                }
            }
            else if ((propDataType == InnovatorDataType.MultilingualString)
                && ItemPropertyIsLabel(propName, propDescr))
            {
                // An empty multilingual label is stored as null so that empty and missing labels
                // look alike.
                if (string.IsNullOrEmpty(propValue))
                {
                    // Label must be null: [label] in ('', null).
                    propertyValue.Value = null;
                }
            }
            else if (string.Equals(propName, "voting_weight", StringComparison.Ordinal))
            {
                if (string.IsNullOrEmpty(propValue))
                {
                    // An empty voting_weight takes the property definition's default value.
                    propertyValue.Value = propDescr.DefaultValue;
                }
            }

            return propertyValue;
        }

        /// <summary>
        /// Method returns true if property name or property name with ml suffix is label.
        /// </summary>
        /// <param name="propName">Name of the property.</param>
        /// <param name="propDescr">Definition of the property.</param>
        /// <returns>Return true if property name or its ml property name is "label".</returns>
        private static bool ItemPropertyIsLabel(string propName, PropertyInfo propDescr)
        {
            // For translation properties the ML property name is compared instead, so a
            // translation of label also counts as a label.
            string name = propName;
            if (propDescr.IsTranslation)
            {
                name = propDescr.MlPropName;
            }

            // The comparison is ordinal and case-sensitive.
            return string.Equals("label", name);
        }

        private static bool ItemTypeHasRevison(ItemTypeInfo itemType)
        {
            // An item type counts as revisioned when its Revisions reference is non-empty.
            return !string.IsNullOrEmpty(itemType.Revisions);
        }

        private void ThrowInvalidPropertyValueError(string propName, string propValue, XmlDocument outDom)
        {
            // Writes the lookup message as a general server fault into outDom, then throws with
            // that document.
            string message = ErrorLookup.Lookup("DSS_InvalidPropertyValue", propName, propValue);
            Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, message);
            throw new InnovatorServerException(outDom);
        }

        private void ValidateMajorRevPropertyWithRevisions(string propValue, string propName, ItemTypeInfo itemType, XmlDocument outDom)
        {
            //When May Rev property is not specified we must report an error, since we can't generate a key for the item in a generic way.
            ValidateRequiredProperty(propName, propValue, outDom);
            // ValidateRequiredProperty throws first, so ValidateRevision only sees non-empty
            // values.
            _revisions.ValidateRevision(itemType, propValue);
        }

        private void ValidateMajorRevPropertyWithoutRevisions(string propValue, ItemTypeInfo itemType, XmlDocument outDom)
        {
            if (!String.IsNullOrEmpty(propValue))
            {
                // A non-empty major_rev on a type without revisions is rejected with the item type
                // name in the message.
                string message = ErrorLookup.Lookup("GetRevision_InternalErrorMajorRevInvalid", propValue, itemType.Name);
                Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, message);
                throw new InnovatorServerException(outDom);
            }
        }


        private void ValidateGenerationProperty(string propValue, string propName, XmlDocument outDom)
        {
            ValidateRequiredProperty(propName, propValue, outDom);
            int generation;
            // int.TryParse rejects decimals, overflow and whitespace-only text; TryParse failure
            // and values below 1 raise the same error.
            if (!int.TryParse(propValue, out generation) || generation < 1)
            {
                ThrowInvalidPropertyValueError(propName, propValue, outDom);
            }
        }

        private void ValidateCurrentStateProperty(string propValue, string propName, XmlDocument outDom)
        {
            LifeCycleStateInfo stateInfo = _cacheLifeCycle.GetLCSInfo(propValue);
            // The cast to object forces a reference null check, bypassing any overloaded equality
            // operator on the type.
            if ((object)stateInfo == null)
            {
                ThrowInvalidPropertyValueError(propName, propValue, outDom);
            }
        }

        private void ValidateRequiredProperty(string propName, string propValue, XmlDocument outDom)
        {
            // Both null and "" count as not specified.
            if (string.IsNullOrEmpty(propValue))
            {
                string message = ErrorLookup.Lookup("DSS_RequiredPropertyNotSpecified", propName);
                Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, message);
                throw new InnovatorServerException(outDom);
            }
        }

        private void ValidateIdProperty(string propName, string propValue, XmlDocument outDom)
        {
            // Any value rejected by the id check, such as a malformed id, raises the invalid-value
            // error with the offending text.
            if (!GuidModuleInternal.IsIdValid(propValue, false))
            {
                ThrowInvalidPropertyValueError(propName, propValue, outDom);
            }
        }
    }
}
