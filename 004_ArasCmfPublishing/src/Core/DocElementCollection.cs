/*
 * Keyed collection of element types, indexed by id. Adding null throws ArgumentNullException, and
 * adding two types with the same id throws ArgumentException.
 */
using System;
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{
    internal class DocElementCollection : KeyedCollection<string, DocElement>
    {
        protected override string GetKeyForItem(DocElement item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.id;
        }
    }
}
