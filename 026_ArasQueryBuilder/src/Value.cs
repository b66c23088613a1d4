using System;
using System.Collections.Generic;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Represents a variable value or computed field for at element (ItemQuery/Query/SelectItemNode).
    /// </summary>
    internal abstract class Value
    {
        protected Value()
        {
        }
    }

    /// <summary>
    /// Represents a computed value for item relationship.
    /// </summary>
    internal abstract class Aggregate : Value
    {
        /// <summary>
        /// Returns ref id path in the item tree.
        /// </summary>
        public IList<string> RefIdPath { get; }

        /// <summary>
        /// Constructs the computed value from collection of ref IDs.
        /// </summary>
        /// <param name="refIdPath">Is path in the query tree. If the root element is specified the computation will use Query element,
        /// otherwise it will consider specified ref IDs collection as path in the Query tree.</param>
        public Aggregate(IList<string> refIdPath)
        {
            RefIdPath = refIdPath;
        }
    }

    /// <summary>
    /// Typed base for computed values; T is the concrete subclass so Equals(T) can compare paths
    /// without casting at each call.
    /// </summary>
    internal abstract class Aggregate<T> : Aggregate, IEquatable<T>
        where T : Aggregate
    {
        public Aggregate(IList<string> refIdPath)
            : base(refIdPath)
        {
        }

        /// <inheritdoc />
        public virtual bool Equals(T other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares the path lists with IList.Equals, which for a plain list is reference
            // equality, so two separately built paths with the same IDs are not equal here.
            return RefIdPath.Equals(other.RefIdPath);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact runtime type must match, so a Count and an Exists over the same path are never
            // equal even though both compare only RefIdPath.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            // The cast is safe only because the type check above proved obj is this same concrete
            // type.
            return Equals((T)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hash follows the same list reference that Equals compares, keeping the two
            // consistent.
            return RefIdPath.GetHashCode();
        }
    }

    /// <summary>
    /// Computed value for the number of related items found along RefIdPath.
    /// </summary>
    internal class Count : Aggregate<Count>
    {
        /// <summary>
        /// Constructs the computed value from collection of ref IDs.
        /// </summary>
        /// <param name="refIdPath">Is path in the query tree. If the root element is specified the computation will use Query element,
        /// otherwise it will consider specified ref IDs collection as path in the Query tree.</param>
        public Count(IList<string> refIdPath)
            : base(refIdPath)
        {
        }
    }

    /// <summary>
    /// Represents a computed value that returns 0 if no related items are found and 1 is related item is found.
    /// </summary>
    internal class Exists : Aggregate<Exists>
    {
        /// <summary>
        /// Constructs the computed value from collection of ref IDs.
        /// </summary>
        /// <param name="refIdPath">Is path in the query tree. If the root element is specified the computation will use Query element,
        /// otherwise it will consider specified ref IDs collection as path in the Query tree.</param>
        public Exists(IList<string> refIdPath)
            : base(refIdPath)
        {
        }
    }

    /// <summary>
    /// Represents maximum value for the specified property from the related items.
    /// </summary>
    internal class Max : Aggregate<Max>
    {
        /// <summary>
        /// Constructs the computed value from collection of ref IDs.
        /// </summary>
        /// <param name="refIdPath">Is path in the query tree. If the root element is specified the computation will use Query element,
        /// otherwise it will consider specified ref IDs collection as path in the Query tree.</param>
        /// <param name="propertyName">The name of the property from which to take the value.</param>
        public Max(IList<string> refIdPath, string propertyName)
            : base(refIdPath)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Max also carries a property name, but Equals and GetHashCode ignore it, so two Max
        /// values over the same path with different properties compare equal.
        /// </summary>
        internal readonly string PropertyName;
    }

    /// <summary>
    /// Represents a value substitute from the corresponding left part of query item node.
    /// </summary>
    internal class Variable : Value
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Variable(string name)
        {
            // Name is mutable so a later step can rewrite which variable is referenced.
            Name = name;
        }

        /// <summary>
        /// The name of the variable defined inside QueryDefinition for the future replace.
        /// </summary>
        public string Name { get; set; }
    }
}
