/*
 * Runs a lifecycle transition's post method for each listed item. If the transition has a post
 * method, the items are fetched in one GetItem call and any fault is thrown as an exception. A
 * shared transition template is then appended to every item, and each item is dispatched to one of
 * two strategies chosen by ExecutePostInTxn.
 */
namespace Aras.Server.Lifecycle.ItemPromotion.Transition;

using System;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

internal sealed class PostMethodsHandler : IActionHandler<PostMethods>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IGetItem _getItem;

    public PostMethodsHandler(
        IActionProcessor actionProcessor,
        IGetItem getItem)
    {
        _actionProcessor = actionProcessor;
        _getItem = getItem;
    }

    public void Invoke(PostMethods action)
    {
        (
            var itemType,
            var idlist,
            var transition
        ) = action;

        // Returning here, before the fetch, is what lets both strategy handlers dereference
        // PostMethod with the null-forgiving operator.
        if (transition.PostMethod == null)
        {
            return;
        }

        var getItemResult = _getItem.GetItem(
            itemType,
            idlist.ToArray(),
            null,
            null,
            null,
            null);

        if (Soap.HasAnyFault(getItemResult))
        {
            throw new InnovatorServerException(getItemResult);
        }

        var templateXml = _actionProcessor.Process(new GetPreAndPostMethodsTransitionTemplate(transition));
        // Each item is looked up by its id, so the loop follows the order of idlist rather than
        // the order GetItem returned.
        var getItemResultDictionary = GetItemInternal.OrderResult(itemType, idlist, getItemResult);

        // The choice is made once, so every item in this call gets the same strategy.
        Func<XmlElement, IAction> strategy = transition.ExecutePostInTxn
            ? item => new PostMethodsStrategies.PostMethodsInTxn(item, transition)
            : item => new PostMethodsStrategies.PostMethodsOutTxn(item, transition);

        for (var i = 0; i < idlist.Count; i++)
        {
            var item = (XmlElement)getItemResultDictionary[idlist[i]];
            item.CreateNavigator()!.AppendChild(templateXml);
            _actionProcessor.Process(strategy(item));
        }
    }
}
