using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// Asks which users hold a permission on the given items of one item type, named by id or name.
    /// </summary>
    public class GetUsersWithAccessToItemsContext
    {
        public PermissionType PermissionType { get; set; }

        public IEnumerable<string> ItemIds { get; set; }

        public string ItemTypeId { get; set; }

        public string ItemTypeName { get; set; }

        public bool ExcludeUsersUnableToLogin { get; set; }

        public CacheSettings? CacheSettings { get; set; }
    }
}
