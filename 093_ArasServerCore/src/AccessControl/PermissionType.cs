namespace Aras.Server.Core
{
    /// <summary>
    /// The permission an access check asks for. Get to ChangeAccess are the can_* columns of an
    /// access row; Access asks for any access, ItemType names a denied item type.
    /// </summary>
    public enum PermissionType
    {
        Get,
        Add,
        Discover,
        Update,
        Delete,
        ChangeAccess,
        Execute,
        Access,
        ItemType,
    }
}
