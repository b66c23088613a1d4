using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.IOME
{
    /// <summary>
    /// One cache segment: values by key (keys compare by their elements), and an index from each
    /// item id a value depends on, or its key holds, to the keys of those values, so a changed id drops them.
    /// </summary>
    public class ItemCache
    {
        private readonly object _sync = new object();
        private readonly Dictionary<ArrayList, object> _items = new Dictionary<ArrayList, object>(KeyComparer.Instance);
        private readonly Dictionary<string, HashSet<ArrayList>> _keysById = new Dictionary<string, HashSet<ArrayList>>();

        public bool ContainsKey(ArrayList key)
        {
            lock (_sync)
            {
                return _items.ContainsKey(key);
            }
        }

        /// <summary>The value stored for the key, or null.</summary>
        public object GetItem(ArrayList key)
        {
            lock (_sync)
            {
                return _items.TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary>Stores the value, replacing any under the same key; null values are stored too.</summary>
        public void SetItem(ArrayList key, object value)
        {
            lock (_sync)
            {
                RemoveKey(key);
                var stored = new ArrayList(key);
                _items[stored] = value;
                foreach (var id in DependsOn(stored, value))
                {
                    if (id == null)
                    {
                        continue;
                    }

                    if (!_keysById.TryGetValue(id, out var keys))
                    {
                        _keysById[id] = keys = new HashSet<ArrayList>(KeyComparer.Instance);
                    }

                    keys.Add(stored);
                }
            }
        }

        public void Remove(ArrayList key)
        {
            lock (_sync)
            {
                RemoveKey(key);
            }
        }

        /// <summary>Drops every value that depends on any of the ids.</summary>
        public void Remove(params string[] ids)
        {
            lock (_sync)
            {
                foreach (var id in ids ?? [])
                {
                    if (id != null && _keysById.TryGetValue(id, out var keys))
                    {
                        foreach (var key in keys.ToList())
                        {
                            RemoveKey(key);
                        }
                    }
                }
            }
        }

        /// <summary>The values that depend on the id or hold it in their key (a cache type's id), or null when none does.</summary>
        public List<ICacheable> GetItemsById(string id)
        {
            lock (_sync)
            {
                return _keysById.TryGetValue(id, out var keys) ? keys.Select(key => (ICacheable)_items[key]).ToList() : null;
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _items.Clear();
                _keysById.Clear();
            }
        }

        public string DescribeKey(ArrayList key) => "[" + string.Join(", ", key.Cast<object>()) + "]";

        private void RemoveKey(ArrayList key)
        {
            if (!_items.TryGetValue(key, out var value))
            {
                return;
            }

            _items.Remove(key);
            foreach (var id in DependsOn(key, value))
            {
                if (id != null && _keysById.TryGetValue(id, out var keys) && keys.Remove(key) && keys.Count == 0)
                {
                    _keysById.Remove(id);
                }
            }
        }

        /// <summary>The ids that drop a value: those it depends on, and its key's own (such as its region's id).</summary>
        private static IEnumerable<string> DependsOn(ArrayList key, object value) =>
            ((value as ICacheable)?.GetGuidsItemDependsOn() ?? []).Concat(key.OfType<string>());

        private sealed class KeyComparer : IEqualityComparer<ArrayList>
        {
            internal static readonly KeyComparer Instance = new KeyComparer();

            public bool Equals(ArrayList x, ArrayList y) =>
                ReferenceEquals(x, y) || (x != null && y != null && x.Cast<object>().SequenceEqual(y.Cast<object>()));

            public int GetHashCode(ArrayList key)
            {
                var hash = 17;
                foreach (var element in key)
                {
                    hash = (hash * 31) + (element?.GetHashCode() ?? 0);
                }

                return hash;
            }
        }
    }
}
