using System;
using System.Collections;

namespace Aras.Server.Core
{
    /// <summary>
    /// One Life Cycle State row as the lifecycle cache holds it.
    /// </summary>
    [Serializable]
    public class LifeCycleStateInfo : ICacheable
    {
        public LifeCycleStateInfo(string id, string sourceId, string name, string keyedName, bool setIsReleased,
            bool setNotLockable, string statePermissionId, string itemBehavior, string workflow, string historyTemplate,
            bool hasEmail)
        {
            Id = id;
            SourceId = sourceId;
            Name = name;
            KeyedName = keyedName;
            SetIsReleased = setIsReleased;
            SetNotLockable = setNotLockable;
            StatePermissionId = statePermissionId;
            ItemBehavior = itemBehavior;
            Workflow = workflow;
            HistoryTemplate = historyTemplate;
            HasEmail = hasEmail;
        }

        public string Id { get; }
        public string SourceId { get; }
        public string Name { get; }
        public string KeyedName { get; }
        public bool SetIsReleased { get; }
        public bool SetNotLockable { get; }
        public string StatePermissionId { get; }
        public string ItemBehavior { get; }
        public string Workflow { get; }
        public string HistoryTemplate { get; }
        public bool HasEmail { get; }

        /// <summary>
        /// Related items follow their latest version when the state's item behavior floats.
        /// </summary>
        public bool DoFloatToTheLatestVersion =>
            string.Equals(ItemBehavior, "float", StringComparison.Ordinal) ||
            string.Equals(ItemBehavior, "hard_float", StringComparison.Ordinal);

        /// <summary>
        /// The state an item gets when it is taken out of its lifecycle: no id, name, flags or behavior.
        /// </summary>
        public static LifeCycleStateInfo CreateEmpty() =>
            new LifeCycleStateInfo(null, null, null, null, false, false, null, null, null, null, false);

        public static ArrayList GetKey(string id) => new ArrayList(2) { "GetLifeCycleStateFromCache", id };

        public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Life Cycle State"]);

        public string[] GetGuidsItemDependsOn() => [Id];
    }
}
