using System.Text.RegularExpressions;

namespace Aras.Server.Workflow
{
	/// <summary>Names the workflow code treats alike.</summary>
	internal static class Constants
	{
		/// <summary>
		/// The properties every item has, kept by the server rather than copied from a template
		/// (lower-case names).
		/// </summary>
		internal static readonly Regex SystemProperties = new Regex(
			"^(id|config_id|source_id|related_id|created_by_id|created_on|modified_by_id|modified_on|locked_by_id|owned_by_id|managed_by_id|team_id|" +
			"permission_id|keyed_name|classification|state|current_state|is_current|is_released|major_rev|minor_rev|generation|new_version|" +
			"not_lockable|release_date|effective_date|superseded_date|itemtype|css|behavior)$",
			RegexOptions.CultureInvariant);
	}
}
