using System.Text.RegularExpressions;

namespace Aras.Server.Core.Constants
{
    /// <summary>
    /// The properties every item has, kept by the server rather than by the item type's own
    /// definition (lower-case names).
    /// </summary>
    internal static class SystemProperties
    {
        private static readonly Regex Names = new Regex(
            "^(id|config_id|source_id|related_id|created_by_id|created_on|modified_by_id|modified_on|locked_by_id|owned_by_id|managed_by_id|team_id|" +
            "permission_id|keyed_name|classification|state|current_state|is_current|is_released|major_rev|minor_rev|generation|new_version|" +
            "not_lockable|release_date|effective_date|superseded_date|itemtype|css|behavior)$",
            RegexOptions.CultureInvariant);

        public static bool IsMatch(string propertyName) => Names.IsMatch(propertyName);
    }
}
