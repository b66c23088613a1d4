/*
 * Mediator request bundling an activity id, its ActivityPathInfo records and an XmlDocument; it
 * implements the non-generic IAction, so it declares no result value.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Closing;

public sealed record EvaluateActivityPaths(
    string ActivityId,
    IEnumerable<ActivityPathInfo> Paths,
    XmlDocument ResponseDom) : IAction;
