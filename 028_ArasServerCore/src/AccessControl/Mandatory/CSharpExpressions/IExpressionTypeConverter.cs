/*
 * Converts a constant's expression to a target CLR type, with an optional decimal scale.
 */
using System;
using System.Linq.Expressions;
using Aras.QueryBuilder;
using Expression = System.Linq.Expressions.Expression;

namespace Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions
{
    internal interface IExpressionTypeConverter
    {
        Expression CastConstantExpressionToType(Type type, int? decimalScale, Constant constant, Expression constantExpression);
    }
}
