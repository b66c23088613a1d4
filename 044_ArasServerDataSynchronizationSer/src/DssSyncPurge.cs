/*
 * Handles the dss_syncPurge action by passing the request to IDelete.PurgeItem with instructions
 * that turn off the standard delete flags and the standard before and after delete server events.
 * Instead, the custom onBeforeSyncPurge and onAfterSyncPurge events are fired through its own
 * handlers. Each handler receives an item type and the list of affected ids, sends a bare <Item />
 * document as event input, and puts the item type id and id list in event arguments. Unsupported
 * item types are rejected by the base class first.
 */
namespace Aras.Server.DataSynchronizationServices
{
    using System.Collections.Generic;
    using System.Xml;
    using Aras.Server.Core;
    using Aras.Server.Core.Abstractions.Internal;

    internal class DssSyncPurge : DssSyncMethod
    {
        protected override string MethodName => "dss_syncPurge";

        private readonly IDelete _deleteItem;
        private readonly IServerEvents _serverEvents;

        /// <summary>
        /// Convenience constructor that builds the default validator over NotSupportedItemTypes.
        /// </summary>
        public DssSyncPurge(IDelete deleteItem, IErrorLookup errorLookup, IServerEvents serverEvents, ICacheItemType cacheItemType)
            : this(deleteItem, errorLookup, serverEvents, cacheItemType, new NotSupportedItemTypesValidator(new NotSupportedItemTypes()))
        { }

        public DssSyncPurge(IDelete deleteItem, IErrorLookup errorLookup, IServerEvents serverEvents, ICacheItemType cacheItemType, INotSupportedItemTypesValidator notSupportedItemTypesValidator)
            : base(errorLookup, cacheItemType, notSupportedItemTypesValidator)
        {
            _deleteItem = deleteItem;
            _serverEvents = serverEvents;
        }

        protected override void ExecuteMethod(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // IsActionDelete is false and both standard delete server events are off; the two
            // handlers below replace them.
            DeleteItemInstructions instructions = new DeleteItemInstructions
            {
                RunCustomOnBeforeDeleteEventHandler = OnBeforeSyncPurge,
                RunCustomOnAfterDeleteEventHandler = OnAfterSyncPurge,
                IsActionDelete = false,
                RunOnBeforeDeleteServerEvent = false,
                RunOnAfterDeleteServerEvent = false
            };
            // The purge writes its outcome into outDom; this class adds nothing to the response.
            _deleteItem.PurgeItem(inDom, outDom, instructions);
        }

        private void OnBeforeSyncPurge(ItemTypeInfo itemTypeInfo, string[] idList)
        {
            XmlDocument eventEmptyDom = BaseXml.CreateNewXMLDocument();
            eventEmptyDom.LoadXml("<Item />");

            Dictionary<XmlDocument, object> dictParams = new Dictionary<XmlDocument, object>();
            // The ids reach the event only through the arguments object, since the input document
            // is an empty <Item />.
            dictParams.Add(eventEmptyDom, new OnBeforeSyncPurgeEventArgs(itemTypeInfo.Id, idList));

            // Only custom events are run for the before-purge hook.
            _serverEvents.ExecuteSyncEvents(itemTypeInfo, dictParams, "onBeforeSyncPurge", ServerEventOptions.ExecuteOnlyCustomEvents);
        }

        private void OnAfterSyncPurge(ItemTypeInfo itemTypeInfo, string[] idList)
        {
            XmlDocument eventEmptyDom = BaseXml.CreateNewXMLDocument();
            eventEmptyDom.LoadXml("<Item />");

            Dictionary<XmlDocument, object> dictParams = new Dictionary<XmlDocument, object>();
            dictParams.Add(eventEmptyDom, new OnAfterSyncPurgeEventArgs(itemTypeInfo.Id, idList));

            // The after-purge hook also runs only custom events, and LeaveInputInElement is added
            // here but not before the purge.
            _serverEvents.ExecuteSyncEvents(itemTypeInfo, dictParams, "onAfterSyncPurge", ServerEventOptions.ExecuteOnlyCustomEvents | ServerEventOptions.LeaveInputInElement);
        }
    }
}
