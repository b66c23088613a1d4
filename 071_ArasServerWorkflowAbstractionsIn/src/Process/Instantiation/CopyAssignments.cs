/*
 * Immutable action record pairing a string-keyed dictionary of XML elements with a TeamId string,
 * declaring no result type.
 */
using System.Collections.Generic;
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
public sealed record CopyAssignments(Dictionary<string, XmlElement> ActivitiesDictionary, string TeamId) : IAction;
