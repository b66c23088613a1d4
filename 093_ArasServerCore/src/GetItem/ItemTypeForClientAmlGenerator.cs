using System.Security;

namespace Aras.Server.Core
{
	/// <summary>The get of an item type with every relationship the client needs to work with its items.</summary>
	public static class ItemTypeForClientAmlGenerator
	{
		/// <summary>
		/// xProperties and relationshipTypeAml are AML fragments added among the relationships:
		/// the extended properties' gets and the RelationshipType get.
		/// </summary>
		public static string Generate(string itemTypeId, string xProperties, string relationshipTypeAml)
		{
			return "<Item type='ItemType' action='get' id='" + SecurityElement.Escape(itemTypeId) + "'>"
				+ "<Relationships>"
				+ "<Item type='Property' action='get'/>"
				+ relationshipTypeAml
				+ "<Item type='Morphae' action='get' select='related_id'/>"
				+ "<Item type='View' action='get'><related_id><Item type='Form' action='get' select='name'/></related_id></Item>"
				+ "<Item type='Client Event' action='get'/>"
				+ "<Item type='Can Add' action='get'/>"
				+ "<Item type='ItemType Life Cycle' action='get'/>"
				+ xProperties
				+ "</Relationships>"
				+ "</Item>";
		}
	}
}
