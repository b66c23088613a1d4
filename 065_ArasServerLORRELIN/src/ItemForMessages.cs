/*
 * An immutable holder, set once through its internal constructor, that pairs an item's type name,
 * config id and generation with its AggregationData.
 */
namespace Aras.Server.LORRELIN
{
    class ItemForMessages
    {
        internal ItemForMessages(string typeName, string configId, string generation, AggregationData aggregationData)
        {
            TypeName = typeName;
            ConfigId = configId;
            Generation = generation;
            AggregationData = aggregationData;
        }

        internal AggregationData AggregationData { get; }
        internal string TypeName { get; }
        internal string ConfigId { get; }
        internal string Generation { get; }
    }
}
