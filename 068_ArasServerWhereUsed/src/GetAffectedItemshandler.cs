/*
 * Handles GetAffectedItems by passing its input and output XML documents unchanged to the
 * GetItemWhereUsedLegacy action. Whatever handles that action therefore builds the affected items
 * directly in this request's output document.
 */
using Aras.Mediator;
using Aras.Server.WhereUsed.Abstractions.Internal;
using Aras.Server.WhereUsed.Abstractions.Internal.Legacy;

namespace Aras.Server.WhereUsed
{
    internal sealed class GetAffectedItemsHandler : IActionHandler<GetAffectedItems>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetAffectedItemsHandler(
            IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetAffectedItems action)
        {
            _actionProcessor.Process(new GetItemWhereUsedLegacy(action.InDom, action.OutDom));
        }
    }
}
