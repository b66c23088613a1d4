using System;

namespace Aras.Server.Core
{
    /// <summary>
    /// The cached definition of one identity, filled from its Identity row.
    /// </summary>
    [Serializable]
    public class IdentityInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string KeyedName { get; set; }
        public bool IsAlias { get; set; }
        public bool IsTeam { get; set; }
        /// <summary>A system identity such as Owner, Manager or Team.</summary>
        public bool IsSystem { get; set; }
    }
}
