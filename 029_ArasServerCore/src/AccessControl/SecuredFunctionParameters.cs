/*
 * Immutable carrier of six strings, set unchecked by the internal constructor. Their order matches
 * the six parameters declared by the SecuredFunction template, from permission type through to
 * environment attributes.
 */
namespace Aras.Server.Core.AccessControl
{
    internal class SecuredFunctionParameters
    {
        internal string PermissionType { get; }
        internal string IdentityList { get; }
        internal string IdentityListId { get; }
        internal string UserId { get; }
        internal string AllowedPermissions { get; }
        internal string EnvironmentAttributes { get; }

        internal SecuredFunctionParameters(string permissionType, string identityList, string identityListId, string userId,
            string allowedPermissions, string environmentAttributes)
        {
            this.PermissionType = permissionType;
            this.IdentityList = identityList;
            this.IdentityListId = identityListId;
            this.UserId = userId;
            this.AllowedPermissions = allowedPermissions;
            this.EnvironmentAttributes = environmentAttributes;
        }
    }
}
