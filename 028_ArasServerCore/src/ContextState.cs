using System.Collections;

namespace Aras.Server.Core
{
    /// <summary>The values one request keeps, by key; a missing key reads as null.</summary>
    internal sealed class ContextState : IContextState
    {
        private readonly Hashtable _values = new Hashtable();

        public object this[object key]
        {
            get => _values[key];
            set => _values[key] = value;
        }

        public bool Contains(object key) => _values.ContainsKey(key);

        public void Add(object key, object value) => _values.Add(key, value);

        public void Remove(object key) => _values.Remove(key);
    }
}
