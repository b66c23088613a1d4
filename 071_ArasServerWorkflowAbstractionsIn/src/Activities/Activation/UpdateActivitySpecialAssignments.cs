/*
 * A request with no result value that pairs an activity id with a ProcessSourceInfo value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

public sealed record UpdateActivitySpecialAssignments(string ActivityId, ProcessSourceInfo ProcessSource) : IAction;
