using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

/// <summary>Fails when a task sent is not a task of the activity.</summary>
public sealed record ValidateTasksList(TaskArg[] Tasks, string ActivityId, XmlDocument ResponseDom) : IAction;
