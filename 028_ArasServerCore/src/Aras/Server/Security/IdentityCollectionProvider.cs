namespace Aras.Server.Security
{
    using System.Collections.Generic;
    using System.Linq;
    using Aras.Server.Core;

    /// <summary>
    /// Walks the Member relationships of the identity cache: down from groups to their members, or
    /// up from members to the groups that hold them, through every level.
    /// </summary>
    internal class IdentityCollectionProvider
    {
        private readonly ICacheIdentity _cacheIdentity;

        public IdentityCollectionProvider(ICacheIdentity cacheIdentity)
        {
            _cacheIdentity = cacheIdentity;
        }

        /// <summary>The identities and every identity they hold, directly or through groups.</summary>
        public IList<string> GetDescendantIdentityIdsImplementation(IList<string> identityIds)
        {
            return GetIdentitiesCollectionFromMembers(identityIds, false);
        }

        /// <summary>The identities and every group that holds one of them, directly or through groups.</summary>
        public IList<string> GetAncestorIdentityIdsImplementation(IList<string> identityIds)
        {
            return GetIdentitiesCollectionFromMembers(identityIds, true);
        }

        /// <summary>
        /// The identities and those reached from them: from a member to its groups when
        /// fromRelatedToSourceDirection, else from a group to its members. Each id comes once, in the
        /// order it is reached.
        /// </summary>
        public List<string> GetIdentitiesCollectionFromMembers(IList<string> identityIds, bool fromRelatedToSourceDirection)
        {
            var members = _cacheIdentity.GetMembers();
            var next = fromRelatedToSourceDirection ? members.GroupIdsByRelatedId : members.MemberIdsBySourceId;
            var result = new List<string>();
            var found = new HashSet<string>(GuidModuleInternal.EqualityComparer);
            var level = identityIds.Where(found.Add).ToList();
            while (level.Count > 0)
            {
                result.AddRange(level);
                level = level
                    .SelectMany(id => next.TryGetValue(id, out var ids) ? ids : Enumerable.Empty<string>())
                    .Where(found.Add)
                    .ToList();
            }

            return result;
        }
    }
}
