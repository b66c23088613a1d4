/*
 * Action record carrying input and output XmlDocuments, tagged under two item action spellings,
 * underscored and spaced, with no SOAP action.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[ItemAction("New_Workflow_Map"), ItemAction("New Workflow Map")]
public sealed record NewWorkflowMap(XmlDocument InDom, XmlDocument OutDom) : IAction;
