/*
 * Category names for violations; Violation compares categories ordinally, so reports must use
 * these exact spellings to be treated as duplicates.
 */
namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Known violation categories.
    /// </summary>
    internal class ViolationCategories
    {
        public const string WhereAttribute = "WhereAttribute";

        public const string ConditionBetweenProperty = "ConditionBetweenProperty";

        public const string ConditionInProperty = "ConditionInProperty";

        public const string SqlSyntaxError = "SqlSyntaxError";

        public const string NotSupportedAction = "NotSupportedAction";
    }
}
