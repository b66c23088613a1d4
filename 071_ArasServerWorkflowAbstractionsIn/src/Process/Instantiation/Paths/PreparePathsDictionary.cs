/*
 * Mediator action whose handler takes a path data set, an activity dictionary and a response
 * document.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Paths;

/// <summary>
/// The result is a string-keyed XmlElement dictionary. The input dictionary is passed by reference,
/// so the caller and handler share it.
/// </summary>
public sealed record PreparePathsDictionary(
    IInnovatorDataSet WorkflowMapPathRs,
    Dictionary<string, XmlElement> DictionaryOfActivities,
    XmlDocument ResponseDom) : IAction<Dictionary<string, XmlElement>>;
