using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>One Permission with its Access rows, by the identity each grants to.</summary>
    [Serializable]
    internal class PermissionInfo
    {
        public PermissionInfo(string id, string name, IDictionary<string, IList<AccessInfo>> accesses)
        {
            Id = id;
            Name = name;
            Accesses = accesses;
        }

        public string Id { get; }

        public string Name { get; }

        public IDictionary<string, IList<AccessInfo>> Accesses { get; }
    }
}
