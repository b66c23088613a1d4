/*
 * Turns an error Item into a thrown ItemErrorException; any other Item passes silently.
 */
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.MassPromote
{
    internal
    class ItemHelper
    {
        public static
        void AssertItem(Item item)
        {
            if (item.isError())
                throw new ItemErrorException(item);
        }
    }
}
