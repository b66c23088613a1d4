using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>The server's item reads.</summary>
	public partial class GetItemInternal
	{
		/// <summary>
		/// The Item elements of a get answer, of the item type and with one of the ids, keyed by id, so
		/// callers can walk them in the order of their own id list.
		/// </summary>
		public static Dictionary<string, XmlNode> OrderResult(ItemTypeInfo itemType, IList<string> idlist, XmlDocument getItemResult)
		{
			var ids = new HashSet<string>(idlist);
			var result = new Dictionary<string, XmlNode>(idlist.Count);
			var items = getItemResult.SelectNodes("/*[local-name()='Envelope']/*[local-name()='Body']/Result/Item");
			foreach (XmlElement item in items)
			{
				string id = item.GetAttribute("id");
				if (item.GetAttribute("type") == itemType.Name && ids.Contains(id))
					result[id] = item;
			}
			return result;
		}
	}
}
