using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;

/// <summary>
/// Represents an action that processes pathes to evaluate
/// </summary>
public sealed record PreparePathesToEvaluate(EvaluateActivityArgs EvaluateActivityArgs, WorkflowProcessPath[] OutgoingPaths, XmlDocument ResponseDom) : IAction<(List<WorkflowProcessPath> pathes, PathArg pathContext)>;
