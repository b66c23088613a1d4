/*
 * Wraps an original lambda expression with a check that the xProperty is present, given the
 * expression that reads its value.
 */
using System.Linq.Expressions;

namespace Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions
{
    internal interface IXPropertyExpressionHandler
    {
        Expression HandleExpressionWithCheckXPropertyPresence(Expression originalLambdaExpression, Expression getPropertyValueExpression);
    }
}
