/*
 * Immutable mediator action that holds only a process id and is declared as IAction of string.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process;

public sealed record LoadProcessInstanceById(string ProcessId) : IAction<string>;
