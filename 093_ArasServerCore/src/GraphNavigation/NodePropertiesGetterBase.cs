using System.Collections.Generic;
using Aras.IOM;

namespace Aras.Server.Core.GraphNavigation
{
	/// <summary>
	/// Base of the server methods that build the displayed values of a graph node or connector
	/// from its items: property name to value.
	/// </summary>
	public abstract class NodePropertiesGetterBase
	{
		public abstract IDictionary<string, string> GetPropertyValues(IList<Item> items, IReadOnlyList<TypeProperty> properties, ItemTypeInfo itemType);
	}
}
