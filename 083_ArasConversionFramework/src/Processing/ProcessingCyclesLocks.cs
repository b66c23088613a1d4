/*
 * Maps each database-and-rule-name pair to its own lock object, with one shared fallback lock for
 * pairs not registered in the constructor. The table is filled only in the constructor and only
 * read afterwards.
 */
using Aras.ConversionFramework.Settings;
using System.Collections.Generic;

namespace Aras.ConversionFramework.Processing
{
    internal class ProcessingCyclesLocks
    {
        private readonly object _defaultLock = new object();
        private readonly IDictionary<string, object> _locks = new Dictionary<string, object>();

        public ProcessingCyclesLocks()
        { }

        public ProcessingCyclesLocks(IEnumerable<IProcessingCycleSettings> processingCycleSettings)
        {
            foreach (var item in processingCycleSettings)
            {
                var key = GetKey(item);
                // Duplicate settings for the same pair get a single lock.
                if (!_locks.ContainsKey(key))
                {
                    _locks.Add(GetKey(item), new object());
                }
            }
        }

        public object this[IProcessingCycleSettings processingCycleSetting]
        {
            get
            {
                var key = GetKey(processingCycleSetting);
                if (!_locks.ContainsKey(key))
                {
                    // Pairs not registered in the constructor all share this one lock.
                    return _defaultLock;
                }

                return _locks[key];
            }
        }

        internal static string GetKey(IProcessingCycleSettings processingCycleSetting)
        {
            if (processingCycleSetting == null)
            {
                return string.Empty;
            }

            // For example, DB "main" with rule "Pdf" gives "main_Pdf", and with no rule name it
            // gives "main_".
            return $"{processingCycleSetting.DB}_{processingCycleSetting.ConversionRuleName}";
        }
    }
}
