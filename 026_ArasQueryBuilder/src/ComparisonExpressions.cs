/*
 * Marker subclasses of BinaryExpression, one for each comparison operator. Each one only hands its
 * two operands to the base constructor, so the class itself is what tells the operators apart.
 * ConditionContext in QueryDefinitionParser creates them from the eq, ne, gt, lt, ge, le and like
 * elements, with the operands in document order.
 */
namespace Aras.QueryBuilder
{
    internal class EqualExpression : BinaryExpression
    {
        public EqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class NotEqualExpression : BinaryExpression
    {
        public NotEqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class GreaterExpression : BinaryExpression
    {
        public GreaterExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class LessExpression : BinaryExpression
    {
        public LessExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class GreaterOrEqualExpression : BinaryExpression
    {
        public GreaterOrEqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class LessOrEqualExpression : BinaryExpression
    {
        public LessOrEqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    /// <summary>
    /// Built from a like element. The pattern is just the second operand, parsed like any other
    /// value, so this class checks nothing about it.
    /// </summary>
    internal class LikeExpression : BinaryExpression
    {
        public LikeExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }
}
