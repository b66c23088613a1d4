/*
 * Wraps one item's model, a property bag and a reporting callback, so an analyzer can read the
 * item and report violations without knowing who collects them.
 */
using System;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Context passed to an analyzer for a single item.
    /// </summary>
    internal class ItemAnalysisContext
    {
        private readonly Action<Violation> _reportViolation;

        public ItemAnalysisContext(ItemModel model, PropertyBag propertyBag, Action<Violation> reportViolation)
        {
            _reportViolation = reportViolation;
            Model = model;
            PropertyBag = propertyBag;
        }

        public ItemModel Model { get; }

        public PropertyBag PropertyBag { get; }

        public void ReportViolation(Violation violation)
        {
            // Forwards to the callback given at construction; in the engine that callback drops
            // duplicates.
            _reportViolation(violation);
        }
    }
}
