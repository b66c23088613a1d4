using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Aras.Analyzers
{
    /// <summary>Splits a string expression into the parts whose values end up in the resulting text.</summary>
    internal static class UnsafeExpressionExtractor
    {
        /// <summary>
        /// Returns the parts of <paramref name="expression"/> that carry a value into the string: the operands of
        /// concatenations and conditionals, the holes of interpolated strings, and for a call its method name
        /// followed by the parts of its arguments. Literals carry nothing and are left out.
        /// </summary>
        internal static IEnumerable<ExpressionSyntax> GetExpressionSplitSyntax(ExpressionSyntax expression)
        {
            switch (expression)
            {
                case null:
                case LiteralExpressionSyntax _:
                    return Enumerable.Empty<ExpressionSyntax>();
                case ParenthesizedExpressionSyntax parenthesized:
                    return GetExpressionSplitSyntax(parenthesized.Expression);
                case CastExpressionSyntax cast:
                    return GetExpressionSplitSyntax(cast.Expression);
                case BinaryExpressionSyntax binary when binary.IsKind(SyntaxKind.AsExpression):
                    return GetExpressionSplitSyntax(binary.Left);
                case BinaryExpressionSyntax binary:
                    return GetExpressionSplitSyntax(binary.Left).Concat(GetExpressionSplitSyntax(binary.Right));
                case ConditionalExpressionSyntax conditional:
                    return GetExpressionSplitSyntax(conditional.WhenTrue).Concat(GetExpressionSplitSyntax(conditional.WhenFalse));
                case InterpolatedStringExpressionSyntax interpolated:
                    return interpolated.Contents.OfType<InterpolationSyntax>().SelectMany(hole => GetExpressionSplitSyntax(hole.Expression));
                case InvocationExpressionSyntax invocation:
                    return new[] {invocation.Expression}.Concat(invocation.ArgumentList.Arguments.SelectMany(argument => GetExpressionSplitSyntax(argument.Expression)));
                default:
                    return new[] {expression};
            }
        }
    }
}
