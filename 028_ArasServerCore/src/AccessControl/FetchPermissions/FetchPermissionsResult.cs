/*
 * Collects permission entries keyed by item id, creating entries on demand. Enumeration yields the
 * entries in key order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class FetchPermissionsResult : IReadOnlyCollection<FetchPermissionsResultItem>
	{
		/// <summary>
		/// The sorted dictionary orders keys by the default string comparer, so enumeration and
		/// ItemIds follow that order.
		/// </summary>
		private readonly SortedDictionary<string, FetchPermissionsResultItem> _items = new SortedDictionary<string, FetchPermissionsResultItem>();

		public int Count => _items.Count;

		internal IEnumerable<string> ItemIds => _items.Keys;

		/// <summary>
		/// Repeat calls with the same id return the same entry, which lets callers merge users into
		/// it across several passes.
		/// </summary>
		internal FetchPermissionsResultItem GetOrAddItem(string itemId)
		{
			FetchPermissionsResultItem itemPermission;
			if (!_items.TryGetValue(itemId, out itemPermission))
			{
				itemPermission = new FetchPermissionsResultItem(itemId);
				_items[itemId] = itemPermission;
			}

			return itemPermission;
		}

		public IEnumerator<FetchPermissionsResultItem> GetEnumerator()
		{
			return _items.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
