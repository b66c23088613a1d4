using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;

/// <summary>
/// Validate if delegation/refuse/escalation pathes has been already created and we need to escape race conditions
/// </summary>
public sealed record ValidateDelegateRefuseEscalatePathContext(EvaluateActivityArgs EvaluateActivityArgs, PathArg PathContext, XmlDocument ResponseDom) : IAction;
