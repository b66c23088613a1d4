/*
 * Chooses a CNF converter for an expression: the heuristic converter if the expression matches a
 * narrow shape, and the Tseytin converter otherwise. The shape is a root with exactly one child,
 * an implication, whose operands are each a term, a flat AND/OR, or a NOT over a term or over a
 * flat AND/OR. A flat AND/OR has no AND, OR or implication children and negates only terms.
 */
using System.Linq;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal static class ToCnfConverterFactory
    {
        public static ToCnfConverter GetConverter(ExpressionBase expression)
        {
            if (IsExpressionCorrespondsToTemplate(expression))
            {
                return new ExpressionToCnfHeuristicConverter(expression);
            }
            else
            {
                return new ExpressionToCnfTseytinConverter(expression);
            }
        }


        private static bool IsExpressionCorrespondsToTemplate(ExpressionBase expression)
        {
            // Only the root's child count is checked, not its own type. For example, (A AND NOT B)
            // → NOT C under a single-child root matches, while (A AND (B OR C)) → D does not.
            if (expression.InnerExpressions.Count == 1 && expression.InnerExpressions[0].ExpressionType == ExpressionType.Implication)
            {
                foreach (var innerExpression in expression.InnerExpressions[0].InnerExpressions)
                {
                    switch (innerExpression.ExpressionType)
                    {
                        case ExpressionType.Negation:
                            if (!IsNegationCorrespondsToTemplate(innerExpression, true))
                            {
                                return false;
                            }
                            break;
                        case ExpressionType.Disjunction:
                        case ExpressionType.Conjunction:
                            if (!IsOrAndCorrespondsToTemplate(innerExpression))
                            {
                                return false;
                            }
                            break;
                        case ExpressionType.Term:
                            break;
                        // Any other operand kind, such as a macro operator or a nested
                        // implication, rejects the template.
                        default:
                            return false;
                    }
                }

                return true;
            }

            return false;
        }

        private static bool IsNegationCorrespondsToTemplate(ExpressionBase expression, bool allowOrAnd)
        {
            // Reads the first child without checking the count. allowOrAnd is true only for an
            // operand of the implication itself, so NOT over a flat AND/OR is accepted there but
            // not inside an AND/OR.
            var innerExpression = expression.InnerExpressions[0];
            switch (innerExpression.ExpressionType)
            {
                case ExpressionType.Term:
                    return true;
                case ExpressionType.Disjunction:
                case ExpressionType.Conjunction:
                    return allowOrAnd && IsOrAndCorrespondsToTemplate(innerExpression);
                default:
                    return false;
            }
        }

        private static bool IsOrAndCorrespondsToTemplate(ExpressionBase expression)
        {
            // Rejects nested AND, OR or implication; children of other kinds pass this test, and
            // NOT children are checked next.
            if (expression.InnerExpressions.Any(inner => inner.ExpressionType == ExpressionType.Disjunction ||
                inner.ExpressionType == ExpressionType.Conjunction ||
                inner.ExpressionType == ExpressionType.Implication))
            {
                return false;
            }

            foreach (var innerNegation in expression.InnerExpressions.Where(inner => inner.ExpressionType == ExpressionType.Negation))
            {
                if (!IsNegationCorrespondsToTemplate(innerNegation, false))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
