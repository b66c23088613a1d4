using System.Collections.Generic;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Dictionary of arbitrary values shared during analysis.
    /// </summary>
    internal sealed class PropertyBag : Dictionary<string, object>
    {
        /// <summary>
        /// Returns null both when the key is missing and when the stored value is not a TValue.
        /// </summary>
        public TValue GetAs<TValue>(string key) where TValue : class
        {
            TryGetValue(key, out object value);
            return value as TValue;
        }
    }
}
