using System;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory.Validation
{
    /// <summary>
    /// Tells whether a condition refers to the named item attribute, as a property of a query item
    /// or through Any/All; the name is matched ignoring case. IsUsed stays true once set.
    /// </summary>
    internal sealed class IsItemAttributeUsedInPolicyVisitor : ExpressionVisitorEmpty
    {
        private readonly string _itemAttributeName;

        public IsItemAttributeUsedInPolicyVisitor(string itemAttributeName)
        {
            _itemAttributeName = itemAttributeName;
        }

        public bool IsUsed { get; private set; }

        public override void Visit(Property value)
        {
            Check(value.QueryItemProperty.Name);
        }

        public override void Visit(QueryBuilder.DataModel.Any value)
        {
            Check(value.PropertyName);
        }

        public override void Visit(QueryBuilder.DataModel.All value)
        {
            Check(value.PropertyName);
        }

        private void Check(string name)
        {
            IsUsed |= string.Equals(name, _itemAttributeName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
