/*
 * SOAP entry point for promoting an item. It checks both documents, clears the output, reads the
 * request Item, resolves its item type and builds an [ID] criteria from the request. It then reads
 * the target state. When the state is missing or empty, it writes a SOAP fault to outDom and
 * returns without promoting. Otherwise it sends PromoteItemByItemCriteria with the state and
 * comments, and writes an "Ok." response tagged with the decoded SOAPACTION header.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;
using Aras.Server.Lifecycle.ItemPromotion;

namespace Aras.Server.Lifecycle.Entrypoints;

internal sealed class PromoteItemHandler : IActionHandler<PromoteItem>
{
    private readonly IErrorLookup _errorLookup;
    private readonly ICacheItemType _cacheItemType;
    private readonly IInnovatorContext _contextII;
    private readonly ISoapActionNameTransformer _soapActionNameTransformer;
    private readonly IActionProcessor _actionProcessor;

    public PromoteItemHandler(
        IErrorLookup errorLookup,
        ICacheItemType cacheItemType,
        IInnovatorContext contextIi,
        ISoapActionNameTransformer soapActionNameTransformer,
        IActionProcessor actionProcessor)
    {
        _errorLookup = errorLookup;
        _cacheItemType = cacheItemType;
        _contextII = contextIi;
        _soapActionNameTransformer = soapActionNameTransformer;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(PromoteItem action)
    {
        var inDom = action.InDom;
        var outDom = action.OutDom;

        if (inDom == null)
        {
            throw new ArgumentNullException("inDom");
        }

        if (outDom == null)
        {
            throw new ArgumentNullException("outDom");
        }

        // The output is cleared before any other step, so the fault or the Ok response written
        // later is its only content.
        outDom.RemoveAll();
        var request = Soap.GetNotNullRequestItem(inDom, _errorLookup);
        var itemTypeInfo = _cacheItemType.GetItemType(request);
        var criteria = new ItemCriteria(_errorLookup, "[ID]", request);
        var newState = BaseXml.GetNodeElement(request, "state");
        
        // A missing target state is reported in outDom as a fault rather than thrown, so the
        // caller receives a normal SOAP reply.
        if (string.IsNullOrEmpty(newState))
        {
            Soap.SetErrorMessage(
                outDom,
                FaultCodes.Aras_GeneralServerFault,
                _errorLookup.Lookup("PromoteItem_TargetStateNameNotFound"),
                "LifeCycle: PromoteItem: GetItemProperty of state returned an empty String.");
            
            return;
        }

        var comments = BaseXml.GetNodeElement(request, "comments");

        // Only a null result falls back to the state name. An empty comments string is passed on
        // unchanged.
        if (comments == null)
        {
            comments = newState;
        }

        _actionProcessor.Process(new PromoteItemByItemCriteria(itemTypeInfo, criteria, newState, comments));
        // The success response is written only if the promotion action did not throw.
        Soap.MakeResponseMessage(outDom, "Ok.", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
    }
}
