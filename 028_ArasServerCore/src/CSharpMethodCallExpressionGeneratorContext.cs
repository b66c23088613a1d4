/*
 * Carries the inputs of one MacPolicy method call to the expression generator: the method name,
 * the item and user parameters of the tree, the item type name, the raw call parameters, and the
 * already built root and first child argument expressions.
 */
using Aras.QueryBuilder;
using Expression = System.Linq.Expressions.Expression;
using System.Linq.Expressions;

namespace Aras.Server.Core
{
    namespace AccessControl.Mandatory.CSharpExpressions
    {
        internal class CSharpMethodCallExpressionGeneratorContext
        {
            public string MethodName { get; }
            public ParameterExpression CurrentItemExpression { get; }
            public ParameterExpression CurrentUserExpression { get; }
            public string ItemTypeName { get; }
            public Expression RootExpression { get; }
            public Expression FirstChildExpression { get; }
            /// <summary>
            /// Raw parameters of the call; the generator checks only whether the last one is a
            /// Constant.
            /// </summary>
            public IList<Value> MethodCallExpressionParameters { get; }

            /// <summary>
            /// The parameter list comes before the root and first child expressions here, which is
            /// not the order of the properties, so callers must pass arguments in the constructor's
            /// order.
            /// </summary>
            public CSharpMethodCallExpressionGeneratorContext(
                string methodName,
                ParameterExpression currentItemExpression,
                ParameterExpression currentUserExpression,
                string itemTypeName,
                IList<Value> methodCallExpressionParameters,
                Expression rootExpression,
                Expression firstChildExpression)
            {
                MethodName = methodName;
                CurrentItemExpression = currentItemExpression;
                CurrentUserExpression = currentUserExpression;
                ItemTypeName = itemTypeName;
                RootExpression = rootExpression;
                FirstChildExpression = firstChildExpression;
                MethodCallExpressionParameters = methodCallExpressionParameters;
            }
        }
    }
}
