/*
 * Implements the dss_syncUpdate method. It prepares the incoming AML items and then runs a generic
 * item edit configured for synchronisation, where system properties such as modification and
 * creation stamps, life cycle state and revision are accepted, rewritten or validated.
 * ExecuteMethod first marks each dss_syncUpdate item (doGetItem default, serverEvents "0") and
 * strips ignored properties. It then passes EditItemInstructions whose callbacks point back into
 * this class. During the edit, OverrideValueForSpecialProperties adjusts single values,
 * IsPropertyValueCanBeUpdated whitelists writable system properties, and the before and after
 * callbacks raise onBeforeSyncUpdate and onAfterSyncUpdate. Invalid input surfaces as thrown
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using Property = Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic.Property<string>;

namespace Aras.Server.DataSynchronizationServices
{
    internal class DssSyncUpdate : DssSyncMethod
    {
        /// <summary>
        /// Names handed to DssActionHelper.RemoveProperties for the items of this method before
        /// editing; permission_id is the only entry.
        /// </summary>
        internal static IReadOnlyCollection<string> IgnoredProperties { get; } = new List<string>()
        {
            "permission_id",
        };
        
        private readonly IEditItemModule _editItem;
        private readonly IRevisions _revisions;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly ICacheLifecycle _cacheLifecycle;
        private readonly IServerEvents _serverEvents;
        private readonly ILogger<DssSyncUpdate> _logger;

        /// <summary>
        /// The two XML scans below use the same literal, so it must stay equal to this name.
        /// </summary>
        protected override string MethodName => "dss_syncUpdate";

        /// <summary>
        /// Builds the default validator over the fixed NotSupportedItemTypes list and chains to the
        /// full constructor.
        /// </summary>
        public DssSyncUpdate(
            IEditItemModule editItem,
            IRevisions revisions,
            ILogonUserInfo logonUserInfo,
            ICacheLifecycle cacheLifecycle,
            IServerEvents serverEvents,
            IErrorLookup errorLookup,
            ICacheItemType cacheItemType,
            ILogger<DssSyncUpdate> logger)
            : this(editItem, revisions, logonUserInfo, cacheLifecycle, serverEvents, errorLookup, cacheItemType, logger,
                new NotSupportedItemTypesValidator(new NotSupportedItemTypes())) { }

        /// <summary>
        /// Lets a caller supply its own INotSupportedItemTypesValidator; errorLookup, cacheItemType
        /// and the validator go to the base class.
        /// </summary>
        public DssSyncUpdate(
            IEditItemModule editItem,
            IRevisions revisions,
            ILogonUserInfo logonUserInfo,
            ICacheLifecycle cacheLifecycle,
            IServerEvents serverEvents,
            IErrorLookup errorLookup,
            ICacheItemType cacheItemType,
            ILogger<DssSyncUpdate> logger,
            INotSupportedItemTypesValidator notSupportedItemTypesValidator)
            : base(errorLookup, cacheItemType, notSupportedItemTypesValidator)
        {
            _editItem = editItem;
            _revisions = revisions;
            _logonUserInfo = logonUserInfo;
            _serverEvents = serverEvents;
            _cacheLifecycle = cacheLifecycle;
            _logger = logger;
        }

        /// <summary>
        /// The attribute and property rewrites only take effect because they are made on inDom
        /// before EditItem reads it. Versioning, related-item floating and release/effective-date
        /// handling are switched off, while updates to previous generations are allowed.
        /// </summary>
        protected override void ExecuteMethod(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            SetDoGetItemAttribute(inDom);
            DssActionHelper.RemoveProperties(inDom, MethodName, IgnoredProperties);
            TurnOffNonRequiredServerEvents(inDom);

            var instructions = new EditItemInstructions(new UpdateItemInstructions
            {
                OverrideValueForSpecialProperties = OverrideValueForSpecialProperties,
                ResetLifeCycleMapForChangedClassification = false,
                
                IsPropertyValueCanBeUpdated = IsPropertyValueCanBeUpdated,
                AllowDoVersion = false,
                
                RunCustomOnBeforeUpdateEventHandler = OnBeforeSyncUpdate,
                RunCustomOnAfterUpdateEventHandler = OnAfterSyncUpdate,
                
                FloatRelatedItemOnRelationship = false,
                HandleReleaseAndEffectiveDate = false,
                AllowUpdatePreviousGenerations = true
            });
            
            // Set after construction because it belongs to EditItemInstructions rather than
            // UpdateItemInstructions.
            instructions.IgnoreLockSettingsOnLCState = true;
            
            _editItem.EditItem(inDom, instructions, outDom);
        }

        private static void SetDoGetItemAttribute(XmlDocument inDom)
        {
            foreach (XmlElement element in XmlItem.GetItemsWithAction(inDom, "dss_syncUpdate"))
            {
                // Fills in doGetItem only when it is missing or empty; an explicit value such as
                // "1" is kept.
                if (string.IsNullOrEmpty(element.GetAttribute("doGetItem")))
                    element.SetAttribute("doGetItem", "0");
            }
        }

        /// <summary>
        /// Per-property hook for the edit. A null return keeps the incoming value, and a Property
        /// with Value set replaces it. For created_on, created_by_id, or state without
        /// current_state, a Property with no Value is returned early, and later checks are skipped.
        /// </summary>
        private Property OverrideValueForSpecialProperties(
            string propValue,
            bool isPropValueSetToNull,
            UpdateGetDbCommandParameterArgs updateArgs)
        {
            PropertyInfo propertyInfo = updateArgs.PropDescr;
            ItemTypeInfo itemTypeInfo = updateArgs.ItemType;
            string propertyName = propertyInfo.Name;
            InnovatorDataType dataType = propertyInfo.DataType;
            bool isOverride = false;

            // Validation only: major_rev is never overridden here, but invalid input throws before
            // any other check runs.
            if (string.Equals(propertyName, "major_rev", StringComparison.Ordinal))
                ValidateMajorRevProperty(propValue, isPropValueSetToNull, itemTypeInfo);

            // A relationship update that omits related_id (null, yet not explicitly nulled) keeps
            // the existing related_id from UpdatableRelationshipInfo.
            if (propValue == null && itemTypeInfo.IsRelationship && string.Equals(propertyName, "related_id", StringComparison.Ordinal) && !isPropValueSetToNull)
            {
                propValue = updateArgs.UpdatableRelationshipInfo.related_id;
                isOverride = true;
            }

            if (dataType == InnovatorDataType.Item)
            {
                // permission_id is replaced by NewPermissionId whenever it is supplied or
                // explicitly nulled; an absent permission_id is left alone.
                if (isPropValueSetToNull || propValue != null)
                {
                    if (string.Equals(propertyName, "permission_id", StringComparison.Ordinal))
                    {
                        propValue = updateArgs.NewPermissionId;
                        isOverride = true;
                    }
                }
            }

            // A blank or nulled modified_on becomes the "__now()" token; a supplied value passes
            // through unchanged.
            if (string.Equals(propertyName, "modified_on", StringComparison.Ordinal) && (string.IsNullOrEmpty(propValue) || isPropValueSetToNull))
            {
                propValue = "__now()";
                isOverride = true;
            }

            // A blank or nulled modified_by_id falls back to the logged-on user's id.
            if (string.Equals(propertyName, "modified_by_id", StringComparison.Ordinal) && (string.IsNullOrEmpty(propValue) || isPropValueSetToNull))
            {
                propValue = _logonUserInfo.ArasUserId;
                isOverride = true;
            }

            // Creation stamps cannot be blanked: the attempt is logged, and an empty-valued
            // Property is returned in place of the given value.
            if (string.Equals(propertyName, "created_on", StringComparison.Ordinal) && (string.IsNullOrEmpty(propValue) || isPropValueSetToNull))
            {
                _logger.LogWarning("Attempt to write null or empty value to \"created_on\" property.");
                return new Property(true, typeof(string));
            }

            if (string.Equals(propertyName, "created_by_id", StringComparison.Ordinal) && (string.IsNullOrEmpty(propValue) || isPropValueSetToNull))
            {
                _logger.LogWarning("Attempt to write null or empty value to \"created_by_id\" property.");
                return new Property(true, typeof(string));
            }

            // A non-null current_state must be the id of a cached life cycle state, else
            // ItemNotFoundException.
            if (string.Equals(propertyName, "current_state", StringComparison.Ordinal) && propValue != null && !isPropValueSetToNull)
            {
                ValidateCurrentStateProperty(propValue);
            }

            // Don't allow state property be passed separately and overwrite current_state.
            if (string.Equals(propertyName, "state", StringComparison.Ordinal))
            {
                var hasCurrentStateProp = XmlItem.ItemPropertyExists(updateArgs.Item, "current_state");
                var currentStateIsNull = XmlItem.IsItemPropertyNull(updateArgs.Item, "current_state");

                // Example: with a valid current_state id, state becomes that state's cached Name,
                // whatever state was sent. With current_state explicitly nulled, state becomes
                // null. Without current_state, the sent state is dropped by the early return.
                if (hasCurrentStateProp)
                {
                    if (currentStateIsNull)
                    {
                        propValue = null;
                    }
                    else
                    {
                        var currentState = BaseXml.GetNodeElement(updateArgs.Item, "current_state");

                        // Validated first so GetLCSInfo is known to be non-null before .Name is
                        // read.
                        ValidateCurrentStateProperty(currentState);
                        propValue = _cacheLifecycle.GetLCSInfo(currentState).Name;
                    }

                    isOverride = true;
                }
                else
                {
                    return new Property(true, typeof(string));
                }
            }

            return isOverride ? new Property(true, typeof(string)) { Value = propValue } : null;
        }

        private static void TurnOffNonRequiredServerEvents(XmlDocument inDom)
        {
            // Overwrites any serverEvents value on each dss_syncUpdate item; this class raises its
            // own sync events through the edit callbacks.
            foreach (XmlElement element in XmlItem.GetItemsWithAction(inDom, "dss_syncUpdate"))
            {
                element.SetAttribute("serverEvents", "0");
            }
        }

        /// <summary>
        /// An explicit null always fails. For a revisioned type, an empty string fails and any
        /// other value, null included, goes to ValidateRevision. For an unrevisioned type, only
        /// null or empty passes. Example: "B" on a type with empty Revisions throws with "B" in the
        /// message.
        /// </summary>
        private void ValidateMajorRevProperty(string propValue, bool isPropValueSetToNull, ItemTypeInfo itemType)
        {
            // ThrowInvalidRevisionException always throws, so later checks never see an explicit
            // null.
            if (isPropValueSetToNull)
                ThrowInvalidRevisionException("null");

            if (ItemTypeHasRevison(itemType))
            {
                if (propValue != null && propValue.Length == 0)
                    ThrowInvalidRevisionException(propValue);

                _revisions.ValidateRevision(itemType, propValue);
            }
            else if (!string.IsNullOrEmpty(propValue))
            {
                ThrowInvalidRevisionException(propValue);
            }
        }

        private void ValidateCurrentStateProperty(string propertyValue)
        {
            var lifeCycleStateName = _cacheLifecycle.GetLCSInfo(propertyValue);

            if (lifeCycleStateName == null)
            {
                throw ItemNotFoundException.Create(ErrorLookup, new FailedItemDetails("Life Cycle State", CriteriaType.Id, propertyValue));
            }
        }

        /// <summary>
        /// Revisioned means Revisions is non-empty on the item type info.
        /// </summary>
        private static bool ItemTypeHasRevison(ItemTypeInfo itemType)
        {
            return !string.IsNullOrEmpty(itemType.Revisions);
        }

        /// <summary>
        /// Always throws: builds a SOAP general-server-fault document with the
        /// DSS_InvalidPropertyValue message for major_rev and the rejected value, wrapped in
        /// InnovatorServerException.
        /// </summary>
        private void ThrowInvalidRevisionException(string propertyValue)
        {
            XmlDocument outDom = BaseXml.CreateNewXMLDocument();
            string message = ErrorLookup.Lookup("DSS_InvalidPropertyValue", "major_rev", propertyValue);
            Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, message);
            throw new InnovatorServerException(outDom);
        }

        /// <summary>
        /// Nine system properties the edit may write, compared ordinally and case-sensitively, so
        /// "Modified_On" does not match.
        /// </summary>
        private static bool IsPropertyValueCanBeUpdated(string propName)
        {
            return string.Equals(propName, "is_released", StringComparison.Ordinal)
                || string.Equals(propName, "modified_on", StringComparison.Ordinal)
                || string.Equals(propName, "modified_by_id", StringComparison.Ordinal)
                || string.Equals(propName, "current_state", StringComparison.Ordinal)
                || string.Equals(propName, "state", StringComparison.Ordinal)
                || string.Equals(propName, "created_by_id", StringComparison.Ordinal)
                || string.Equals(propName, "created_on", StringComparison.Ordinal)
                || string.Equals(propName, "generation", StringComparison.Ordinal)
                || string.Equals(propName, "minor_rev", StringComparison.Ordinal);
        }

        private void OnBeforeSyncUpdate(
            ItemTypeInfo itemTypeInfo,
            XmlDocument item,
            string itemId,
            string[] idList)
        {
            // The event arguments (item type id, item id, id list) are keyed by the item document
            // being edited.
            var dic = new Dictionary<XmlDocument, object>
            {
                {
                    item,
                    new OnBeforeSyncUpdateEventArgs(itemTypeInfo.Id, itemId, idList)
                }
            };
            _serverEvents.ExecuteSyncEvents(itemTypeInfo, dic, "onBeforeSyncUpdate",
                ServerEventOptions.SetNewMethodName | ServerEventOptions.SetNewExecutedMethod);
        }

        private void OnAfterSyncUpdate(
            ItemTypeInfo itemTypeInfo,
            string[] idsToUpdate)
        {
            // This callback receives no item document, so an empty <Item /> serves as the event
            // key; unlike the before event, SetEventData is also set.
            XmlDocument inDom = BaseXml.CreateNewXMLDocument();
            inDom.LoadXml("<Item />");

            var dic = new Dictionary<XmlDocument, object>
            {
                {
                    inDom,
                    new OnAfterSyncUpdateEventArgs(itemTypeInfo.Id, null, idsToUpdate)
                }
            };
            _serverEvents.ExecuteSyncEvents(itemTypeInfo, dic, "onAfterSyncUpdate",
                ServerEventOptions.SetEventData | ServerEventOptions.SetNewMethodName | ServerEventOptions.SetNewExecutedMethod);
        }
    }
}
