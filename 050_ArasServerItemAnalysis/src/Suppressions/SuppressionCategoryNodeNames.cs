/*
 * Holds the three suppression category node names as constants, so every use shares one spelling.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
    internal static class SuppressionCategoryNodeNames
    {
        public const string WhereAttribute = "whereAttribute";
        public const string ConditionInProperty = "conditionInProperty";
        public const string ConditionBetweenProperty = "conditionBetweenProperty";
    }
}
