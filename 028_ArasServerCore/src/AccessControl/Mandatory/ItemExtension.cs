/*
 * Lets an IOM item that holds several results be enumerated lazily, yielding each contained item
 * by index, in order.
 */
using System.Collections.Generic;
using Aras.IOM;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal static class ItemExtension
	{
		public static IEnumerable<Item> Enumerate(this Item item)
		{
			var itemCount = item.getItemCount();
			for (var i = 0; i < itemCount; i++)
			{
				yield return item.getItemByIndex(i);
			}
		}
	}
}
