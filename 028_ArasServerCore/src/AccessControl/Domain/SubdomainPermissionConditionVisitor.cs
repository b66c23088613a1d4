/*
 * Pulls the departure permission id and the destination lifecycle state id out of a condition
 * expression. Only equality expressions are handled here, and each must compare one property with
 * one constant, in either order. The constant is stored according to the property's name. When one
 * name matches several times, the last visited wins, and a property never matched leaves its value
 * null.
 */
using System;

namespace Aras.Server.Core.AccessControl.Domain
{
    using Aras.QueryBuilder;
    internal sealed class SubdomainPermissionConditionVisitor : ExpressionVisitorEmpty
    {
        public string DeparturePermissionId { get; private set; }

        public string DestinationLCStateId { get; private set; }

        public override void Visit(EqualExpression expression)
        {
            GetConstantByPropertyName(expression);
        }

        /// <summary>
        /// Two constants or two properties throw. Any other pairing, such as an operand that is
        /// neither a property nor a constant, is ignored without error.
        /// </summary>
        private void GetConstantByPropertyName(BinaryExpression expression)
        {
            var firstProperty = expression.FirstOperand as Property;
            var firstConstant = expression.FirstOperand as Constant;
            var secondProperty = expression.SecondOperand as Property;
            var secondConstant = expression.SecondOperand as Constant;

            if (firstConstant != null && secondConstant != null)
            {
                throw new InnovatorServerException("Unsupported format of condition xml");
            }

            if (firstProperty != null && secondProperty != null)
            {
                throw new InnovatorServerException("Unsupported format of condition xml");
            }

            if (firstProperty != null && secondConstant != null)
            {
                VisitCondition(firstProperty, secondConstant);
            }
            else if (firstConstant != null && secondProperty != null)
            {
                VisitCondition(secondProperty, firstConstant);
            }
        }

        private void VisitCondition(Property property, Constant constant)
        {
            // Names are matched case-sensitively and any other property is ignored. For example,
            // permission_id = 'X' sets DeparturePermissionId to 'X'.
            if (string.Equals(property.QueryItemProperty.Name, "permission_id", StringComparison.Ordinal))
            {
                DeparturePermissionId = constant.Value;
            }
            else if (string.Equals(property.QueryItemProperty.Name, "current_state", StringComparison.Ordinal))
            {
                DestinationLCStateId = constant.Value;
            }
        }
    }
}
