/*
 * Builds a LINQ expression tree for a method call described by a generator context.
 */
using System.Linq.Expressions;

namespace Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions
{
    internal interface ICSharpMethodCallExpressionGenerator
    {
        Expression Generate(CSharpMethodCallExpressionGeneratorContext context);
    }
}
