using System.Globalization;
using System.Security;

namespace Aras.Server.Core
{
	public partial class GetItemInternal
	{
		/// <summary>
		/// A get of RelationshipType items with what the client shows of them: the related item
		/// type's name, label and icon. With an attribute name (id or name) the get is
		/// for the one type whose attribute is value; with none it gets every type, as a
		/// relationship nested in another get.
		/// </summary>
		public static string GetRelationshipTypeAml(string value, string attributeName)
		{
			string open = attributeName switch
			{
				null or "" => "<Item type='RelationshipType' action='get'>",
				"id" => "<Item type='RelationshipType' action='get' id='" + SecurityElement.Escape(value) + "'>",
				_ => string.Format(CultureInfo.InvariantCulture, "<Item type='RelationshipType' action='get'><{0}>{1}</{0}>", attributeName, SecurityElement.Escape(value)),
			};
			return open
				+ "<related_id><Item type='ItemType' action='get' select='name,label,open_icon,is_dependent'/></related_id>"
				+ "</Item>";
		}
	}
}
