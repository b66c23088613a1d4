using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;

/// <summary>
/// Represents action that processes, gets pathes and validates record state
/// </summary>
public sealed record GetAndValidatePathsToVote(EvaluateActivityArgs EvaluateActivityArgs, WorkflowProcessPath[] OutgoingPaths, XmlDocument ResponseDom) : IAction<List<WorkflowProcessPath>>;
