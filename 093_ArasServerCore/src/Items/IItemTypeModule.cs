using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>Builds item AML from the item types' definitions.</summary>
	public interface IItemTypeModule
	{
		/// <summary>
		/// Appends to sourceItem's Relationships a new relationship item of that type with action
		/// "add". Its related_id holds relatedId; when relatedId is null or empty it holds a new
		/// related item (action "add") of the relationship type's related item type. errorDom takes
		/// the fault when no relationship type has that name.
		/// </summary>
		XmlElement CreateNewRelationship(string relationshipName, XmlElement sourceItem, string relatedId, XmlDocument errorDom);
	}
}
