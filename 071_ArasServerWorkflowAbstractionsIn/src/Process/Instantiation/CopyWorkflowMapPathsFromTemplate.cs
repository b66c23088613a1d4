/*
 * Immutable action record carrying a string-keyed dictionary of XML elements and a response
 * XmlDocument; record equality compares both by reference.
 */
using System.Collections.Generic;
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
public sealed record CopyWorkflowMapPathsFromTemplate(Dictionary<string, XmlElement> DictionaryOfActivities, XmlDocument ResponseDom)
                   :IAction;
