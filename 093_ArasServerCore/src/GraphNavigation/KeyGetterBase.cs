using System.Collections.Generic;
using Aras.IOM;

namespace Aras.Server.Core.GraphNavigation
{
	/// <summary>
	/// Base of the server methods that build the key of a graph node or connector from its items.
	/// </summary>
	public abstract class KeyGetterBase
	{
		public abstract IDictionary<string, string> GetKey(IList<Item> items);
	}
}
