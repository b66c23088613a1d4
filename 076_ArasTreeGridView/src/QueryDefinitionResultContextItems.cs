/*
 * Turns a set of tree rows into a value key of (item id, query item ref id) pairs, so two row sets
 * compare equal when they hold the same pairs in any input order. The constructor sorts the pairs
 * once, which lets equality walk both arrays position by position.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Aras.TreeGridView.Model;

namespace Aras.TreeGridView
{
    internal struct QueryDefinitionResultContextItems : IEquatable<QueryDefinitionResultContextItems>
    {
        private readonly Tuple<string, string>[] _contextItemsSimplified;
        internal QueryDefinitionResultContextItems(IEnumerable<TreeRowItem> contextItems)
        {
            _contextItemsSimplified = contextItems.Select(i => Tuple.Create(i.QueryItemResult.ItemId, i.QueryItemRefId)).ToArray();
            // Sorting by item id, then by ref id, makes rows given as B,A and as A,B store
            // identical arrays.
            Array.Sort(_contextItemsSimplified);
        }

        public override bool Equals(object obj)
        {
            if (obj is QueryDefinitionResultContextItems)
            {
                var contextItems = (QueryDefinitionResultContextItems)obj;
                return Equals(contextItems);
            }
            return false;
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "False-positive. The other variable is struct."
            )]
        public bool Equals(QueryDefinitionResultContextItems other)
        {
            // A default instance has a null array, and two such instances are equal.
            if (_contextItemsSimplified == null && other._contextItemsSimplified == null)
            {
                return true;
            }
            // A null array never equals an empty one built from no rows.
            if (_contextItemsSimplified == null ||
                other._contextItemsSimplified == null ||
                _contextItemsSimplified.Length != other._contextItemsSimplified.Length)
            {
                return false;
            }
            for (int i = (_contextItemsSimplified.Length - 1); i > -1; --i)
            {
                if (!_contextItemsSimplified[i].Equals(other._contextItemsSimplified[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 23;
            if (_contextItemsSimplified != null)
            {
                foreach (var contextItem in _contextItemsSimplified)
                {
                    // XOR ignores order, and two identical pairs cancel out, so a set holding pair
                    // A twice hashes to 23, the same as an empty set.
                    hash ^= contextItem.GetHashCode();
                }
            }
            return hash;
        }
    }
}
