using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>
    /// The lifecycle maps of one item type, each bound to a class path; an empty class path is the
    /// map for items of any other classification.
    /// </summary>
    [Serializable]
    public class LifeCycleMapIdList
    {
        private readonly List<KeyValuePair<string, string>> _mapIdsByClassPath = new List<KeyValuePair<string, string>>();

        public void Add(string classPath, string lifeCycleMapId) =>
            _mapIdsByClassPath.Add(new KeyValuePair<string, string>(classPath ?? string.Empty, lifeCycleMapId));

        /// <summary>
        /// The map ids bound to this classification; when none is, those bound to the empty class path.
        /// </summary>
        public string[] Items(string classification)
        {
            classification ??= string.Empty;
            var matching = _mapIdsByClassPath.Where(p => string.Equals(p.Key, classification, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Value).ToArray();
            if (matching.Length != 0 || classification.Length == 0)
            {
                return matching;
            }

            return _mapIdsByClassPath.Where(p => p.Key.Length == 0).Select(p => p.Value).ToArray();
        }
    }
}
