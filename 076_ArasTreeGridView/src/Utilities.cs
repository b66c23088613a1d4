using System.Collections.ObjectModel;
using Aras.IOM;

namespace Aras.TreeGridView
{
    /// <summary>
    /// This class is a container of utility methods and properties.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The prefix of Innovator items handled by TreeGridView extension.
        /// </summary>
        public const string TreeGridViewPrefix = "rb_";

        internal static Collection<Item> GetItemsList(Item collection)
        {
            Collection<Item> items = new Collection<Item>();
            // A null input gives an empty list, so callers never receive null.
            if (collection == null)
            {
                return items;
            }

            // The count is read once, before the loop, so items added during iteration are not
            // visited.
            for (int i = collection.getItemCount(), renderOrder = 0; renderOrder < i; renderOrder++)
            {
                Item item = collection.getItemByIndex(renderOrder);
                items.Add(item);
            }

            return items;
        }

        internal static IServerConnection GetConnectionFromItem(Item inputItem)
        {
            return inputItem.getInnovator().getConnection();
        }
    }
}
