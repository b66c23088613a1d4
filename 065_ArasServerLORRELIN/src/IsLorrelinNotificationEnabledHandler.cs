/*
 * Answers IsLorrelinNotificationEnabled from the server variable
 * Force.Disable.LORRELIN.Notifications.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN;

internal sealed class IsLorrelinNotificationEnabledHandler : 
  IActionHandler<IsLorrelinNotificationEnabled, bool>
{
  private readonly IInnovatorVariables _innovatorVariables;

  public IsLorrelinNotificationEnabledHandler(IInnovatorVariables innovatorVariables)
  {
    this._innovatorVariables = innovatorVariables;
  }

  public bool Invoke(IsLorrelinNotificationEnabled action)
  {
    // A missing variable defaults to "0". Only the exact ordinal string "1" disables
    // notifications, so values such as "true" or " 1" leave them enabled.
    return !"1".Equals(this._innovatorVariables.GetVariableValue("Force.Disable.LORRELIN.Notifications", "0"), StringComparison.Ordinal);
  }
}
