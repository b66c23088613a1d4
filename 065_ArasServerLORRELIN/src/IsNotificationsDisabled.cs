/*
 * Reports notifications as disabled only when the Force.Disable.LORRELIN.Notifications variable
 * reads exactly Constants.One.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN;

internal sealed record IsNotificationsDisabled : IAction<bool>;

internal sealed class IsNotificationsDisabledHandler(IInnovatorVariables innovatorVariables) : IActionHandler<IsNotificationsDisabled, bool>
{
    public bool Invoke(IsNotificationsDisabled action)
    {
        // A missing variable defaults to "0", so notifications stay enabled unless the variable is
        // set.
        var forceDisable = innovatorVariables.GetVariableValue("Force.Disable.LORRELIN.Notifications", "0");
        var isNotificationsDisabled = string.Equals(Constants.One, forceDisable, StringComparison.Ordinal);

        return isNotificationsDisabled;
    }
}
