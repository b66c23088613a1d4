/*
 * An IAction request that yields a WorkflowProcessActivity for an activity id, with a response
 * XmlDocument passed along.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record GetActiveActivity(
    string ActivityId,
    XmlDocument ResponseDom
) : IAction<WorkflowProcessActivity>;
