/*
 * Maps a category name to the matching suppression rule, built from a template.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
    /// <summary>
    /// Factory for creating <see cref="ISuppressedRule"/>.
    /// </summary>
    internal static class SuppressedRuleFactory
    {
        public static ISuppressedRule CreateRule(string category, string template)
        {
            // Matching is ordinal and case-sensitive; these keys start in lower case, unlike the
            // Category values the rules report, and any other name throws
            // UnknownSuppressionException.
            switch (category)
            {
                case "whereAttribute":
                    return new WhereAttributeSuppressedRule(template);
                case  "conditionInProperty":
                    return new PropertyConditionInSuppressedRule(template);
                case "conditionBetweenProperty":
                    return new PropertyConditionBetweenSuppressedRule(template);
                default:
                    throw new UnknownSuppressionException(category);
            }

        }
    }
}
