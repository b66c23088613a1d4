using System;
using System.Collections;

namespace Aras.Server.Core
{
    /// <summary>
    /// One Life Cycle Map row with its start state, as the lifecycle cache holds it.
    /// </summary>
    [Serializable]
    public class LifeCycleMapInfo : ICacheable
    {
        public LifeCycleMapInfo(string id, string name, string startStateId)
        {
            Id = id;
            Name = name;
            StartStateID = startStateId;
        }

        public string Id { get; }
        public string Name { get; }
        public string StartStateID { get; }
        public LifeCycleStateInfo StartState { get; set; }

        public static ArrayList GetKey(string id) => new ArrayList(2) { "GetLifeCycleMapFromCache", id };

        /// <summary>The start state is held inside, so a change to a state drops the map too.</summary>
        public static CacheItemTypeRegion GetItemTypeDependencies() =>
            new CacheItemTypeRegion(["Life Cycle Map", "Life Cycle State"]);

        public string[] GetGuidsItemDependsOn() =>
            string.IsNullOrEmpty(StartStateID) ? [Id] : [Id, StartStateID];
    }
}
