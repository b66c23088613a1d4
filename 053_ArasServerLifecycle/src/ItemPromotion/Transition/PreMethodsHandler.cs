/*
 * Runs a transition's pre method on each listed item. The items are fetched in one GetItem call,
 * and the transition template is appended to each one. Each item's action is set to the pre method
 * name, and the method is applied to a one-item document. The first fault, from the fetch or from
 * any item's method, throws, so later items in idlist are not run.
 */
namespace Aras.Server.Lifecycle.ItemPromotion.Transition;

using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

internal sealed class PreMethodsHandler : IActionHandler<PreMethods>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IGetItem _getItem;
    private readonly IApplyMethod _applyMethod;
    private ITransaction _transaction;

    public PreMethodsHandler(
        IActionProcessor actionProcessor,
        IGetItem getItem,
        IApplyMethod applyMethod,
        ITransaction transaction)
    {
        _actionProcessor = actionProcessor;
        _getItem = getItem;
        _applyMethod = applyMethod;
        _transaction = transaction;
    }

    public void Invoke(PreMethods action)
    {
        (
            var itemType,
            var idlist,
            var transition
        ) = action;

        if (transition.PreMethod == null)
        {
            return;
        }

        var _privateTransitionMethod = transition.PreMethod;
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
        var getItemResultDictionary = GetItemInternal.OrderResult(itemType, idlist, getItemResult);
        // Both documents are created once and reused for every item in the loop.
        var soapPrepared = BaseXml.CreateNewXMLDocument();
        var soapResult = BaseXml.CreateNewXMLDocument();

        for (var i = 0; i < idlist.Count; i++)
        {
            var item = (XmlElement)getItemResultDictionary[idlist[i]];
            item.CreateNavigator()!.AppendChild(templateXml);
            // The action is set on the fetched element itself, so the import below carries it into
            // soapPrepared.
            item.SetAttribute("action", _privateTransitionMethod.Name);
            // Clearing first keeps a single root element, because XmlDocument rejects a second
            // document element and the next item's append would fail.
            soapPrepared.RemoveAll();
            soapPrepared.AppendChild(soapPrepared.ImportNode(item, true));
            _applyMethod.ApplyMethodInternal(soapPrepared, soapResult);

            if (Soap.HasAnyFault(soapResult))
            {
                throw new InnovatorServerException(soapResult);
            }
        }
    }
}
