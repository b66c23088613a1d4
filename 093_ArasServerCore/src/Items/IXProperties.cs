using System.Collections.Generic;

namespace Aras.Server.Core
{
	/// <summary>
	/// The extended properties (names starting with "xp-") that item types allow.
	/// </summary>
	public interface IXProperties
	{
		/// <summary>Whether the database holds extended properties at all.</summary>
		bool IsXPropertiesSupported { get; }

		/// <summary>The extended properties the item type allows.</summary>
		IList<PropertyInfo> GetAllowedXProperties(string itemTypeId, bool includeInherited = false);

		/// <summary>The property of the item type with that name, an extended one or an ordinary one.</summary>
		PropertyInfo GetPropertyInfoForItemType(string itemTypeId, string propertyName);

		/// <summary>The AML that adds the extended properties to the item type read for the client.</summary>
		string ExtendGetItemTypeForClientByXProperties();

		/// <summary>Recreates the secured function of the values table of the extended property with that id; null recreates them all.</summary>
		void RebuildSecuredFunction(string xPropertyDefinitionId);
	}
}
