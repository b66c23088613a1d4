/*
 * Walks a condition tree in post-order and dispatches each node to the matching ExpressionVisitor
 * overload, so operands, sub-expressions and method parameters are visited before the node that
 * owns them. For And(Equal(Property, Constant), Not(True)) the visitor receives Property,
 * Constant, Equal, True, Not, And, which suits visitors that build their output on a stack. Null
 * nodes throw ArgumentNullException, and a node or value whose type is not listed in the switches
 * throws.
 */
using System;
using Aras.QueryBuilder.DataModel;

namespace Aras.QueryBuilder
{
    internal static class ExpressionTraverseExtension
    {
        /// <summary>
        /// Values are leaves, so each case makes exactly one Visit call and no recursion.
        /// </summary>
        public static void Accept(this Value value, ExpressionVisitor visitor)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            switch (value)
            {
                case Constant constant:
                    visitor.Visit(constant);
                    return;
                case Count count:
                    visitor.Visit(count);
                    return;
                case Property property:
                    visitor.Visit(property);
                    return;
                case Variable variable:
                    visitor.Visit(variable);
                    return;
                case Any any:
                    visitor.Visit(any);
                    return;
                case All all:
                    visitor.Visit(all);
                    return;
                default:
                    // Any other Value subtype, including aggregates not listed above, ends here
                    // and throws.
                    throw new InvalidOperationException();
            }
        }

        public static void Accept(this Expression expression, ExpressionVisitor visitor)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            switch (expression)
            {
                // Children are visited in list order before the group itself. An empty group
                // produces only the group visit, and a null child throws from the recursive call.
                case AndExpression group:
                    foreach (var subExpression in group.Expressions)
                    {
                        subExpression.Accept(visitor);
                    }
                    visitor.Visit(group);
                    break;
                case OrExpression group:
                    foreach (var subExpression in group.Expressions)
                    {
                        subExpression.Accept(visitor);
                    }
                    visitor.Visit(group);
                    break;
                case NotExpression not:
                    not.Expression.Accept(visitor);
                    visitor.Visit(not);
                    break;
                case EqualExpression equal:
                    // The first operand is visited before the second, then the comparison node, so
                    // a visitor that pushes each operand would pop the second one first.
                    equal.FirstOperand.Accept(visitor);
                    equal.SecondOperand.Accept(visitor);
                    visitor.Visit(equal);
                    break;
                case NotEqualExpression equal:
                    equal.FirstOperand.Accept(visitor);
                    equal.SecondOperand.Accept(visitor);
                    visitor.Visit(equal);
                    break;
                case GreaterExpression greater:
                    greater.FirstOperand.Accept(visitor);
                    greater.SecondOperand.Accept(visitor);
                    visitor.Visit(greater);
                    break;
                case LessExpression less:
                    less.FirstOperand.Accept(visitor);
                    less.SecondOperand.Accept(visitor);
                    visitor.Visit(less);
                    break;
                case GreaterOrEqualExpression greaterOrEqual:
                    greaterOrEqual.FirstOperand.Accept(visitor);
                    greaterOrEqual.SecondOperand.Accept(visitor);
                    visitor.Visit(greaterOrEqual);
                    break;
                case LessOrEqualExpression lessOrEqual:
                    lessOrEqual.FirstOperand.Accept(visitor);
                    lessOrEqual.SecondOperand.Accept(visitor);
                    visitor.Visit(lessOrEqual);
                    break;
                case LikeExpression like:
                    like.FirstOperand.Accept(visitor);
                    like.SecondOperand.Accept(visitor);
                    visitor.Visit(like);
                    break;
                case NullExpression isNull:
                    // Only the tested Value is traversed, then the node; ExistsExpression below
                    // follows the same order.
                    isNull.Value.Accept(visitor);
                    visitor.Visit(isNull);
                    break;
                case ExistsExpression isNull:
                    isNull.Value.Accept(visitor);
                    visitor.Visit(isNull);
                    break;
                case MethodCallExpression methodCallExpression:
                    // Parameters are visited left to right, and a call with no parameters yields
                    // just the method call visit.
                    foreach (var parameter in methodCallExpression.Parameters)
                    {
                        parameter.Accept(visitor);
                    }
                    visitor.Visit(methodCallExpression);
                    break;
                case InExpression inExpression:
                    // Only the tested Value is visited. The strings in InCollection are not
                    // traversed, so a visitor must read them from the node.
                    inExpression.Value.Accept(visitor);
                    visitor.Visit(inExpression);
                    break;
                // True and False have no children and produce a single visit.
                case TrueExpression t:
                    visitor.Visit(t);
                    break;
                case FalseExpression f:
                    visitor.Visit(f);
                    break;
                default:
                    // An Expression subtype with no case here throws, carrying the offending node
                    // in the exception.
                    throw new ArgumentOutOfRangeException(nameof(expression), expression, null);
            }
        }
    }
}
