/*
 * Checks the conditions of a query definition for comparisons between two properties of different
 * data types and returns a localized error message for each. Validate passes the definition to a
 * ConditionVisitor, which forwards the condition of each visited item or reference to a
 * PropertyDataTypeVisitor. Both visitors share one error list. That list is created once per
 * validator and never cleared, so repeated Validate calls on the same instance keep adding to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl
{
    internal class DerivedRelationshipImplementationQueryValidator
    {
        private readonly ConditionVisitor _conditionVisitor;

        public DerivedRelationshipImplementationQueryValidator(ICacheProperties propertiesCache, IErrorLookup errorLookup)
        {
            _conditionVisitor = new ConditionVisitor(propertiesCache, errorLookup);
        }

        /// <summary>
        /// Returns the visitor's live error list typed as read-only; an empty result means no
        /// mismatch was found.
        /// </summary>
        internal IReadOnlyCollection<string> Validate(QueryDefinition queryDefinition)
        {
            if (queryDefinition == null)
                throw new ArgumentNullException(nameof(queryDefinition));

            queryDefinition.Accept(_conditionVisitor);
            return _conditionVisitor.Errors;
        }

        /// <summary>
        /// Handles only item and reference conditions; a node with no condition adds nothing.
        /// </summary>
        private class ConditionVisitor : QueryDefinitionVisitor
        {
            private readonly PropertyDataTypeVisitor _propertyDataTypeVisitor;

            internal ConditionVisitor(ICacheProperties propertiesCache, IErrorLookup errorLookup)
            {
                Errors = new List<string>();
                // Passes the same Errors list to the expression visitor, so its messages appear in
                // what Validate returns.
                _propertyDataTypeVisitor = new PropertyDataTypeVisitor(propertiesCache, errorLookup, Errors);
            }

            internal List<string> Errors { get; }

            public override void Visit(QueryItem queryItem)
            {
                var condition = queryItem.Condition;
                if (condition == null)
                    return;

                condition.Accept(_propertyDataTypeVisitor);
            }

            public override void Visit(QueryReference queryReference)
            {
                var condition = queryReference.Condition;
                if (condition == null)
                    return;

                condition.Accept(_propertyDataTypeVisitor);
            }

            /// <summary>
            /// Does nothing for the definition node itself; only item and reference conditions are
            /// checked.
            /// </summary>
            public override void Visit(QueryDefinition queryDefinition) { }
        }

        /// <summary>
        /// Overrides only the six comparison expressions; every other expression kind keeps the
        /// base visitor's behavior.
        /// </summary>
        private class PropertyDataTypeVisitor : ExpressionVisitorEmpty
        {
            private readonly IErrorLookup _errorLookup;
            private readonly ICacheProperties _propertiesCache;
            private readonly List<string> _errors;

            internal PropertyDataTypeVisitor(ICacheProperties propertiesCache, IErrorLookup errorLookup, List<string> errors)
            {
                _propertiesCache = propertiesCache;
                _errorLookup = errorLookup;
                _errors = errors;
            }

            public override void Visit(EqualExpression expression)
            {
                Validate(expression);
            }

            public override void Visit(NotEqualExpression expression)
            {
                Validate(expression);
            }

            public override void Visit(GreaterExpression expression)
            {
                Validate(expression);
            }

            public override void Visit(GreaterOrEqualExpression expression)
            {
                Validate(expression);
            }

            public override void Visit(LessExpression expression)
            {
                Validate(expression);
            }

            public override void Visit(LessOrEqualExpression expression)
            {
                Validate(expression);
            }

            private void Validate(BinaryExpression binaryExpression)
            {
                // Only property-to-property comparisons are checked; if either operand is a
                // constant or any other non-property expression, the method returns without adding
                // an error.
                if (!(binaryExpression.FirstOperand is Property property)
                    ||
                    !(binaryExpression.SecondOperand is Property property2))
                    return;

                var propertyInfo = ConvertToPropertyInfo(property);
                var property2Info = ConvertToPropertyInfo(property2);

                // Compares the declared data types from the properties cache. For example,
                // comparing a string property with an integer property adds one message naming
                // both properties and both types.
                if (propertyInfo.DataType != property2Info.DataType)
                {
                    // The message template comes from the error lookup under
                    // ac_IncompatiblePropertyDataType and is filled with first name, first type,
                    // second type and second name, in that order.
                    var errorMsg = string.Format(
                        CultureInfo.InvariantCulture,
                        _errorLookup.Lookup("ac_IncompatiblePropertyDataType"),
                        propertyInfo.Name,
                        propertyInfo.DataType.InnDataTypesToString(),
                        property2Info.DataType.InnDataTypesToString(),
                        property2Info.Name);
                    _errors.Add(errorMsg);
                }
            }

            /// <summary>
            /// Resolves the property through the item type of the query item that owns it, so
            /// same-named properties on different item types can have different data types.
            /// </summary>
            private PropertyInfo ConvertToPropertyInfo(Property property)
            {
                var itemTypeId = property.QueryItemProperty.QueryItem.ItemTypeId;
                var propName = property.QueryItemProperty.Name;

                return _propertiesCache.GetPropertyInfo(itemTypeId, propName);
            }
        }
    }
}
