/*
 * Generates code text for a query builder method call within a generator context.
 */
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    internal interface IMethodCodeGenerator
    {
        string Generate(
            MethodCallExpression expression, 
            MethodGeneratorContext context);
    }
}
