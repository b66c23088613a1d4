using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

/// <summary>True when the vote only saves the assignment's comments (complete is 0).</summary>
public sealed record TryUpdateAssignmentsWithoutCompletion(CompleteTagArgs CompleteTag, string AssignmentId, string Comments, XmlDocument ResponseDom) : IAction<bool>;
