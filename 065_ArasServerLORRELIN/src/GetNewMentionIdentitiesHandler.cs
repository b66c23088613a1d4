/*
 * Returns the new mention identity ids stored in the per-request context state, or null when that
 * state has no such entry.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN;

internal sealed class GetNewMentionIdentitiesHandler : IActionHandler<GetNewMentionIdentities, string[]>
{
  private const string NewMentionIdentitiesKey = "newMentionIdentities";

  public string[] Invoke(GetNewMentionIdentities action)
  {
    IContextState requestState = action.RequestState;
    if (!requestState.Contains((object) NewMentionIdentitiesKey))
      return (string[]) null;
    // The `as` cast yields null when the stored value is not a string array, so callers must
    // handle null on both paths.
    return requestState[(object) NewMentionIdentitiesKey] as string[];
  }
}
