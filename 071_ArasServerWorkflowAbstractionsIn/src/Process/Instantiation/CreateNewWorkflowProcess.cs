/*
 * Immutable action record declaring XmlElement as its result, carrying a map id, a process name, a
 * SubOf string and a response document.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
public sealed record CreateNewWorkflowProcess(string WorkflowMapId,
                                string NameForWorkflowProcess,
                                string SubOf,
                                XmlDocument ResponseDom) : IAction<XmlElement>;
