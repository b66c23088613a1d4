using System.Xml;
using Aras.IOM;

namespace Aras.Server.Core
{
    // The contracts a compiled server method class implements (method-config.xml templates name them
    // as $(interfacename)): a plain method, or a method run for an event with that event's data. The
    // server builds the event data; each event-args class is the data of one event.

    public interface IInnovatorServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, XmlDocument outDom);
    }

    public interface IOnSuccessfulLoginInnovatorServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, SuccessfulLoginEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnFailedLoginInnovatorServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, FailedLoginEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnLogoutInnovatorServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, LogoutEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterMainTransactionSuccessServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterMainTransactionSuccessEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterVersionServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, AfterVersionEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnGetServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnGetEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterAddServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterAddEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterCopyServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterCopyEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnBeforeUpdateServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnBeforeUpdateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterUpdateServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterUpdateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnBeforeDeleteServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnBeforeDeleteEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterDeleteServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterDeleteEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnDeleteServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnDeleteEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnUpdateServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnUpdateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnBeforePromoteServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnBeforePromoteEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnPromoteServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnPromoteEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterPromoteServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterPromoteEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterResetLifecycleServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterResetLifecycleEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAddServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAddEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterSyncAddServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterSyncAddEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnBeforeSyncUpdateServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnBeforeSyncUpdateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterSyncUpdateServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterSyncUpdateEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnBeforeSyncPurgeServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnBeforeSyncPurgeEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnAfterSyncPurgeServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnAfterSyncPurgeEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnLockServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnLockEventArgs eventData, XmlDocument outDom);
    }

    public interface IOnUnlockServerMethod
    {
        void FNCMethod(IServerConnection InnovatorServerASP, XmlDocument inDom, OnUnlockEventArgs eventData, XmlDocument outDom);
    }

    public abstract class SuccessfulLoginEventArgs { }

    public abstract class FailedLoginEventArgs { }

    public abstract class LogoutEventArgs { }

    public class OnAfterMainTransactionSuccessEventArgs { }

    /// <summary>The id of the version an item's versioning made.</summary>
    public abstract class AfterVersionEventArgs
    {
        public abstract string NewItemId { get; }
    }

    /// <summary>The OnGet event's data: the handler runs the get it replaces through BaseGetItem.</summary>
    public abstract class OnGetEventArgs
    {
        /// <summary>Set by a handler that post-processes the result, so the base get writes faults to outDom rather than throwing.</summary>
        public bool TemporaryFlagForIR058161PreventsExceptionThrownFromGetItem { get; set; }

        /// <summary>Runs the get the event replaces, with the (possibly adjusted) request, into outDom.</summary>
        public abstract void BaseGetItem(System.Xml.XmlDocument outDom);
    }

    /// <summary>The item an add inserted; an add of several items also lists their ids.</summary>
    public abstract class OnAfterAddEventArgs
    {
        public abstract string Id { get; }

        /// <summary>The ids of all items the add inserted; null for a single item.</summary>
        public abstract System.Collections.Generic.IList<string> IdList { get; }
    }

    public abstract class OnAfterCopyEventArgs { }

    public abstract class OnBeforeUpdateEventArgs { }

    /// <summary>The item an update changed; an update that made new generations also lists their ids.</summary>
    public abstract class OnAfterUpdateEventArgs
    {
        public abstract string Id { get; }

        /// <summary>The ids of the items the update left current; null for a single item.</summary>
        public abstract System.Collections.Generic.IList<string> NewItemsIds { get; }
    }

    public abstract class OnBeforeDeleteEventArgs { }

    public abstract class OnAfterDeleteEventArgs { }

    /// <summary>The OnDelete event's data: the handler runs the delete it replaces through BaseDeleteItem.</summary>
    public abstract class OnDeleteEventArgs
    {
        /// <summary>Runs the delete the event replaces into outDom; without doThrowException a fault is written to outDom.</summary>
        public abstract void BaseDeleteItem(System.Xml.XmlDocument outDom, bool doThrowException);
    }

    /// <summary>The OnUpdate event's data: the handler runs the update it replaces through BaseUpdateItem.</summary>
    public abstract class OnUpdateEventArgs
    {
        /// <summary>Runs the update the event replaces into outDom; without doThrowException a fault is written to outDom.</summary>
        public abstract void BaseUpdateItem(System.Xml.XmlDocument outDom, bool doThrowException);
    }

    /// <summary>The transition each item (by id) is about to be promoted along.</summary>
    public class OnBeforePromoteEventArgs(System.Collections.Generic.IDictionary<string, LifeCycleTransitionInfo> itemTransitions)
    {
        public System.Collections.Generic.IDictionary<string, LifeCycleTransitionInfo> ItemTransitions { get; } = itemTransitions;
    }

    /// <summary>The promotion an onPromote method replaces, to run when it chooses.</summary>
    public class OnPromoteEventArgs(ItemTypeInfo itemType, ItemCriteria itemCriteria, string toState, string comments,
        System.Action<ItemTypeInfo, ItemCriteria, string, string> basePromote)
    {
        public ItemTypeInfo ItemType { get; } = itemType;
        public ItemCriteria ItemCriteria { get; } = itemCriteria;
        public string ToState { get; } = toState;
        public string Comments { get; } = comments;

        public void BasePromoteItem() => basePromote(ItemType, ItemCriteria, ToState, Comments);
    }

    /// <summary>The transition each item (by id) was promoted along.</summary>
    public class OnAfterPromoteEventArgs(System.Collections.Generic.IDictionary<string, LifeCycleTransitionInfo> itemTransitions)
    {
        public System.Collections.Generic.IDictionary<string, LifeCycleTransitionInfo> ItemTransitions { get; } = itemTransitions;
    }

    /// <summary>The lifecycle and state each item (by id) was reset from and to.</summary>
    public class OnAfterResetLifecycleEventArgs(System.Collections.Generic.Dictionary<string, ResetDefaultLifecycleInfo> itemResetInfoDict,
        ResetDefaultLifecycleInfo.LifecycleResetType resetType)
    {
        public System.Collections.Generic.Dictionary<string, ResetDefaultLifecycleInfo> ItemResetInfoDict { get; } = itemResetInfoDict;
        public ResetDefaultLifecycleInfo.LifecycleResetType ResetType { get; } = resetType;
    }

    /// <summary>The add that an onAdd method replaces, to run when it chooses, and that add's answer.</summary>
    public abstract class OnAddEventArgs
    {
        public abstract System.Xml.XmlDocument OutDom { get; }

        public abstract void BaseAddItem(bool addMode);
    }

    /// <summary>The item a sync add inserted.</summary>
    public class OnAfterSyncAddEventArgs(string itemTypeId, string itemId)
    {
        public string ItemTypeId { get; } = itemTypeId;
        public string ItemId { get; } = itemId;
    }

    /// <summary>The item a sync update is about to change, among all the ids it updates.</summary>
    public class OnBeforeSyncUpdateEventArgs(string itemTypeId, string itemId, string[] idList)
    {
        public string ItemTypeId { get; } = itemTypeId;
        public string ItemId { get; } = itemId;
        public string[] IdList { get; } = idList;
    }

    /// <summary>The ids a sync update changed.</summary>
    public class OnAfterSyncUpdateEventArgs(string itemTypeId, string itemId, string[] idList)
    {
        public string ItemTypeId { get; } = itemTypeId;
        public string ItemId { get; } = itemId;
        public string[] IdList { get; } = idList;
    }

    /// <summary>The ids a sync purge is about to remove.</summary>
    public class OnBeforeSyncPurgeEventArgs(string itemTypeId, string[] idList)
    {
        public string ItemTypeId { get; } = itemTypeId;
        public string[] IdList { get; } = idList;
    }

    /// <summary>The ids a sync purge removed.</summary>
    public class OnAfterSyncPurgeEventArgs(string itemTypeId, string[] idList)
    {
        public string ItemTypeId { get; } = itemTypeId;
        public string[] IdList { get; } = idList;
    }

    public abstract class OnLockEventArgs { }

    public abstract class OnUnlockEventArgs { }
}
