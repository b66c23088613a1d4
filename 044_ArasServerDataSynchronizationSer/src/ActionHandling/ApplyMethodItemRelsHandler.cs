/*
 * Passes an ApplyMethodItemRels action's RelDom and OutDom unchanged to the injected IApplyMethod;
 * the handler keeps no state of its own and adds no checks.
 */
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;

namespace Aras.Server.DataSynchronizationServices.ActionHandling
{
    internal sealed class ApplyMethodItemRelsHandler : IActionHandler<ApplyMethodItemRels>
    {
        private readonly IApplyMethod _applyMethod;

        public ApplyMethodItemRelsHandler(IApplyMethod applyMethod)
        {
            _applyMethod = applyMethod;
        }

        public void Invoke(ApplyMethodItemRels action)
        {
            _applyMethod.Apply(action.RelDom, action.OutDom);
        }
    }
}
