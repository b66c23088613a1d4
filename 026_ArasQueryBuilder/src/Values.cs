using System.Collections.Generic;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// A property of a query item used as an operand.
    /// </summary>
    internal class Property : Value
    {
        public Property(QueryItemProperty queryItemProperty)
        {
            QueryItemProperty = queryItemProperty;
        }

        public QueryItemProperty QueryItemProperty { get; }
    }

    /// <summary>
    /// A literal operand. RawValue is the text as written in the condition; Value is that text
    /// with the query parameters put in.
    /// </summary>
    internal class Constant : Value
    {
        public Constant(string value)
            : this(value, value)
        {
        }

        public Constant(string rawValue, string value)
        {
            RawValue = rawValue;
            Value = value;
        }

        public string RawValue { get; }

        public string Value { get; }
    }

    /// <summary>
    /// Represents minimum value for the specified property from the related items.
    /// </summary>
    internal class Min : Aggregate<Min>
    {
        public Min(IList<string> refIdPath, string propertyName)
            : base(refIdPath)
        {
            PropertyName = propertyName;
        }

        internal readonly string PropertyName;
    }
}
