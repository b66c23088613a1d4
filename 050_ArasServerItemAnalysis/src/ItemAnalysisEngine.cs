/*
 * Analyzes one item in two passes: every analyzer from the provider runs against the item and
 * reports into one collector, then each collected violation is offered to the suppressor.
 * Analyzers share a single property bag during the first pass. Each violation gets a fresh bag
 * during suppression, so values cached there last only for that violation's rule checks. The
 * result splits the violations into unsuppressed and suppressed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.ItemAnalysis.Suppressions;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Runs all analyzers against an item and separates suppressed violations.
    /// </summary>
    internal sealed class ItemAnalysisEngine
    {
        private readonly IAnalyzersProvider _analyzersProvider;

        private readonly ItemSqlViolationSuppressor _suppressor;

        internal ItemAnalysisEngine(IAnalyzersProvider analyzersProvider, ItemSqlViolationSuppressor suppressor)
        {
            _analyzersProvider = analyzersProvider ?? throw new ArgumentNullException("analyzersProvider");
            _suppressor = suppressor ?? throw new ArgumentNullException("suppressor");
        }

        public ItemAnalysisResult AnalyzeItem(ItemModel model)
        {
            ICollection<Violation> violations = RunAnalyzers(model);
            IReadOnlyCollection<Violation> suppressedViolations = SuppressViolations(violations, model);

            // Except uses Violation equality (category and message), so a suppressed violation
            // also removes any equal one. Both lists are already unique because the collector
            // keeps one violation per category and message.
            return new ItemAnalysisResult(violations.Except(suppressedViolations).ToList(), suppressedViolations);
        }

        private IReadOnlyCollection<Violation> SuppressViolations(ICollection<Violation> violations, ItemModel model)
        {
            return violations.Where(violation =>
            {
                PropertyBag bag = new PropertyBag();
                ViolationSuppressionContext suppressionContext = new ViolationSuppressionContext(violation, model, bag);

                return _suppressor.ShouldSuppressViolation(suppressionContext);
            }).ToList();
        }

        private ICollection<Violation> RunAnalyzers(ItemModel model)
        {
            IReadOnlyCollection<IItemAnalyzer> analyzers = _analyzersProvider.GetAnalyzers();
            PropertyBag bag = new PropertyBag();
            ViolationCollector collector = new ViolationCollector();

            foreach (IItemAnalyzer analyzer in analyzers)
            {
                // Each analyzer gets a new context, but all contexts point at the same bag and
                // collector, so an analyzer can leave values in the bag for later analyzers.
                ItemAnalysisContext context = collector.CreateItemAnalysisContext(model, bag);
                analyzer.Analyze(context);
            }

            return collector.GetResults();
        }

        private class ViolationCollector
        {
            private readonly ISet<Violation> _reportedViolations;

            public ViolationCollector()
            {
                _reportedViolations = new HashSet<Violation>();
            }

            public ItemAnalysisContext CreateItemAnalysisContext(ItemModel item, PropertyBag propertyBag)
            {
                return new ItemAnalysisContext(item, propertyBag, ReportViolation);
            }

            public ICollection<Violation> GetResults()
            {
                // Order follows the hash set and is not tied to the order in which violations were
                // reported.
                return _reportedViolations.ToList();
            }

            private void ReportViolation(Violation violation)
            {
                // Violations that differ only in location count as duplicates; only the first one
                // reported is kept.
                if (!_reportedViolations.Contains(violation))
                {
                    _reportedViolations.Add(violation);
                }
            }
        }
    }
}
