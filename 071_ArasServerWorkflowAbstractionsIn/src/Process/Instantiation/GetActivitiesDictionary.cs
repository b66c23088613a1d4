/*
 * Immutable action record declaring a string-keyed dictionary of XML elements as its result, given
 * a map id, an element and a document.
 */
using System.Collections.Generic;
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;

public sealed record GetActivitiesDictionary(string WorkflowMapId, XmlElement WorkflowProcess, XmlDocument ResponseDom) : IAction<Dictionary<string, XmlElement>>;
