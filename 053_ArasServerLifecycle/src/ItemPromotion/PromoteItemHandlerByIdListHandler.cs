/*
 * Turns a promotion request given as an item type name and an array of ids into a criteria-based
 * promotion request. It then hands that request to the action processor, so the OnPromote event
 * and default promotion path applies to id lists as well.
 */
using System;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;

namespace Aras.Server.Lifecycle.ItemPromotion
{
    internal sealed class PromoteItemHandlerByIdListHandler : IActionHandler<PromoteItemByIdList>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public PromoteItemHandlerByIdListHandler(
            ICacheItemType cacheItemType, 
            IErrorLookup errorLookup, 
            IActionProcessor actionProcessor)
        {
            _cacheItemType = cacheItemType;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(PromoteItemByIdList action)
        {
            string type = action.Type;
            string[] idlist = action.Idlist;
            string toState = action.ToState;
            string comments = action.Comments;
    
            // Resolves the item type by its name through the item type cache.
            ItemTypeInfo itemType = _cacheItemType.GetItemType(CriteriaType.Name, type);
            // Builds the criteria over the [ID] column from the supplied ids; the error lookup is
            // passed so the criteria can report its own errors.
            ItemCriteria itemCriteria = new ItemCriteria(_errorLookup, "[ID]", idlist);

            // Fire-and-forget dispatch: this handler returns nothing and leaves the outcome of the
            // promotion to the criteria handler.
            _actionProcessor.Process(new PromoteItemByItemCriteria(
                itemType,
                itemCriteria,
                toState,
                comments)); ;
        }
    }
}
