/*
 * Sets the default lifecycle by forwarding the SOAP documents as a ResetLifeCycle action with the
 * Default reset type and the flags false and true, so the reset rules in ResetLifeCycleHandler
 * apply.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting;

namespace Aras.Server.Lifecycle.Entrypoints;

internal sealed class SetDefaultLifecycleHandler : IActionHandler<SetDefaultLifecycle>
{
    private readonly IActionProcessor _actionProcessor;

    public SetDefaultLifecycleHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public void Invoke(SetDefaultLifecycle action)
    {
        var inDom = action.InDom;
        var outDom = action.OutDom;

        // Positionally, false and true fill the two boolean arguments that follow the reset type.
        _actionProcessor.Process(new ResetLifeCycle(inDom, outDom, ResetDefaultLifecycleInfo.LifecycleResetType.Default, false, true));
    }
}
