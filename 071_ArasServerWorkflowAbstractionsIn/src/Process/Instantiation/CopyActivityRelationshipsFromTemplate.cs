/*
 * Immutable action record holding one string-keyed dictionary of XML elements; its IAction
 * interface declares no result type.
 */
using System.Collections.Generic;
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
public sealed record CopyActivityRelationshipsFromTemplate(Dictionary<string, XmlElement> DictionaryOfActivities)
                   :IAction;
