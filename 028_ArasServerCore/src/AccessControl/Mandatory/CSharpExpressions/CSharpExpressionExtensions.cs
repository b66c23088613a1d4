/*
 * Wraps an expression so that a null string or Nullable<T> operand yields a null bool? instead of
 * evaluating the else expression.
 */
using System;
using System.Linq.Expressions;

namespace Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions;

internal static class CSharpExpressionExtensions
{
    internal static Expression GetNullIfOperandIsNullExpression(
        this Expression operand,
        Expression elseExpression)
    {
        // Non-nullable value types cannot be null, so no test is added and elseExpression is
        // returned as is.
        if (operand.Type == typeof(string) || Nullable.GetUnderlyingType(operand.Type) != null)
        {
            // Expression.Condition needs both branches to share a type, so elseExpression must be
            // bool? here.
            return Expression.Condition(
                Expression.Equal(operand, Expression.Constant(null, operand.Type)),
                Expression.Constant(null, typeof(bool?)),
                elseExpression);
        }

        return elseExpression;
    }
}
