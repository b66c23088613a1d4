/*
 * Picks the code generator that handles a given query builder method call.
 */
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IMethodCodeGeneratorProvider
    {
        IMethodCodeGenerator GetMethod(
            MethodCallExpression methodCallExpression);
    }
}
