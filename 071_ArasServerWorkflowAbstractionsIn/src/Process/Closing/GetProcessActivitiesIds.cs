/*
 * Mediator request for one process id, whose declared result type is a sequence of strings.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Closing;

public sealed record GetProcessActivitiesIds(string ProcessId) : IAction<IEnumerable<string>>;
