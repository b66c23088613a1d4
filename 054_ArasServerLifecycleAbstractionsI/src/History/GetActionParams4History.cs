/*
 * Request record carrying a reset flag and old and new state and map ids, answered with a
 * string-to-string dictionary.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Lifecycle.Abstractions.Internal.History;

public sealed record GetActionParams4History(bool DoResetLifeCycle, string OldStateId, string NewStateId, string OldLcMapId, string NewLcMapId) : IAction<Dictionary<string, string>>;
