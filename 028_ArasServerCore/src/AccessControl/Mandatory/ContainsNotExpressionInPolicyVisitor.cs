/*
 * Walks a policy expression and records whether any NotExpression appears in it. Once the flag is
 * set, it stays true for every later visit.
 */
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal class ContainsNotExpressionInPolicyVisitor : ExpressionVisitorEmpty
{
    public bool ContainsNotExpression { get; private set; }

    public override void Visit(NotExpression expression)
    {
        if (ContainsNotExpression)
        {
            return;
        }

        ContainsNotExpression = true;
    }
}
