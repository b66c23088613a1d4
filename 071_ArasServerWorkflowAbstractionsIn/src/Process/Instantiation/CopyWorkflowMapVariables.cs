/*
 * Immutable action record carrying one XmlElement and a workflow map id string, with no declared
 * result.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
public sealed record CopyWorkflowMapVariables(XmlElement WorkflowProcess, string WorkflowMapId) : IAction;
