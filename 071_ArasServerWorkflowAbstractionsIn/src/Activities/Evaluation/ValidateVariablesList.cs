using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

/// <summary>Fails when a variable sent is not a variable of the activity.</summary>
public sealed record ValidateVariablesList(VariableArg[] Variables, string ActivityId, XmlDocument ResponseDom) : IAction;
