/*
 * Mediator action that takes an item document and a response document and yields a string.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;

public sealed record ParseWorkflowMapId(XmlDocument ItemDom, XmlDocument ResponseDom) : IAction<string>;
