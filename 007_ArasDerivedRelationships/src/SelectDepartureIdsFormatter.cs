/*
 * Collects the "id" key value of each root result item passed to FlushRoot. Flushing child items
 * is rejected.
 */
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;

namespace Aras.DerivedRelationships
{
    /// <summary>
    /// Returns Departure Ids if only id property selected.
    /// </summary>
    internal sealed class SelectDepartureIdsFormatter : BaseFormatter
    {
        private readonly List<string> _departureIds = new List<string>();

        public SelectDepartureIdsFormatter(IGetItem getItem) : base(getItem)
        {
        }

        /// <summary>
        /// Holds ids from every FlushRoot call in arrival order; nothing clears it.
        /// </summary>
        public IReadOnlyCollection<string> DepartureIds => _departureIds;

        /// <exception cref="InvalidOperationException">
        /// Each call.
        /// </exception>
        internal override void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds)
        {
            // Throws on every call, so only root items without children can be handled.
            throw new InvalidOperationException();
        }

        internal override void FlushRoot(QueryResultItem rootItemWithoutChilds)
        {
            if (rootItemWithoutChilds == null)
            {
                throw new ArgumentNullException(nameof(rootItemWithoutChilds));
            }

            // Queries selecting only 'id' attribute.
            _departureIds.Add(rootItemWithoutChilds.KeyPropertyValueByName["id"]);
        }
    }
}
