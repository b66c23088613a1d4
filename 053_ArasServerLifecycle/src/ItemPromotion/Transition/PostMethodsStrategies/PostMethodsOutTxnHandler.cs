/*
 * Does not run the post method here. It registers the item, the method name and the target state
 * and transition ids with the transaction through TransactionAddPostMethod.
 */
namespace Aras.Server.Lifecycle.ItemPromotion.Transition.PostMethodsStrategies;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

internal sealed class PostMethodsOutTxnHandler : IActionHandler<PostMethodsOutTxn>
{
    private readonly ITransaction _transaction;

    public PostMethodsOutTxnHandler(ITransaction transaction)
    {
        _transaction = transaction;
    }

    public void Invoke(PostMethodsOutTxn action)
    {
        (var item, var transition) = action;

        _transaction.TransactionAddPostMethod(
            item,
            transition.PostMethod!.Name,
            transition.ToState.Id,
            transition.Id);
    }
}
