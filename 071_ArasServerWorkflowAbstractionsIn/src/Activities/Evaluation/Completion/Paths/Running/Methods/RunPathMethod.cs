using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods;
/// <summary>
/// Represents a command to run a method for a specific workflow process path.
/// </summary>
/// <param name="PathRelatedId">The related identifier of the item that is responsible for path.</param>
/// <param name="MethodName">The method name.</param>
/// <param name="TmpDom">The temporary XML document containing method execution context.</param>
/// <param name="ResponseDom">The XML document containing method execution response.</param>
public sealed record RunPathMethod(string PathRelatedId, string MethodName, XmlDocument TmpDom, XmlDocument ResponseDom) : IAction;
