using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// One item and, per permission type, the ids of the users who hold it.
    /// </summary>
    public class UsersWithAccessToItem
    {
        public UsersWithAccessToItem(string itemId)
        {
            ItemId = itemId;
        }

        public string ItemId { get; }

        public IDictionary<PermissionType, ISet<string>> UserIdsByPermissionType { get; } = new Dictionary<PermissionType, ISet<string>>();
    }
}
