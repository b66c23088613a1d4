/*
 * Defines the condition tree used by the query builder. Leaf nodes stand for constant true and
 * false. Unary nodes test one Value for null, existence or membership in a string collection, and
 * binary nodes hold two Value operands. A Not node wraps one expression, And/Or groups hold an
 * ordered list of sub-expressions, and a method call node holds a name and a parameter list. The
 * nodes only hold data; ExpressionTraverseExtension walks them and hands each one to an
 * ExpressionVisitor.
 */
using System.Collections.Generic;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Represents a boolean expression that is used for QueryItem/SelectItem elements condition attribute definition.
    /// </summary>
    internal abstract class Expression
    {
        protected Expression()
        {
        }
    }

    internal class TrueExpression : Expression
    {
    }

    internal class FalseExpression : Expression
    {
    }

    internal abstract class UnaryExpression : Expression
    {
        protected UnaryExpression(Value value)
        {
            Value = value;
        }

        public Value Value { get; }
    }

    internal class NullExpression : UnaryExpression
    {
        public NullExpression(Value value)
            : base(value)
        {
        }
    }
    internal class ExistsExpression : UnaryExpression
    {
        public ExistsExpression(Value value)
            : base(value)
        {
        }
    }

    internal class InExpression : UnaryExpression
    {
        public InExpression(Value value, ICollection<string> inCollection)
          : base(value)
        {
            // The collection is stored by reference, not copied, so later changes to it show up in
            // this node.
            InCollection = inCollection;
        }

        public ICollection<string> InCollection { get; }
    }

    /// <summary>
    /// A base class for binary expressions.
    /// </summary>
    internal abstract class BinaryExpression : Expression
    {
        protected BinaryExpression(Value firstOperand, Value secondOperand)
        {
            FirstOperand = firstOperand;
            SecondOperand = secondOperand;
        }

        public Value FirstOperand { get; }

        public Value SecondOperand { get; }
    }

    /// <summary>
    /// A base class for derivatives from expressions.
    /// </summary>
    internal abstract class DerivativeExpression : Expression
    {
        protected DerivativeExpression(Expression expression)
        {
            Expression = expression;
        }

        public Expression Expression { get; }
    }

    internal class NotExpression : DerivativeExpression
    {
        public NotExpression(Expression expression)
            : base(expression)
        {
        }
    }

    /// <summary>
    /// A base class for group expressions.
    /// </summary>
    internal abstract class GroupExpression : Expression, IEnumerable<Expression>
    {
        /// <summary>
        /// Implementing IEnumerable together with the public Add lets groups use collection
        /// initializer syntax, for example new AndExpression { a, b }.
        /// </summary>
        IEnumerator<Expression> IEnumerable<Expression>.GetEnumerator()
        {
            return Expressions.GetEnumerator();
        }

        /// <inheritdoc />
        public System.Collections.IEnumerator GetEnumerator()
        {
            return Expressions.GetEnumerator();
        }

        /// <summary>
        /// Each group creates this list empty, so Add works at once. An empty group is allowed, and
        /// the list keeps insertion order, which is the order traversal visits the children.
        /// </summary>
        public IList<Expression> Expressions { get; } = new List<Expression>();

        /// <summary>
        /// Add expression to the group.
        /// </summary>
        public void Add(Expression expression)
        {
            Expressions.Add(expression);
        }
    }

    internal class AndExpression : GroupExpression
    {
    }

    internal class OrExpression : GroupExpression
    {
    }

    internal class MethodCallExpression : Expression
    {
        public MultiPartIdentifier MethodName { get; set; }

        public IList<Value> Parameters { get; }

        public MethodCallExpression(MultiPartIdentifier methodName)
          : this(methodName, System.Linq.Enumerable.Empty<Value>())
        {
        }

        public MethodCallExpression(MultiPartIdentifier methodName, params Value[] parameters)
          : this(methodName, (IEnumerable<Value>)parameters)
        {
        }

        public MethodCallExpression(MultiPartIdentifier methodName, IEnumerable<Value> parameters)
        {
            MethodName = methodName;
            // ToList copies the sequence into a new list, so the params array or source enumerable
            // can change later without affecting Parameters. With no parameters the list is empty,
            // not null.
            Parameters = System.Linq.Enumerable.ToList(parameters);
        }
    }
}
