/*
 * Mediator request keyed by a process id, answered with a SpecialIdentities value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Identities;

public sealed record GetSourceItemSpecialIdentities(string ProcessId) : IAction<SpecialIdentities>;
