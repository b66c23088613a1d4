/*
 * Mediator request with no declared result that names an activity, an assignment, the path to
 * complete and comments. ResponseDom is nullable, so a sender may pass no XML document.
 */
using System.Xml;
using Aras.Mediator;

// ReSharper disable once CheckNamespace

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths;

public sealed class CompletePath(
    WorkflowProcessActivity activity,
    Aras.Workflow.ActivityAssignment assignment,
    string pathToComplete,
    string comments,
    XmlDocument? responseDom) : IAction
{
    public WorkflowProcessActivity Activity { get; } = activity;

    public Aras.Workflow.ActivityAssignment Assignment { get; } = assignment;

    public string PathToComplete { get; } = pathToComplete;

    public string Comments { get; } = comments;

    public XmlDocument? ResponseDom { get; } = responseDom;
}
