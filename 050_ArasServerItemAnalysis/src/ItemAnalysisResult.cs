/*
 * Holds the unsuppressed and the suppressed violations from one item analysis.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Result of an item analysis.
    /// </summary>
    internal class ItemAnalysisResult
    {
        public ItemAnalysisResult(IReadOnlyCollection<Violation> violations, IReadOnlyCollection<Violation> suppressedViolations)
        {
            Violations = violations;
            SuppressedViolations = suppressedViolations;
        }

        public IReadOnlyCollection<Violation> Violations { get; }

        public IReadOnlyCollection<Violation> SuppressedViolations { get; }

        public bool HasVulnerability
        {
            // True when at least one violation survived suppression; suppressed violations never
            // make this true.
            get { return Violations.Any(); }
        }
    }
}
