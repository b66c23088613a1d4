/*
 * Holds reserved property names for the query builder, each starting with the shared prefix.
 */
namespace Aras.QueryBuilder
{
    internal class SystemQueryBuilderProperties
    {
        public const string Prefix = "QB_";

        public const string ReferencePath = "QB_query_reference_path";

        public const string ParentReferenceId = "QB_query_reference_ref_id";
    }
}
