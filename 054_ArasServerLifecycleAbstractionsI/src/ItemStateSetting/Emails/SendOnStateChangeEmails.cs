/*
 * Request record carrying a new state id, transition id, item type name and the affected item ids.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Emails;

public sealed record SendOnStateChangeEmails(string NewStateId, string TransitionId, string ItemTypeName, IList<string> IdList) : IAction;
