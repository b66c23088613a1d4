using Aras.Server.Core.AccessControl;

namespace Aras.Server.Core
{
    /// <summary>
    /// Prepares a database for serving requests, once per database while the server runs: the
    /// function protection token, the procedures it guards (the password check among them) and the
    /// token protected function of every item type's permissions that has a table.
    /// </summary>
    internal sealed class DatabaseInitializer : IDatabaseInitializer
    {
        private readonly ITokenProtectedFunctions _tokenProtectedFunctions;
        private readonly Lazy<IItemTypePermissionFactory> _itemTypePermissionFactory;

        public DatabaseInitializer(ITokenProtectedFunctions tokenProtectedFunctions, Lazy<IItemTypePermissionFactory> itemTypePermissionFactory)
        {
            _tokenProtectedFunctions = tokenProtectedFunctions;
            _itemTypePermissionFactory = itemTypePermissionFactory;
        }

        public void Initialize(string databaseId)
        {
            _tokenProtectedFunctions.PerformInitialSqlModulesRebuild(AllPermissions());
        }

        /// <summary>Read only when the rebuild runs, not on the calls that find it done; an item type without a table (no instance_data) has no function.</summary>
        private IEnumerable<IItemTypePermission> AllPermissions()
        {
            foreach (var permission in _itemTypePermissionFactory.Value.GetAllPermissions().Where(permission => permission.InstanceData != null))
            {
                yield return permission;
            }
        }
    }
}
