/*
 * Immutable action record declaring a string result, carrying a map id, an item type id and a
 * response document.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
public sealed record GetFirstMapToCloneIsDefault(string WorkflowMapId, string ItemTypeId, XmlDocument ResponseDom) : IAction<string>;
