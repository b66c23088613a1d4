/*
 * Mediator request for one activity id, whose declared result type is a sequence of
 * ActivityPathInfo records.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Closing;

public sealed record GetActivityPaths(string ActivityId) : IAction<IEnumerable<ActivityPathInfo>>;
