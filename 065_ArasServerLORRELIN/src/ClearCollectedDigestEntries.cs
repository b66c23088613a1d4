/*
 * Immutable mediator action that carries the failed message ids, a database handle and an error
 * lookup.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;

namespace Aras.Server.LORRELIN;

internal sealed record ClearCollectedDigestEntries(
    IList<string> FailedMessagesIds,
    InnovatorDatabase Db,
    IErrorLookup ErrorLookup) : IAction;
