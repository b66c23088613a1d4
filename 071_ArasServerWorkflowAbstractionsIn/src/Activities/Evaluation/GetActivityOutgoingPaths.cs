/*
 * An IAction request that yields an activity's WorkflowProcessPath array, with a response
 * XmlDocument passed along.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record GetActivityOutgoingPaths(
    WorkflowProcessActivity Activity,
    XmlDocument ResponseDom
) : IAction<WorkflowProcessPath[]>;
