/*
 * Immutable request holding only a process id string, typed to return ProcessSourceInfo.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

using Aras.Mediator;

public sealed record GetProcessSourceInfo(string ProcessId) : IAction<ProcessSourceInfo>;
