using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MethodEvaluation
{
    /// <summary>
    /// The SOAP action ApplyMethod: runs the Method named by the action of the request's item, if
    /// the caller may run it.
    /// </summary>
    internal sealed class ApplyMethodHandler : IActionHandler<ApplyMethod>
    {
        private readonly IApplyMethod _applyMethod;

        public ApplyMethodHandler(IApplyMethod applyMethod)
        {
            _applyMethod = applyMethod;
        }

        public void Invoke(ApplyMethod action) => _applyMethod.Apply(action.InDom, action.OutDom);
    }
}
