using System;

namespace Aras.Server.Core
{
    /// <summary>One Access row of a permission: what it grants the identity it relates to.</summary>
    [Serializable]
    internal class AccessInfo
    {
        public string Id { get; set; }
        /// <summary>The permission the row belongs to.</summary>
        public string SourceId { get; set; }
        /// <summary>The identity the row grants to.</summary>
        public string RelatedId { get; set; }
        public bool CanGet { get; set; }
        public bool CanUpdate { get; set; }
        public bool CanDelete { get; set; }
        public bool CanDiscover { get; set; }
        public bool CanChangeAccess { get; set; }
        public bool ShowPermissionsWarning { get; set; }

        /// <summary>Whether the row grants the permission type; types with no column grant nothing.</summary>
        public bool Allows(PermissionType permissionType)
        {
            switch (permissionType)
            {
                case PermissionType.Get: return CanGet;
                case PermissionType.Update: return CanUpdate;
                case PermissionType.Delete: return CanDelete;
                case PermissionType.Discover: return CanDiscover;
                case PermissionType.ChangeAccess: return CanChangeAccess;
                default: return false;
            }
        }
    }
}
